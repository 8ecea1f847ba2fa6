using UnityEngine;
/// <summary>
/// 画面消す
/// </summary>
public class window_close : MonoBehaviour
{

    GameObject window;
    GameObject window2;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClick()
    {


        // Sets every SpriteStudio-tagged object back to scale 1, undoing window_open.
        foreach (var SpriteStudio in GameObject.FindGameObjectsWithTag("SpriteStudio"))
        {
            SpriteStudio.transform.localScale = new Vector3(1f, 1f, 1f);
        }

            // The object two levels above this button is destroyed after half a second.
            window = gameObject.transform.parent.gameObject;
        window2 = window.transform.parent.gameObject;
        Destroy(window2, 0.5f);
        

    }
}
