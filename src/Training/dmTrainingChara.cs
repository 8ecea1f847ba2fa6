/*
 * Builds the training screen for one base character and its feed characters, taken from the scene
 * setting held by the scene controller. Start copies that selection and wires the buttons. It then
 * runs UpdateSpec, which computes the post-training level, stats, gauge values and maso cost into
 * fields, and UpdateUI, which pushes those fields into the texts, the gauge and the boards. The
 * card image and the feed icons load asynchronously and share the loading_ counter, and the
 * Loading object is hidden when that counter drops to zero. Each button leaves by building a
 * setting object and loading another scene; dmTrainingCharaSetting is the setting that leads back
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Party;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Training {
    public class dmTrainingChara : MonoBehaviour {
        public GameObject CharaCaution;
        public Image CharaCard;
        public Button CharaButton;
        public GameObject CharaStatus;
        public GameObject FeedsCaution;
        public GameObject FeedsOwner;
        public Button FeedsButton;
        public TextMeshProUGUI LevelText;
        public TextMeshProUGUI MaxLevelText;
        public List<Image> MatenImage;
        public Sprite MatenOnSprite;
        public Sprite MatenOffSprite;
        public dmTrainingExpGauge ExpGauge;
        public TextMeshProUGUI GetExpText;
        public TextMeshProUGUI HpText;
        public TextMeshProUGUI HpCoefText;
        public TextMeshProUGUI AtkText;
        public TextMeshProUGUI AtkCoefText;
        public TextMeshProUGUI UseMasoText;
        public TextMeshProUGUI TotalMasoText;
        public GameObject Loading;
        public GameObject ConfirmDialogPrefab;
        public GameObject NgMatenBoard;
        public GameObject NgLimitBreakBoard;
        public Button CommitButton;
        public Sprite CommitOkSprite;
        public Sprite CommitNgSprite;
        public Color NormalTextColor = new Color( 1f,1f,1f,1f );
        public Color LevelupTextColor = new Color(0.33333334f,1f,0f,1f);

        /// <summary>
        /// Image on CommitButton, fetched in Start; its sprite swaps between CommitOkSprite and
        /// CommitNgSprite.
        /// </summary>
        Image CommitImage;
        dmCharacter chara = null;
        /// <summary>
        /// Slot components found under FeedsOwner in Start; slot i shows feeds[i].
        /// </summary>
        dmTrainingFeedItem[] feedItems;
        List<dmCharacter> feeds = new List<dmCharacter>();
        /// <summary>
        /// Results of UpdateSpec, read by UpdateChara; they only match the current chara and feeds
        /// after UpdateSpec has run.
        /// </summary>
        int totalExp = 0;
        int totalMaso = 0;
        int afterLevel = 0;
        int afterHp = 0;
        int afterAtk = 0;
        int incHp = 0;
        int incAtk = 0;
        /// <summary>
        /// Levels gained, which is afterLevel minus the current level; any value above zero
        /// switches texts to LevelupTextColor.
        /// </summary>
        int levelup = 0;
        /// <summary>
        /// expgauge and getgauge are the two values handed to ExpGauge.Set; the integer part of
        /// getgauge counts the levels gained.
        /// </summary>
        float expgauge = 0;
        float getgauge = 0;
        /// <summary>
        /// Number of image loads still pending; LoadCharaImage and UpdateFeed each raise it and
        /// lower it when their load ends.
        /// </summary>
        int loading_ = 0;

        // Start is called before the first frame update
        void Start() {
            // The cast yields null when the scene was opened with another setting type, which
            // leaves chara null and feeds empty.
            dmTrainingCharaSetting ss = dmSceneController.Instance.sceneSettting as dmTrainingCharaSetting;
            if( ss != null ) {
                this.chara = ss.baseChara;
                this.feeds = ss.feedCharas;
                // A missing or fully levelled base character is dropped together with its feeds,
                // so the screen opens in its empty state.
                if( chara == null || chara.level == dmParams.MaxLevel ) {
                    chara = null;
                    feeds = null;
                }
            }
            CharaButton.onClick.AddListener( OnClickChara );
            FeedsButton.onClick.AddListener( OnClickFeeds );
            CommitButton.onClick.AddListener( OnClickCommit );
            this.CommitImage = CommitButton.GetComponent<Image>();
            // The board buttons are hooked once here; the boards start hidden and UpdateChara
            // shows at most one of them.
            var limitButton = NgLimitBreakBoard.GetComponentInChildren<Button>();
            limitButton.onClick.AddListener( OnClickLimitBreak );
            NgLimitBreakBoard.SetActive( false );
            var materButton = NgMatenBoard.GetComponentInChildren<Button>();
            materButton.onClick.AddListener( OnClickMaten );
            NgMatenBoard.SetActive( false );
            feedItems = FeedsOwner.GetComponentsInChildren<dmTrainingFeedItem>();
            // UpdateSpec and UpdateFeeds iterate feeds, so it must be a list, even an empty one,
            // before they run.
            if( feeds == null ) {
                feeds = new List<dmCharacter>();
            }
            // UpdateSpec must run first because UpdateUI only displays the fields it fills.
            UpdateSpec();
            UpdateUI();
            if( chara != null ) {
                StartCoroutine( LoadCharaImage() );
            }
        }

        // Update is called once per frame
        void Update() {

        }

        void UpdateSpec() {
            // update params
            totalExp = 0;
            // This loop runs before the null check; Start leaves feeds empty whenever chara is
            // null, so chara.division is only read when a base character is set.
            foreach( var feed in feeds ) {
                totalExp += feed.CalcTrainingExp( chara.division );
            }
            if( chara != null ) {
                int nextExp = chara.exp + totalExp;
                // The local levelup holds the table row for the current level, not the field of
                // the same name; its maso is the cost per feed.
                var expTable = dmParams.CharaExpTable( chara.elem.type );
                var levelup = expTable.level( chara.level );
                // The level reached by the summed experience, then clamped to the character's own
                // maxLevel.
                int afterLevel = expTable.FindLevel( nextExp );
                if( afterLevel > chara.maxLevel ) {
                    afterLevel = chara.maxLevel;
                }
                var afterlevelup = expTable.level( afterLevel );
                this.levelup = afterLevel - chara.level;
                // Cost is the current level's maso times the feed count: 100 per feed with 3 feeds
                // gives 300.
                this.totalMaso = levelup.maso * feeds.Count;
                this.afterLevel = afterLevel;
                // A character with fixedParam keeps its present HP and attack, so incHp and incAtk
                // come out as zero.
                this.afterHp = chara.fixedParam ? chara.maxHp : chara.elem.CalcMaxHp( afterLevel ) + chara.hpCoef;
                this.afterAtk = chara.fixedParam ? chara.atk : chara.elem.CalcAtk( afterLevel ) + chara.atkCoef;
                this.incHp = this.afterHp - chara.maxHp;
                this.incAtk = this.afterAtk - chara.atk;

                if( chara.level < chara.maxLevel ) {
                    // expIntoLevel is experience past the start of the resulting level; at the cap,
                    // nextLevelExp equals expIntoLevel so the fraction becomes 1 and the gauge
                    // shows full.
                    float expIntoLevel = (float)( nextExp - afterlevelup.totalexp );
                    float nextLevelExp = (float)( ( afterLevel >= chara.maxLevel ) ? expIntoLevel : expTable.level( afterLevel + 1 ).exp );
                    // Levels gained plus the fraction into the next level: gaining 2 levels and
                    // ending 30 exp into a level that needs 100 gives 2.3.
                    getgauge = this.levelup + ( expIntoLevel / nextLevelExp );
                    // Current exp, measured from the resulting level's starting total, divided by
                    // the exp the next level needs.
                    expgauge = (float)( chara.exp - afterlevelup.totalexp ) / (float)expTable.level( chara.level + 1 ).exp;
                } else {
                    // A character already at maxLevel shows a full bar with nothing added.
                    getgauge = 0;
                    expgauge = 1;

                }
            } else {
                // Nothing can be derived without a base character, so every value falls back to
                // zero; ClearChara handles the display in that case.
                this.expgauge = 0;
                this.getgauge = 0;
                this.levelup = 0;
                this.afterLevel = 0;
                this.afterHp = 0;
                this.afterAtk = 0;
                this.incHp = 0;
                this.incAtk = 0;
                this.totalMaso = 0;
            }
        }

        void UpdateUI() {
            // update char info
            if( chara != null ) {
                // UpdateChara dereferences chara throughout, so it runs only when a base character
                // is set.
                UpdateChara(); // 変数反映
            } else {
                ClearChara();
            }

            // Feed slots are refreshed in both cases.
            UpdateFeeds();
        }

        void UpdateChara() {
            LevelText.text = afterLevel.ToString();
            // Level, gained exp, HP and attack turn LevelupTextColor whenever the feeds would
            // raise the level at least once.
            LevelText.color = ( levelup <= 0 ) ? NormalTextColor : LevelupTextColor;
            MaxLevelText.text = chara.maxLevel.ToString();
            if( chara.elem.type == dmCharacterElementDataBase.Type.CHARACTER ) {
                for( int i = 0; i < this.MatenImage.Count; i++ ) {
                    // The first maten slots get the on sprite: with maten 2 and five images,
                    // indices 0 and 1 are on and 2 to 4 are off.
                    MatenImage[ i ].sprite = ( chara.maten <= i ) ? MatenOffSprite : MatenOnSprite;
                    MatenImage[ i ].gameObject.SetActive( true );
                }
            } else {
                // Other element types hide every maten icon.
                foreach( var mag in MatenImage ) {
                    mag.gameObject.SetActive( false );
                }
            }
            // Jumps the gauge straight to the computed values without animation.
            ExpGauge.Set( expgauge, getgauge );
            GetExpText.text = "+" + totalExp.ToString();
            GetExpText.color = ( levelup <= 0 ) ? NormalTextColor : LevelupTextColor;
            HpText.text = afterHp.ToString();
            HpText.color = ( levelup <= 0 ) ? NormalTextColor : LevelupTextColor;
            AtkText.text = afterAtk.ToString();
            AtkText.color = ( levelup <= 0 ) ? NormalTextColor : LevelupTextColor;
            // Shows the raw difference, so a gain prints without a plus sign and a loss prints
            // with a minus.
            HpCoefText.text = incHp.ToString();
            AtkCoefText.text = incAtk.ToString();
            UseMasoText.text = totalMaso.ToString();

            // update my point info
            this.TotalMasoText.text = dmPlayer.Instance.point.maso.ToString();

            if( chara.level == chara.maxLevel ) { // 限界突破
                // At the level cap, a CHARACTER-type unit below MaxMaten gets the maten board; any
                // other capped unit gets the limit-break board.
                if( chara.elem.type == dmCharacterElementDataBase.Type.CHARACTER && chara.maten < dmParams.MaxMaten ) {
                    NgMatenBoard.SetActive( true );
                } else {
                    NgLimitBreakBoard.SetActive( true );
                }
            } else {
                NgLimitBreakBoard.SetActive( false );
                NgMatenBoard.SetActive( false );
            }
            // Commit is enabled only with at least one feed and enough maso to pay totalMaso;
            // otherwise the button is disabled and shows CommitNgSprite.
            if( feeds.Count > 0 ) {
                if( totalMaso > dmPlayer.Instance.point.maso ) {
                    CommitButton.interactable = false;
                    CommitImage.sprite = CommitNgSprite;
                } else {
                    CommitButton.interactable = true;
                    CommitImage.sprite = CommitOkSprite;
                }
            } else {
                CommitButton.interactable = false;
                CommitImage.sprite = CommitNgSprite;
            }
        }

        /// <summary>
        /// Loads the card into CharaCard, counted in loading_ so that Loading stays visible until
        /// the count of pending loads falls to zero.
        /// </summary>
        IEnumerator LoadCharaImage() {
            loading_++;
            yield return dmBundleManager.Get().LoadImage( "chara/", chara.card_bundle_path, chara.card_asset_path, CharaCard );
            // Clamped so that a surplus decrement cannot leave the counter negative.
            if( --loading_ <= 0 ) {
                loading_ = 0;
                Loading.SetActive( false );
            }
        }

        /// <summary>
        /// Empty state: the caution is shown, the card, status and both boards are hidden, and the
        /// commit button object itself is deactivated rather than only disabled.
        /// </summary>
        void ClearChara() {
            CharaCaution.gameObject.SetActive( true );
            CharaCard.gameObject.SetActive( false );
            CharaStatus.SetActive( false );
            UseMasoText.text = "0";
            TotalMasoText.text = dmPlayer.Instance.point.maso.ToString();
            NgLimitBreakBoard.SetActive( false );
            NgMatenBoard.SetActive( false );
            CommitButton.gameObject.SetActive( false );
            CommitImage.sprite = CommitNgSprite;
        }

        void UpdateFeeds() {
            if( feeds.Count > 0 ) {
                FeedsCaution.gameObject.SetActive( false );
            } else {
                FeedsCaution.gameObject.SetActive( true );
            }

            // Slots beyond the feed count are hidden, and feeds beyond the slot count are not
            // shown at all.
            for( int i = 0; i < this.feedItems.Length; i++ ) {
                if( i < feeds.Count ) {
                    UpdateFeed( feeds[ i ], feedItems[ i ] );
                } else {
                    feedItems[ i ].gameObject.SetActive( false );
                }
            }
        }
        /// <summary>
        /// The item calls back once its icon has loaded; that callback lowers the loading_ count
        /// raised here. The parameter chara shadows the field of the same name.
        /// </summary>
        void UpdateFeed( dmCharacter chara, dmTrainingFeedItem item ) {
            loading_++;
            item.gameObject.SetActive( true );
            item.SetupChara( chara, ( i ) => {
                if( --loading_ <= 0 ) {
                    Loading.SetActive( false );
                }
            } );
        }

        void OnClickChara() {
            // Opens the character list to pick a new base, passing the current scene setting along
            // inside the list setting.
            var ss = new dmCharaListSetting( "04200_choseEvoBase",
                                            dmCharaListFilter.Limitter.DaemonOnly,
                                            dmCharaListItem.SummaryType.Rarity,
                                            dmCharaListView.CharaDialogType.LongTouch,
                                            1, false, true, false, 0,
                                            (dmDeck)null,
                                            CardType.Empty,
                                            dmSceneController.Instance.sceneSettting,
                                            false );
            dmSceneController.Instance.LoadScene( ss.sceneName, ss );
        }

        void OnClickFeeds() {
            // Feed selection needs a base character that is below its maxLevel.
            if( chara == null ) {
                return;
            }
            if( chara.level == chara.maxLevel ) {
                return;
            }

            dmChoseTrainingFeedsSetting ss = new dmChoseTrainingFeedsSetting();
            ss.baseChara = this.chara;
            // The chooser receives this same List instance, not a copy, so changes made there
            // reach this list too.
            ss.feedCharas = this.feeds;
            dmSceneController.Instance.LoadScene( ss.sceneName, ss );
        }

        bool CanTraining() {
            if( chara == null || feeds.Count == 0 ) {
                return false;
            }
            // Recomputes the same cost as UpdateSpec and checks it against the player's maso at
            // click time, rather than relying on the button state.
            int total = dmParams.CharaExpTable( chara.elem.type ).level( chara.level ).maso * feeds.Count;
            if( total > dmPlayer.Instance.point.maso ) {
                return false;
            }
            return true;
        }

        void OnClickCommit() {
            if( !CanTraining() ) {
                return;
            }

            bool star4 = false;
            // Any feed of rarity 4 or higher requires confirmation before training starts.
            foreach( var feed in feeds ) {
                if( feed.elem.rarity >= 4 ) {
                    star4 = true;
                }
            }
            if( star4 ) {
                // The dialog is parented to the object named Canvas; training starts only when the
                // dialog closes with true, and a cancel leaves this screen as it is.
                GameObject canvas = GameObject.Find( "Canvas" );
                GameObject cdprefab = GameObject.Instantiate( ConfirmDialogPrefab, canvas.GetComponent<RectTransform>() );
                var cd = cdprefab.GetComponent<dmTrainingConfirmDialog>();
                cd.OnClose.AddListener( ( bool r ) => {
                    if( r ) {
                        MoveToTraining();
                    }
                } );
            } else {
                MoveToTraining();
            }
        }

        /// <summary>
        /// Reached from the maten board, which is shown only for a capped CHARACTER-type unit below
        /// MaxMaten.
        /// </summary>
        void OnClickMaten() {
            var ss = new dmMatenCharaSetting();
            ss.baseChara = chara;
            dmSceneController.Instance.LoadScene( ss.sceneName, ss );
        }

        /// <summary>
        /// Reached from the limit-break board, which is shown for every other capped unit.
        /// </summary>
        void OnClickLimitBreak() {
            var ss = new dmLimitBreakCharaSetting();
            ss.chara = chara;
            dmSceneController.Instance.LoadScene( ss.sceneName, ss );
        }

        void MoveToTraining() {
            dmTrainingAnimSetting ss = new dmTrainingAnimSetting();
            ss.chara = this.chara;
            ss.feeds = this.feeds;
            dmSceneController.Instance.LoadScene( ss.sceneName, ss );
        }
    }
    /// <summary>
    /// Scene setting that Start reads; baseChara and feedCharas carry the selection into this
    /// scene.
    /// </summary>
    public class dmTrainingCharaSetting : dmSceneController.ISceneSetting {

        public dmCharacter baseChara = null;
        public List<dmCharacter> feedCharas = null;
        public dmTrainingCharaSetting() { }
        /// <summary>
        /// Leaves feedCharas null, and Start then substitutes an empty list.
        /// </summary>
        public dmTrainingCharaSetting( dmCharacter chara ) {
            this.baseChara = chara;
        }
        public string sceneName => "04210_majin_monster_strengthen";
    }
}
