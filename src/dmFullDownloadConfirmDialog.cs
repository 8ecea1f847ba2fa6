/*
 * Confirmation dialog for a full download. Apply asks dmSceneController to load the
 * download-setting scene, and both buttons then close the dialog, with an animation when an
 * Animator is present.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class dmFullDownloadConfirmDialog : MonoBehaviour
{
	// ボタン参照
	public Button ApplyButton;
	public Button CancelButton;

	[System.Serializable]
	public class OnCloseEvent : UnityEvent {};
	public OnCloseEvent onClose = new OnCloseEvent();

	// Use this for initialization
	void Start ()
	{
		ApplyButton.onClick.AddListener(OnClickApply);
		CancelButton.onClick.AddListener(OnClickCancel);
	}

	void OnDestroy()
	{
		// This is raised from OnDestroy, so listeners hear of every way the dialog goes away,
		// including the delayed destroy after the animation.
		onClose.Invoke();
	}
	
	public void OnClickApply()
    {
		dmSceneController.Instance.LoadScene(new Title.dmDownloadSetting(Title.dmDownloadSetting.Genre.Scene), null, null);

		Close();
	}

	public void OnClickCancel()
	{
		Close();
	}

	public void Close()
	{
		var animator = GetComponent<Animator>();

		if(animator != null)
		{
			animator.SetTrigger("window_close");
			Destroy(gameObject, 0.4f);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
