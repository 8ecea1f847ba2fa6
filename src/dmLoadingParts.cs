/*
 * Reusable loading overlay that is shown and hidden by activating its GameObject rather than being
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class dmLoadingParts : MonoBehaviour
{
	public void Open()
	{
		// Cancels a hide still pending from Close, so a quick reopen is not switched off 0.3 s
		// later.
		CancelInvoke("Hidden");
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
	}

	public void Close()
	{
		if(!gameObject.activeSelf) return;

		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			Invoke("Hidden", 0.3f);
		}
		else
		{
			Hidden();
		}
	}

	private void Hidden()
	{
		gameObject.SetActive(false);
	}
}
