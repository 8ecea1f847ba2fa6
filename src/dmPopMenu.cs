/*
 * Button that opens a dmPopMenuWindow under Canvas. It raises onStart before opening and onFinish
 * when the window is disabled, and it shrinks SpriteStudio-tagged objects to zero scale while the
 * menu is up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class dmPopMenu : MonoBehaviour
{
	[SerializeField]
	public dmPopMenuWindow window;

	[System.Serializable]
	public class OnPopupEvent : UnityEvent {};
	[SerializeField]
	public OnPopupEvent onStart = new OnPopupEvent();
	[SerializeField]
	public OnPopupEvent onFinish = new OnPopupEvent();

	// Start is called before the first frame update
	void Start()
    {
		var btn = GetComponent<Button>();
		if(btn != null)
		{
			btn.onClick.AddListener(OnClick);
		}
	}

	void OnClick()
	{
		onStart.Invoke();

		var obj = Instantiate(window, GameObject.Find("Canvas").transform);
		obj.SetOnCall(OnClosePopMenuWindow);

		var objs = GameObject.FindGameObjectsWithTag("SpriteStudio");
		foreach(var o in objs)
		{
			// Zero scale hides these objects; the menu's buttons set them back to scale 1.
			o.transform.localScale = new Vector3(0, 0, 0);
		}
	}

	void OnClosePopMenuWindow()
	{
		onFinish.Invoke();
	}
}
