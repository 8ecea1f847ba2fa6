/*
 * Fills the friend summon window for one summon spec with a foreground image from a preloaded
 * bundle, a notice text, summon buttons and a detail link. Setup stores the lobby and spec, then
 * shows the window and runs the three setup steps. Buttons come either as a single once button or
 * as one-draw and multi-draw buttons. The once button is used when the genre has never run and a
 * free or affordable limited button exists.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Summon
{
	public class dmLobbyFriend : MonoBehaviour
	{
		public Image foregroundImage;
		public GameObject noticeWindow;
		public TextMeshProUGUI noticeText;
		public dmLobbyButton onceButton;
		public dmLobbyButton oneButton;
		public dmLobbyButton tenButton;
		public Button detailButton;

		dmLobby lobby_;
		dmSummonData spec_;
		WebViewWindow prefab_;
		Sprite foregroundSprite;
		/// <summary>
		/// Captures the sprite assigned in the scene on first setup, so a later spec without a
		/// foreground can restore it.
		/// </summary>
		Sprite defaultForegroundSprite;

		public void Setup(dmLobby lobby, dmSummonData spec, WebViewWindow prefab)
		{
			lobby_ = lobby;
			spec_ = spec;
			prefab_ = prefab;

			// The references are stored even when null, in which case the window is left as it was
			// and OnClickDetail sees no spec.
			if (lobby == null || spec == null) {
				return;
			}

			gameObject.SetActive(true);
			SetupForegroundSprite();
			SetupNoticeWindow();
			SetupButtons();
		}

		void SetupNoticeWindow()
		{
			// The explain text takes precedence over the notice; with neither set, the notice
			// window is hidden.
			if (spec.explain != null) {
				noticeText.text = spec.explain;
				noticeWindow.SetActive(true);
			}
			else if (spec.notice != null) {
				noticeText.text = spec.notice;
				noticeWindow.SetActive(true);
			}
			else {
				noticeWindow.SetActive(false);
			}
		}

		void SetupForegroundSprite()
		{
			if (defaultForegroundSprite == null) {
				defaultForegroundSprite = foregroundImage.sprite;
			}
			// Without a foreground of its own, the default is restored only if an earlier spec
			// replaced it; otherwise the image is left as is.
			if (spec.fg == null) {
				if (foregroundSprite != null) {
					foregroundImage.sprite = defaultForegroundSprite;
					foregroundImage.gameObject.SetActive(true);
				}
				return;
			}

			// The bundle was loaded by the lobby's LoadImage; a missing bundle or texture leaves
			// the current image in place.
			AssetBundle bundle = dmBundleManager.Get().GetBundle(spec.fg_prefix, spec.fg_bundle);
			if (bundle != null) {
				Texture2D texture = bundle.LoadAsset<Texture2D>(spec.fg_asset);
				if (texture != null) {
					foregroundSprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), Vector2.zero);
					if (foregroundSprite != null) {
						foregroundImage.sprite = foregroundSprite;
						foregroundImage.gameObject.SetActive(true);
					}
				}
			}
		}

		void SetupButtons()
		{
			// All three buttons start hidden, and the once button and the normal buttons are never
			// shown together.
			onceButton.gameObject.SetActive(false);
			oneButton.gameObject.SetActive(false);
			tenButton.gameObject.SetActive(false);

			dmSummonData.ButtonData onceData = FindOnceButton();
			if (onceData != null) {
				onceButton.Setup(lobby, spec, onceData);
			}
			else {
				SetupNormalButton();
			}
		}

		dmSummonData.ButtonData FindOnceButton()
		{
			if (lobby.GetNumberOfRun(spec.genrecode) > 0) {
				// 回数上限があるやつを引いたことがある
				return null;
			}
			// The first button in spec order that is free, costs zero, or is number-limited with
			// enough items held wins.
			foreach (dmSummonData.ButtonData button in spec.buttons) {
				// 無料で引けるのが最優先
				if (button.item == null) {
					return button;
				}
				if (button.item.number == 0) {
					return button;
				}
				// 召喚制限付きのアイテムで、ぎりぎり引ける数を持っていたら使う
				if (button.isNumberLimit) {
					dmItemSet itemset;
					if (dmPlayer.Instance.items.TryGetValue(button.item.no, out itemset)) {
						if (itemset.number >= button.item.number) {
							return button;
						}
					}
				}
			}
			return null;
		}

		void SetupNormalButton()
		{
			foreach (dmSummonData.ButtonData button in spec.buttons) {
				// 消費アイテムがなかったら使わない
				if (button.item == null) {
					continue;
				}
				// 必要数 0 は使わない
				if (button.item.number == 0) {
					continue;
				}
				// 回数上限付きはつかわない
				if (button.isNumberLimit) {
					continue;
				}
				// Only the first eligible button per slot is used: number 1 goes to oneButton and
				// any other number to tenButton, and a slot already activated by Setup is skipped.
				dmLobbyButton lobbyButton = FindMatchButton(button);
				if (lobbyButton.gameObject.activeInHierarchy) {
					continue;
				}
				lobbyButton.Setup(lobby, spec, button);
			}
		}

		dmLobbyButton FindMatchButton(dmSummonData.ButtonData button)
		{
			if (button.isNumberLimit) {
				return onceButton;
			}
			if (button.number == 1) {
				return oneButton;
			}
			return tenButton;
		}

		void OnClickDetail()
		{
			if (spec != null) {
				// The page address is the configured site URL with the spec's url appended.
				WebViewWindow.Open(prefab_, Config.Get().networkConfig.siteURL + spec.url);
			}
		}

		void Start()
		{
			detailButton.onClick.AddListener(OnClickDetail);
		}

		void OnDisable()
		{
			// Cleared so the detail button does nothing while the window is hidden, until Setup
			// runs again.
			spec_ = null;
			prefab_ = null;
		}

		dmLobby lobby {
			get { return lobby_; }
		}

		dmSummonData spec {
			get { return spec_; }
		}
	}
}
