/*
 * Holds references to four tab images and their sprites; OnClick does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class story_tub : MonoBehaviour {

    public Image story_btn;
    public Image event_btn;
    public Image side_btn;
    public Image special_btn;
    public Sprite story_btn_img;
    public Sprite event_btn_img;
    public Sprite side_btn_img;
    public Sprite special_btn_img;
    public void OnClick()
    {

    }

}
