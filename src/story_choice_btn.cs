/*
 * On click, gives every Image tagged story_choice_btn the btn_off_img sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class story_choice_btn : MonoBehaviour {

    public Sprite btn_off_img;

    public void OnClick()
    {
        GameObject[] game_objs = GameObject.FindGameObjectsWithTag("story_choice_btn");
        foreach (GameObject game_obj in game_objs)
        {
            Image image = game_obj.GetComponent<Image>();
            // Each Image gets its own cloned copy of the sprite.
            image.sprite = Instantiate(btn_off_img);
        }
    }
}
