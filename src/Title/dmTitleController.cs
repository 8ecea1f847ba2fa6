using System.Collections;
using UnityEngine;

namespace Title
{
	/// <summary>
	/// Title screen (00100_title): reads remote config into Config, then waits for the tap. The tap
	/// shows the terms on a first start (no GUID yet), signs up and in through dmPlayer and opens the
	/// download scene (Compact), which loads the specs, checks the resource version and goes on to
	/// the main menu. After the service has closed, the tap opens the refund dialog instead. The transfer
	/// button sends the address and code to Succeed; its done dialog's start button goes on as the tap does.
	/// </summary>
	public class dmTitleController : MonoBehaviour
	{
		[SerializeField]
		public dmTermOfServiceDialog TermOfServicePrefab;
		[SerializeField]
		public dmRefundDialog RefundPrefab;
		[SerializeField]
		public dmCacheClearConfirmDialog CacheClearPrefab;
		[SerializeField]
		public dmSucceedDoneDialog SucceedDonePrefab;
		//! 引き継ぎ: メールアドレスとコード
		[SerializeField]
		public TMPro.TMP_InputField MailAddrField;
		[SerializeField]
		public TMPro.TMP_InputField CodeField;

		//! MessagePack の登録は一度だけ (テーブルを読む前, dmPlayer.RunDummyLoad と同じ組)
		private static bool resolverRegistered_ = false;
		//! タップを受け付けるか
		private bool ready_ = false;

		private IEnumerator Start()
		{
			dmBGM.Get();
			dmSe.Get();
			dmSendErrorLog.Get();
			if (!resolverRegistered_)
			{
				MessagePack.Resolvers.CompositeResolver.RegisterAndSetAsDefault(
					MessagePack.Resolvers.GeneratedResolver.Instance,
					MessagePack.Unity.UnityResolver.Instance,
					MessagePack.Resolvers.StandardResolver.Instance);
				resolverRegistered_ = true;
			}

			// Back from an error (Fatal, ResourceUpdate, ...): sign in again for the current
			// resource version.
			var setting = dmSceneController.Instance.sceneSettting as dmTitleSetting;
			if (setting != null && setting.status != Api.Status.Success)
			{
				dmPlayer.Instance.SetSession(null);
			}
			dmPlayer.Instance.error = dmPlayer.Error.None;

			// リモートコンフィグ → Config
			if (dmFirebaseRemoteConfigUtility.Initialize())
			{
				yield return dmFirebaseRemoteConfigUtility.Fetch();
				Config.Get().ParseRemoteConfig();
			}
			ready_ = true;
		}

		//! 画面タップ
		public void OnClickStart()
		{
			if (!ready_) { return; }
			ready_ = false;
			StartCoroutine(StartRoutine());
		}

		//! キャッシュクリアボタン
		public void OnClickCacheClear()
		{
			if (!ready_) { return; }
			dmCacheClearConfirmDialog.Create(CacheClearPrefab, CanvasRect(), (yes) =>
			{
				if (yes) { StartCoroutine(ClearCacheRoutine()); }
			});
		}

		//! 引き継ぎボタン
		public void OnClickSucceed()
		{
			if (!ready_) { return; }
			ready_ = false;
			StartCoroutine(SucceedRoutine(MailAddrField.text, CodeField.text));
		}

		private IEnumerator SucceedRoutine(string mailaddr, string code)
		{
			if (string.IsNullOrEmpty(mailaddr) || string.IsNullOrEmpty(code))
			{
				dmConfirmDialog.Create("メールアドレスと引き継ぎコードを入力してください", "閉じる", false, true);
				ready_ = true;
				yield break;
			}
			var api = new Api.Auth.Succeed(mailaddr, code);
			yield return Api.CallApi.Call(api, (a, s) =>
			{
				// 失敗はサーバのメッセージを表示
				if (a.status != Api.Status.Success) { dmConfirmDialog.Create(a.message, "閉じる", false, true); }
			});
			// 通信エラーは CallApi が表示済み; 次のタップでやり直す
			dmPlayer.Instance.error = dmPlayer.Error.None;
			ready_ = true;
			if (api.status == Api.Status.Success)
			{
				var done = Instantiate(SucceedDonePrefab, CanvasRect());
				done.GameStartButton.onClick.AddListener(OnClickStart);
			}
		}

		private IEnumerator StartRoutine()
		{
			// サービス終了後は返金申請のみ
			if (Config.Get().close.status != null)
			{
				var refund = Instantiate(RefundPrefab, CanvasRect());
				while (refund != null && refund.gameObject.activeSelf) { yield return null; }
				if (refund != null) { Destroy(refund.gameObject); }
				ready_ = true;
				yield break;
			}

			// 初回起動: 利用規約に同意してから GUID を作ってサインアップ
			if (!dmPlayer.Instance.HasGUID)
			{
				bool agreed = false;
				var terms = Instantiate(TermOfServicePrefab, CanvasRect());
				terms.SetOnCall(() => agreed = true);
				while (!agreed) { yield return null; }
			}

			yield return dmPlayer.Instance.Signin();
			if (dmPlayer.Instance.session == null || dmPlayer.Instance.error != dmPlayer.Error.None)
			{
				// CallApi has shown the error; the next tap tries again.
				dmPlayer.Instance.error = dmPlayer.Error.None;
				ready_ = true;
				yield break;
			}

			dmSceneController.Instance.LoadScene(new dmDownloadSetting(dmDownloadSetting.Genre.Compact));
		}

		private IEnumerator ClearCacheRoutine()
		{
			ready_ = false;
			yield return dmPlayer.Instance.ClearSpec();
			dmPlayer.Instance.loadspec = false;
			ready_ = true;
		}

		private RectTransform CanvasRect()
		{
			return GameObject.Find("Canvas").GetComponent<RectTransform>();
		}
	}
}
