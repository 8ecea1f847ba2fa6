/*
 * Dialog for linking a Twitter account by PIN. The first button asks TwitterComponentHandler for a
 * request token, which opens the authorization page; the second sends the typed PIN. While a
 * request runs, the interactable setter disables the buttons and shows a connecting overlay, and
 * the callbacks restore them. Closing reports the result to the callback given to Setup and then
 * destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class TwitterAuthDialog : MonoBehaviour
{
	public Button GetPinCodeButton;
	public TMP_InputField PinCodeText;
	public Button AuthPinCodeButton;
	public Button CloseButton;
	public Sprite AuthPinCodeOnSprite;
	public Sprite AuthPinCodeOffSprite;
	public GameObject ConnectingPrefab;

	Image authPinCodeImage=null;
	GameObject connectingParts = null;
	TwitterComponentHandler twitterHandler;
	
	System.Action<bool> finishCallback = null;

	/// <summary>
	/// Setting false spawns the overlay under the object named "Canvas", and setting true removes
	/// it. The auth button stays off until a PIN has been requested. Once authed, the getter
	/// reports false, so every click handler ignores input after success.
	/// </summary>
	bool interactable
	{
		set
		{
			if(value)
			{
				if (connectingParts != null)
				{
					GameObject.Destroy(connectingParts);
					connectingParts = null;
				}
			}
			else
			{
				if (connectingParts == null)
				{
					connectingParts = GameObject.Instantiate(ConnectingPrefab,GameObject.Find("Canvas").GetComponent<RectTransform>());
					connectingParts.SetActive(true);
				}
			}

			if (authPinCodeImage != null)
			{
				authPinCodeImage.sprite = (getpincode && value) ? AuthPinCodeOnSprite : AuthPinCodeOffSprite;
			}
			AuthPinCodeButton.interactable=(getpincode && value);
			GetPinCodeButton.interactable = value;
			CloseButton.interactable = value;
		}

		get
		{
			if(authed)
			{
				return false;
			}
			return CloseButton.interactable;
		}
	}

	public void Setup(System.Action<bool> call)
	{
		finishCallback = call;
	}

	void Start()
	{
		GetPinCodeButton.onClick.AddListener(OnClickGetPinCode);
		AuthPinCodeButton.onClick.AddListener(OnClickAuthPinCode);
		CloseButton.onClick.AddListener(OnClickClose);
		// Reuses a handler on this object or adds one, so its coroutines run here and stop when
		// the dialog is destroyed.
		twitterHandler = GetComponent<TwitterComponentHandler>();
		if (twitterHandler == null)
		{
			twitterHandler = gameObject.AddComponent<TwitterComponentHandler>();
		}
		authPinCodeImage = AuthPinCodeButton.GetComponent<Image>();
		getpincode = false; ;
		authed = false;
		interactable = true;
	}

	void Update()
	{
	}

	public void Close()
	{
		if (connectingParts != null)
		{
			GameObject.Destroy(connectingParts);
			connectingParts = null;
		}
		Animator anim = GetComponent<Animator>();
		if (anim != null)
		{
			anim.SetTrigger("window_close");
			// The delay lets the close animation play. Invoke finds CloseExec by name, so renaming
			// that method breaks closing.
			Invoke("CloseExec", 0.3f);
		}
		else
		{
			CloseExec();
		}
	}

	private void CloseExec()
	{
		if (finishCallback != null)
		{
			// Passes false unless a PIN was accepted.
			finishCallback.Invoke(authed);
		}
		Destroy(gameObject);
	}

	private bool getpincode = false;
	private bool authed = false;

	public void OnClickGetPinCode()
	{
		if(!interactable)
		{
			return;
		}

		interactable = false;
		twitterHandler.StartRequestPinCode(OnRequestPinCodeFinish);
	}
	
	public void OnClickAuthPinCode()
	{
		if (!interactable)
		{
			return;
		}

		string pincode = PinCodeText.text;
		// An empty PIN shows a message and leaves the buttons enabled.
		if (pincode.Length == 0)
		{
            dmConfirmDialog leaveDialog = dmConfirmDialog.Create("PinCodeが空欄です。", "閉じる", false, true);
            return;
		}	
		
		interactable = false;
		twitterHandler.StartAuthPinCode(pincode,OnAuthPinCodeFinish);
	}

	public void OnClickClose()
	{
		if ( !interactable )
		{
			return;
		}
		
		Close();
    }

	void OnRequestPinCodeFinish(bool success)
	{
		if(success)
		{
			getpincode = true;
		}
		else
		{
            dmConfirmDialog leaveDialog = dmConfirmDialog.Create("Twitter連携の初期化に失敗しました。時間をおいて再度試してみてください。", "閉じる", false, true);
			
		}

		interactable = true;
	}

	void OnAuthPinCodeFinish(bool success,string userID,string screenName)
	{
		// The overlay is removed, but on success interactable is not reset, so the buttons stay
		// disabled until the confirmation dialog closes this one.
		if (connectingParts != null)
		{
			GameObject.Destroy(connectingParts);
			connectingParts = null;
		}

		if (success)
		{
			authed = true;

            dmConfirmDialog leaveDialog = dmConfirmDialog.Create("Twitter連携が完了しました！", "閉じる", false, true);
            leaveDialog.OnClose.AddListener((bool r) =>
            {
                Close();
            });
		}
		else
		{
            dmConfirmDialog leaveDialog = dmConfirmDialog.Create("Twitter連携に失敗しました。\nPinCodeが正しいかご確認ください。", "閉じる", false, true);
			interactable = true;
		}
	}
}
