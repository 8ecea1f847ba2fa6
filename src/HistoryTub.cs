/*
 * On click, gives the story, event and special tab buttons their assigned sprites and moves this
 * object's parent above its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryTub : MonoBehaviour {

    public Image story_btn;
    public Image event_btn;
    public Image special_btn;
    public Sprite story_btn_img;
    public Sprite event_btn_img;
    public Sprite special_btn_img;

    public void OnClick()
    {        
          story_btn.sprite = story_btn_img;
          event_btn.sprite = event_btn_img;
          special_btn.sprite = special_btn_img;
          this.transform.parent.SetAsLastSibling();
    }

}
