/*
 * On click, gives the list, request and search tabs their assigned sprites and moves this object's
 * parent above its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class Friend_tabs : MonoBehaviour
{
	public Image List_btn;
	public Image Request_btn;
	public Image Search_btn;
	public Sprite List_btn_img;
	public Sprite Request_btn_img;
	public Sprite Search_btn_img;

	public void OnClick()
	{
		List_btn.sprite = List_btn_img;
		Request_btn.sprite = Request_btn_img;
		Search_btn.sprite = Search_btn_img;
		this.transform.parent.SetAsLastSibling();
	}
}
