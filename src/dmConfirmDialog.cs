/*
 * Confirmation dialog built from the Resources prefab ConfirmDialog. The public Create overloads
 * pick a ButtonType, and the private one stores the settings. Initialize applies those settings on
 * the first Update, so texts appear one frame after creation. A press reports its bool through
 * OnClose, sets closed for callers that poll it, and closes the dialog unless autoclose is off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
public class dmConfirmDialog : MonoBehaviour
{
	public enum ButtonType
	{
		Ok,
		OkCancel,
		YesNo,
		YesNoCancel,
		NoButton,
	}
	public class OnCloseEvent : UnityEvent<bool>
	{
	}

	public TextMeshProUGUI	Message;
	public Button	OkButton;
	public Button	YesButton;
	public Button	NoButton;
	public Button	CancelButton;
	public OnCloseEvent	OnClose = new OnCloseEvent();

	private ButtonType	buttonType_;
	private string		yesMessage_;
	private string		noMessage_;
	private string		message_;
	private bool		initialized_;
	private bool		autoclose_;
	private bool		closed_;

	private Animator	anim_;

	public static dmConfirmDialog Create(string message, string yesMessage, string noMessage, bool useCancel = false, bool autoclose = true, RectTransform parent = null)
	{
		// useCancel switches YesNo to YesNoCancel; the same flag picks OkCancel over Ok below.
		return Create(useCancel ? ButtonType.YesNoCancel : ButtonType.YesNo, message, yesMessage, noMessage, autoclose, parent);
	}
	public static dmConfirmDialog Create(string message, string okMessage, bool useCancel = false, bool autoclose = true, RectTransform parent = null)
	{
		// The Ok label is passed in the yesMessage slot, which Initialize writes to OkButton.
		return Create(useCancel ? ButtonType.OkCancel : ButtonType.Ok, message, okMessage, null, autoclose, parent);
	}
	public static dmConfirmDialog Create(string message, bool autoclose = true, RectTransform parent = null)
	{
		return Create(ButtonType.NoButton, message, null, null, autoclose, parent);
	}
    private static dmConfirmDialog Create(ButtonType buttonType, string message, string yesMessage, string noMessage, bool autoclose, RectTransform parent = null)
	{
		// Without a parent, the dialog is attached to the object named Canvas.
		if(parent == null){
			parent = GameObject.Find("Canvas").GetComponent<RectTransform>();
		}

		GameObject	prefab = Resources.Load<GameObject>("ConfirmDialog");

		GameObject	obj = GameObject.Instantiate<GameObject>(prefab, parent);
		dmConfirmDialog	dialog = obj.GetComponent<dmConfirmDialog>();
		dialog.buttonType_ = buttonType;
		dialog.yesMessage_ = yesMessage;
		dialog.noMessage_ = noMessage;
		dialog.message_ = message;
        dialog.autoclose_ = autoclose;
		return dialog;
	}
	public bool closed {
		get { return closed_; }
	}
	
	private void Update()
	{
		if(!initialized_){
			Initialize();
		}
	}

	private void Initialize()
	{
		// A null or empty message falls back to a generic error text. The two characters backslash
		// and n in the message then become a line break, so that text shows on two lines.
		if(string.IsNullOrEmpty(message_)){
			message_ = "エラーが発生しました。";
		}
		Message.text = message_.Replace("\\n", "\n");

		switch(buttonType_){
		case ButtonType.Ok:
			OkButton.GetComponentInChildren<TextMeshProUGUI>().text = yesMessage_;
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
			CancelButton.gameObject.SetActive(false);
			break;
		// OkCancel hides Yes and No but leaves CancelButton as it is in the prefab.
		case ButtonType.OkCancel:
			OkButton.GetComponentInChildren<TextMeshProUGUI>().text = yesMessage_;
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
			break;
		case ButtonType.YesNo:
			OkButton.gameObject.SetActive(false);
			YesButton.GetComponentInChildren<TextMeshProUGUI>().text = yesMessage_;
			NoButton.GetComponentInChildren<TextMeshProUGUI>().text = noMessage_;
			CancelButton.gameObject.SetActive(false);
			break;
		case ButtonType.YesNoCancel:
			OkButton.gameObject.SetActive(false);
			YesButton.GetComponentInChildren<TextMeshProUGUI>().text = yesMessage_;
			NoButton.GetComponentInChildren<TextMeshProUGUI>().text = noMessage_;
			break;
		// NoButton does not touch CancelButton. With no buttons, OnBackgroundClick is the path
		// that reports a result.
		case ButtonType.NoButton:
			OkButton.gameObject.SetActive(false);
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
			break;
		}
		initialized_ = true;
	}

	public void OnClick(bool r)
	{
		closed_ = true;
		OnClose.Invoke(r);
		// With autoclose off, the dialog stays open after OnClose and the caller has to call
		// Close.
		if(autoclose_){
			Close();
		}
	}

	public void Close()
	{
		Animator	anim = GetComponent<Animator>();
		if(anim != null){
			anim.SetTrigger("window_close");
			// ExecClose waits 0.3 s so the close animation can play.
			Invoke("ExecClose", 0.3f);
		}else{
			ExecClose();
		}
	}

	public void ExecClose()
	{
		Destroy(gameObject);
	}

	/*
	 * ボタン押下なしで画面外クリックされた場合呼ばれる.
	 */
	public void OnBackgroundClick()
	{
		// Background clicks count only when there are no buttons, and they report false.
		if(buttonType_ != ButtonType.NoButton)	return;

		OnClick(false);
	}
}
