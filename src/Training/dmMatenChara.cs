/*
 * Builds the screen that shows a character's next maten rank: what it costs, which items it needs
 * and whether it can be applied. Start takes the character from the current scene setting, and
 * Initialize fills every widget once before a coroutine loads the card image. The nested SkillBox
 * type draws one skill panel, and the result screen reuses it. Button handlers move to other
 * scenes and pass the character along where the next scene needs it.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using TMPro;

namespace Training
{
    public class dmMatenChara : MonoBehaviour
    {
        [SerializeField]
        public Image CharaImage;

        [SerializeField]
        public Button CharaBase;

        [SerializeField]
        public TextMeshProUGUI CharaNameText;

        [SerializeField]
        public TextMeshProUGUI LevelText;

        [SerializeField]
        public TextMeshProUGUI MaxLevelText;

        [SerializeField]
        public List<Image> MatenImage;

        [SerializeField]
        public Sprite MatenOnSprite;

        [SerializeField]
        public Sprite MatenOffSprite;

        [SerializeField]
        public SkillBox ActiveSkill;

        [SerializeField]
        public SkillBox PassiveSkill;

        [SerializeField]
        public List<dmMatenCharaFeed> RequireItems;

        [SerializeField]
        public TextMeshProUGUI TotalMasoText;

        [SerializeField]
        public TextMeshProUGUI RequireMasoText;

        [SerializeField]
        public GameObject NgBox;

        [SerializeField]
        public GameObject RequireLevel;

        [SerializeField]
        public GameObject MatenMax;

        [SerializeField]
        public TextMeshProUGUI RequireLevelText;

        [SerializeField]
        public Button NgButton;

        [SerializeField]
        public Button ApplyButton;

        [SerializeField]
        public Sprite ApplyOkSprite;

        [SerializeField]
        public Sprite ApplyNgSprite;

        [SerializeField]
        public Button BackButton;

        [SerializeField]
        public GameObject Loading;

        [SerializeField]
        public dmItemFrameResource frameResource;

        private dmCharacter chara;

        private bool canMaten = false;

        /// <summary>
        /// Groups the widgets of one skill panel. ExplainText, GaugeBox and GaugeText may be left
        /// unassigned because they are null-checked; the other fields must be set.
        /// </summary>
        [System.Serializable]
        public class SkillBox
        {
            public GameObject Box;
            public TextMeshProUGUI NameText;
            public TextMeshProUGUI RubyText;
            public TextMeshProUGUI LevelText;
            public TextMeshProUGUI ExplainText;
            public GameObject GaugeBox;
            public TextMeshProUGUI GaugeText;

            /// <summary>
            /// A null skill hides the panel through Reset instead of throwing.
            /// </summary>
            public void Set(dmActiveSkillData skill, bool withLevelWord = true)
            {
                if (skill == null)
                {
                    Reset();
                    return;
                }
                Set(skill.name, skill.ruby, skill.level, skill.formattedExplainText, skill.maxSkillGauge, withLevelWord);
            }

            public void Set(dmPassiveSkillData skill, bool withLevelWord = true)
            {
                if (skill == null)
                {
                    Reset();
                    return;
                }
                // Passive skills pass a gauge of 0, so the private Set always hides their gauge
                // box.
                Set(skill.name, skill.ruby, skill.level, skill.formattedExplainText, 0, withLevelWord);
            }

            private void Set(string name, string ruby, int level, string explain, int gauge, bool withLevelWord)
            {
                NameText.text = name;
                RubyText.text = ruby;
                // With withLevelWord, a level of 5 reads "Lv5"; without it the text is just "5".
                LevelText.text = (withLevelWord ? "Lv" : string.Empty) + level.ToString();
                if (ExplainText != null)
                {
                    ExplainText.text = explain;
                }
                Box.SetActive(true);
                // A gauge above zero shows the box and its number. Zero or less hides the box but
                // leaves the old text in GaugeText.
                if (gauge > 0)
                {
                    if (GaugeBox != null)
                    {
                        GaugeBox.SetActive(true);
                    }
                    if (GaugeText != null)
                    {
                        GaugeText.text = gauge.ToString();
                    }
                }
                else
                {
                    if (GaugeBox != null)
                    {
                        GaugeBox.SetActive(false);
                    }
                }
            }

            /// <summary>
            /// Only hides the panel; the texts keep their previous values until the next Set.
            /// </summary>
            public void Reset()
            {
                Box.SetActive(false);
            }
        }

        void Start()
        {
            // The as cast gives null for any other setting type, and Initialize reads
            // setting.baseChara without a check, so this scene must be loaded with a
            // dmMatenCharaSetting.
            dmMatenCharaSetting setting = dmSceneController.Instance.sceneSettting as dmMatenCharaSetting;
            Initialize(setting);
        }

        /// <summary>
        /// Runs once from Start. Listeners are added here, so calling it again would stack
        /// duplicate handlers.
        /// </summary>
        private void Initialize(dmMatenCharaSetting setting)
        {
            chara = setting.baseChara;

            // Both the portrait and the base button open the base character selection.
            CharaImage.GetComponent<Button>().onClick.AddListener(OnClickChara);
            CharaBase.onClick.AddListener(OnClickChara);
            NgButton.onClick.AddListener(OnClickTraining);
            ApplyButton.onClick.AddListener(OnClickCommit);
            BackButton.onClick.AddListener(OnClickBack);

            CharaNameText.text = chara.name;
            LevelText.text = chara.level.ToString();
            // Lights the first maten + 1 pips: with maten 2 and four images, indices 0, 1 and 2
            // get the on sprite and index 3 gets the off sprite.
            for (var i = 0; i < MatenImage.Count; ++i)
            {
                MatenImage[i].sprite = ((chara.maten + 1) > i) ? MatenOnSprite : MatenOffSprite;
            }

            // Only the first passive skill is shown.
            if (chara.passiveSkillCount > 0)
            {
                PassiveSkill.Set(chara.passiveSkill(0));
            }
            else
            {
                PassiveSkill.Reset();
            }

            if (chara.activeSkill != null)
            {
                ActiveSkill.Set(chara.activeSkill);
            }
            else
            {
                ActiveSkill.Reset();
            }

            // The cost branch needs both a rank below dmParams.MaxMaten and maten data on the
            // daemon; otherwise the screen shows the maxed-out state.
            if (chara.maten < dmParams.MaxMaten && chara.elem.daemon.maten != null)
            {
                dmElementData baseElement = dmElementDataSet.Get().Find(chara.baseElementNo);
                // Picks the cost table by the base element's rarity when that element is found,
                // falling back to the character's own element rarity. The entry at maten + 1 is
                // the cost of the next rank.
                dmMasoTableData.MasoTable table = dmParams.MatenTable().rarity(baseElement == null ? chara.elem.rarity : baseElement.rarity);
                int maso = table[chara.maten + 1];
                RequireMasoText.text = maso.ToString();
                // Computes the limit level for rank maten + 1 from the element type and base
                // rarity, not the current cap.
                MaxLevelText.text = dmElementData.CalcBaseLimitLevelFromRarity(chara.elem.type, chara.elem.baseRarity, chara.maten + 1).ToString();
                if (maso > dmPlayer.Instance.point.maso)
                {
                    // When the cost exceeds the player's maso, the total is tinted RGB 255, 87,
                    // 87; otherwise it is white.
                    TotalMasoText.color = new Color(1.0f, 87.0f / 255.0f, 87.0f / 255.0f);
                    canMaten = true;
                }
                else
                {
                    TotalMasoText.color = Color.white;
                }
                if (chara.level < chara.maxLevel)
                {
                    canMaten = false;
                }
                // The required level shown is the current level cap, and NgBox appears while the
                // character's level is still below it.
                RequireLevelText.text = chara.maxLevel.ToString();
                NgBox.SetActive(chara.level < chara.maxLevel);
                RequireLevel.SetActive(true);
                MatenMax.SetActive(false);
            }
            else
            {
                // In the maxed-out state the current cap is shown, the cost is blanked, and NgBox
                // stays visible next to the MatenMax marker.
                MaxLevelText.text = chara.maxLevel.ToString();
                RequireMasoText.text = string.Empty;
                NgBox.SetActive(true);
                RequireLevel.SetActive(false);
                MatenMax.SetActive(true);
            }
            TotalMasoText.text = dmPlayer.Instance.point.maso.ToString();

            // This reads chara.elem.daemon.maten only when that object is present.
            if (chara.elem.daemon.maten != null && chara.maten + 1 < chara.elem.daemon.maten.matens.Count)
            {
                // The next rank's entry lists the needed items. Slot i shows needs[i], and slots
                // beyond the list are hidden; needs beyond the slot count are not displayed.
                dmMatenData.dmMatenRankData matenRank = chara.elem.daemon.maten.matens[chara.maten + 1];
                for (var i = 0; i < RequireItems.Count; ++i)
                {
                    if (i < matenRank.needs.Count)
                    {
                        SetupRequireItem(i, matenRank.needs[i].no, matenRank.needs[i].number);
                    }
                    else
                    {
                        ResetRequireItem(i);
                    }
                }
            }
            else
            {
                // Without next-rank data, every item slot is hidden.
                for (var i = 0; i < RequireItems.Count; ++i)
                {
                    ResetRequireItem(i);
                }
            }
            // The apply button's sprite and clickability come from chara.CanMaten, given the
            // player's item inventory and maso total.
            if (chara.CanMaten(dmPlayer.Instance.items, dmPlayer.Instance.point.maso))
            {
                ApplyButton.GetComponent<Image>().sprite = ApplyOkSprite;
                ApplyButton.interactable = true;
            }
            else
            {
                ApplyButton.GetComponent<Image>().sprite = ApplyNgSprite;
                ApplyButton.interactable = false;
            }

            // Started last, so all text is filled before the image arrives.
            StartCoroutine(LoadChara());
        }

        /// <summary>
        /// An item the player does not hold is treated as a set with count 0, so the slot shows 0
        /// against the requirement.
        /// </summary>
        private void SetupRequireItem(int idx, int itemNo, int requireCount)
        {
            dmItemSet itemSet = null;
            if (!dmPlayer.Instance.items.TryGetValue(itemNo, out itemSet)){
                itemSet = new dmItemSet(itemNo, 0);
            }
            if (itemSet.number < requireCount)
            {
                canMaten = false;
            }
            RequireItems[idx].Setup(frameResource, itemSet, requireCount);
        }

        /// <summary>
        /// Hiding is enough, because a later SetupRequireItem on the same slot reactivates it
        /// through dmMatenCharaFeed.Setup.
        /// </summary>
        private void ResetRequireItem(int idx)
        {
            RequireItems[idx].gameObject.SetActive(false);
        }

        /// <summary>
        /// Loading stays visible until the bundle load ends, whether or not it succeeded.
        /// CharaImage is activated only when the callback's first argument is true.
        /// </summary>
        private IEnumerator LoadChara()
        {
            Loading.SetActive(true);
            yield return dmBundleManager.Get().LoadImage("chara/", chara.card_bundle_path, chara.card_asset_path, CharaImage,
                (r, m) =>
            {
                if (r)
                {
                    CharaImage.gameObject.gameObject.SetActive(true);
                }
            });
            Loading.SetActive(false);
        }

        private void Update()
        {

        }

        private void OnClickChara()
        {
            dmChoseMatenBaseSetting scene = new dmChoseMatenBaseSetting();
            dmSceneController.Instance.LoadScene(scene.sceneName, scene);
        }

        /// <summary>
        /// At dmParams.MaxMaten the click is ignored; otherwise the character is handed to the
        /// maten animation scene.
        /// </summary>
        private void OnClickCommit()
        {
            // 最大よだし
            if (chara.maten == dmParams.MaxMaten)
            {
                return;
            }
            dmMatenAnimSetting scene = new dmMatenAnimSetting();
            scene.chara = chara;
            dmSceneController.Instance.LoadScene(scene.sceneName, scene);
        }

        /// <summary>
        /// Wired to NgButton, this sends the same character to the training scene.
        /// </summary>
        private void OnClickTraining()
        {
            dmTrainingCharaSetting scene = new dmTrainingCharaSetting();
            scene.baseChara = chara;
            dmSceneController.Instance.LoadScene(scene.sceneName, scene);
        }

        /// <summary>
        /// Uses the LoadScene overload that takes only a setting, unlike the other handlers, which
        /// pass sceneName explicitly.
        /// </summary>
        private void OnClickBack()
        {
            dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
        }
    }
}
