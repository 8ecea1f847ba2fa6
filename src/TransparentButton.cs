/*
 * Button that accepts a click only where its sprite texture has non-zero alpha. Start finds the
 * nearest CanvasScaler above it to get the reference resolution. IsRaycastLocationValid maps the
 * screen point into that space and reads the texel under it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 画像に透明部分がある場合、透明な部分をタッチしても反応しないようにするスクリプト
/// このスクリプトを付属させたいobjの場合は勝手にadd componentされます
/// image objに直接付属させないでください
/// </summary>
[RequireComponent(typeof(Image))]
public class TransparentButton : Button, ICanvasRaycastFilter
{
    Canvas canvas;
    int? canvasWidth;
    int? canvasHeight;
    Texture2D clicktarget;

    protected override void Start()
    {
        base.Start();
        image=GetComponent<Image>();

        CanvasScaler target;
        Transform t = transform;
        // The search starts at the parent. If no ancestor has a CanvasScaler, t becomes null and
        // this throws.
        do
        {
            t = t.parent;
            target = t.GetComponent<CanvasScaler>();
        } while (target == null);

        canvas = target.GetComponent<Canvas>();
        canvasWidth = (int)target.referenceResolution.x;
        canvasHeight = (int)target.referenceResolution.y;
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        Vector2 z = new Vector2(sp.x / Screen.width * canvasWidth.Value, sp.y / Screen.height * canvasHeight.Value);
        //自分の画像上での座標を出す
        Vector2 buttonPosition;
        Vector3 p = transform.position;
        buttonPosition = new Vector2(p.x / canvas.transform.localScale.x,
                                     transform.position.y / canvas.transform.localScale.y);

        // Subtracting the pivot offset gives the image's lower-left corner, and the difference is
        // used directly as texel coordinates. For example, with size 200×100, pivot 0.5 and
        // position (400,300), the corner is (300,250), so a touch at (350,260) reads texel
        // (50,10).
        Vector2 area = z - new Vector2(buttonPosition.x - image.rectTransform.pivot.x * image.rectTransform.sizeDelta.x,
                                       buttonPosition.y - image.rectTransform.pivot.y * image.rectTransform.sizeDelta.y);

        return image.sprite.texture.GetPixel((int)area.x, (int)area.y).a > 0;
    }

    void GetClickTarget()
    {
    }
}
