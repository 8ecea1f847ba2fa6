/*
 * Letterboxes or pillarboxes the attached camera once, on Awake, so its viewport keeps the
 * gameWidth:gameHeight ratio and sits centred in the window.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class FixedAspectRatioCamera : MonoBehaviour {
    public float gameWidth = 1920;
    public float gameHeight = 1080;
    
    void Awake()
    {
        var targetAspect = gameHeight / gameWidth;
        var windowAspect = (float)Screen.height / (float)Screen.width;
        var scaleHeight = 0f;

        var camera = GetComponent<Camera>();

        // Both ratios are height over width. For a 1920x1080 target (0.5625) on a 1024x768 window
        // (0.75), the else branch gives 0.5625/0.75 = 0.75, which is a full-width band at y 0.125
        // with bars above and below.
        if (targetAspect > windowAspect) {
            scaleHeight = windowAspect / targetAspect;
            camera.rect = new Rect(0.5f - scaleHeight / 2.0f, 0f, scaleHeight, 1f);
        }
        else {
            scaleHeight = targetAspect / windowAspect;
            camera.rect = new Rect(0f, 0.5f - scaleHeight / 2.0f, 1f, scaleHeight);
        }
    }
}
