/*
 * Shows the terms of service and the privacy policy in a scrollable panel and reports acceptance
 * through a callback. Start hides the MessageBody template and starts LoadText, which reads both
 * texts from Resources into fields and then displays the terms. Each display clones the template
 * under Contents and destroys the previous clone. The tab buttons switch between the two stored
 * texts. The callback registered with SetOnCall runs when the apply button closes the dialog.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Title
{
	public class dmTermOfServiceDialog: MonoBehaviour
	{
		public ScrollRect ScrollRect;
		public RectTransform Contents;
		public TextMeshProUGUI MessageBody;
		public Button TermOfServiceButton;
		public Button PrivacyPolycyButton;
		public Button ApplyButton;
		public Sprite OnSprite;
		public Sprite OffSprite;
		public Sprite NgSprite;
		public Sprite ApplyActiveSprite;
		public Sprite ApplyNegativeSprite;
		public string TermOfServiceTextPath = "termofservice.txt";
		public string PrivacyPolicyTextPath = "privacypolicy.txt";

		/// <summary>
		/// Integer keys the loader uses to pick which field receives loaded text; the Mode enum
		/// drives what is displayed.
		/// </summary>
		private const int TermOfServiceMode = 0;
		private const int PrivacyPolicyMode = 1;

		/// <summary>
		/// Starts as TermOfService, matching the text LoadText shows first, so SetMode ignores a
		/// click on that tab.
		/// </summary>
		private Mode mode = Mode.TermOfService;
		private TextMeshProUGUI message = null;
		private string termOfService = null;
		private string pricacyPolicy = null;
		private Action call = null;

		public void SetOnCall(Action call)
		{
			this.call = call;
		}

		private void Start()
		{
			dmSe.Instance.PlayView();

			MessageBody.gameObject.SetActive(false);
			TermOfServiceButton.onClick.AddListener(OnClickTermOfService);
			PrivacyPolycyButton.onClick.AddListener(OnClickPrivacyPolicy);
			ApplyButton.onClick.AddListener(OnClickApply);
			MessageBody.text = string.Empty;
			Contents.anchoredPosition = Vector2.zero;
			ScrollRect.StopMovement();
			StartCoroutine(LoadText());
		}

		private void Update()
		{

		}

		private void OnClickTermOfService()
		{
			SetMode(Mode.TermOfService);
		}

		private void OnClickPrivacyPolicy()
		{
			SetMode(Mode.PrivacyPolicy);
		}

		/// <summary>
		/// With an Animator, the close animation plays and the callback plus destruction follow 0.4
		/// s later; without one, the object is destroyed first and the callback runs immediately.
		/// </summary>
		private void OnClickApply()
		{
			var animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger("window_close");
				if (call != null)
				{
					Invoke("InvokeCall", 0.4f);
				}
			}
			else
			{
				Destroy(gameObject);

				if (call != null)
				{
					call.Invoke();
				}
			}
		}

		private void InvokeCall()
		{
			call.Invoke();
			Destroy(gameObject);
		}

		private enum Mode
		{
			TermOfService,
			PrivacyPolicy,
		}

		private void SetMode(Mode mode)
		{
			if (this.mode == mode) { return; }

			switch (mode)
			{
			case Mode.PrivacyPolicy:
				this.mode = mode;
				SetText(pricacyPolicy, PrivacyPolycyButton, TermOfServiceButton);
				break;
			case Mode.TermOfService:
				this.mode = mode;
				SetText(termOfService, TermOfServiceButton, PrivacyPolycyButton);
				break;
			}
		}

		/// <summary>
		/// Replaces the shown clone, marks onButton with OnSprite and offButton with OffSprite,
		/// enables all three buttons and scrolls back to the top; any exception is logged instead
		/// of thrown.
		/// </summary>
		private void SetText(string text, Button onButton, Button offButton)
		{
			try
			{
				if (message != null)
				{
					Destroy(message.gameObject);
				}

				message = Instantiate(MessageBody, Contents);
				message.text = text;
				message.gameObject.SetActive(true);
				onButton.GetComponent<Image>().sprite = OnSprite;
				offButton.GetComponent<Image>().sprite = OffSprite;
				ApplyButton.GetComponent<Image>().sprite = ApplyActiveSprite;
				onButton.interactable = true;
				offButton.interactable = true;
				ApplyButton.interactable = true;
				Contents.anchoredPosition = Vector2.zero;
				ScrollRect.StopMovement();
				// Forces a canvas update so the new clone's layout is applied right away.
				Canvas.ForceUpdateCanvases();
			}
			catch (Exception e)
			{
				JsonTool.Log("TERM_OF_SERVICE_EXCEPTION:" + e.Message);
			}
		}

		private IEnumerator LoadText()
		{
			yield return LoadText(TermOfServiceTextPath, TermOfServiceMode);
			yield return LoadText(PrivacyPolicyTextPath, PrivacyPolicyMode);
			yield return new WaitForSeconds(0.2f);
			SetText(termOfService, TermOfServiceButton, PrivacyPolycyButton);
		}

		/// <summary>
		/// Loads Resources path txt/ plus the file name without its extension, so termofservice.txt
		/// becomes txt/termofservice; a missing asset stores a fixed placeholder string instead.
		/// </summary>
		private IEnumerator LoadText(string path, int mode)
		{
			var name = Path.GetFileNameWithoutExtension(path);
			var obj = Resources.Load<TextAsset>("txt/" + name);
			if (obj != null)
			{
				SetText(mode, obj.text);
			}
			else
			{
				SetText(mode, "ダミー文章です。");
			}
			yield break;
		}

		private void SetText(int mode, string text)
		{
			switch (mode)
			{
			case TermOfServiceMode:
				termOfService = text;
				break;
			case PrivacyPolicyMode:
				pricacyPolicy = text;
				break;
			}
		}
	}
}
