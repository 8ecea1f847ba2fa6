using System.Collections;
using UnityEngine;

namespace Title
{
	/// <summary>
	/// Title screen (00100_title): reads remote config into Config, then waits for the tap. The tap
	/// shows the terms on a first start (no GUID yet), signs up and in through dmPlayer and opens the
	/// download scene (Compact), which loads the specs, checks the resource version and goes on to
	/// the main menu. After the service has closed, the tap opens the refund dialog instead.
	/// </summary>
	public class dmTitleController : MonoBehaviour
	{
		[SerializeField]
		public dmTermOfServiceDialog TermOfServicePrefab;
		[SerializeField]
		public dmRefundDialog RefundPrefab;
		[SerializeField]
		public dmCacheClearConfirmDialog CacheClearPrefab;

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
