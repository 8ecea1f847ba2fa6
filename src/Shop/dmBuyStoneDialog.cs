/*
 * Runs the stone shop window. Start shows the player's stone count, sends a start event to every
 * dmBuyStoneReciever, clears the list and fills it from the item-list API. Picking an item starts
 * a store purchase, guarded by interactive_. Success opens a result dialog; a failure or cancel
 * shows a message. The result dialog's Done closes the window, and OnDestroy sends the matching
 * finish event.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	// 宝石購入ダイアログ
	public class dmBuyStoneDialog : MonoBehaviour
	{
		public ScrollRect ScrollView;
		public RectTransform Contents;
		public dmBuyStoneItem ItemPrefab1;
		public dmBuyStoneItem ItemPrefab2;
		public TextMeshProUGUI StoneNumberText;

		public Button TradeButton;
		public Button CloseButton;

		public dmBuyStoneConfirmDialog ConfirmPrefab;
		public dmBuyStoneResultDialog ResultPrefab;

		public WebViewWindow WebViewPrefab;

		public dmLoadingParts LoadingPrefab;

		private RectTransform canvas;
		/// <summary>
		/// False while a purchase is running, so a second tap is ignored. Each purchase callback
		/// sets it back to true, whatever the outcome.
		/// </summary>
		private bool interactive_;
		private bool initialized_;

		private dmBuyStoneItem GetPrefab(Api.Buy.dmBuyItem item)
		{
			// ButtonA items use ItemPrefab1; every other button type uses ItemPrefab2.
			return item.buttonType == Api.Buy.dmBuyItem.ButtonType.ButtonA ? ItemPrefab1 : ItemPrefab2;
		}

		private IEnumerator Start()
		{
			TradeButton.onClick.AddListener(OnClickTrade);

			// 所持宝石数を表示
			StoneNumberText.text = dmPlayer.Instance.point.stone.ToString();

			// Parent for the result dialogs, so they appear on the scene canvas and not inside the
			// scrolling list.
			canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

			interactive_ = true;
			var ev = new dmBuyStartEvent();
			// Each receiver found now gets the start event; OnDestroy later sends the finish event
			// to the receivers present then.
			foreach(var reciever in GameObject.FindObjectsOfType<dmBuyStoneReciever>())
			{
				reciever.onBuyStartEvent.Invoke(ev);
			}

			// クリアしてから取得する
			for(int i = Contents.childCount - 1; i >= 0; --i)
			{
				GameObject.Destroy(Contents.GetChild(i).gameObject);
			}
			// Start waits on this API call; the items are built inside its callback, in the order
			// api.items returns them.
			yield return Api.CallApi.Call(Api.Buy.ItemList.Create(), (api, status) => {
				foreach(var item in api.items)
				{
					// Disabled entries get no button, so they can't be bought.
					if(!item.enable)
					{	// 必要ねーわ
						continue;
					}

					var uIitem = Instantiate(GetPrefab(item), Contents);
					uIitem.Setup(this, item);
				}
			});
		}

		// 商品を選択した
		public void OnClickItem(dmBuyStoneItem item)
		{
			if(!interactive_)
			{
				return;
			}
			interactive_ = false;
			// The purchase outcome arrives later through this callback, which re-enables input
			// first.
			dmStoreManager.Instance.StartPurchase(item.item, (storeId, reason)=>{
				interactive_ = true;
				if(reason == dmStoreManager.FailureReason.Success)
				{	// リザルトを表示する
					var result = Instantiate(ResultPrefab, canvas);
					result.Setup(this, item);
				}
				else if(reason != dmStoreManager.FailureReason.UserCancelled)
				{	// ユーザーキャンセル以外はエラーにする
					// ApiServerError shows no message from this callback; only the other failures
					// log and show the error text with its code.
					if(reason != dmStoreManager.FailureReason.ApiServerError)
					{
						Debug.LogError("PurchaseFailed:" + reason);
						dmConfirmDialog.Create("購入処理に失敗しました。\n通信環境の良いところで再度お試しください。\n(エラーコード：" + reason + ")", true);
					}
				}
				else
				{	// キャンセル
					dmConfirmDialog.Create("購入をキャンセルしました", true);
				}
			});
		}
		/// <summary>
		/// Same outcome handling as OnClickItem but with no interactive_ check, and the error text
		/// appends the reason without the code label.
		/// </summary>
		public void OnClickConfirmApply(dmBuyStoneItem item)
		{
			dmStoreManager.Instance.StartPurchase(item.item, (storeId, reason)=>{
				interactive_ = true;
				if(reason == dmStoreManager.FailureReason.Success)
				{	// リザルトを表示する
					var result = Instantiate(ResultPrefab, canvas);
					result.Setup(this, item);
				}
				else if(reason != dmStoreManager.FailureReason.UserCancelled)
				{	// ユーザーキャンセル以外はエラーにする
					if(reason != dmStoreManager.FailureReason.ApiServerError)
					{
						Debug.LogError("PurchaseFailed:" + reason);
						dmConfirmDialog.Create("購入処理に失敗しました。\n通信環境の良いところで再度お試しください。\n" + reason, true);
					}
				}
				else
				{	// キャンセル
					dmConfirmDialog.Create("購入をキャンセルしました", true);
				}
			});
		}
		public void OnClickConfirmCancel(dmBuyStoneItem item)
		{
			// Cancelling the confirmation only re-enables input; no purchase is started.
			interactive_ = true;
		}


		//リザルトが押されたので抜ける
		public void OnClickResultDone()
		{
			interactive_ = true;
			Close();
		}

		//特定商取引法を見に行く
		public void OnClickTrade()
		{
			// Opens the commercial-transactions page under the configured site URL in an in-app
			// web view.
			WebViewWindow.Open(WebViewPrefab, Config.Get().networkConfig.siteURL + "/app/specifiedcommercialtransactions/");
		}

		private void Close()
		{
			var animator = GetComponent<Animator>();
			if(animator != null)
			{
				animator.SetTrigger("window_close");
				GameObject.Destroy(gameObject, 0.3f);
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}

		private void OnDestroy()
		{
			var ev = new dmBuyFinishEvent();
			// Paired with the start event sent in Start, so receivers see the end of every shop
			// session.
			foreach(var reciever in GameObject.FindObjectsOfType<dmBuyStoneReciever>())
			{
				reciever.onBuyFinishEvent.Invoke(ev);
			}
		}
	}
}
