/*
 * Shows the player's stone total with its paid and free split, and offers a buy button and a
 * cancel button. Cancel plays the close animation, calls the callback given to SetOnFinish, then
 * destroys the dialog. Buy opens a purchase dialog and animates this one closed but keeps it
 * alive; the purchase-finish event later calls the callback and destroys it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shop;

namespace Summon
{


	public class dmLobbyPremiumShortageDialog : MonoBehaviour
	{
		public TextMeshProUGUI StoneText;
		public TextMeshProUGUI DetailText;
		public Button BuyButton;
		public Button CancelButton;
		public dmBuyStoneDialog BuyDialogPrefab;

		/// <summary>
		/// Found on this same GameObject in Start; its purchase-finish event is what ends the
		/// dialog after a purchase.
		/// </summary>
		private dmBuyStoneReciever reciever_;
		private System.Action call_;

		/// <summary>終了時に通知を受ける。</summary>
		public void SetOnFinish(System.Action call)
		{
			call_ = call;
		}

		private void Start()
		{
			reciever_ = GetComponent<dmBuyStoneReciever>();
			StoneText.text = string.Format("所持魔封石：{0}個", dmPlayer.Instance.point.stone);
			DetailText.text = string.Format("(有償分：{0}個・無償分：{1}個)", dmPlayer.Instance.point.pay, dmPlayer.Instance.point.free);
			BuyButton.onClick.AddListener(OnBuyClick);
			CancelButton.onClick.AddListener(OnCancelClick);
			reciever_.onBuyFinishEvent.AddListener(OnBuyFinish);
		}

		#region スタッフ
		private void OnBuyClick()
		{
			// Both buttons stay disabled from here on, so neither can be pressed again while the
			// purchase dialog is open.
			BuyButton.interactable = false;
			CancelButton.interactable = false;
			// The purchase dialog is placed under the RectTransform of the GameObject named
			// Canvas.
			Instantiate(BuyDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
#pragma warning disable 0618
			// false means animate only: no callback and no Destroy, so this object survives to
			// receive OnBuyFinish.
			StartCoroutine(Close(false));
#pragma warning restore 0618
		}

		/// <summary>キャンセル操作を行った時の処理。</summary>
		private void OnCancelClick()
		{
#pragma warning disable 0618
			StartCoroutine(Close(true));
#pragma warning restore 0618
		}



		/// <summary>
		/// Without an Animator the 0.4 second wait is skipped and the callback and Destroy happen
		/// in the same frame.
		/// </summary>
		private IEnumerator Close(bool isCall)
		{
			Animator anim = GetComponent<Animator>();
			if (anim != null)
			{
				anim.SetTrigger("window_close");
				yield return new WaitForSeconds(0.4f);
			}
			if (isCall && call_ != null)
			{
				call_();
			}
			if (isCall)
			{
				Destroy(gameObject);
			}
		}

		private void OnBuyFinish(dmBuyFinishEvent ev)
		{
			if (call_ != null)
			{
				call_();
			}
			Destroy(gameObject);
		}
		#endregion
	}
}
