/*
 * Drives the limit-break selection screen, where a chosen character's seed items raise its maximum
 * level by one per seed at a maso cost. Start wires the buttons, caches their Image components and
 * reads the cost table. After the player's dummy load it calls Initialize, which takes the
 * character from the current scene setting and hands it to UpdateChara. UpdateChara fills the
 * status panels and clamps the seed count. UpdateButtons, rerun after every count change,
 * recomputes the cost and enables or disables the increase, decrease and decide buttons, while the
 * other buttons only load other scenes with the character or count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Api.Training;

using TMPro;
using System;


namespace Training
{

    /// <summary>
    /// Inspector references are grouped under headers; the three private Image fields are filled
    /// from the buttons in Start and must exist before UpdateButtons swaps their sprites.
    /// </summary>
    public class dmLimitBreakChara : MonoBehaviour
    {
        [Header("キャラクターデータ")]
        public Image CharaImage;
        public Button CharaBackImage;

        [Header("種データ")]
        public Image SeedImage;
        public Image SeedBgImage;
        public Image SeedFrameImage;
        public TextMeshProUGUI SeedNameText;
        public TextMeshProUGUI SeedHasNumberText;
        public TextMeshProUGUI SeedUseNumberText;

        [Header("アイテム消費数変更")]
        public Button IncSeedButton;
        public Button DecSeedButton;
        public ButtonSpriteData IncButtonSprite;
        public ButtonSpriteData DecButtonSprite;

        [Header("コレリゼーションへの遷移")]
        public Button CorelizeButton;

        [Header("レベル上限突破")]
        /// <summary>レベル表示</summary>
        public List<TextMeshProUGUI> NowLevelText;
        /// <summary>状態ウィンドウ</summary>
        public GameObject StatusWindow;
        public TextMeshProUGUI BeforeMaxLevelText;
        [Header("変化後")]
        public TextMeshProUGUI AfterMaxLevelText;


        /// <summary>魔転可否表示</summary>
        public List<MatenImageData> MatenImage;
        public Sprite MatenOnSprite;
        public Sprite MatenOffSprite;

        public TextMeshProUGUI RequireMasoText;
        public TextMeshProUGUI NowMasoText;

        [Header("制限時")]
        public GameObject NgBoardObject;
        public TextMeshProUGUI NgBoardText;
        public Button NgBoardButton;
        /// <summary>
        /// Condition text for the NG board when limit break is not permitted and the character's
        /// element is Daemon; NgMessageOther is used for every other element.
        /// </summary>
        private string NgMessageDaemon =
@"限界突破を行うには
下記条件を満たす必要があります。

・4段階の魔転を行う
・レベル上限まで強化する";
        private string NgMessageOther =
@"限界突破を行うには
下記条件を満たす必要があります。

・レベル上限まで強化する";

        [Header("決定・戻る")]
        public Button DecideButton;
        public ButtonSpriteData DecideSprite;
        public Button BackButton;

        [Serializable]
        public struct ButtonSpriteData
        {
            public Sprite OkSprite;
            public Sprite NgSprite;
        }
        /// <summary>
        /// Each entry is one group of maten icons, and UpdateChara gives every group the same
        /// on/off sprites or hides all of them.
        /// </summary>
        [Serializable]
        public struct MatenImageData
        {
            public List<Image> MatenImage;
        }

        public dmItemFrameResource frameResource;

        private Image IncSeedImage;
        private Image DecSeedImage;
        private Image DecideImage;


        /// <summary>
        /// Currently selected character; null means no selection, and UpdateChara, UpdateButtons
        /// and LoadChara each branch on it.
        /// </summary>
        dmCharacter targetChara_ = null;
        dmRewardData seedItem_ = null;
        /// <summary>
        /// Number of seed items to consume; the new maximum shown is maxLevel plus this count.
        /// UpdateChara raises it to at least 1, cuts it to the owned seeds, then forces 0 when not
        /// permitted, and the buttons keep it there afterwards.
        /// </summary>
        int useNumber_ = 0;
        bool permitLimitBreak_ = false;
        
        /// <summary>
        /// Maso cost per level, indexed by the new maximum level; read once in Start before any
        /// cost is summed.
        /// </summary>
        dmMasoTableData.MasoTable limitbreakTable_;

        void Start()
        {
            CharaBackImage.onClick.AddListener(OnClickCharaSelect);
            IncSeedButton.onClick.AddListener(OnClickIncreaseButton);
            DecSeedButton.onClick.AddListener(OnClickDecreaseButton);
            CorelizeButton.onClick.AddListener(OnClickCorelizeButton);
            DecideButton.onClick.AddListener(OnClickDecideButton);
            BackButton.onClick.AddListener(OnClickBackButton);
            NgBoardButton.onClick.AddListener(OnClickPowerupButton);

            IncSeedImage = IncSeedButton.GetComponent<Image>();
            DecSeedImage = DecSeedButton.GetComponent<Image>();
            DecideImage = DecideButton.GetComponent<Image>();
            
            limitbreakTable_ = dmParams.LimitBreakTable();
                
            // Initialize runs only when the dummy load calls back, so no character data is shown
            // until then.
            StartCoroutine(dmPlayer.Instance.RunDummyLoad(() =>
            {
                Initialize();
            }));
        }

        private void Initialize()
        {
            // The cast yields null when the scene was opened with another setting type, and the
            // null-conditional then passes null, which shows the no-character state.
            var setting = dmSceneController.Instance.sceneSettting as dmLimitBreakCharaSetting;

            UpdateChara(setting?.chara);
        }

        private void UpdateChara(dmCharacter chara)
        {
            // A character whose maxLevel already equals dmParams.MaxLevel has nothing left to
            // raise, so it is treated as no selection.
            if ( chara != null && chara.maxLevel == dmParams.MaxLevel )
            {
                //上限解放を行っている場合は選択状態を解除する
                chara = null;
            }

            targetChara_ = chara;
            permitLimitBreak_ = chara != null ? chara.canLimitBreak : false;

            if (targetChara_ != null)
            {
                var seeditem = targetChara_.limitBreakSeedItem;
                var seedspec = targetChara_.limitBreakSeedSpec;

                // Wraps the seed item so its owned number, icon resource and rarity can be read
                // below, in LoadChara and in UpdateButtons.
                seedItem_ = new dmRewardData(seeditem);

                //キャラ画像などそのキャラにしかない情報表示
                StartCoroutine(LoadChara(targetChara_.characterNo));

                // Clamp the carried-over count: with 0 owned seeds it goes 0 to 1 to 0, and with 5
                // owned and a previous 7 it becomes 5; any value becomes 0 when not permitted.
                if(useNumber_ < 1)
                {
                    useNumber_ = 1;
                }
                if ( useNumber_ > seedItem_.number)
                {
                    useNumber_ = seedItem_.number; 
                }
                if (!permitLimitBreak_)
                {
                    useNumber_ = 0;
                }


                StatusWindow.SetActive(true);
                SeedNameText.text = seedspec.name;
                SeedHasNumberText.text = seedItem_.number.ToString();
                foreach (var levelText in NowLevelText)
                {
                    levelText.text = targetChara_.level.ToString();
                }
                BeforeMaxLevelText.text = targetChara_.maxLevel.ToString();

                if (targetChara_.elem.type == dmElementData.ElementType.Daemon)
                {
                    foreach (var maten in MatenImage)
                    {
                        // The first icons, as many as the character's maten value, get the on
                        // sprite and the rest of each group the off sprite; with maten 2 and four
                        // icons, icons 0 and 1 are on and 2 and 3 off.
                        for (int i = 0; i < targetChara_.maten; i++)
                        {
                            maten.MatenImage[i].sprite = MatenOnSprite;
                        }
                        for (int i = targetChara_.maten; i < maten.MatenImage.Count; i++)
                        {
                            maten.MatenImage[i].sprite = MatenOffSprite;
                        }
                    }
                }
                else
                {
                    //魔転画像使用しないように
                    foreach (var maten in MatenImage)
                    {
                        // Non-Daemon characters have no maten display, so the icons are hidden
                        // instead of given sprites.
                        for (int i = 0; i < maten.MatenImage.Count; i++)
                        {
                            maten.MatenImage[i].gameObject.SetActive(false);
                        }
                    }

                }



            }
            else
            {
                // An empty item placeholder keeps seedItem_ non-null with a zero count while
                // nothing is selected.
                seedItem_ = new dmRewardData(dmRewardData.Genre.Item, 0, 0);
                useNumber_ = 0;

                StatusWindow.SetActive(false);
                SeedNameText.text = string.Empty;
                SeedHasNumberText.text = "0";
                foreach (var levelText in NowLevelText)
                {
                    levelText.text = string.Empty;
                }
                BeforeMaxLevelText.text = string.Empty; ;

                //魔転画像使用しないように
                foreach (var maten in MatenImage)
                {
                    for (int i = 0; i < maten.MatenImage.Count; i++)
                    {
                        maten.MatenImage[i].gameObject.SetActive(false);
                    }
                }



            }

            // The buttons depend on targetChara_, useNumber_ and permitLimitBreak_, so they are
            // refreshed only after all three are set.
            this.UpdateButtons();

        }

        /// <summary>指定キャラと種アイテムの画像を読み込む</summary>
        private IEnumerator LoadChara(long charaNo)
        {
            // Both loads are awaited one after the other before anything is shown; the textures
            // come back through callbacks into these locals.
            Texture2D charatexture = null;
            yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/", targetChara_.card_bundle_path, targetChara_.card_asset_path, (t, r, m) =>
            {
                charatexture = t;
            });

            Texture2D itemtexture = null;
            yield return seedItem_.resource.Load<Texture2D>((t, r, m) =>
            {
                itemtexture = t;
            });

            // If the selection was cleared or replaced by another character while loading, the
            // textures are dropped so they do not overwrite the newer display.
            if (targetChara_ == null || targetChara_.characterNo != charaNo)
            {
                yield break;
            }

            if (charatexture != null)
            {
                var sprite = Sprite.Create(charatexture, new Rect(0.0f, 0.0f, charatexture.width, charatexture.height), new Vector2(0.5f, 0.5f));
                CharaImage.sprite = sprite;
            }
            if (itemtexture != null)
            {
                var sprite = Sprite.Create(itemtexture, new Rect(0.0f, 0.0f, itemtexture.width, itemtexture.height), new Vector2(0.5f, 0.5f));
                SeedImage.sprite = sprite;
                // Background and frame follow the seed item's rarity and are set only when its
                // icon texture loaded.
                SeedBgImage.sprite = frameResource.GetItemBgSprite(seedItem_.rarity);
                SeedFrameImage.sprite = frameResource.GetItemFrameSprite(seedItem_.rarity);
            }


        }

        private void UpdateButtons()
        {
            if (targetChara_ != null)
            {

                //限界突破に必要な魔力を取得
                int require_maso = 0;
                int now_maso = dmPlayer.Instance.point.maso;
                // Cost is the sum of table entries for each new level: with maxLevel 80 and
                // useNumber_ 2 it is table[81] + table[82], and a count of 0 costs 0.
                for (int i = 1; i <= useNumber_; i++)
                {
                    require_maso += limitbreakTable_[targetChara_.maxLevel + i];
                }

                //決定ボタンを押して大丈夫そうか？
                bool useOK = (now_maso >= require_maso) &&
                             (permitLimitBreak_) ;

                //消費数増加ボタンを押していいか
                bool incOK = (permitLimitBreak_) &&
                              ((useNumber_ + 1) <= seedItem_.number) &&
                               !(targetChara_.maxLevel + useNumber_ + 1 > 100);

                //消費数減少ボタンを押していいか
                bool decOK = (useNumber_ > 1);


                AfterMaxLevelText.text = (targetChara_.maxLevel + useNumber_).ToString();

                RequireMasoText.text = require_maso.ToString();



                DecSeedImage.sprite = (decOK) ? DecButtonSprite.OkSprite : DecButtonSprite.NgSprite;
                DecSeedButton.interactable = decOK;

                IncSeedImage.sprite = (incOK) ? IncButtonSprite.OkSprite : IncButtonSprite.NgSprite;
                IncSeedButton.interactable = incOK;

                DecideImage.sprite = (useOK) ? DecideSprite.OkSprite : DecideSprite.NgSprite;
                DecideButton.interactable = useOK;

                SeedUseNumberText.text = useNumber_.ToString();
                NowMasoText.text = now_maso.ToString();

                // When not permitted the NG board is shown, with the Daemon text adding the maten
                // condition.
                if (permitLimitBreak_)
                {
                    NgBoardObject.SetActive(false);
                }
                else
                {
                    NgBoardObject.SetActive(true);
                    if (targetChara_.elem.type == dmElementData.ElementType.Daemon)
                        NgBoardText.text = NgMessageDaemon;
                    else
                        NgBoardText.text = NgMessageOther;

                }

            }
            else
            {
                // Without a character every control is disabled and only the player's current maso
                // is shown.
                AfterMaxLevelText.text = string.Empty;

                RequireMasoText.text = "0";

                DecSeedImage.sprite = DecButtonSprite.NgSprite;
                DecSeedButton.interactable = false;

                IncSeedImage.sprite = IncButtonSprite.NgSprite;
                IncSeedButton.interactable = false;

                DecideImage.sprite = DecideSprite.NgSprite;
                DecideButton.interactable = false;

                SeedUseNumberText.text = "0";
                NowMasoText.text = dmPlayer.Instance.point.maso.ToString() ;
            }
        }

        void OnClickCharaSelect()
        {
            // Passes the current selection, possibly null, to the character chooser scene.
            dmChoseLimitBreakCharaSetting chara_select = new dmChoseLimitBreakCharaSetting(targetChara_);
            dmSceneController.Instance.LoadScene(chara_select);
        }

        void OnClickIncreaseButton()
        {
            // No bounds check here; the range relies on UpdateButtons having disabled the button
            // at its limit.
            useNumber_++;
            this.UpdateButtons();
        }

        void OnClickDecreaseButton()
        {
            useNumber_--;
            this.UpdateButtons();
        }

        void OnClickCorelizeButton()
        {
            dmSceneController.Instance.LoadScene(new Atelier.dmAlchemySetting());
        }

        void OnClickPowerupButton()
        {
            // Gimmick elements go to their own power-up scene; every other element goes to the
            // training scene with the same character.
            if (targetChara_.elemtype == dmElementData.ElementType.Gimmick)
                dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(targetChara_, null));
            else
                dmSceneController.Instance.LoadScene(new dmTrainingCharaSetting(targetChara_));
    
        }

        void OnClickDecideButton()
        {
            // A count of 0 would change nothing, so the press is ignored.
            if (useNumber_ == 0)
            {
                return;
            }

            // The animation scene receives the character and the number of seeds to apply.
            dmLimitBreakAnimSetting anime = new dmLimitBreakAnimSetting(targetChara_,useNumber_);
            dmSceneController.Instance.LoadScene(anime);
        }

        void OnClickBackButton()
        {
            dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
        }

    }
}
