/*
 * On click, creates the window prefab under the object named Canvas and hides every object tagged
 * SpriteStudio by scaling it to zero.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// ウィンドウOPEN
/// </summary>
public class window_open : MonoBehaviour
{
    /// <summary>
    /// ウィンドウプレハブ取得
    /// </summary>
    public GameObject window;
    /// <summary>
    ///クリックされたら
    /// </summary>
    public void OnClick()
    {
        GameObject WK_Window = (GameObject)Instantiate(window, GameObject.Find("Canvas").transform);

        foreach (var SpriteStudio in GameObject.FindGameObjectsWithTag("SpriteStudio"))
        {
            // window_close sets these objects back to scale 1.
            SpriteStudio.transform.localScale = new Vector3(0f, 0f, 0f);
        }

    }
}
