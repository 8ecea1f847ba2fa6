/*
 * Collects a mail address twice and submits a refund request for the current player's guid,
 * reporting each outcome in a confirm dialog. Start wires the three buttons. RefundRoutine
 * validates the input locally before any request, shows ConnectingParts during the call, and
 * closes the window only for final outcomes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Title
{
	public class dmRefundDialog: MonoBehaviour
	{
		public TextMeshProUGUI Message;
		public TMP_InputField MailAddrField;
		public TMP_InputField ConfirmField;
		public Button ApplyButton;
		public Button CloseButton;
		public Button DetailButton;
		public GameObject ConnectingParts;

		private void Start()
		{
			// Literal backslash-n sequences in the configured message become real line breaks.
			if (Message != null && !string.IsNullOrEmpty(Config.Get().close.refundMessage))
			{
				Message.text = Config.Get().close.refundMessage.Replace("\\n", "\n");
			}
			ApplyButton.onClick.AddListener(OnClickApply);
			CloseButton.onClick.AddListener(OnClickClose);
			DetailButton.onClick.AddListener(OnClickDetail);
		} 

		private void Update()
		{

		}

		/// <summary>
		/// With an Animator, the close trigger plays first and the object is deactivated 0.4 s
		/// later; otherwise it is deactivated at once.
		/// </summary>
		public void Close()
		{
			var animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger("window_close");
				Invoke("ExecClose", 0.4f);
			}
			else
			{
				ExecClose();
			}
		}

		private void ExecClose()
		{
			gameObject.SetActive(false);
		}

		public void OnClickApply()
		{
			StartCoroutine(RefundRoutine(MailAddrField.text, ConfirmField.text));
		}

		public void OnClickClose()
		{
			Close();
		}

		public void OnClickDetail()
		{
			Application.OpenURL(Config.Get().networkConfig.siteURL + "/app/information/2018_close.html");
		}

		private IEnumerator RefundRoutine(string mailaddr, string confirm)
		{
			// Checks run in order and stop at the first failure, so no request is sent for an
			// unplayed device or bad input.
			if (!dmPlayer.Instance.HasGUID)
			{
				dmConfirmDialog.Create("未プレイの端末です。プレイされている端末で実行するか、引き継ぎしてから再度実行してください", "閉じる", false, true);
				yield break;
			}
			if (mailaddr != confirm)
			{
				dmConfirmDialog.Create("異なるメールアドレスが入力されています。同一のメールアドレスを入力してください", "閉じる", false, true);
				yield break;
			}
			// This is only a shape check: there must be an @ that is neither the first nor the
			// last character, so a@b passes while @b, a@ and ab fail.
			if (!mailaddr.Contains("@") || mailaddr.StartsWith("@") || mailaddr.EndsWith("@"))
			{
				dmConfirmDialog.Create("無効なメールアドレスが入力されています。入力内容をご確認ください", "閉じる", false, true);
				yield break;
			}

			ConnectingParts.SetActive(true);
			// Stays Fatal when the request fails and the callback never sets a status.
			Api.Refund.Status status = Api.Refund.Status.Fatal;
			yield return Api.CallApi.Call(new Api.Refund(dmPlayer.Instance.guid, mailaddr), (api, s) => status = api.status);
			ConnectingParts.SetActive(false);

			// Only Success, NoPayedStone and NotFoundUser close the window; SendMailFailure leaves
			// it open so the address can be corrected and sent again.
			bool close = false;
			if (status != Api.Refund.Status.Fatal)
			{
				switch (status)
				{
				case Api.Refund.Status.Success:
					dmConfirmDialog.Create("返金処理に関するメールを送信しました。\n届かない場合は迷惑メールフィルターをご確認の上、再度申し込みをおねがいいたします。", "閉じる", false, true);
					close = true;
					break;
				case Api.Refund.Status.NoPayedStone:
					dmConfirmDialog.Create("有償魔封石はすべて使用済みです。", "閉じる", false, true);
					close = true;
					break;
				case Api.Refund.Status.NotFoundUser:
					dmConfirmDialog.Create("未登録もしくは別端末にて引き継ぎ済みのアカウントです。", "閉じる", false, true);
					close = true;
					break;
				case Api.Refund.Status.SendMailFailure:
					dmConfirmDialog.Create("メールの送信処理に失敗しました。メールアドレスが正しいかご確認の上、再度申し込みをお願いいたします。", "閉じる", false, true);
					break;
				}
			}
			else
			{
				dmConfirmDialog.Create("通信エラーが発生しました。通信環境の良いところで再度申し込みをお願いいたします。", "閉じる", false, true);
			}
			if (close)
			{
				Close();
			}
		}
	}
}
