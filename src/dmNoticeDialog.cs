/*
 * Generic notice dialog built from the NoticeDialogPrefab resource. Create fills the title and
 * body and can register a callback. Pressing close plays the close animation, then raises onClose
 * and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using TMPro;

public class dmNoticeDialog : MonoBehaviour
{
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI BodyText;
	public Button CloseButton;

	[System.Serializable]
	public class OnCloseEvent : UnityEvent {};
	[SerializeField]
	public OnCloseEvent onClose = new OnCloseEvent();

	public static dmNoticeDialog Create(string title, string body, UnityAction call = null, RectTransform parent = null)
	{
		var prefab = Resources.Load<dmNoticeDialog>("NoticeDialogPrefab");

		// Returns null when the resource is missing, so callers have to check the result.
		if(prefab == null) return null;

		if(parent == null)
		{
			parent = GameObject.Find("Canvas").GetComponent<RectTransform>();
		}
		var dlg = GameObject.Instantiate<dmNoticeDialog>(prefab, parent);
		// Turns literal backslash-n sequences in the text into real line breaks.
		dlg.TitleText.text = title.Replace("\\n", "\n");
		dlg.BodyText.text = body.Replace("\\n", "\n");

		if(call != null)
		{
			dlg.onClose.AddListener(call);
		}

		return dlg;
	}

	// Use this for initialization
	void Start ()
	{
		CloseButton.onClick.AddListener(OnClose);
	}

	private void OnClose()
	{
		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			Invoke(nameof(Close), 0.3f);  // animationが完了してから実行
		}
		else
		{
			Close();
		}
	}

	private void Close()
	{
		onClose.Invoke();
		Destroy(gameObject);
	}
}
