/*
 * Shows the characters returned by a summon, how many characters the player holds per element type
 * against each cap, and buttons to summon again or leave. Start may first wait for a tutorial API
 * call, then Initialize copies everything from the scene setting, lays out the character items and
 * configures the buttons through FindButton and CanSummon. Update polls the character window and
 * the confirm dialog; an accepted confirmation loads the animation scene with execute_, expand_
 * and the shared run-count dictionary. The interactive_ flag is set at the end of Initialize and
 * cleared when leaving, and it gates the click handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Api;

using static Summon.dmLobby;

namespace Summon
{
/// <summary>
/// 召喚結果を表示
/// </summary>
/// <remarks>
/// [支配神々]
/// [召喚！]
///	無料で呪文を唱える(１件のみ)
///  x01---- 未設計
/// 　
/// 無償石で「呪文を唱える１回( yy/  描写：今日の残りY回)」
///  x02---- 未設計
/// 無償石で「呪文を唱える10回( yy/  描写：今日の残りY回)」
///  x07---- 未設計
///	
/// 伝承石で「呪文を唱える(１件のみ)」
///  x02---- 未設計
///	
/// 友情ポイントで「呪文を唱える(１件のみ)」
///  x06---- 未設計
/// 
/// 有償石で「呪文を唱える１回」
///  x01---- 未設計
///	
/// 有償石で「呪文を唱える10回」
///  x06---- 未設計
///	 
/// 返すキャラ　：　キャラA　キャラB　キャラC
/// 　＊排出内容は排出順
/// 　＊更新された表記を含む
/// </remarks>
public class dmSummonResultController : MonoBehaviour , dmSummonController {

	/// <summary>
	/// Pair of text fields showing a current count and its cap; Setup writes both as plain
	/// integers.
	/// </summary>
	[Serializable]
	public struct LimitBox
	{
		public TMPro.TextMeshProUGUI nowText;
		public TMPro.TextMeshProUGUI maxText;

		public void Setup(int now,int max)
		{
			nowText.text = now.ToString();
			maxText.text = max.ToString();
		}
	}

	/// <summary>
	/// Widgets of one summon button; SetupButton fills the cost icon, cost text, count image and
	/// button sprite from the chosen ButtonData.
	/// </summary>
	[Serializable]
	public class ButtonBox
	{
		public UnityEngine.UI.Button ButtonObject;
		public UnityEngine.UI.Image CostItemImage;
		public TMPro.TextMeshProUGUI CostNumberText;
		public UnityEngine.UI.Image NumberImage;
	}
	/// <summary>
	/// Button art per genre: OneSprite or TenSprite is picked by whether the button count is 1, and
	/// OkButtonSprite or NgButtonSprite by CanSummon.
	/// </summary>
	[Serializable]
	public struct ButtonSpriteBox
	{
		public Sprite OneSprite;
		public Sprite TenSprite;
		public Sprite OkButtonSprite;
		public Sprite NgButtonSprite;
	}
	/// <summary>
	/// Cost icons that GetCostItemSprite picks by cost item (friend points, jewels, anything else)
	/// and by whether the count is 1.
	/// </summary>
	[Serializable]
	public struct CostSpriteBox
	{
		public Sprite friendOneSprite;
		public Sprite friendTenSprite;
		public Sprite stoneOneSprite;
		public Sprite stoneTenSprite;
		public Sprite itemOneSprite;
		public Sprite itemTenSprite;
	}

	//-------------------------------------------------------
	// インスペクタ設定項目
	//-------------------------------------------------------
	public RectTransform charaRow0;
	/// <summary>
	/// Receives characters from the seventh onward; charaRow0 takes the first six.
	/// </summary>
	public RectTransform charaRow1;

	public LimitBox daemonLimit;
	public LimitBox monsterLimit;
	public LimitBox gimmickLimit;

	public GameObject summonButtonObject;
	public ButtonBox oneButton;
	public ButtonBox tenButton;

	public GameObject tutorialButtonObject;
	public Button tutorialApplyButton;
	public Button tutorialRetryButton;

	public ButtonSpriteBox premiumButtonSprite;
	public ButtonSpriteBox friendButtonSprite;
	public CostSpriteBox costSprite;
	public Party.dmCharaListItem charaPrefab;
	public GameObject charaParentPrefab;
	public CharaDialog.dmCharaWindow CharaWindowPrefab;
    public Button BuyButton;
    public Button BackButton;
    public dmLobbyPremiumConfirmDialog premiumConfirmDialogPrefab;
    public dmLobbyFriendConfirmDialog friendConfirmDialogPrefab;
    public UnityEngine.GameObject ConnectingParts;
    //-------------------------------------------------------
    // フィールド
    //-------------------------------------------------------
    private const string PLAYER_PREF_TUTORIAL_CAUTION_DISPLAY = "Tutorial/TUTORIAL_SUMMON_CAUTION_DISPLAY";
	//チュートリアル召喚でお知らせダイアログの文言
	private const string TUTORIAL_CAUTION_MESSAGE = "チュートリアル召喚は何度でも引き直しできます！\nお気に入りのキャラクターを召喚しましょう。\n\n※★5のユニットは排出されません";

	/// <summary>
	/// Transforms of the placed character items, appended in SetupChara in result order.
	/// </summary>
	private List<RectTransform> charas_ = new List<RectTransform>();
	private dmSummonData summon_ = null;
	/// <summary>
	/// Button of the summon that produced this result; FindButton tries it first when it still
	/// qualifies.
	/// </summary>
	private dmSummonData.ButtonData button_ = null;
	/// <summary>
	/// Button chosen when its confirm dialog opened; it is handed to the animation scene if that
	/// dialog ends with OK.
	/// </summary>
	private dmSummonData.ButtonData execute_ = null;
	private List<dmCharacter> characters_ = null;
	private HashSet<long> firstCharacters_ = null;
	private dmPlayerExpandData expand_ = null;
	private dmRarityIconResource rarityIconResource_ = null;
	/// <summary>
	/// Run counts per genrecode. This is the same dictionary the scene setting holds; it is
	/// incremented once in SetupValue and passed on to the next summon.
	/// </summary>
	private Dictionary<string,int> numberOfRun_ = null;
	private CharaDialog.dmCharaWindow charaDialog_ = null;
	/// <summary>
	/// Character items whose image has not yet reported loading; the summon buttons stay hidden
	/// until this returns to zero.
	/// </summary>
	private int loadCharaImageWaiting_ = 0;
	/// <summary>
	/// Only one confirm dialog is open at a time: OnButtonClick ignores clicks while this is set,
	/// and Update clears it once the dialog is done.
	/// </summary>
	private ConfirmDialog confirmDialog_ = null;
	private RectTransform canvas_ = null;
	/// <summary>
	/// Scene to load on back; it stays null until OnBackClick falls back to the lobby or a tutorial
	/// retry sets it.
	/// </summary>
	private dmSceneController.ISceneSetting nextSceneSetting_ = null;
	/// <summary>
	/// False until Initialize finishes, and false again once back, tutorial apply or retry starts,
	/// so repeated clicks do nothing.
	/// </summary>
	private bool interactive_ = false;

	//-------------------------------------------------------
	// インターフェイス
	//-------------------------------------------------------
	public dmSummonData summon { get { return summon_; } }
	public dmSummonData.ButtonData button { get { return button_; } }
	public List<dmCharacter> characters { get { return characters_; } }
	public HashSet<long> firstCharacters { get { return firstCharacters_; } }
	public dmPlayerExpandData expand { get { return expand_; } }

	//-------------------------------------------------------
	// 関数群
	//-------------------------------------------------------
	private System.Collections.IEnumerator Start()
	{
		//リソースの取得
		rarityIconResource_ = this.GetComponent<dmRarityIconResource>();
		// Dialogs opened later are instantiated under this canvas.
		canvas_ = GameObject.Find("Canvas").GetComponent<RectTransform>();

        // Purchase stays disabled and the connecting indicator stays visible until Initialize
        // finishes the setup.
        if (BuyButton != null)
        {
            BuyButton.interactable = false;
        }

        if (ConnectingParts != null)
        {
            ConnectingParts.SetActive(true);
        }
		//召喚シーン遷移時にボタンが表示されていないのでBGM切り替えをここで。
		dmBGM.Instance.CrossFade(dmBGM.SummonResult);

		// Players at or before the tutorial summon step wait for the tutorial API call before the
		// screen is built.
		if ( (int)dmPlayer.Instance.tutorial <= (int)dmPlayer.Tutorial.TutorialSummon)
		{
			yield return CallApi.Call<Api.My.Tutorial>(new Api.My.Tutorial());
		}


        // Listeners are cleared first so that only OnBackClick runs on back.
        BackButton.onClick.RemoveAllListeners();
        BackButton.onClick.AddListener(OnBackClick);

		Initialize();
		yield break;
	}

	/// <summary>
	/// 毎フレーム処理
	/// </summary>
	private void Update()
	{
		//キャラクター情報ダイアログを閉じた
		if((charaDialog_ != null)
		&& (charaDialog_.done))
		{
			// The dialog's userData is cast back to the list item that opened it, and that item's
			// display is rebuilt with the same callbacks as in SetupChara.
			Party.dmCharaListItem chara = charaDialog_.userData as Party.dmCharaListItem;
			if(chara != null)
			{	//アイテム画像の設定：再設定
				chara.Setup(Party.dmCharaListItem.SummaryType.Rarity
						,chara.chara
						,false
						,rarityIconResource_
						,OnCharaImageLoad
						,OnCharaClick
						,null);
			}
			GameObject.Destroy(charaDialog_.gameObject);
			charaDialog_ = null;
		}
		//確認ダイアログが閉じたら
		if((confirmDialog_ != null)
		&& (confirmDialog_.done))
		{
			// The field is cleared before Close so the dialog is not handled twice and a new one
			// may open; the local copy stays available to the close callback.
			ConfirmDialog dialog = confirmDialog_;
			confirmDialog_ = null;
			//OKなら次はアニメシーンへ遷移する
			if(dialog.ok)
			{
				//画面が反応しないのでボタン非表示
				summonButtonObject.SetActive(false);
            }
			// The scene change waits for the close callback; new flags are restored first, then
			// the animation scene gets the summon, the chosen button, the cap data and the run
			// counts.
			dialog.Close(()=>{
				if(dialog.ok)
				{
					RestoreNewFlag();
					dmSceneController.Instance.LoadScene(new dmSummonAnimSetting(summon
																				,execute_
																				,expand_
																				,numberOfRun_));
				}
			});
		}

	}
	//-------------------------------------------------------
	// 非公開関数
	//-------------------------------------------------------
	//画面初期化
	private void Initialize()
	{
		// Order matters: SetupValue fills the fields the other steps read and bumps the run count
		// before SetupButton asks CanSummon, so a once-only or once-a-day button of this summon is
		// already seen as used.
		SetupValue();
		SetupChara();
		SetupLimit();
		SetupButton(oneButton, 1);
		// Non-Friend genres look for a button whose number is 11 and the Friend genre for 10; in
		// both cases GetNumberSprite shows the ten sprite, since the count is not 1.
		SetupButton(tenButton, (summon.genre != dmSummonData.Genre.Friend) ? 11 : 10);

		// Tutorial mode replaces the back and summon buttons with apply and retry and may show the
		// one-time caution; otherwise back and purchase are enabled.
		if ( (int)dmPlayer.Instance.tutorial <= (int)dmPlayer.Tutorial.TutorialSummon)
		{
            BackButton.gameObject.SetActive(false);
         	summonButtonObject.SetActive(false);
			tutorialButtonObject.SetActive(true);
			tutorialApplyButton.onClick.AddListener(this.OnClickTutorialApply);
			tutorialRetryButton.onClick.AddListener(this.OnClickTutorialRetry);
            if (BuyButton != null)
            {
                BuyButton.interactable = false;
            }
            CreateTutorialCautionDialog();
		}
		else
		{
            BackButton.gameObject.SetActive(true);
			tutorialButtonObject.SetActive(false);
            if (BuyButton != null)
            {
                BuyButton.interactable = true;
            }
        }

        // Setup completes only here, so the indicator hides and clicks are accepted from this
        // point.
        if (ConnectingParts != null)
        {
            ConnectingParts.SetActive(false);
        }

		interactive_ = true;
	}

	/// <summary>
	///チュートリアル召喚でお知らせダイアログ表示
	/// <remarks>
	/// [永続]チュートリアル召喚お知らせ文言を表示しない
	/// </remarks>
	/// </summary>
	private void CreateTutorialCautionDialog()
	{
		//チュートリアル召喚でお知らせダイアログ表示
		bool isOnceSummonCautionDisplay = PlayerPrefs.GetInt(PLAYER_PREF_TUTORIAL_CAUTION_DISPLAY, 0) == 0;

		// The preference defaults to 0, so the caution appears on the first tutorial result only;
		// after showing it the flag is stored as 1 and saved at once, so a retry does not show it
		// again.
		if (!isOnceSummonCautionDisplay)
		{
			return;
		}
		dmConfirmDialog.Create(TUTORIAL_CAUTION_MESSAGE, "閉じる", false, true);

		PlayerPrefs.SetInt(PLAYER_PREF_TUTORIAL_CAUTION_DISPLAY, 1);
		PlayerPrefs.Save();
	}

	//値設定
	private void SetupValue()
	{
		// The scene was loaded with a dmSummonResultSetting; numberOfRun_ then refers to the same
		// dictionary as that setting.
		dmSummonResultSetting setting = dmSceneController.Instance.sceneSettting as dmSummonResultSetting;
		summon_ = setting.summon;
		button_ = setting.button;
		characters_ = setting.characters;
		firstCharacters_ = setting.firstCharacters;
		expand_ = setting.expand;
		numberOfRun_ = setting.numberOfRun;
		// The first run of a genrecode adds 1; later runs increment it, for example 2 becomes 3.
		if(numberOfRun_.ContainsKey(summon.genrecode) == true)
		{
			numberOfRun_[summon.genrecode]++;
		}
		else
		{
			numberOfRun_.Add(summon.genrecode, 1);
		}
	}
	//キャラ設定
	private void SetupChara()
	{
		loadCharaImageWaiting_ = 0;
		// Each character gets a parent slot in its row and a centred list item inside that slot;
		// its new flag is set from firstCharacters before Setup so the item can show it.
		for(int i=0;i<characters.Count;i++)
		{
			//並べる先の列を決定
			RectTransform row = (i < 6) ? charaRow0 : charaRow1;
			//並べる先の位置用アイテム
			GameObject line = Instantiate(charaParentPrefab, row);
			//実際に並べるアイテム
			Party.dmCharaListItem item = Instantiate(charaPrefab, line.GetComponent<RectTransform>());
			RectTransform t = item.GetComponent<RectTransform>();
			// Centre anchors, centre pivot and a zero position put the item in the middle of its
			// slot.
			Vector2 anchor = new Vector2(0.5f, 0.5f);

            characters[i].SetNewFlag(firstCharacters.Contains(characters[i].characterNo));
			item.Setup(Party.dmCharaListItem.SummaryType.Rarity,characters[i],false,rarityIconResource_,OnCharaImageLoad,OnCharaClick,null);

			t.anchorMax = anchor;
			t.anchorMin = anchor;
			t.pivot = anchor;
			t.anchoredPosition = Vector3.zero;
			charas_.Add(t);
			loadCharaImageWaiting_++;
		}
		// The summon buttons are hidden while images load; OnCharaImageLoad shows them again when
		// the last image reports.
		if(loadCharaImageWaiting_ > 0)
		{
			summonButtonObject.SetActive(false);
		}
	}
	//上限設定
	private void SetupLimit()
	{
		// Each box shows the owned characters of that element type against the cap in expand.
		daemonLimit.Setup(GetNowNumber(dmElementData.ElementType.Daemon), GetMaxNumber(dmElementData.ElementType.Daemon));
		monsterLimit.Setup(GetNowNumber(dmElementData.ElementType.Monster), GetMaxNumber(dmElementData.ElementType.Monster));
		gimmickLimit.Setup(GetNowNumber(dmElementData.ElementType.Gimmick), GetMaxNumber(dmElementData.ElementType.Gimmick));
	}
	//現在所持数を取得
	private int GetNowNumber(dmElementData.ElementType type )
	{
		// Counts the player's characters of one element type by walking the whole collection on
		// each call.
		IEnumerable<dmCharacter> result =
		from c in dmPlayer.Instance.characters
				where c.Value.elem.type == type
				select c.Value;
   		return result.Count<dmCharacter>();
	}
	//上限所持数を取得
	private int GetMaxNumber(dmElementData.ElementType type)
	{
		switch (type)
		{
			case dmElementData.ElementType.Daemon:
				return expand.daemon;
			case dmElementData.ElementType.Monster:
				return expand.monster;
			case dmElementData.ElementType.Gimmick:
				return expand.gimmick;
			// Types without a cap field show 0.
			default:
				return 0;
        }
	}

	//ボタンの見た目と性質を構築
	private void SetupButton(ButtonBox btnbox, int number)
	{
		//チュートリアル召喚1回目
		if(dmPlayer.Instance.tutorial == dmPlayer.Tutorial.TutorialSummon)
		{	btnbox.ButtonObject.gameObject.SetActive(false);
		}
		else
		{
			//ボタンを表示可能かどうか
			dmSummonData.ButtonData button = FindButton(number);
			if (button==null)
			{	btnbox.ButtonObject.gameObject.SetActive(false);
			}
			else
			{
				btnbox.ButtonObject.gameObject.SetActive(true);
				//消費
				btnbox.CostItemImage.sprite = GetCostItemSprite(button);
				// A button with no cost item shows the no-cost label; otherwise the label is
				// followed by the item's required number.
				btnbox.CostNumberText.text = button.item == null ? "無償" : "消費：" + button.item.number;
				btnbox.NumberImage.sprite = GetNumberSprite(button);
				btnbox.ButtonObject.GetComponent<Image>().sprite = GetButtonSprite(button);
				// When CanSummon fails, the button stays visible but is disabled and uses the NG
				// sprite from GetButtonSprite.
				btnbox.ButtonObject.interactable = CanSummon(button);
				btnbox.ButtonObject.onClick.RemoveAllListeners();
				// The lambda captures this call's button, so each ButtonBox sends its own data.
				btnbox.ButtonObject.onClick.AddListener(()=>{
					OnButtonClick(button);
				});
			}
		}
	}
	//アイテム消費スプライトを取得
	private Sprite GetNumberSprite(dmSummonData.ButtonData button)
	{
		if(summon.genre == dmSummonData.Genre.Friend)
		{
			// Any count other than 1 uses the ten sprite, for example 11.
			return (button.number!=1) ? friendButtonSprite.TenSprite : friendButtonSprite.OneSprite;
		}
		else
		{
			return (button.number!=1) ? premiumButtonSprite.TenSprite : premiumButtonSprite.OneSprite;
		}
	}
	//ボタンスプライトを取得
	private Sprite GetButtonSprite(dmSummonData.ButtonData button)
	{
		if(summon.genre == dmSummonData.Genre.Friend)
		{
			return CanSummon(button) ? friendButtonSprite.OkButtonSprite : friendButtonSprite.NgButtonSprite;
		}
		else
		{
			return CanSummon(button) ? premiumButtonSprite.OkButtonSprite : premiumButtonSprite.NgButtonSprite;
		}
	}
	//ボタンピクトを取得
	private Sprite GetCostItemSprite(dmSummonData.ButtonData button)
	{
        if (button.item == null)
        {
            // Free buttons use the one-count icon: stone for non-Friend genres, friend points for
            // the Friend genre.
            return (summon.genre != dmSummonData.Genre.Friend) ? costSprite.stoneOneSprite : costSprite.friendOneSprite;
		}
        if (button.item.no == dmItemDataSet.JEWEL)
        {
            return (button.number != 1) ? costSprite.stoneTenSprite : costSprite.stoneOneSprite;
        }
		if(button.item.no == dmItemDataSet.FRIEND_POINT)
        {
            return (button.number != 1) ? costSprite.friendTenSprite : costSprite.friendOneSprite;
        }
        // Items other than jewels and friend points get the generic item icon.
        return (button.number != 1) ? costSprite.itemTenSprite : costSprite.itemOneSprite;
    }

    //ボタンを検索（同一種の別ボタンが定義されているケースを想定）
    private dmSummonData.ButtonData FindButton(int number)
    {
		//召喚スペシャルオファー
		if((number == button.number) && (button.isNumberLimit==false) && (button.item != null) && CanSummon(button))
		{
			return button;
		}

		//商品の優先順位
		//1. SpecialItemがあるボタン			数量限定を除外する
		//2. SummonCardがあるボタン				数量限定を除外する
		//3. PointItemがあるボタン				数量限定を除外する
		//4. 無料召喚プレミアム召喚ボタン		数量限定を除外する
		//5. 無料召喚プレミアム召喚以外のボタン	数量限定を除外する

		List<dmSummonData.ButtonData> shuffle = new List<dmSummonData.ButtonData>(summon.buttons);
		// Sorting a copy with ButtonData.Sorter leaves summon.buttons in its own order for the
		// second pass.
		shuffle.Sort(dmSummonData.ButtonData.Sorter);
        // Holds the first usable item button in sorted order that is neither a special item nor a
        // summon card button.
        dmSummonData.ButtonData other = null;
		//1. SpecialItemがあるボタン			数量限定を除外する
		foreach(dmSummonData.ButtonData s in shuffle)
		{
			if(s.number != number)
			{
				continue;
			}
			if (s.isNumberLimit == true)
			{	//個数制限のあるボタンは除外
				continue;
			}
			if(s.item == null)
			{
				continue;
			}
			// This pass only accepts buttons that CanSummon allows.
			if(!CanSummon(s))
			{
				continue;
			}
			if (s.isSpecialItemSummon == true)
			{	//スペシャルアイテム指定あり
				return s;
			}
            if (s.isSummonCard == true)
            {   //召喚カードあり
                return s;
            }
            if (other == null)
			{
				other = s;
			}
		}
		// A usable item button with the right count wins over anything the second pass could find.
		if(other != null)
		{
			return other;
		}

		// The Premium genre prefers jewels; every other genre prefers friend points.
		int pmItemNo = (summon.genre != dmSummonData.Genre.Premium) ? dmItemDataSet.FRIEND_POINT : dmItemDataSet.JEWEL;
		//2. SummonCardがあるボタン				数量制限の無い
		//3. PointItemがあるボタン				数量限定を除外する
		//4. 無料召喚プレミアム召喚ボタン		数量限定を除外する
        foreach (dmSummonData.ButtonData s in summon.buttons)
        {
			// The second pass walks summon.buttons unsorted and does not call CanSummon, so a
			// button found here may show as disabled; other is always null on entry, because a
			// non-null value returned above.
			if (s.number != number)
			{	//対象外の商品数
				continue;
			}
            if (s.isNumberLimit == true)
            {   //個数制限のあるボタンは除外
                continue;
            }
            if (s.item == null)
			{	//無料はここには無いはず
				continue;
			}
            if (s.isSpecialItemSummon == true)
            {   //スペシャルアイテム指定あり
                return s;
            }
            if (s.isSummonCard == true)
            {   //召喚カードあり
                return s;
            }
            if (s.item.no == pmItemNo)
            {	//召喚アイテム
                return s;
            }
            if (other == null)
            {
                other = s;
            }
        }
        //5. 無料召喚プレミアム召喚以外のボタン	数量限定を除外する
        if (other != null)
        {
            return other;
        }

        // Null means no button with this count has an item cost without a quantity limit, so
        // SetupButton hides the box.
        return null;
    }

    /// <summary>
    /// Wrapper that drops the failure reason from the full check.
    /// </summary>
    bool CanSummon(dmSummonData.ButtonData button)
    {
        SummonFailure failure;
        if (CanSummon(summon, button, out failure))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    //キャラ画像のロード完了（全アイテム）
	private void OnCharaImageLoad(Party.dmCharaListItem chara)
	{
		// The counter is guarded at zero, so reloads started from Update after the window closes
		// neither push it negative nor show the buttons again.
		if(loadCharaImageWaiting_ > 0)
		{
			loadCharaImageWaiting_--;
			if(loadCharaImageWaiting_ == 0)
			{
				summonButtonObject.SetActive(true);
			}
		}
	}
	//キャラクリック
	private void OnCharaClick(Party.dmCharaListItem chara)
	{
		// Only one character window may be open at a time.
		if (CharaDialog.dmCharaWindow.isEnableWindow) return;

		charaDialog_ = Instantiate( CharaWindowPrefab, canvas_);

		charaDialog_.Setup(chara.chara,chara);
	}
	//ボタンクリック
	private void OnButtonClick(dmSummonData.ButtonData button)
	{
		if(!interactive_)
		{
			return;
		}
		// A second click while a confirm dialog is open is ignored.
		if(confirmDialog_ != null)
		{
			return;
		}
		// Genres other than Premium and Friend open no dialog and leave execute_ unchanged.
		switch (summon.genre)
		{
			case dmSummonData.Genre.Premium:
				confirmDialog_ = Instantiate(premiumConfirmDialogPrefab, canvas_);
				break;
			case dmSummonData.Genre.Friend:
				confirmDialog_ = Instantiate(friendConfirmDialogPrefab, canvas_);
				break;
		}
		if (confirmDialog_ != null)
		{
			confirmDialog_.Setup(this, summon, button);
			execute_ = button;
		}
	}



	void OnBackClick()
	{
		if( !interactive_) return;

		interactive_ = false;

		// A setting chosen earlier is kept; otherwise the back button returns to the lobby for
		// this summon's number.
		if( nextSceneSetting_ == null )
		{
			nextSceneSetting_ = new dmLobbySetting(summon.no);
		}
		// New flags are restored before any scene change that leaves this screen.
		RestoreNewFlag();
		dmSceneController.Instance.LoadScene(nextSceneSetting_);
	}

	private void OnClickTutorialApply()
	{
		if( !interactive_ ) return;

		interactive_ = false;

		StartCoroutine( TutorialEndRoutine() );
	}



	/// <summary>
	/// Each API call is awaited in turn. The server tutorial step is advanced first, then the
	/// player's data are reloaded, and only after that is the next tutorial scene chosen from the
	/// player's current tutorial value.
	/// </summary>
	System.Collections.IEnumerator TutorialEndRoutine()
	{
		if( ConnectingParts != null )
		{
            ConnectingParts.SetActive( true );
		}

		//サーバー側のチュートリアルステップを更新。
		yield return CallApi.Call<Api.My.TutorialUpdate>(new Api.My.TutorialUpdate(dmPlayer.Tutorial.TutorialSummon));

        // 召喚したキャラクターを追加。
        yield return CallApi.Call<Api.My.Characters>(new Api.My.Characters());

        //マスタースキル更新
        yield return CallApi.Call<Api.My.MasterSkills>(new Api.My.MasterSkills());

		yield return CallApi.Call<Api.My.Items>(new Api.My.Items());
        yield return CallApi.Call<Api.My.Deck>(new Api.My.Deck());
        yield return CallApi.Call<Api.My.Point>(new Api.My.Point());

        // 更新したユーザ情報を取得。
        yield return CallApi.Call<Api.My.Player>(new Api.My.Player());

        if ( ConnectingParts != null )
		{
            ConnectingParts.SetActive( false );
		}
		dmSceneController.ISceneSetting setting = Tutorial.dmTutorialManager.Instance.GetTutorialSceneSetting( dmPlayer.Instance.tutorial );

		dmSceneController.Instance.LoadScene( setting );
	}

	private void OnClickTutorialRetry()
	{
		if( !interactive_ ) return;

		interactive_ = false;

		// Local caches are emptied and the client is reset to the tutorial summon step, whose
		// scene then loads so the summon can be repeated.
		dmPlayer.Instance.deck.Clear();
		dmPlayer.Instance.characters.Clear();
		dmPlayer.Instance.masterskills.Clear();
		dmPlayer.Instance.items.Clear();

		dmPlayer.Instance.tutorial = dmPlayer.Tutorial.TutorialSummon; //プレイヤーのチュートリアル状況のみ更新
        nextSceneSetting_ = Tutorial.dmTutorialManager.Instance.GetTutorialSceneSetting( dmPlayer.Instance.tutorial );
		dmSceneController.Instance.LoadScene( nextSceneSetting_ );
	}

	/// <summary>
	/// 回した回数を取得
	/// </summary>
	private int GetNumberOfRun(string genrecode)
	{
		// Genrecodes that have never run count as 0.
		int count;
		if(numberOfRun_.TryGetValue(genrecode, out count) == false)
		{
			count = 0;
		}
		return count;
	}

	/// <summary>
	/// 召喚が可能か判定
	/// </summary>
	/// <param name="summon">召喚データ</param>
	/// <param name="button">引く回数</param>
	/// <param name="failureReason">不成立の理由</param>
	/// <returns>成立すれば true を返します。</returns>
	public bool CanSummon( dmSummonData summon, dmSummonData.ButtonData button, out SummonFailure failureReason )
	{
		//カード所持限界数判定
		if( !dmPlayer.Instance.CheckLimitOver(expand) )
		{
			// Checks run in a fixed order: card limit, then run count, then cost. A full box
			// therefore reports CardLimit even when stones are also short.
			failureReason = SummonFailure.CardLimit;
			return false;
		}

		//実行回数判定
		if( button.isOnceDay && 0 < this.GetNumberOfRun(summon.genrecode) )
		{
			// isOnceDay and isOnce both fail once the genrecode has any recorded run; they differ
			// only in the reason reported.
			failureReason = SummonFailure.OnlyOnceDay;
			return false;
		}

		//実行回数判定
		if( button.isOnce && 0 < this.GetNumberOfRun(summon.genrecode) )
		{
			failureReason = SummonFailure.OnlyOnce;
			return false;
		}

		//有償専用召喚
		if( button.isPayOnly )
		{
			//購入の石が足りればOK
			if(dmPlayer.Instance.point.pay >= button.item.number)
			{
				// Pay-only buttons compare paid stones with item.number; for example, 30 paid
				// stones against a cost of 50 gives PayStoneShortage.
				failureReason = SummonFailure.None;
				return true;
			}
			else
			{
				failureReason = SummonFailure.PayStoneShortage;
				return false;
			}
		}
		else
		{
			//無償召喚
			if( button.item == null )
			{
				// A button with no item is free and passes once the limit and run checks have
				// passed.
				failureReason = SummonFailure.None;
				return true;
			}
			//アイテム登録情報を取得
			dmItemSet set = null;
			// An item missing from the inventory counts as too few: jewels report StoneShortage
			// and other items ItemShortage.
			if(dmPlayer.Instance.items.TryGetValue(button.item.no,out set) == false)
			{
				//見つからない
				failureReason = (button.item.no == dmItemDataSet.JEWEL) ? SummonFailure.StoneShortage : SummonFailure.ItemShortage;
				return false;
			}
			//登録されている所持数をチェック
			else if( set.number >= button.item.number )
			{
				// Holding exactly enough passes, for example 30 against a cost of 30; 29 fails
				// below.
				failureReason = SummonFailure.None;
				return true;
			}
			else
			{
				failureReason = (button.item.no == dmItemDataSet.JEWEL) ? SummonFailure.StoneShortage : SummonFailure.ItemShortage;
				return false;
			}
		}
	}

	/// <summary>
	/// characters_ の全キャラの new フラグを更新する
	/// </summary>
	private void RestoreNewFlag()
	{
		// Null before SetupValue runs, in which case nothing is updated.
		if (this.characters_ == null) return;

		foreach (var character in this.characters_)
		{
			character.UpdateNewFlag();
		}
	}
}
}
