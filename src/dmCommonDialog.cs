/*
 * Generic message dialog. Create instantiates the prefab under the object named Canvas and fills
 * it through Setup. The close button plays a tap sound and, when an Animator exists, triggers the
 * close animation; 0.4 s later it calls the callback and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class dmCommonDialog : MonoBehaviour
{
	public TextMeshProUGUI	TitleText;
	public TextMeshProUGUI	MessageText;
	public Button			CloseButton;
	public Image			BgImage;

	public enum BgMode
	{
		Transparent,
		HalfBlack,
		HalfWhite,
		Black,
		White,
	}

	private System.Action	call_;

	public static dmCommonDialog Create(dmCommonDialog prefab, System.Action call, string message, BgMode bgmode = BgMode.Transparent, string title = null, string button = null)
	{
		var canvas = GameObject.Find("Canvas");
		var dialog = Instantiate(prefab, canvas.GetComponent<RectTransform>());
		// Setup runs right after instantiation, before Start adds the click listener, so the texts
		// are set before the first frame.
		dialog.Setup(title, message, button, bgmode, call);
		return dialog;
	}

	private void Start()
	{
		CloseButton.onClick.AddListener(OnClick);
	}

	void Setup(string title, string message, string button, BgMode bgmode, System.Action call)
	{
		// A null message or title clears that text, while a null button label leaves the prefab's
		// label unchanged.
		if(message != null){
			MessageText.text = message;
		}else{
			MessageText.text = string.Empty;
		}
		if(title != null){
			TitleText.text = title;
		}else{
			TitleText.text = string.Empty;
		}
		if(button != null){
			TextMeshProUGUI tmpro = CloseButton.GetComponentInChildren<TextMeshProUGUI>();
			if(tmpro != null)	tmpro.text = button;
		}
		switch(bgmode){
		case BgMode.Transparent:
			BgImage.color = new Color(0, 0, 0, 0.01f);
			break;
		case BgMode.HalfWhite:
			BgImage.color = new Color(1, 1, 1, 0.5f);
			break;
		case BgMode.White:
			BgImage.color = new Color(1, 1, 1, 1);
			break;
		case BgMode.HalfBlack:
			BgImage.color = new Color(0, 0, 0, 0.5f);
			break;
		case BgMode.Black:
			BgImage.color = new Color(0, 0, 0, 1);
			break;
		}
		call_ = call;
	}

	void OnClick()
	{
		dmSe.Instance.PlayTap1();
		Animator	anim = GetComponent<Animator>();
		if(anim != null){
			anim.SetTrigger("window_close");
			Invoke("Close", 0.4f);
		}else{
			Close();
		}
	}

	void Close()
	{
		// The callback runs before Destroy is requested.
		if(call_ != null){
			call_();
		}
		Destroy(gameObject);
	}
}
