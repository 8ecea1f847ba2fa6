/*
 * Configures one summon button in a lobby window from its button data. It sets the ok or ng
 * background from dmLobby.CanSummon, the cost or free label, the run limit text, the consumed
 * item's icon and any guarantee popups. When several popups apply, a coroutine cycles them, and
 * OnDisable stops it. A click calls back into the lobby's OnClickButton with the same summon and
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Summon
{
	public class dmLobbyButton : MonoBehaviour
	{
		public TextMeshProUGUI ConsumeText;
		public Image ConsumeIconImage;
		public Sprite ConsumeDefaultIconSprite;
		public Image NumberTextImage;
		public TextMeshProUGUI FreeText;
		public TextMeshProUGUI NumberLimitText;
		public GameObject Popup;
		public GameObject PopupRare5;
		public GameObject PopupRare4;
		public GameObject PopupPayOnly;
		public Sprite OkSprite;
		public Sprite NgSprite;

		/// <summary>
		/// The popup cycling coroutine, kept so OnDisable can stop it.
		/// </summary>
		Coroutine popupRoutine_;

		IEnumerator LoadConsumeIconImage(dmSummonData.ButtonData btnspec)
		{
			// Two item ids use the designer's default icon; any other item loads its icon from a
			// bundle, and the image shows only if that load reports success.
			if (btnspec.item.no == dmItemDataSet.JEWEL) {
				// 召喚石
				ConsumeIconImage.sprite = ConsumeDefaultIconSprite;
				ConsumeIconImage.gameObject.SetActive(true);
			}
			else if (btnspec.item.no == dmItemDataSet.FRIEND_POINT) {
				ConsumeIconImage.sprite = ConsumeDefaultIconSprite;
				ConsumeIconImage.gameObject.SetActive(true);
			}
			else {
				// それ以外
				dmItemData itemspec = dmItemDataSet.Get().Find(btnspec.item.no);
				if (itemspec == null) {
					ConsumeIconImage.gameObject.SetActive(false);
				}
				else {
					yield return dmBundleManager.Get().LoadImage(itemspec.prefix, itemspec.bundle, itemspec.icon, ConsumeIconImage, (bool r, string m) => {
						ConsumeIconImage.gameObject.SetActive(r);
					});
				}
			}
		}

		public void Setup(dmLobby lobby, dmSummonData spec, dmSummonData.ButtonData btnspec)
		{
			gameObject.SetActive(true);

			// 召喚ボタン
			SummonFailure failure;
			if (lobby.CanSummon(spec, btnspec, out failure)) {
				GetComponent<Image>().sprite = OkSprite;
			}
			else {
				GetComponent<Image>().sprite = NgSprite;
			}

			NumberTextImage.sprite = lobby.buttonSpriteTable.GetSprite(spec, btnspec);

			// 必要なアイテム数
			if (btnspec.item != null && btnspec.item.number > 0) {
				ConsumeText.gameObject.SetActive(true);
				ConsumeText.text = "消費：" + btnspec.item.number.ToString();
				FreeText.gameObject.SetActive(false);

				if (btnspec.isNumberLimit) {
					// 回数上限付き
					if (NumberLimitText != null) {
						// When both flags are set, the isOnce text wins because it is assigned
						// last.
						if (btnspec.isOnceDay) {
							NumberLimitText.text = "1日1回";
						}
						if (btnspec.isOnce) {
							NumberLimitText.text = "1回";
						}
					}
				}
				else {
					if (NumberLimitText != null) {
						NumberLimitText.text = string.Empty;
					}
				}
				// The icon loads in a coroutine, so it can appear after Setup has returned.
				StartCoroutine(LoadConsumeIconImage(btnspec));
			}
			else {
				// 消費なし
				ConsumeIconImage.gameObject.SetActive(false);
				ConsumeText.gameObject.SetActive(false);
				FreeText.gameObject.SetActive(true);

				if (btnspec.isNumberLimit) {
					// 回数上限付き
					if (btnspec.isOnceDay) {
						FreeText.text = "1日1回無料";
					}
					// As above, isOnce overrides isOnceDay when both are set.
					if (btnspec.isOnce) {
						FreeText.text = "無料";
					}
				}
				else {
					if (NumberLimitText != null) {
						FreeText.text = "無料";
					}
				}
				if (NumberLimitText != null) {
					NumberLimitText.gameObject.SetActive(false);
				}
			}

			// ポップアップ
			List<GameObject> popups = new List<GameObject>();
			// All popups are hidden first, so a reused button drops the ones shown for its
			// previous data.
			Popup.SetActive(false);
			PopupRare5.SetActive(false);
			PopupRare4.SetActive(false);
			PopupPayOnly.SetActive(false);
			foreach(dmSummonData.Policy policy in btnspec.policy) {
				switch (policy) {
				case dmSummonData.Policy.GuaranteeRare5:
					popups.Add(PopupRare5);
					break;
				case dmSummonData.Policy.GuaranteeRare4:
					popups.Add(PopupRare4);
					break;
				case dmSummonData.Policy.PayOnly:
					popups.Add(PopupPayOnly);
					break;
				}
			}
			// Two or more popups are cycled, a single one stays shown, and with none the popup
			// frame stays hidden.
			if (popups.Count > 1) {
				Popup.SetActive(true);
				popupRoutine_ = StartCoroutine(ChangePopup(popups));
			}
			else if (popups.Count == 1) {
				Popup.SetActive(true);
				popups[0].SetActive(true);
			}

			// ボタン有効化
			Button btn = GetComponent<Button>();
		    // Clearing listeners first keeps repeated Setup calls from stacking click handlers.
		    btn.onClick.RemoveAllListeners();
		    btn.onClick.AddListener(()=> { lobby.OnClickButton(spec, btnspec); });
		}

		/// <summary>
		/// Each popup shows for 5 seconds followed by a 0.5 second gap, so two popups repeat every
		/// 11 seconds, looping until the coroutine is stopped.
		/// </summary>
		IEnumerator ChangePopup(List<GameObject> PopupList)
		{
			while (true) {
				foreach (GameObject popup in PopupList) {
					popup.SetActive(true);
					yield return new WaitForSeconds(5f);
					popup.SetActive(false);
					yield return new WaitForSeconds(0.5f);
				}
			}
		}

		void OnDisable()
		{
			if (popupRoutine_ != null) {
				StopCoroutine(popupRoutine_);
				popupRoutine_ = null;
			}
		}

	}
}
