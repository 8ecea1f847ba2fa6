/*
 * On click, fires the Canvas animator's scene_close trigger and shrinks every object tagged
 * SpriteStudio to zero scale. After change_time seconds it passes change_target to
 * dmSceneController.Instance.LoadScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class scene_changer : MonoBehaviour
{
    public string change_target;
    public float change_time;

    public void OnClick()
    {
        Debug.Log("test");
        GameObject in_out = GameObject.Find("Canvas");
        Animator change_scene_anim = in_out.GetComponent<Animator>();
        change_scene_anim.SetTrigger("scene_close");
        // Invoke finds Load by its name, so renaming Load would stop the delayed load.
        Invoke("Load", change_time);
        foreach (GameObject gameObject in GameObject.FindGameObjectsWithTag("SpriteStudio"))
        {
            gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            
        }
    }
    public void Load()
    {
        dmSceneController.Instance.LoadScene(change_target);
    }
}
