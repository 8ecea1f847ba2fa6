/*
 * Short-lived notification window. Setup supplies the text and an auto-close time. The Start
 * coroutine waits for that text, shows it and keeps the window up at least 0.3 s from Start. After
 * the wait it closes the window unless it was already closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class dmInAppPushNotificationWindow : MonoBehaviour
{
	public TextMeshProUGUI MessageText;

	private string message;
	private float wait;
	private bool close;

	// Start is called before the first frame update
	IEnumerator Start()
    {
		var btn = GetComponent<Button>();
		if(btn != null)
		{
			btn.onClick.AddListener(Close);
		}

		var start = Time.time;

		while(message == null) yield return null;

		MessageText.text = message;
		close = false;

		var open = Time.time - start;
		// Example: if the message arrived 0.1 s after Start, this waits another 0.2 s before the
		// auto-close timer begins.
		if(open < 0.3f)
		{
			yield return new WaitForSeconds(0.3f-open);
		}

		if(wait > 0)
		{
			yield return new WaitForSeconds(wait);

			if(!close)
			{
				Close();
			}
		}
	}

	public void Setup(string message, float wait)
	{
		if(message == null)
		{
			Destroy(this.gameObject);
			return;
		}

		this.message = message;
		this.wait = wait;
	}

	public void Close()
	{
		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			Invoke(nameof(ExecDestroy), 0.3f);
		}
		else
		{
			ExecDestroy();
		}

		close = true;
	}

	private void ExecDestroy()
	{
		Destroy(gameObject);
	}
}
