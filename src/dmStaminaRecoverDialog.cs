/*
 * Stamina recovery dialog. Start shows a connecting overlay, fetches the recovery options from the
 * server and builds one list entry per usable option. Choosing an entry does one of three things:
 * it opens a purchase dialog when fewer than the needed unit are held and the entry uses stones,
 * it runs the tweet flow, or it calls the recovery API directly. On success every
 * dmBuyStoneReciever is notified and a finish dialog appears. Update removes that dialog once it
 * reports done, marks this dialog done and destroys it if autoclose was requested.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using Twity.DataModels.Core;

using Shop;
using Api.My;
using StaminaRecover = Api.My.StaminaRecover;
using Api;

public class dmStaminaRecoverDialog : MonoBehaviour
{
	public GameObject NeedStaminaExplain;
	public TextMeshProUGUI NeedStaminaText;
	public ScrollRect ItemScrollView;
	public RectTransform ItemContent;
	public dmStaminaRecoverItem ItemPrefab;
	public dmStaminaRecoverFinish FinishDialogPrefab;
	public Button CloseButton;

	public dmItemFrameResource frameResource;
	public GameObject ConnectingPrefab;
	public GameObject BuyDialogPrefab;
	public dmStaminaRecoverResources staminaRecoverResource;
	
	public TwitterAuthDialog twitterAuthDialog;
	public dmStaminaRecoverTwitterDialog staminaRecoverTwitterDialog;

	/// <summary>
	/// Entry chosen for tweet recovery. It is kept across the auth and post dialogs and cleared
	/// when that flow ends.
	/// </summary>
	private dmStaminaRecoverItem twitterItem;
	
	// 回復結果ダイアログ
	private dmStaminaRecoverFinish finishDialog;

	// 通信中
	private GameObject connectingParts;

	// 操作可能フラグ
	private bool interactive_;
	// ダイアログAutoClose
	private bool autoclose_;
	// クリア返却用
	private bool done_;

	// スタミナ回復ダイアログ
	public void Setup(dmQuestData quest, bool autoclose)
	{
		// Example: quest stamina 20 with 12 current shows 8 needed; zero or less hides the hint.
		var noenough = quest.stamina - dmPlayer.Instance.stamina.current;
		if(noenough > 0)
		{
			NeedStaminaText.text = noenough.ToString();
			NeedStaminaExplain.SetActive(true);
		}
		else
		{
			NeedStaminaExplain.SetActive(false);
		}

		autoclose_ = autoclose;
	}

	// スタミナ回復ダイアログ
	public void Setup(bool autoclose)
	{
		NeedStaminaExplain.SetActive(false);

		autoclose_ = autoclose;
	}

	/// <summary>
	/// Set when the finish dialog reports done or the close button is pressed. This class destroys
	/// itself only on the first path and only with autoclose, so in every other case removal is
	/// left to code that reads done.
	/// </summary>
	public bool done { get {return done_;} }

    // Start is called before the first frame update
    IEnumerator Start()
    {
		CloseButton.onClick.AddListener(OnClickClose);

		// Blocks item clicks and the close button until the list has loaded.
		interactive_ = false;

		// 通信中
		connectingParts = GameObject.Instantiate<GameObject>(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
		connectingParts.SetActive(true);

		// 回復アイテムの一覧を取ってくる
		var api = new Api.My.StaminaRecover.List();
		yield return CallApi.Call<Api.My.StaminaRecover.List>(api);

		foreach(var item in api.recoverItems)
		{
			// Entries with no uses left are skipped, except those whose genre is the enum's
			// default value.
			if(item.rest == 0 && item.genre != default(StaminaRecover.Item.Genre)) continue;

			var recover = Instantiate(ItemPrefab, ItemContent);

			recover.Setup(item, OnClick, frameResource, staminaRecoverResource);
		}

		// 取得中パーツ削除
		if(connectingParts != null)
		{
			Destroy(connectingParts);
			connectingParts = null;
		}

		interactive_ = true;
	}

	void Update()
	{
		// Polled here because the finish dialog is a separate prefab that only exposes a done
		// flag.
		if(finishDialog != null && finishDialog.done)
		{
			// 別のPrefabで表示しているので削除する
			Destroy(finishDialog.gameObject);
			finishDialog = null;

			done_ = true;

			if(autoclose_)
			{
				Destroy(gameObject);
			}
		}
	}

	private void OnClick(dmStaminaRecoverItem item)
	{
		if(interactive_ == false) return;

		if(item.data.rest == 0) return; // 無い

		// 必要なアイテム数がたりないのにそれがアイテムじゃないならスルー
		if(item.data.number < item.data.unit)
		{
			// アイテム以外で回復だがダメ石が足りない
			if(item.data.isUseStone == false) return;

			// 必要なアイテム数がたりないので石を買わせる
			var buy = Instantiate<GameObject>(BuyDialogPrefab, GameObject.Find("Canvas").transform);

			// SpriteStudioObjを消す
			var objs = GameObject.FindGameObjectsWithTag("SpriteStudio");
			// While the purchase dialog is open, SpriteStudio-tagged objects are hidden by scaling
			// them to zero.
			foreach(var o in objs)
			{
				o.transform.localScale = new Vector3(0, 0, 0);
			}

			return;
		}

		// ツイート回復の場合
		if(item.data.genre == StaminaRecover.Item.Genre.Twitter)
		{
			// Stores the entry and locks input until OnTwitterAuthFinish or OnTwitterPostFinish
			// ends the flow.
			twitterItem = item;
			interactive_ = false;

			if(TwitterComponentHandler.isEnableAccessToken)
			{
				// Accessトークンが使える場合は投稿ダイアログを開く
				CreateTwitterStaminaRecoverDialog();
			}
			else
			{
				// Accessトークンを取りに行くことになるのでPinCodeダイアログを開く
				CreateTwitterAuthPinCodeDialog();
			}
			return;
		}

		interactive_ = false;
		// Input is locked before the coroutine starts, so a second click cannot send a second
		// request.
		StartCoroutine(StaminaRecoverRoutine(item.data));
	}

	private IEnumerator StaminaRecoverRoutineOld(StaminaRecover.Item item)
	{
		// 通信中
		connectingParts = GameObject.Instantiate<GameObject>(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
		connectingParts.SetActive(true);

		interactive_ = false;

		// お使いAPI
		yield return CallApi.Call<UseItem>(new UseItem(item.item, item.unit), (api, status) =>
		{
			if(status != Status.Success)
			{
				return;
			}

			// 買った数だけ石を増やすポップアップ
			var reciever = new dmBuyFinishEvent();
			foreach(var o in FindObjectsOfType<dmBuyStoneReciever>())
			{
				o.onBuyFinishEvent.Invoke(reciever);
			}

			var canvas = GameObject.Find("Canvas");

			// ok
			finishDialog = GameObject.Instantiate<dmStaminaRecoverFinish>(FinishDialogPrefab, canvas.GetComponent<RectTransform>());
			finishDialog.Setup(api);

			// 取得中パーツ削除
			if(connectingParts != null)
			{
				Destroy(connectingParts);
				connectingParts = null;
			}

			return;
		});
	}

	/// <summary>
	/// Shows a connecting overlay, sends StaminaRecover.Exec and handles the outcome in the
	/// callback. On success interactive_ stays false, because Update takes over from the finish
	/// dialog.
	/// </summary>
	private IEnumerator StaminaRecoverRoutine(StaminaRecover.Item item, long? tweet_id = null)
	{
		// 通信中
		connectingParts = GameObject.Instantiate<GameObject>(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
		connectingParts.SetActive(true);

		interactive_ = false;

		// ツイート以外は使用数(=回復量)を渡す
		long count = tweet_id ?? item.unit;

		// 実行
		yield return CallApi.Call<StaminaRecover.Exec>(new StaminaRecover.Exec(item, count), (api, status) =>
		{
			// 取得中パーツ削除
			if(connectingParts != null)
			{
				// The overlay is removed first, so it goes away on failure as well as on success.
				Destroy(connectingParts);
				connectingParts = null;
			}

			if(status != Status.Success)
			{
				// エラーポップアップ
				StaminaRecoverFailedDialog(api.result);
				return;
			}

			// 終了配布実行時の返却値なら
			if(api.result != StaminaRecover.Exec.Result.Success)
			{
				StaminaRecoverFailedDialog(api.result);
				return;
			}

			// 買った数だけ石を増やすポップアップ
			var reciever = new dmBuyFinishEvent();
			// Notifies every dmBuyStoneReciever, such as the header, so the stone counts on screen
			// refresh.
			foreach(var o in FindObjectsOfType<dmBuyStoneReciever>())
			{
				o.onBuyFinishEvent.Invoke(reciever);
			}

			var canvas = GameObject.Find("Canvas");

			// ok
			finishDialog = GameObject.Instantiate<dmStaminaRecoverFinish>(FinishDialogPrefab, canvas.GetComponent<RectTransform>());
			finishDialog.Setup(api);

			return;
		});
	}

	private void StaminaRecoverFailedDialog(StaminaRecover.Exec.Result result)
	{
		// This generic message is kept for results not listed below.
		var message = "通信エラーが発生しました。再発するようでしたらサポートまでご連絡ください。";

		switch(result)
		{
		case StaminaRecover.Exec.Result.End:
			message = "回復権がありませんでした。";
			break;

		case StaminaRecover.Exec.Result.NotFound:
			message = "キャンペーンは終了しました。";
			break;

		case StaminaRecover.Exec.Result.Error:
			message = "エラーが発生しました。再発するようでしたらサポートまでご連絡ください。";
			break;

		default:
			break;
		}

		// After a failure the list is enabled again so the player can try another entry.
		interactive_ = true;

		// 結果ダイアログ
		dmConfirmDialog.Create(
			"スタミナ回復に失敗しました。\n" + message,
			"閉じる", false, true);
	}

	void CreateTwitterAuthPinCodeDialog()
	{
		var dlg = Instantiate(twitterAuthDialog, GameObject.Find("Canvas").GetComponent<RectTransform>());

		dlg.Setup(OnTwitterAuthFinish);
	}

	void OnTwitterAuthFinish(bool success)
	{
		if(success)
		{
			CreateTwitterStaminaRecoverDialog();
		}
		else
		{
			twitterItem = null;
			interactive_ = true;
		}
	}

	void CreateTwitterStaminaRecoverDialog()
	{
		var dlg = Instantiate(staminaRecoverTwitterDialog, GameObject.Find("Canvas").GetComponent<RectTransform>());

		dlg.Setup(OnTwitterPostFinish);
	}

	void OnTwitterPostFinish(bool result, Tweet twit)
	{
		if(result && twitterItem != null)
		{
			// The tweet id becomes the request count, and the used entry is removed from the list.
			StartCoroutine(StaminaRecoverRoutine(twitterItem.data, twit.id));

			Destroy(twitterItem.gameObject);
			twitterItem = null;
		}
		else
		{
			twitterItem = null;
			interactive_ = true;
		}
	}

	private void OnClickClose()
	{
		if(interactive_ == false) return;

		// Only flags completion; closing is left to whoever reads done.
		done_ = true;
	}
}
