/*
 * Runs the main menu screen. Start wires the buttons and banner listeners, then starts LoadData.
 * LoadData resends cached quest results, fetches the menu data, may switch to the tutorial scene,
 * and fills the header, pickup banner, indicators and gift state from the fetched api_. It then
 * shows any forced tutorial window, the information page, friend-point and present notices and the
 * favorite character, and starts GiftRoutine, which ticks every second. The banner callbacks and
 * dialogs read api_, and giftRecover_, giftEnable_ and giftSprite carry the gift button state
 * between OnclickGift and UpdateGift.
 */
using System.Collections.Generic;
using System;
using Api.Quest;
using Api.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Menu;
using DateTime = System.DateTime;
using Convert = System.Convert;
using Encoding = System.Text.Encoding;
using System.Collections;
using TMPro;
using Api.Special;

namespace Menu
{
	/// <summary>
	/// Makes sure a dmBuyStoneReciever sits on the same GameObject, so the GetComponent call in
	/// Start finds it and can subscribe to its buy start and finish events.
	/// </summary>
	[RequireComponent(typeof(Shop.dmBuyStoneReciever))]
	public class dmMainMenu : MonoBehaviour
	{
		[SerializeField]
		public HeaderData headerData;
		[SerializeField]
		public PickupBanner pickupBanner;
		public dmFriendPointDialog FriendPointPrefab;
		public dmPresentNoticeDialog PresentNoticePrefab;

		public UnityEngine.UI.Button PresentButton;
		public dmNumberIndicator PresentIndicator;
		public dmPresentDialog PresentPrefab;
		public Button GiftButton;
		public dmNumberIndicator GiftIndicator;
		public TMPro.TextMeshProUGUI GiftTimeText;
		public Sprite GiftOnSprite;
		public Sprite GiftOffSprite;
		public dmGiftWindow GiftWindow;

		public UnityEngine.UI.Button MissionButton;
		public dmNumberIndicator MissionIndicator;

		public GameObject SubmenuIndicator;
		public GameObject FriendIndicatior;
		public Button TutorialButton;
		public Button ChangeFavoriteButton;
		public Button FavoriteChara;
		public GameObject ConnectingPatrs = null;
		public GameObject LoadingPatrs = null;

		/// <summary>
		/// Static, so it keeps its value across scene loads in the same process. It stays true
		/// until a fetch returns OK, and while true GetFetchApi picks the full All request.
		/// </summary>
		private static bool firstLoad_ = true;

		/// <summary>
		/// Loaded at the start of LoadData into submenu_clip, which PlaySubMenu plays.
		/// </summary>
		private dmResourceData submenu_resource = new dmResourceData("se/", "submenu.bundle", "submenu.wav");

		public MyRoom.dmProfileDialog profileDialogPrefab;
		public MyRoom.dmOptionDialog optionDialogPrefab;
		public dmCommonDialog commonDialogPrefab;
		public WebViewWindow webviewPrefab;

		public dmFullDownloadConfirmDialog fullDownloadConfirmDialog;
		public dmFixTextDialog tutorialConfirmDialog;

		public GameObject SummonButtonEffect;
		public GameObject OrganizeButtonEffect;
		public GameObject QuestButtonEffect;
		private Api.MainMenu.Fetch api_;
		private Api.MainMenu.Fetch api{
			get{ return api_; }
		}
		/// <summary>
		/// Time when the gift recovers. While it is non-null, UpdateGift shows a countdown and
		/// disables the gift button.
		/// </summary>
		private DateTime? giftRecover_ = null;
		private bool giftEnable_ = false;
		/// <summary>
		/// The countdown branch of UpdateGift sets this to true and the other branches set it to
		/// false. Each branch checks it before it assigns a button sprite.
		/// </summary>
		private bool giftSprite = false;
		/// <summary>
		/// Copied into GiftButton.interactable when gifts remain.
		/// </summary>
		private bool interactable_ = true;
		private AudioClip submenu_clip = null;
	

		/// <summary>
		/// Returns the full Api.MainMenu.All request on the first load in this process or after the
		/// title screen, and Fetch otherwise. Because || short-circuits, isFromTitle (and its flag
		/// reset) runs here only when firstLoad_ is already false, and the later isFromTitle check
		/// in LoadData then sees false.
		/// </summary>
		private Api.MainMenu.Fetch GetFetchApi()
		{
			if(firstLoad_ || isFromTitle())
			{
				return new Api.MainMenu.All();
			}
			return new Api.MainMenu.Fetch();
		}

		/// <summary>
		/// A one-shot read: the first call after the setting's isFromTitle is set returns true and
		/// clears it, so later calls return false. If the scene setting is missing or is not a
		/// dmMainMenuSetting, it returns false.
		/// </summary>
		private bool isFromTitle()
		{
			dmMainMenuSetting setting = dmSceneController.Instance.sceneSettting as dmMainMenuSetting;
			if(setting == null){
				return false;
			}
			if(setting.isFromTitle){
				setting.isFromTitle = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Hides the three button effects until LoadData has finished and turns them back on.
		/// </summary>
		void Awake()
		{
			if (SummonButtonEffect)
			{
				SummonButtonEffect.SetActive(false);
			}

			if (OrganizeButtonEffect)
			{
				OrganizeButtonEffect.SetActive(false);
			}

			if (QuestButtonEffect)
			{
				QuestButtonEffect.SetActive(false);
			}

			//正式ページがないとシーンが開かないため、非表示とする
			GameObject utageScenarioButton = GameObject.Find("MoveToUtageScenarioButton");
			if(utageScenarioButton != null)
			{
				utageScenarioButton.SetActive(false);
			}
		}

		void Start()
		{
			dmBGM.Get();
			dmSe.Get();
			dmSendErrorLog.Get();

			dmBGM.Instance.Play(dmBGM.Menu);

			FavoriteChara.onClick.AddListener(OnClickFavoriteChara);
			ChangeFavoriteButton.onClick.AddListener(OnClickChangeFavorite);
			PresentButton.onClick.AddListener(OnClickPresent);
			GiftButton.onClick.AddListener(OnclickGift);
			MissionButton.onClick.AddListener(OnClickMission);
			headerData.InformationButton.onClick.AddListener(OnClickInformation);
			headerData.ProfileButton.onClick.AddListener(OnClickProfile);

			// スタミナ回復ウィンドウで購入中のものがあるので操作不能にしておく
			headerData.StaminaWindow.RecoverButton.interactable = false;
			headerData.StaminaWindow.gameObject.SetActive(false);

			pickupBanner.pickup.SetActive(false);
			pickupBanner.displayIndicators = new List<Image>();
			pickupBanner.pager.OnDragStart.AddListener(OnBannerDragStart);
			pickupBanner.pager.OnDragEnd.AddListener(OnBannerDragEnd);
			pickupBanner.contents.onUpdateItem.AddListener(OnUpdateBanner);
			pickupBanner.pager.OnSlideFinish.AddListener(OnBannerSlideFinish);
			pickupBanner.leftButton.onClick.AddListener(OnClickBannerLeftClick);
			pickupBanner.rightButton.onClick.AddListener(OnClickBannerRightClick);

			pickupBanner.lastSlideTime = Time.time;

			// RequireComponent on the class makes sure this component exists.
			Shop.dmBuyStoneReciever reciever = GetComponent<Shop.dmBuyStoneReciever>();
			reciever.onBuyStartEvent.AddListener(OnBuyStart);
			reciever.onBuyFinishEvent.AddListener(OnBuyFinish);

			// Used by OnClickFavoriteChara to play voices and by OnClickOption to pass its audio
			// source.
			voicescripter_ = GetComponent<dmVoiceScript>();
			voicescripter_.onFinish.AddListener(FavoriteCharaScriptFinish);

			// お気に入りキャラ読み込み前は見えなくしておく
			FavoriteChara.gameObject.SetActive(false);

			// The loading parts stay visible until LoadData has applied the fetched data.
			LoadingPatrs.SetActive(true);
			StartCoroutine(LoadData());

			// This assumes an object named Canvas exists, because canvas is dereferenced without a
			// null check.
			GameObject canvas = GameObject.Find("Canvas");
			Transform debugPlayerId = canvas.transform.Find("DebugPlayerID");
			if (debugPlayerId != null)
			{
				Destroy(debugPlayerId.gameObject);
			}
		}

		void Update()
		{
		}

		// カードデータ読み込み
		private IEnumerator LoadData()
		{
			dmBGM.Instance.CrossFade(dmBGM.Menu);
			// Waits until the submenu sound has loaded before it sends anything.
			yield return submenu_resource.Load<AudioClip>((clip, r, m) => {
				submenu_clip = clip;
			});

			// 分析
			Firebase.Analytics.FirebaseAnalytics.LogEvent("mainmenu");
 
			// 前回クエスト結果送付
			var win = Api.Quest.Win.LoadCache();
			// Each cached quest result (win, lose, stat) is sent in turn, and the next waits for
			// the one before. A result is skipped when its LoadCache returns null.
			if (win != null)
			{
				yield return Api.CallApi.Call(win);
			}

			var lose = Api.Quest.Lose.LoadCache();
			if (lose != null)
			{
				yield return Api.CallApi.Call(lose);
			}
			var stat = Api.Quest.Stat.LoadCache();
			if (stat != null)
			{
				// Rebuilds the stat request from the cached stat together with the cached win,
				// which may be null.
				stat = new Api.Quest.Stat(stat, win);
				yield return Api.CallApi.Call(stat);
			}

			api_ = GetFetchApi();
			// firstLoad_ is cleared only on OK. After a failed fetch, the next visit still sends
			// the full All request.
			yield return Api.CallApi.Call(this.api, (api,status) => {
       			if(status == Api.Status.OK){
					firstLoad_ = false;
				}
			});

			// The OpenList response is not read here.
			yield return Api.CallApi.Call(new Api.Special.OpenList());

			// メニューに戻ってきたら必ずチュートリアルの確認する
			//チュートリアル中はチュートリアル確認は表示しないように変更
            if (dmPlayer.Instance.tutorial <= dmPlayer.Tutorial.Tutorial2)
			{
				bool tutorialSkip = false;
				// Players at or below Tutorial1 get a confirm dialog. Players past Tutorial1 but
				// at or below Tutorial2 go straight to the tutorial scene.
				if (dmPlayer.Instance.tutorial <= dmPlayer.Tutorial.Tutorial1)
				{
					dmFixTextDialog dialog = dmFixTextDialog.Create(this.tutorialConfirmDialog);
					while (!dialog.done)
					{
						yield return null;
					}
					if (dialog.result != dmFixTextDialog.Result.Ok)
					{
						// チュートリアル遷移しない
						tutorialSkip = true;
					}
					dialog.Close();
				}

				if (!tutorialSkip)
				{
					// Leaves the coroutine after the scene change, so the rest of the menu is not
					// set up.
					dmSceneController.Instance.LoadScene(Tutorial.dmTutorialManager.Instance.GetTutorialSceneSetting(dmPlayer.Instance.tutorial));
					yield break;
				}
				else
				{
					// チュートリアル最後（initの1個前）のAPI飛ばす処理。←TutorialEndメソッドを使用することで全ての設定ができる
					bool tutorialend = false;
					// Finishes the tutorial at TutorialQuest1. The callback gets a non-null
					// setting when a scene change is needed, and null when the tutorial ended
					// normally.
					yield return Tutorial.dmTutorialManager.Instance.TutorialEnd(dmPlayer.Tutorial.TutorialQuest1,
					(dmSceneController.ISceneSetting setting)=>{
						if(setting != null){
							//エラー等でここを通った場合は、遷移ルール通りに遷移するためシーン遷移処理を実施。
							dmSceneController.Instance.LoadScene(setting);
						}else{
							tutorialend = true;
						}
					  });

					// Stops unless the callback reported a normal end, so no menu setup runs when
					// a scene change was started.
					if (!tutorialend) { yield break; }
				}
			}

			yield return this.api.LoadPickupBanners();
			// Restarts the 5-second auto-advance timer from the end of the banner download.
			pickupBanner.lastSlideTime = Time.time;
			if (this.api.pickupBanners != null && this.api.pickupBanners.Count > 0)
			{
				pickupBanner.pickup.SetActive(true);
				// The existing indicator is used as the first one, and one clone is added for each
				// extra banner, so displayIndicators has one entry per banner. For example, 3
				// banners give the original plus 2 clones.
				pickupBanner.displayIndicators.Add(pickupBanner.indicator);
				for (var i = 1; i < this.api.pickupBanners.Count; ++i)
				{
					var img = Instantiate(pickupBanner.indicator, pickupBanner.indicatorHolder);
					pickupBanner.displayIndicators.Add(img);
				}
				pickupBanner.contents.Setup();
			}
			else
			{
				pickupBanner.pickup.SetActive(false);
			}

			UpdateHeader();

			// スタミナユーザーデータ取得完了
			headerData.StaminaWindow.RecoverButton.interactable = true;
			headerData.StaminaWindow.gameObject.SetActive(true);

			// Numeric counts decide which indicators show. The gift shows "!" for any count above
			// 0, and the submenu indicator follows the friend count.
			headerData.InformationIndicator.SetActive(this.api.infoIndicator > 0);
			PresentIndicator.Setup(this.api.presentIndicator);
			GiftIndicator.Setup(this.api.giftIndicator <= 0 ? null : "!");
			MissionIndicator.Setup(this.api.missionIndicator);
			FriendIndicatior.SetActive(this.api.friendIndicator > 0);
			SubmenuIndicator.SetActive(this.api.friendIndicator > 0);

			// チケット
			if (headerData.StoneIndicator != null)
			{
				headerData.StoneIndicator.SetActive(this.api.ticketIndicator);
			}

			// ギフト残
			if (this.api.giftIndicator > 0){
				// 残があったら、回復はなしに
				giftRecover_ = null;
				giftEnable_ = true;
			}else if(this.api.giftRecoverEnable){
				// 回復予定のタイマーあり
				giftRecover_ = this.api.giftRecover;
				giftEnable_ = false;
			}else{
				// 残も回復もなし
				giftRecover_ = null;
				giftEnable_ = false;
			}

			LoadingPatrs.SetActive(false);

			// 強制表示チュートリアルがあれば表示～
			if(Tutorial.dmTutorialManager.Instance.isForceDisplayTutorialWindow() || dmPlayer.Instance.tutorial == dmPlayer.Tutorial.TutorialMenu)
			{
				// Cleared by the window's onClose listener. The loop below keeps the rest of
				// LoadData waiting until the window closes.
				bool running = true;
				Tutorial.dmTutoriwlWindowForceDisplay tutorial = GetComponent<Tutorial.dmTutoriwlWindowForceDisplay>();
				tutorial.window.onClose.AddListener(()=>{running = false;} );
				tutorial.window.Open();
				// Resets the forced-display request so the window is not shown again on the next
				// visit.
				Tutorial.dmTutorialManager.Instance.SetForceDisplayTutorialWindow(null, true);
				
				while(running)
				{
					yield return null;
				}
				
				//クエストにおける最初の導入チュートリアル処理の場合更新
				if(dmPlayer.Instance.tutorial == dmPlayer.Tutorial.TutorialMenu)
				{
					// Sent without yielding, so LoadData continues without waiting for the
					// response.
					Api.CallApi.Call(this, new Api.My.TutorialUpdate());
				}
			}

			if(isFromTitle()){
				// タイトル
				bool informationDisplayDone = false;
				// Opens the information page and waits until its close callback sets
				// informationDisplayDone.
				this.OpenWeb(Config.Get().networkConfig.informationURL,
							 () => informationDisplayDone = true);
				while(!informationDisplayDone){
					yield return null;
				}
			}
			// The friend-point dialog comes first. Its close callback opens the present notices,
			// so both appear in turn, and presents open directly only when there is no friend
			// dialog.
			if (this.api.friendDialog != null && this.api.friendDialog.present > 0)
			{
				OpenFriendDialog();
			}
			else if (this.api.presentDialog != null && this.api.presentDialog.Count > 0)
			{
				OpenPresentDialog();
			}
			if (SummonButtonEffect)
			{
				SummonButtonEffect.SetActive(true);
			}

			if (OrganizeButtonEffect)
			{
				OrganizeButtonEffect.SetActive(true);
			}

			if (QuestButtonEffect)
			{
				QuestButtonEffect.SetActive(true);
			}

			// GiftRoutine starts only after the favorite character has loaded, so the gift
			// countdown and banner auto-advance begin last.
			yield return LoadFavoriteChara();

			StartCoroutine(GiftRoutine());

		}

		private void OpenFriendDialog()
		{
			GameObject canvas = GameObject.Find("Canvas");
			dmFriendPointDialog dialog = Instantiate(FriendPointPrefab, canvas.GetComponent<RectTransform>());
			// The callback runs after the friend dialog finishes and chains the present notices.
			dialog.Setup(api.friendDialog, () =>
			{
				if (api.presentDialog != null && api.presentDialog.Count > 0)
				{
					OpenPresentDialog();
				}
			});
		}

		private void OpenPresentDialog()
		{
			StartCoroutine(PresentNoticeRoutine());
		}

		/// <summary>
		/// Shows the present notices one at a time, in list order. Each dialog is created only
		/// after the previous one's callback has cleared run.
		/// </summary>
		private IEnumerator PresentNoticeRoutine()
		{
			var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
			
			// 古い者からプレゼント掲載処理		
			for(int i = 0; i < api.presentDialog.Count; i++)
			{
				bool run = true;
				dmPresentNoticeDialog dialog = Instantiate(PresentNoticePrefab, canvas);
				dialog.Setup(api.presentDialog[i], () =>
				{
					run = false;
				});
				while (run)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// Uses the favorite character's normal graphic. If the favorite id is not in the player's
		/// characters, it falls back to the ANRI bundle. The image stays hidden unless the load
		/// reports success.
		/// </summary>
		private IEnumerator LoadFavoriteChara()
		{
			dmResourceData favresource = null;
			dmCharacter favchara;
			if (dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.favorite, out favchara))
			{
				favresource = new dmResourceData("chara/", favchara.graphic_bundle_path("Nor"), favchara.graphic_asset_path("Nor"));
			}
			else
			{	// 取得できなかったらアンリにする
				favresource = new dmResourceData("chara/", dmBundleManager.ANRI_GRAPHIC_BUNDLE("Nor"), dmBundleManager.ANRI_GRAPHIC_ASSET("Nor"));
			}
			yield return favresource.LoadImage(FavoriteChara.GetComponent<Image>(), (r) => {
				// ロード前は表示しない
				if (r){
					FavoriteChara.gameObject.SetActive(true);
				}
			});
		}

		#region navigation

		private void OnClickChangeFavorite()
		{
			dmSceneController.Instance.LoadScene(new MyRoom.dmFavoriteChoiceSetting());
		}
		#endregion

		#region header
		/// <summary>
		/// Loads the scenario scene by name. The button that calls this is hidden in Awake.
		/// </summary>
		public void LoadUtageScenario()
		{
			dmSceneController.Instance.LoadScene("02200_utageScenario");
		}

		public void OnClickInformation()
		{
			OpenWeb(Config.Get().networkConfig.informationURL);
		}

		/// <summary>
		/// Obtaining a present refreshes the header numbers. Closing the dialog sets the indicator
		/// to the present count it reports.
		/// </summary>
		public void OnClickPresent()
		{
			GameObject canvas = GameObject.Find("Canvas");
			dmPresentDialog dialog = Instantiate(PresentPrefab, canvas.GetComponent<RectTransform>());
			dialog.SetOnObtain(OnUpdatePoint);
			dialog.SetOnClose((int presentCount) => {
				PresentIndicator.Setup(presentCount);
			});
		}

		private void OnUpdatePoint()
		{
			headerData.StoneNumberText.text = dmPlayer.Instance.point.stone.ToString();
			// The "#,0" format adds group separators, so 12345 shows as "12,345" in a culture that
			// uses commas. Stone is printed without separators.
			headerData.MasoNumberText.text = dmPlayer.Instance.point.maso.ToString("#,0");
		}

		/// <summary>
		/// Runs the gift window flow. Its callback copies the new recovery time and remaining
		/// count, then calls UpdateGift at once rather than waiting for the next GiftRoutine tick.
		/// </summary>
		public void OnclickGift()
		{
			StartCoroutine(dmGiftWindow.Execute(GiftWindow, commonDialogPrefab, ConnectingPatrs, (api) => {
				// ギフト配布中もしくは残がある場合は回復予定値を見なくてよいはず
				giftRecover_ = api.giftRecover;
				// ギフト回復中はフラグがクリアされる
				giftEnable_ = (api.giftRemain > 0);
				UpdateGift();
				OnUpdatePoint();
			}));
		}

		public void OnClickMission()
		{
			dmSceneController.Instance.LoadScene(new MyRoom.dmMissionSetting(MyRoom.dmMissionSetting.Tab.Weekly));
		}

		public void OnClickProfile()
		{
			MyRoom.dmProfileDialog.CreateDialog(this, profileDialogPrefab, ConnectingPatrs);
		}
		#endregion

		public void OnClickFavoriteChara()
		{
			dmCharacter chara = null;
			// No voice plays when the favorite id is missing, even though LoadFavoriteChara still
			// shows the fallback image.
			if (dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.favorite, out chara))
			{
				voicescripter_.Play(chara, dmVoiceData.Type.Flavor);
			}
		}

		public void OnClickOption()
		{
			var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
			var dialog = UnityEngine.Object.Instantiate(optionDialogPrefab, canvas);
			// Gives the option dialog the voice audio source, so its settings can reach character
			// voices.
			dialog.voicescriptSource = voicescripter_.audioSource;
		}

		public void OnClickHelp()
		{
			OpenWeb(Config.Get().networkConfig.helpURL);
		}

		private void FavoriteCharaScriptFinish(dmVoiceScriptData vs)
		{
		}

		public void OnBuyStart(Shop.dmBuyStartEvent buy)
		{
			// The stone indicator stays hidden after a purchase starts. OnBuyFinish only refreshes
			// the numbers.
			if (headerData.StoneIndicator != null)
			{
				headerData.StoneIndicator.SetActive(false);
			}
		}
		public void OnBuyFinish(Shop.dmBuyFinishEvent buy)
		{
			OnUpdatePoint();
		}

		//Webページを別ウィンドウで開く
		public void OpenWeb(string path, Action call = null)
		{
			var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

			var web_view = WebViewWindow.Open(webviewPrefab, path, call);
		}

	

		/// <summary>
		/// ギフトの回復を確認し、必要に応じてUIに反映する
		/// </summary>
		private IEnumerator GiftRoutine()
		{
			// Loops for as long as the coroutine runs, updating the gift state and the banner once
			// per second.
			while (true)
			{
				UpdateGift();
				UpdateBanner();
				yield return new WaitForSeconds(1.0f);
			}
		}

		/// <summary>
		/// Advances the banner only when it is not being dragged and more than 5 seconds have
		/// passed since the last slide. For example, with lastSlideTime 10.0 it moves on the first
		/// tick after 15.0. OnClickBannerRightClick then resets the timer.
		/// </summary>
		private void UpdateBanner()
		{
			if (api == null)
			{
				return;
			}
			if (pickupBanner.dragging)
			{
				return;
			}
			var now = Time.time;
			if (now > pickupBanner.lastSlideTime + 5.0f && this.api.pickupBanners != null && this.api.pickupBanners.Count > 0)
			{
				OnClickBannerRightClick();
			}
		}

		private void UpdateGift()
		{
			if (giftRecover_ != null)
			{
				// 回復カウントダウン
				DateTime now = DateTime.Now;
				// When the recovery time has passed, it clears the time and runs once more, so the
				// same tick shows either the gifts-remain state or the no-gift state.
				if (now > giftRecover_)
				{
					// かいふくした
					giftRecover_ = null;
					UpdateGift();
					return;
				}
				TimeSpan diff = giftRecover_.Value - now;
				// Hours come from TotalHours, so times beyond a day keep counting up. For example,
				// 1 day, 2 h, 5 m, 9 s shows as 26:05:09, while minutes and seconds are the parts
				// within the hour.
				int hours = Mathf.FloorToInt((float)diff.TotalHours);
				int minutes = diff.Minutes;
				int seconds = diff.Seconds;
				if (!GiftTimeText.gameObject.activeInHierarchy){
					GiftTimeText.gameObject.SetActive(true);
				}
				GiftTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
      			if (giftSprite){
					// 回復予定ありOFF絵に
				  GiftButton.GetComponent<Image>().sprite = GiftOffSprite;
				}
				GiftIndicator.Setup(null); // 回復中は個数表示はしない
				// 回復中は押下禁止
				GiftButton.interactable = false;
				giftSprite = true;
			}
			else if (giftEnable_)
			{
				// ギフト残あり
				if (GiftTimeText.gameObject.activeInHierarchy){
					GiftTimeText.gameObject.SetActive(false);
				}
      			if (!giftSprite){
					// 回復予定ありON絵に
				  GiftButton.GetComponent<Image>().sprite = GiftOnSprite;
				}
				GiftIndicator.Setup("!");
				GiftButton.interactable = interactable_;
				giftSprite = false;
			}
			else
			{
				// ギフトなし
				if (GiftTimeText.gameObject.activeInHierarchy){
					GiftTimeText.gameObject.SetActive(false);
				}
      			if (!giftSprite){
					// 回復予定なしOFF絵に
				  GiftButton.GetComponent<Image>().sprite = GiftOffSprite;
				}
				GiftIndicator.Setup(null);
				GiftButton.interactable = false;
				giftSprite = false;
			}
		}

		/// <summary>
		/// Shows the level as up to three digit images and hides the leading digits that are zero.
		/// Level 57 hides the hundreds image and shows 5 and 7. Level 1234 shows 2, 3 and 4.
		/// </summary>
		private void UpdateHeader()
		{
			// 上位桁は0なら非表示
			int level = dmPlayer.Instance.level;
			if (level >= 100)
			{
				SetPlayerLevelImage(headerData.Level100Image, (level % 1000) / 100);
			}
			else
			{
				headerData.Level100Image.gameObject.SetActive(false);
			}
			if (level >= 10)
			{
				SetPlayerLevelImage(headerData.Level010Image, (level % 100) / 10);
			}
			else
			{
				headerData.Level010Image.gameObject.SetActive(false);
			}

			SetPlayerLevelImage(headerData.Level001Image, level % 10);

			// レベル経験値
			if (level < 100)
			{
				dmLevelupExpDataSet<dmLevelupPlayerData> tables = dmParams.PlayerTable();
				dmLevelupPlayerData tableThis = tables.level(level);
				dmLevelupPlayerData tableNext = tables.level(level + 1);
				// Gives progress through the current level. With exp 150, totalexp 100 for this
				// level and 200 exp needed for the next, amount is 0.25. The gauge then fills to
				// 0.11 + 0.54 × 0.25 ≈ 0.245, and rest is the next level's totalexp minus exp.
				float amount = (float)(dmPlayer.Instance.exp - tableThis.totalexp) / (float)(tableNext.exp);
				int rest = tableNext.totalexp - dmPlayer.Instance.exp;
				// 最低想定値は0
				if (amount < 0) amount = 0;
				// 最大値想定値は1
				if (amount > 1) amount = 1;
				// 最低想定値は0
				if (rest < 0) rest = 0;
				// 最大値想定値は必要経験値
				if (rest > tableNext.exp) rest = tableNext.exp;
				// 11%起点
				headerData.RankupGaugeImage.fillAmount = 0.53999996f * amount + 0.11f;
				headerData.RankupExpObject.SetActive(true);
				headerData.RankupExpText.text = rest.ToString();
			}
			else
			{
				// From level 100 upward the gauge is full and the remaining-exp text is hidden.
				headerData.RankupGaugeImage.fillAmount = 1.0f;
				headerData.RankupExpObject.SetActive(false);
			}
			// マソ、ストーンは常に表示とする
			headerData.StoneNumberText.text = dmPlayer.Instance.point.stone.ToString();
			headerData.MasoNumberText.text = dmPlayer.Instance.point.maso.ToString("#,0");

		}
		/// <summary>
		/// num indexes LevelNumberImages, so the list needs a sprite for each digit from 0 to 9.
		/// </summary>
		private void SetPlayerLevelImage(Image img, int num)
		{
			img.sprite = headerData.LevelNumberImages[num];
		}

		/// <summary>
		/// Groups the header widgets so they can be set in the inspector as one field.
		/// </summary>
		[System.Serializable]
		public struct HeaderData
		{
			public Button ProfileButton;
			public Image Level100Image;
			public Image Level010Image;
			public Image Level001Image;
			public List<Sprite> LevelNumberImages;
			public Image RankupGaugeImage;
			public GameObject RankupExpObject;
			public TextMeshProUGUI RankupExpText;
			public TextMeshProUGUI MasoNumberText;
			public TextMeshProUGUI StoneNumberText;
			public dmStaminaWindow StaminaWindow;
			public const int StaminaGaugeWidth = 270;
			public Button InformationButton;
			public GameObject InformationIndicator;
			public GameObject StoneIndicator;
		}

		/// <summary>
		/// Holds the banner carousel widgets. The fields marked NonSerialized are runtime state set
		/// in Start and LoadData.
		/// </summary>
		[System.Serializable]
		public struct PickupBanner
		{
			public GameObject pickup;
			public PageScrollRect pager;
			public InfiniteScroll contents;
			public RectTransform indicatorHolder;
			public Image indicator;
			public Button leftButton;
			public Button rightButton;

			public Sprite indicatorOnSprite;
			public Sprite indicatorOffSprite;
			[NonSerialized]
			public float lastSlideTime;
			[NonSerialized]
			public List<Image> displayIndicators;
			[NonSerialized]
			public bool dragging;
		}

		public void OnBannerDragStart(PointerEventData eventData)
		{
			pickupBanner.dragging = true;
		}

		public void OnBannerDragEnd(PointerEventData eventData)
		{
			pickupBanner.dragging = false;
			pickupBanner.lastSlideTime = Time.time;
		}

		/// <summary>
		/// Normalizes the pager index into the banner range. With 3 banners, -4 becomes -1, then 2,
		/// so the third indicator is highlighted.
		/// </summary>
		public void OnBannerSlideFinish(int index)
		{
			if (this.api.pickupBanners == null || this.api.pickupBanners.Count == 0)
			{
				return;
			}
			while (index < 0)
			{
				index += this.api.pickupBanners.Count;
			}
			var actualIndex = index % this.api.pickupBanners.Count;
			for (var i = 0; i < pickupBanner.displayIndicators.Count; ++i)
			{
				pickupBanner.displayIndicators[i].sprite = actualIndex == i ? pickupBanner.indicatorOnSprite : pickupBanner.indicatorOffSprite;
			}
		}

		/// <summary>
		/// Fills a recycled banner item using the same wrap-around index. With no banners the item
		/// is hidden, and with a single banner every slot shows banner 0.
		/// </summary>
		public void OnUpdateBanner(int index, GameObject obj)
		{
			if (this.api == null || this.api.pickupBanners == null)
			{
				return;
			}
			if (this.api.pickupBanners.Count == 0)
			{
				obj.SetActive(false);
				return;
			}
			else if (this.api.pickupBanners.Count == 1)
			{
				index = 0;
			}
			while (index < 0)
			{
				index += this.api.pickupBanners.Count;
			}
			var actualIndex = index % this.api.pickupBanners.Count;

			var data = this.api.pickupBanners[actualIndex];
			var item = obj.GetComponent<dmMenuBannerItem>();
			item.Setup(actualIndex, data, OnClickBanner);
		}

		public void OnClickBanner(int index, dmPickupBannerData data)
		{
			switch (data.type)
			{
				case dmPickupBannerData.TransitType.scene:
					dmSceneController.Instance.LoadScene(data.scene);
					break;
				case dmPickupBannerData.TransitType.url:
					string url = data.url;
					// Relative paths are joined to siteURL with one slash. For example, "news/1"
					// becomes siteURL + "/news/1". Transit types other than scene and url are
					// ignored.
					if (!url.StartsWith("http"))
					{
						if (!url.StartsWith("/"))
						{
							url = "/" + url;
						}
						url = Config.Get().networkConfig.siteURL + url;
					}
					OpenWeb(url);
					break;
			}
		}
		public void OnClickBannerLeftClick()
		{
			pickupBanner.pager.OnClickArrowLeft();
			// Resetting the timer makes a manual slide delay the next auto-advance by 5 seconds.
			pickupBanner.lastSlideTime = Time.time;
		}

		public void OnClickBannerRightClick()
		{
			pickupBanner.pager.OnClickArrowRight();
			pickupBanner.lastSlideTime = Time.time;
		}

		private dmVoiceScript voicescripter_;

		public void PlaySubMenu()
		{
			// Does nothing until LoadData has loaded the clip.
			if(submenu_clip != null){
				dmSe.Instance.Play(submenu_clip);
			}
		}
	}
}
