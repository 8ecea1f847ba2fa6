/*
 * On click, gives each of the four tab buttons its assigned sprite and moves this object's parent
 * to the end of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class Library_tabs : MonoBehaviour
{
    public Image Majin_btn;
    public Image Monster_btn;
    public Image Gimmick_btn;
    public Image Master_btn;
    public Sprite Majin_btn_img;
    public Sprite Monster_btn_img;
    public Sprite Gimmick_btn_img;
    public Sprite Master_btn_img;
    
    public void OnClick()
    {
        Majin_btn.sprite = Majin_btn_img;
        Monster_btn.sprite = Monster_btn_img;
        Gimmick_btn.sprite = Gimmick_btn_img;
        Master_btn.sprite = Master_btn_img;
        // The last sibling draws above the others in a UI canvas.
        this.transform.parent.SetAsLastSibling();
    }
}
