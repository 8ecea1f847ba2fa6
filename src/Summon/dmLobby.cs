/*
 * Drives the summon lobby screen. It requests the summon list from the server and preloads every
 * asset bundle the list refers to. Then it builds one selection icon per summon and shows the
 * premium or friend window for the chosen one. Button presses go through CanSummon for
 * affordability and run limits, then through a confirm dialog coroutine that loads the summon
 * animation scene on approval. Once a summon is confirmed, the done_ flag makes later clicks and
 * window refreshes do nothing, while buy, option and popup menu callbacks hide the premium model
 * and restore it afterwards.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Summon
{
	public class dmLobby : MonoBehaviour, dmSummonController
	{
		/// <summary>
		/// Designer-assigned sprites for the number label on summon buttons, chosen by genre and by
		/// whether the button draws one or more.
		/// </summary>
		[System.Serializable]
		public struct ButtonSpriteTable
		{
			public Sprite FriendOnceSprite;
			public Sprite FriendTenSprite;
			public Sprite PremiumOnceSprite;
			public Sprite PremiumTenSprite;

			/// <summary>
			/// A button with number 1 gets the once sprite and any other number gets the ten
			/// sprite, so a 5-draw premium button shows PremiumTenSprite; genres other than Premium
			/// and Friend get null.
			/// </summary>
			public Sprite GetSprite(dmSummonData spec, dmSummonData.ButtonData button)
			{
				switch (spec.genre) {
				case dmSummonData.Genre.Premium:
					return (button.number == 1) ? PremiumOnceSprite : PremiumTenSprite;
				case dmSummonData.Genre.Friend:
					return (button.number == 1) ? FriendOnceSprite : FriendTenSprite;
				}
				return null;
			}
		}

		public TextMeshProUGUI StoneText;
		public TextMeshProUGUI FriendPointText;
		public dmLobbyPremium premiumWindow;
		public dmLobbyFriend friendWindow;
		public Image bgImage;
		public Sprite defaultBgSprite;
		public RectTransform selectionObject;
		public dmLobbySelectIcon premiumSelectIconPrefab;
		public dmLobbySelectIcon friendSelectIconPrefab;
		public List<GameObject> defaultSpriteStudioEffectList;
		public ButtonSpriteTable buttonSpriteTable;
		public dmLobbyPremiumConfirmDialog PremiumConfirmDialog;
		public dmLobbyFriendConfirmDialog FriendConfirmDialog;
		public WebViewWindow webviewWindow;
		public GameObject loading;
		public window_open BuyStoneWindow;

		/// <summary>
		/// Selection icons keyed by summon no, filled once in Initialize and walked by UpdateWindow
		/// to mark which one is selected.
		/// </summary>
		Dictionary<int, dmLobbySelectIcon> selections_ = new Dictionary<int, dmLobbySelectIcon>();
		dmSummonData		  currSpec_;
		Api.Summon.List 	  api_;
		RectTransform		  canvas_;
		/// <summary>
		/// Set while a buy or option dialog has hidden the premium model, so that a finish callback
		/// knows to show it again.
		/// </summary>
		bool				  hiddenModelByBuyDialog;
		/// <summary>
		/// Set while the popup menu has hidden the premium model; OnPopupFinish only re-shows the
		/// model when this is set.
		/// </summary>
		bool				  hiddenModelByPopupMenu;
		/// <summary>
		/// Becomes true once a confirm dialog is approved; from then on icon and button clicks and
		/// window refreshes are ignored while the scene changes.
		/// </summary>
		bool				  done_;

		public int GetNumberOfRun(string genrecode)
		{
			return api.GetNumberOfRun(genrecode);
		}

		public dmPlayerExpandData expand {
			get { return api.expand; }
		}

		// 画面初期化
		void Start()
		{
			// Touching both singletons first makes sure the BGM and sound players exist before
			// Initialize calls dmBGM.Instance.
			dmBGM.Get();
			dmSe.Get();

			canvas_ = GameObject.Find("Canvas").GetComponent<RectTransform>();
			// The icon prefabs sit in the scene as templates; hiding them leaves only the clones
			// made in Initialize visible.
			premiumSelectIconPrefab.gameObject.SetActive(false);
			friendSelectIconPrefab.gameObject.SetActive(false);

			loading.SetActive(true);

			// The summon data set loads as a separate coroutine that is not awaited here, so the
			// API call below runs alongside it.
			StartCoroutine(dmSummonDataSet.Get().Load());

			// The loading indicator stays up until the list has returned and every bundle it needs
			// has loaded, after which Initialize builds the screen.
			Api.CallApi.Call<Api.Summon.List>(
				this,
				new Api.Summon.List(),
				(Api.Summon.List api, Api.Status status) => {
					StartCoroutine(LoadImage(api, (Api.Summon.List a) => {
						Initialize(a);
					}));
				}
			);

			// The popup menu is optional in the scene; when present, its open and close events
			// hide and restore the premium model.
			dmPopMenu popmenu = FindObjectOfType<dmPopMenu>();
			if (popmenu != null) {
				popmenu.onStart.AddListener(OnPopupStart);
				popmenu.onFinish.AddListener(OnPopupFinish);
			}
		}

		void OnDisable()
		{

		}

		/// <summary>
		/// Runs the same chain as Start in strict sequence, each step waiting for the one before,
		/// then initializes with the result.
		/// </summary>
		IEnumerator DummyLoad()
		{
			Api.Summon.List api = new Api.Summon.List();
			yield return dmPlayer.Instance.RunDummyLoad(null);
			yield return dmSummonDataSet.Get().Load();
			yield return Api.CallApi.Call<Api.Summon.List>(api, null, null);
			yield return LoadImage(api, null);
			Initialize(api);
		}

		/// <summary>
		/// Loads every bundle the list needs before the callback fires, one after another per
		/// summon, so the later synchronous GetBundle calls in GetSelectionSprite, SetupBgSprite
		/// and the windows find them loaded.
		/// </summary>
		IEnumerator LoadImage(Api.Summon.List api, System.Action<Api.Summon.List> call)
		{
			yield return dmBundleManager.Get().LoadCommon();
			foreach (dmSummonData spec in api.summons) {
				// アイコン
				if (spec.icon != null) {
					yield return dmBundleManager.Get().LoadBundle(string.Empty, spec.icon_bundle);
				}

				// 前画像
				if (spec.fg != null) {
					yield return dmBundleManager.Get().LoadBundle(spec.fg_prefix, spec.fg_bundle);
				}

				// 背景画像
				if (spec.bg != null) {
					yield return dmBundleManager.Get().LoadBundle(spec.bg_prefix, spec.bg_bundle);
				}

				// 限定キャラ
				foreach (int elemno in spec.pickups) {
					yield return LoadCharaImage(elemno);
				}

				// プレミアム召喚のレア５保証
				// 限定キャラがいないとき
				if (spec.genre == dmSummonData.Genre.Premium && spec.pickups.Count == 0) {
					if (spec.guaranteeRare5 != null && spec.guaranteeRare5.Count > 0) {
						// レア５保証が設定されているとき
						foreach (dmSummonData.GroupData group in spec.guaranteeRare5) {
							foreach(int elemno in group.charas) {
								yield return LoadCharaImage(elemno);
							}
						}
					}
					else {
						// 全員レア5
						foreach (dmSummonData.GroupData group in spec.summons) {
							foreach(int elemno in group.charas) {
								dmElementData ecode = dmElementDataSet.Get().Find(elemno);
								// Rarity above 4 selects the rare 5 characters; for a group with
								// rarities 3, 4 and 5 only the last is loaded, and ids missing
								// from the element table are skipped.
								if (ecode != null && ecode.rarity > 4) {
									yield return LoadCharaImage(elemno);
								}
							}
						}
					}
				}
			}
			// The callback is optional; DummyLoad passes null and calls Initialize itself.
			if (call != null) {
				call(api);
			}
		}

		/// <summary>
		/// Loads the character's graphic bundle and then its model; an id not found in the element
		/// table loads nothing.
		/// </summary>
		IEnumerator LoadCharaImage(int elemno)
		{
			dmElementData spec = dmElementDataSet.Get().Find(elemno);
			if (spec != null) {
				yield return dmBundleManager.Get().LoadBundle("chara/", spec.graphic_bundle_path("Nor", 0));
				yield return dmBundleManager.Get().LoadCharaModel(spec, 0);
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void Initialize(Api.Summon.List api)
		{
			// Runs only after LoadImage finishes, so the icon and background bundles read below
			// are already loaded.
			dmBGM.Instance.Play(dmBGM.Menu);
			loading.SetActive(false);

			// The list is kept so that the api property, run counts and expand data used by the
			// windows and dialogs read from it.
			api_ = api;

			StoneText.text = dmPlayer.Instance.point.stone.ToString();
			// The "#,0" format groups thousands, so 12345 friend points show as 12,345 with the
			// culture's separator, while stones show ungrouped.
			FriendPointText.text = dmPlayer.Instance.point.friend.ToString("#,0");

			foreach (dmSummonData spec in api.summons) {
				dmLobbySelectIcon prefab = null;
				switch (spec.genre) {
				case dmSummonData.Genre.Premium:
					prefab = premiumSelectIconPrefab;
					break;
				case dmSummonData.Genre.Friend:
					prefab = friendSelectIconPrefab;
					break;
				}
				dmLobbySelectIcon icon = Instantiate<dmLobbySelectIcon>(prefab, selectionObject);
				icon.Setup(this, spec, GetSelectionSprite(spec), spec.top);
				icon.gameObject.SetActive(true);
				// Summon numbers must be unique, since a repeated no makes Dictionary.Add throw an
				// ArgumentException.
				selections_.Add(spec.no, icon);
			}

			// The scene setting's topNo wins. Without it the last summon flagged top is chosen, or
			// the first summon if none is flagged; for flags false, true, true the third is
			// picked.
			dmSummonData top = GetTopSummonData();
			if (top == null) {
				foreach (dmSummonData spec in api.summons) {
					if (top == null) {
						top = spec;
					}
					else if (spec.top) {
						top = spec;
					}
				}
			}
			// An empty summon list leaves no window shown.
			if (top != null) {
				UpdateWindow(top);
			}
		}

		/// <summary>
		/// Returns null when the current scene setting is not a dmLobbySetting or no summon has its
		/// topNo.
		/// </summary>
		dmSummonData GetTopSummonData()
		{
			dmLobbySetting setting = dmSceneController.Instance.sceneSettting as dmLobbySetting;
			if (setting == null) {
				return null;
			}
			foreach (dmSummonData spec in api.summons) {
				if (spec.no == setting.topNo) {
					return spec;
				}
			}
			return null;
		}

		void UpdateWindow(dmSummonData spec)
		{
			// Remembered so the buy and option finish callbacks can rebuild the same window with
			// fresh counts.
			currSpec_ = spec;

			// ウィンドウの非表示
			premiumWindow.gameObject.SetActive(false);
			friendWindow.gameObject.SetActive(false);
			// Only the icon whose key matches the spec's no is marked selected; all others are
			// cleared.
			foreach (KeyValuePair<int, dmLobbySelectIcon> icon in selections_) {
				icon.Value.UpdateSelection(icon.Key == spec.no);
			}

			// ウィンドウの更新
			switch (spec.genre) {
			// Both windows were hidden above, so only the window for this genre is set up again.
			case dmSummonData.Genre.Premium:
				premiumWindow.Setup(this, spec, webviewWindow);
				break;
			case dmSummonData.Genre.Friend:
				friendWindow.Setup(this, spec, webviewWindow);
				break;
			}

			// 背景
			SetupBgSprite(spec);
		}

		/// <summary>
		/// Builds the icon sprite from the already loaded icon bundle. Returns null when the spec
		/// has no icon, the bundle is not loaded or the texture is missing.
		/// </summary>
		Sprite GetSelectionSprite(dmSummonData spec)
		{
			if (spec.icon == null) {
				return null;
			}

			AssetBundle bundle = dmBundleManager.Get().GetBundle(string.Empty, spec.icon_bundle);
			if (bundle == null) {
				return null;
			}

			// The asset name is the icon path's file name without extension, e.g.
			// "icon/summon_01.png" gives "summon_01".
			Texture2D texture = bundle.LoadAsset<Texture2D>(Path.GetFileNameWithoutExtension(spec.icon));
			if (texture == null) {
				return null;
			}

			// The sprite covers the whole texture with its pivot at the bottom-left corner.
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
		}

		/// <summary>
		/// A loaded background replaces the image and turns off the default effects; a missing bg,
		/// bundle or texture falls back to the default sprite with the effects on.
		/// </summary>
		void SetupBgSprite(dmSummonData spec)
		{
			if (spec.bg != null) {
				AssetBundle bundle = dmBundleManager.Get().GetBundle(spec.bg_prefix, spec.bg_bundle);
				if (bundle != null) {
					Texture2D texture = bundle.LoadAsset<Texture2D>(spec.bg_asset);
					if (texture != null) {
						Sprite sprite = Sprite.Create(texture, new Rect(0,0,texture.width,texture.height), Vector2.zero);
						bgImage.sprite = sprite;
						foreach (GameObject effect in defaultSpriteStudioEffectList) {
							effect.SetActive(false);
						}
						return;
					}
				}
			}
			bgImage.sprite = defaultBgSprite;
			foreach (GameObject effect in defaultSpriteStudioEffectList) {
				effect.SetActive(true);
			}
		}

		/// <summary>
		/// 選択ボタンを押したとき
		/// </summary>
		public void OnClickSelectIcon(dmSummonData spec)
		{
			// Ignored after a summon is confirmed, so the window does not change during the scene
			// transition.
			if (done_) {
				return;
			}

			UpdateWindow(spec);
		}

		/// <summary>
		/// 召喚ボタンを押したとき
		/// </summary>
		public void OnClickButton(dmSummonData summon, dmSummonData.ButtonData button)
		{
			if (done_) {
				return;
			}

			// Each press makes a fresh dialog under the canvas; genres other than Premium and
			// Friend do nothing.
			switch (summon.genre) {
			case dmSummonData.Genre.Premium:
				StartCoroutine(ConfirmRoutine(summon, button, Instantiate<dmLobbyPremiumConfirmDialog>(PremiumConfirmDialog, canvas_)));
				break;

			case dmSummonData.Genre.Friend:
				StartCoroutine(ConfirmRoutine(summon, button, Instantiate<dmLobbyFriendConfirmDialog>(FriendConfirmDialog, canvas_)));
				break;
			}
		}

		IEnumerator ConfirmRoutine(dmSummonData summon, dmSummonData.ButtonData button, ConfirmDialog dialog)
		{
			// The premium model is hidden while any confirm dialog is open, friend ones included.
			premiumWindow.SetModelVisible(false);

			dialog.Setup(this, summon, button);
			// Polls once per frame until the player answers.
			while (!dialog.done) {
				yield return null;
			}

			// Set before Close so that, on approval, clicks are blocked while the dialog closes; a
			// cancel leaves it false.
			done_ = dialog.ok;
			// The scene load happens only in Close's callback and carries the summon, the button,
			// the expand data and a copy of the run counts.
			dialog.Close(()=> { 
				if (dialog.ok) {
					Dictionary<string, int> numbers;
					api.CopyNumberOfRun(out numbers);
					dmSceneController.Instance.LoadScene(new dmSummonAnimSetting(summon, button, api.expand, numbers));
				}
			});
			// The model is shown again here, without waiting for Close's callback.
			premiumWindow.SetModelVisible(true);
		}

		/// <summary>
		/// Determines whether this instance can summon the specified summon button.
		/// </summary>
		public bool CanSummon(dmSummonData summon, dmSummonData.ButtonData button, out SummonFailure failureReason)
		{
			// Checks run in a fixed order and the first failure is reported: card limit, daily
			// limit, one-time limit, paid stones, then the consumed item. A button with both
			// isOnceDay and isOnce set, in a genre already run, reports OnlyOnceDay.
			if (!dmPlayer.Instance.CheckLimitOver(api.expand)) {
				failureReason = SummonFailure.CardLimit;
				return false;
			}
			if (button.isOnceDay && (GetNumberOfRun(summon.genrecode) > 0)) {
				failureReason = SummonFailure.OnlyOnceDay;
				return false;
			}
			if (button.isOnce && (GetNumberOfRun(summon.genrecode) > 0)) {
				failureReason = SummonFailure.OnlyOnce;
				return false;
			}
			// Pay-only buttons compare the paid stone count with the item number and never look at
			// the item inventory.
			if (button.isPayOnly)
			{
				if (dmPlayer.Instance.point.pay >= button.item.number)
				{
					failureReason = SummonFailure.None;
					return true;
				}
				failureReason = SummonFailure.PayStoneShortage;
				return false;
			}
			// A button with no item costs nothing and passes.
			if (button.item == null) {
				failureReason = SummonFailure.None;
				return true;
			}

			dmItemSet itemSet = null;
			// Item no 10 reports StoneShortage and any other item reports ItemShortage, both when
			// the item is absent and when too few are held; e.g. holding 3 against a cost of 5
			// fails.
			if (!dmPlayer.Instance.items.TryGetValue(button.item.no, out itemSet)) {
				failureReason = ((button.item.no != 10) ? SummonFailure.ItemShortage : SummonFailure.StoneShortage);
				return false;
			}

			if (itemSet.number >= button.item.number) {
				failureReason = SummonFailure.None;
				return true;
			}
			failureReason = ((button.item.no != 10) ? SummonFailure.ItemShortage : SummonFailure.StoneShortage);
			return false;
		}

		/// <summary>
		/// 石購入ウィンドウを開く
		/// </summary>
		public void OpenBuyDialog()
		{
			// The flag lets OnBuyFinish or OnOptionFinish restore the model later.
			hiddenModelByBuyDialog = true;
			premiumWindow.SetModelVisible(false);
			BuyStoneWindow.OnClick();
		}

		public void OnBuyStart()
		{
			hiddenModelByBuyDialog = true;
			premiumWindow.SetModelVisible(false);
		}

		public void OnBuyFinish()
		{
			if (hiddenModelByBuyDialog) {
				hiddenModelByBuyDialog = false;
				premiumWindow.SetModelVisible(true);
			}
			// The stone count is refreshed and the current window rebuilt so the buttons reflect
			// the new balance, unless a summon is already under way.
			StoneText.text = dmPlayer.Instance.point.stone.ToString();
			if (currSpec_ != null && !done_) {
				UpdateWindow(currSpec_);
			}
		}

		public void OnOptionStart(MyRoom.dmOptionDialog dialog)
		{
			// Shares the buy dialog flag, so either finish callback clears it and ends the
			// coroutine below.
			hiddenModelByBuyDialog = true;
			premiumWindow.SetModelVisible(false);
			StartCoroutine(SetModelHiddenByOptionDialog());
		}

		IEnumerator SetModelHiddenByOptionDialog()
		{
			// Re-hides the model every frame while the option dialog is open, covering anything
			// that shows it in between.
			while (hiddenModelByBuyDialog) {
				premiumWindow.SetModelVisible(false);
				yield return null;
			}
		}

		public void OnOptionFinish(MyRoom.dmOptionDialog dialog)
		{
			if (hiddenModelByBuyDialog) {
				hiddenModelByBuyDialog = false;
				premiumWindow.SetModelVisible(true);
			}
			if (currSpec_ != null && !done_) {
				UpdateWindow(currSpec_);
			}
		}


		void OnPopupStart()
		{
			premiumWindow.SetModelVisible(false);
			hiddenModelByPopupMenu = true;
		}

		void OnPopupFinish()
		{
			if (hiddenModelByPopupMenu) {
				hiddenModelByPopupMenu = false;
				premiumWindow.SetModelVisible(true);
			}
		}

		Api.Summon.List api {
			get { return api_; }
		}

		/// <summary>
		/// Common surface of the premium and friend confirm dialogs as ConfirmRoutine drives them:
		/// Setup, poll done, read ok, then call Close.
		/// </summary>
		public interface ConfirmDialog
		{
			void Setup(dmSummonController controller, dmSummonData summon, dmSummonData.ButtonData button);
			void Close(System.Action call);
			bool done { get; }
			bool ok { get; }
		}
	}
}
