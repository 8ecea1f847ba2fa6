/*
 * Drives a confirmation dialog for a summon that spends an item, jewels or nothing. Setup stores
 * the spec and button, looks up the consumed item and how many the player owns, then asks the
 * controller whether the summon can run. If it cannot, Setup opens a matching error, shop or
 * card-limit dialog and returns, leaving this object inactive. Otherwise it activates itself and
 * fills the title, notes, before and after panels and buttons. Callers poll done and ok, then call
 * Close, which may animate before destroying the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Summon
{


	public class dmLobbyPremiumConfirmDialog : MonoBehaviour, dmLobby.ConfirmDialog
	{
		#region プロパティー
		public dmSummonData spec { get { return spec_; } }
		public dmSummonData.ButtonData button { get { return button_; } }
		public dmItemData item { get { return item_; } }
		/// <summary>
		/// Returns 0 when no item is consumed, so the JEWEL comparisons in SetupPinNote and
		/// SetupAfter do not depend on a null item.
		/// </summary>
		public int itemno { get { return item == null ? 0 : item.no; } }
		public int hasnum { get { return hasnum_; } }

		/// <summary>召喚に必要なアイテム数。</summary>
		public int require { get { return button_.item == null ? 0 : button_.item.number; } }
		#endregion
		/// <summary>
		/// Widgets for one side of the comparison. Before gets the current holdings and After gets
		/// the values left after the summon.
		/// </summary>
		[Serializable]
		public struct ConsumeText
		{
			public GameObject JuwelObject;
			public TextMeshProUGUI NameText;
			public TextMeshProUGUI NumberText;
			public TextMeshProUGUI PayJuwelText;
			public TextMeshProUGUI FreeJuwelText;
			/// <summary>表示を行う。</summary>
			/// <param name="item">使用アイテム。無い場合はnull。アイテムが魔封石の場合は無償魔封石。</param>
			/// <param name="prefix">数量の前に付ける文字列。</param>
			public void Setup(dmSummonData spec, dmSummonData.ButtonData button, dmItemData item, int hasnum, int stone, int pay, int free, string prefix)
			{
                
                // The paid and free jewel breakdown is shown when nothing is consumed or when the
                // consumed item is the jewel itself.
                if (item == null || item.no == dmItemDataSet.JEWEL)
				{
					// アイコン部分の表示・非表示
					JuwelObject.SetActive(true);
					// 魔封石として表示
					PayJuwelText.text = pay.ToString();
					FreeJuwelText.text = free.ToString();
				}
				else
				{
					// アイコン部分の表示・非表示
					JuwelObject.SetActive(false);
				}
				// The main label checks pay-only first, then the item count, then the total
				// stones. A pay-only button therefore shows the paid amount even when an item is
				// set.
				if (button.isPayOnly)
				{
					NameText.text = prefix + "有償魔封石：";
					NumberText.text = pay.ToString();
				}
				else if (item != null)
				{
					NameText.text = prefix + item.name + "：";
					NumberText.text = hasnum.ToString();
				}
				else
				{
					NameText.text = prefix + "魔封石：";
					NumberText.text = stone.ToString();
				}
			}
		}
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI PinNotePayJuwel;
		public TextMeshProUGUI PinNoteDayOnce;
		public ConsumeText Before;
		public ConsumeText After;
		public Button ApplyButton;
		public Button CancelButton;
		public dmLobbyPremiumShortageDialog ShortageDialogPrefab;
		public dmCardLimitOverDialog CardLimitOverDialogPrefab; // カード上限オーバーダイアログ


		private dmSummonData spec_;
		private dmSummonData.ButtonData button_;
		private dmItemData item_;
		private int hasnum_;   // item所持数、魔封石選択時は魔封石所持数
		/// <summary>
		/// done_ is set on every way the dialog can end, while ok_ is set to true only by
		/// OnClickOk.
		/// </summary>
		private bool done_ = false;
		private bool ok_ = false;
		public bool done { get { return done_; } }
		public bool ok { get { return ok_; } }

		/// <summary>表示を行う。</summary>
		public void Setup(dmSummonController controller, dmSummonData spec, dmSummonData.ButtonData button)
		{
			// Every field is reset so a reused instance does not keep the previous button's item
			// count or result.
			spec_ = spec;
			button_ = button;
			hasnum_ = 0;
			done_ = false;
			ok_ = false;
			if (button_.item != null)
			{
				// アイテム指定で消費を行う場合
				dmItemSet itemset = null;
				// hasnum_ stays 0 when the player has no entry for this item number.
				item_ = dmItemDataSet.Get().Find(button_.item.no);
				if (dmPlayer.Instance.items.TryGetValue(itemno, out itemset))
					hasnum_ = itemset.number;
			}
			else
			{
				item_ = null;
			}

			dmConfirmDialog dialog = null;
            // カードの上限突破実装により追加
            dmCardLimitOverDialog cardLimitOverDialog = null;
			SummonFailure reason = SummonFailure.None;
			// 召喚が可能かどうかのチェック
			if (!controller.CanSummon(spec, button, out reason))
			{
				// Each failure case returns before gameObject.SetActive(true), so this dialog is
				// never shown. Its only result is done_ = true and ok_ = false, set when the other
				// dialog closes.
				switch (reason)
				{
					case SummonFailure.ItemShortage:
						dmItemData ticket = dmItemDataSet.Get().Find(button.item.no);
						// Falls back to a generic word when the item number is not found in the
						// item data.
						string ticketName = (ticket == null) ? "アイテム" : ticket.name;
						dialog = dmConfirmDialog.Create(ticketName + "が不足しています。", "閉じる", false, true);
						dialog.OnClose.AddListener((bool v) =>
						{
							// ダイアログを閉じた時は召喚をキャンセル
							done_ = true;
							ok_ = false;
						});
						return;
					case SummonFailure.OnlyOnceDay:
						dialog = dmConfirmDialog.Create("本日の1日1回召喚は実行済みです。\\n24時を過ぎると、再び召喚できます。", "閉じる", false, true);
						dialog.OnClose.AddListener((bool v) =>
						{
							// ダイアログを閉じた時は召喚をキャンセル
							done_ = true;
							ok_ = false;
						});
						return;
					case SummonFailure.OnlyOnce:
						dialog = dmConfirmDialog.Create("召喚回数制限を超えているため召喚できません。", "閉じる", false, true);
						dialog.OnClose.AddListener((bool v) =>
						{
							// ダイアログを閉じた時は召喚をキャンセル
							done_ = true;
							ok_ = false;
						});
						return;
					case SummonFailure.PayStoneShortage:
					case SummonFailure.StoneShortage:
						// 失敗したら魔封石購入ダイアログを出して閉じる。
						var shop = Instantiate(ShortageDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
						shop.SetOnFinish(() =>
						{
							// ダイアログを閉じた時は召喚をキャンセル
							done_ = true;
							ok_ = false;
						});
						return;
                    case SummonFailure.CardLimit:
                        // カードの上限突破実装により追加
                        // ダイアログを表示する
                        cardLimitOverDialog = Instantiate(CardLimitOverDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
                        cardLimitOverDialog.Setup(controller.expand);
                        cardLimitOverDialog.onClose.AddListener((bool sceneChange) =>
                        {
                            // ダイアログを閉じた時は召喚をキャンセル
                            done_ = true;
                            ok_ = false;
                        });

                        return;
                    // Failure reasons not listed here still show the normal confirmation.
                    default:
						break;
				}
			}


			// メンバ変数の設定を反映する
			gameObject.SetActive(true);
			SetupTitleText();
			SetupPinNote();
			SetupBefore();
			SetupAfter();
			SetupButtons();
		}
		#region UI制御
		private void SetupTitleText()
		{
			// The cost wording is used only when an item is set. A button without an item is
			// described as a free summon.
			if (item != null)
				TitleText.text = item.name + "を" + require + "個消費して" + button_.number + "回召喚を行います";
			else
				TitleText.text = "無償で" + button_.number + "回召喚を行います";
		}

		private void SetupPinNote()
		{
			// 回数制限の表示・非表示
			PinNoteDayOnce.gameObject.SetActive(button.isNumberLimit);
			if (button.isOnceDay)
			{
				PinNoteDayOnce.text = "本召喚は1日1回限りとなります";
			}
			else if (button.isOnce)
			{
				PinNoteDayOnce.text = "本召喚は1回限りとなります";
			}
			if (button.isPayOnly)
			{
				PinNotePayJuwel.text = "※有償魔封石のみ使用可能です";
				PinNotePayJuwel.gameObject.SetActive(true);
			}
			else if (itemno == dmItemDataSet.JEWEL)
			{
				PinNotePayJuwel.text = "※魔封石は無償分から先に消費されます";
				PinNotePayJuwel.gameObject.SetActive(true);
			}
			else
			{
				PinNotePayJuwel.gameObject.SetActive(false);
			}
		}

		private void SetupBefore()
		{
			dmGamePoint point = dmPlayer.Instance.point;
			Before.Setup(spec, button, item, hasnum, point.stone, point.pay, point.free, "所持");
		}

		private void SetupAfter()
		{
			dmGamePoint point = dmPlayer.Instance.point;
			int st = point.stone;
			int pa = point.pay;
			int fr = point.free;
			// Only paid and free counts change, and stone is passed through unchanged. For jewels,
			// free is spent first and any shortfall comes from paid. Example: free 30, paid 100,
			// require 50 gives fr = -20, so pa becomes 80 and fr becomes 0.
			if (button.isPayOnly)
			{
				// 有償魔封石の消費
				pa -= require;
			}
			else if (itemno == dmItemDataSet.JEWEL)
			{
				// 魔封石の消費
				fr -= require;
				if (fr < 0)
				{
					pa += fr;
					fr = 0;
				}
			}
			// Shows the item count minus require. When no item is set, require is 0 and the count
			// is unchanged.
			After.Setup(spec, button, item, hasnum - require, st, pa, fr, "召喚後");
		}

		private void SetupButtons()
		{
			// Clearing the listeners first stops repeated Setup calls from registering OnClickOk
			// or OnClickCancel more than once.
			ApplyButton.onClick.RemoveAllListeners();
			ApplyButton.onClick.AddListener(OnClickOk);
			CancelButton.onClick.RemoveAllListeners();
			CancelButton.onClick.AddListener(OnClickCancel);
		}

		private void OnClickOk()
		{
			done_ = true;
			ok_ = true;
		}

		private void OnClickCancel()
		{
			done_ = true;
			ok_ = false;
		}
		#endregion






		#region close system
		public void Close(System.Action call)
		{
			// Only an active object with an Animator is animated. Inactive dialogs, such as those
			// left by the failure paths, run the callback and are destroyed at once.
			if (gameObject.activeSelf)
			{
				Animator anim = GetComponent<Animator>();
				if (anim != null)
				{
					StartCoroutine(CloseRoutine(anim, call));
					return;
				}
			}
			if (call != null)
			{
				call();
			}
			Destroy(gameObject);
		}

		private IEnumerator CloseRoutine(Animator anim, System.Action call)
		{
			anim.SetTrigger("window_close");
			// A fixed delay runs before the callback and destruction. The coroutine runs on this
			// object, so it stops if the object is destroyed first.
			yield return new WaitForSeconds(0.5f);
			if (call != null)
			{
				call();
			}
			Destroy(gameObject);
		}
		#endregion
	}
}
