/*
 * Handles a category tab click by giving both tab buttons their assigned sprites and moving this
 * object's parent to the end of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoliType_Tab : MonoBehaviour
{
    public Image Majin_btn;
    public Image Monster_btn;
    public Sprite Majin_btn_img;
    public Sprite Monster_btn_img;
    
    public void OnClick()
    {
        Majin_btn.sprite = Majin_btn_img;
        Monster_btn.sprite = Monster_btn_img;
        this.transform.parent.SetAsLastSibling();
    }
}
