/*
 * Lets the player pick feed characters for a training base character and previews the result
 * before returning to the training screen. When the character list view starts, it calls
 * OnListViewStart, which sets up the list from the scene setting and installs SetupCall to gray
 * out items that may not be fed. Every later selection change comes back through OnListViewUpdate
 * into UpdateUI, which reruns CalcSpec and refreshes the level-up, needed-experience and maso
 * texts. The daemon and monster tabs switch the list filter and reinitialize the list. Commit and
 * cancel both load the training character scene, carrying either the new selection or the feed
 * list this scene was entered with.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Party;

/// <summary>
/// SceneID.ChoseTrainingFeedsのコントローラ
/// </summary>
namespace Training
{
    public class dmChoseTrainingFeeds : MonoBehaviour
    {
        /// <summary>魔人タブ押し</summary>
        public Button TabDaemonButton = null;
        /// <summary>モンスタブタブ押し</summary>
        public Button TabMonsterButton = null;
        /// <summary>決定</summary>
        public Button DeciedeButton = null;
        /// <summary>キャンセル</summary>
        public Button CancelButton = null;
        public TMPro.TextMeshProUGUI LevelUpText = null;
        public TMPro.TextMeshProUGUI NeedExpText = null;
        public GameObject NeedExp = null;
        public TMPro.TextMeshProUGUI NeedMaso = null;
        public CategoliType_Tab DaemonCategory = null;
        public CategoliType_Tab MonsterCategory = null;
        public TMPro.TextMeshProUGUI ExpandText = null;

        private dmCharaListView listview = null;
        private dmChoseTrainingFeedsSetting setting = null;

        /// <summary>
        /// Results of CalcSpec, rewritten on every UpdateUI; levelmax is also read by SetupCall to
        /// decide whether unchosen items get the level-max limit grayout.
        /// </summary>
        private int getexp = 0;
        private int needexp = 0;
        private int level = 0;
        private int levelup = 0;
        private bool levelmax = false;
        private int maso = 0;

        /// <summary>通常テキスト</summary>
        public Color NormalTextColor = new Color(1f, 1f, 1f, 1f);
        /// <summary>レベルアップテキスト</summary>
        public Color LevelupTextColor = new Color(0x55 / 255f, 0xFF / 255f, 0 / 255f);
        /// <summary>注意テキスト</summary>
        public Color CautionTextColor = new Color(0xFF / 255f, 0x55 / 255f, 0x00 / 255f);

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            // The same setting OnListViewStart fetches; here it only picks the starting tab from
            // the base character's element type.
            setting = dmSceneController.Instance.sceneSettting as dmChoseTrainingFeedsSetting;

            TabDaemonButton.onClick.AddListener(OnClickDaemonTabButton);
            TabMonsterButton.onClick.AddListener(OnClickMonsterTabButton);

            // Circle bases share the monster tab with monsters, matching GetListviewLimitter; any
            // other type leaves both tabs unclicked.
            switch (setting.baseChara.elem.type)
            {
                case dmElementData.ElementType.Daemon:
                    DaemonCategory.OnClick();
                    break;
                case dmElementData.ElementType.Monster:
                case dmElementData.ElementType.Circle:
                    MonsterCategory.OnClick();
                    break;
            }

            // The owned-count text needs the player's expand data, so when it is not loaded yet it
            // is requested and the text is refreshed from the callback; UpdateExpandText returns
            // early while the data is null.
            if (dmPlayer.Instance.expand == null)
            {
                Api.CallApi.Call(this, new Api.My.Expand(),
                    delegate (Api.My.Expand api, Api.Status status) {
                        UpdateExpandText();
                    }
                );
            }
        }

        /*
         * 取得経験値と累積経験値とレベルと必要経験値の計算
         */
        private void CalcSpec()
        {
            // Total experience the selected feeds give, each computed against the base character's
            // division. Example: feeds worth 50 and 30 on a base holding 100 exp give todexp 180.
            this.getexp = 0;
            foreach (dmCharacter chara in this.listview.selectedCharas)
            {
                this.getexp += chara.CalcTrainingExp(this.setting.baseChara.division);
            }

            int todexp = this.setting.baseChara.exp + this.getexp;

            // The exp table depends on the base's element type; FindLevel turns the total into a
            // level, which is then capped at maxLevel so the preview never goes past the cap.
            dmLevelupExpDataSet<dmLevelupExpData> exptable = dmParams.CharaExpTable(this.setting.baseChara.elem.type);
            int lv = exptable.FindLevel(todexp);
            if (lv > this.setting.baseChara.maxLevel)
            {
                lv = this.setting.baseChara.maxLevel;
            }

            // Cost is the maso value of the base's current level, not the predicted one, times the
            // number of selected feeds, e.g. 3 feeds at 40 each cost 120.
            this.maso = exptable.level(this.setting.baseChara.level).maso * this.listview.selectedCharaCount;
            this.levelup = lv - this.setting.baseChara.level;
            // levelmax is true whenever the capped level equals maxLevel, including when the base
            // already sits at the cap with no feeds chosen.
            this.levelmax = lv == this.setting.baseChara.maxLevel;

            this.needexp = 0;
            if (this.levelmax == false)
            {
                // Remaining exp to the next level is that level's cumulative totalexp minus
                // todexp, e.g. 200 - 180 = 20; at the cap this is skipped, needexp stays 0 and its
                // display is hidden.
                this.needexp = exptable.level(lv + 1).totalexp - todexp;
            }
        }

        /// <summary>
        /// UIの更新
        /// </summary>
        private void UpdateUI()
        {
            // CalcSpec must run first because everything below reads the fields it fills.
            this.CalcSpec();

            this.UpdateExpandText();

            // A positive gain shows as "+n" in the level-up color; zero clears the text and
            // restores the normal color.
            if (this.levelup > 0)
            {
                this.LevelUpText.text = "+" + this.levelup.ToString();
                this.LevelUpText.color = LevelupTextColor;
            }
            else 
            {
                this.LevelUpText.text = string.Empty;
                this.LevelUpText.color = NormalTextColor;
            }

            // At the cap, every item that is neither chosen nor already grayed gets a "レベルMAX"
            // limit grayout, so no more feeds can be picked.
            if (this.levelmax == true)
            {
                foreach (var item in this.listview.items)
                {
                    if (item.isChoice == false && item.isGrayout == false && item.isLimitGrayout == false)
                    {
                        item.SetLimitGrayout("レベルMAX");
                    }
                }
                this.NeedExp.SetActive(false);
            }
            else
            {
                // Below the cap, only limit grayouts labeled "レベルMAX" are lifted, so other limit
                // grayouts such as the selection-count one stay in place.
                foreach (var item in this.listview.items)
                {
                    if (item.isLimitGrayout == true && item.grayout == "レベルMAX")
                    {
                        item.ResetGrayout();
                    }
                }
                this.NeedExpText.text = this.needexp.ToString();
                this.NeedExp.SetActive(true);
            }

            this.NeedMaso.text = this.maso.ToString();
            // The cost turns the caution color only when it exceeds the maso the player holds; an
            // equal amount stays normal.
            if (dmPlayer.Instance.point.maso < this.maso)
            {
                this.NeedMaso.color = CautionTextColor;
            }
            else
            {
                this.NeedMaso.color = NormalTextColor;
            }
        }

        private void UpdateExpandText()
        {
            // Needs both expand data and a text target; with a limitter other than DaemonOnly or
            // MonsterOnly the message stays null and the previous text is kept.
            dmPlayerExpandData data = dmPlayer.Instance.expand;
            if (data == null || ExpandText == null)
            {
                return;
            }

            string message = null;
            switch (this.listview.limitter)
            {
                case dmCharaListFilter.Limitter.DaemonOnly:
                    message = GetExpandMessageString(dmElementData.ElementType.Daemon, data.daemon);
                    break;
                case dmCharaListFilter.Limitter.MonsterOnly:
                    message = GetExpandMessageString(dmElementData.ElementType.Monster, data.monster);
                    break;
            }
            if (message != null)
            {
                ExpandText.text = message;
            }
        }

        /// <summary>
        /// Counts every owned character of elemtype and formats "type 所持数:count/expand"; when count
        /// exceeds expand the count is wrapped in a red rich-text color tag, so 52 owned against 50
        /// shows 52 in red while 50 of 50 stays plain.
        /// </summary>
        private string GetExpandMessageString(dmElementData.ElementType elemtype, int expand)
        {
            int count = 0;
            foreach(var kvp in dmPlayer.Instance.characters)
            {
                if (kvp.Value.elemtype == elemtype)
                {
                    count++;
                }
            }

            string frontTag = string.Empty;
            string backTag = string.Empty;
            if (count > expand)
            {
                frontTag = "<color=red>";
                backTag = "</color>";
            }

            return dmElementData.ElemTypeToJapanease(elemtype) + "所持数:" + frontTag + count.ToString() + backTag + "/" + expand.ToString();
        }

        /// <summary>
        /// CharaListのStartイベント
        /// </summary>
        public void OnListViewStart(dmCharaListView listview)
        {
            // Fetched again here so the setting is available whether or not this component's Start
            // has already run when the list view starts.
            this.setting = dmSceneController.Instance.sceneSettting as dmChoseTrainingFeedsSetting;

            this.listview = listview;
            // The filter follows the base's type; the list stays open after each pick and shows
            // choice numbers on chosen items.
            this.listview.limitter = this.GetListviewLimitter();
            this.listview.choiseNumberDisplay = true;
            this.listview.closeOnSelected = false;

            // Preselects the feed list carried in by the scene setting, so coming back to this
            // screen shows the earlier choice.
            this.listview.selectedCharas = this.setting.feedCharas;
            
            // SetupCall is installed before the first UpdateUI so the list applies the grayout
            // rules item by item.
            this.listview.setupcall = SetupCall;
            this.listview.useSavePathWithLimitter = false;
            this.UpdateUI();
        }

        /// <summary>
        ///  CharaListのSetupCall
        /// </summary>
        private void SetupCall(dmCharaListItem item)
        {
            // Chosen items are returned untouched, so this method never grays out a current
            // selection.
            if (item.isChoice == true)
            {
                return;
            }

            // Reasons are checked in a fixed order (base character, favorite, friend daemon,
            // locked or flagged, then membership in any deck), and the first match sets the
            // grayout label.
            if (item.chara.characterNo == this.setting.baseChara.characterNo)
            {
                if (item.isChoice)
                {
                    this.listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("ベースキャラ");
            }
            else if (item.chara.characterNo == dmPlayer.Instance.favorite)
            {
                if (item.isChoice)
                {
                    this.listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("お気に入り");
            }
            else if (item.chara.characterNo == dmPlayer.Instance.daemonForFriend)
            {
                if (item.isChoice)
                {
                    this.listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("フレンド魔人");
            }
            else if (item.chara.lockFlag || item.chara.favFlag)
            {
                if (item.isChoice)
                {
                    this.listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("ロック中");
            }
            else
            {
                // Stops at the first deck that contains the character.
                foreach (var deck in dmPlayer.Instance.deck)
                {
                    if (deck.ContainsCharacter(item.chara) == true)
                    {
                        if (item.isChoice)
                        {
                            this.listview.SetChangeItemChoice(item, false);
                        }

                        item.SetGrayout("編成中");
                        return;
                    }
                }

                // Only items that pass every check above reach the limit rules: the level cap
                // first, then a full selection where the count equals choiceLimit; otherwise the
                // item is reset unless it already carries a limit grayout.
                if (this.levelmax == true)
                {
                    item.SetLimitGrayout("レベルMAX");
                }
                else if (this.listview != null && this.listview.selectedCharaCount == this.listview.choiceLimit)
                {
                    item.SetLimitGrayout("選択数上限");
                }
                else if (item.isLimitGrayout == false)
                {
                    item.ResetGrayout();
                }
            }
        }

        /// <summary>
        /// Maps the base's element type to the list filter; Circle goes with Monster, and any other
        /// type gets None.
        /// </summary>
        private dmCharaListFilter.Limitter GetListviewLimitter()
        {
            switch (this.setting.baseChara.elem.type)
            {
                case dmElementData.ElementType.Daemon:
                    return dmCharaListFilter.Limitter.DaemonOnly;
                case dmElementData.ElementType.Monster:
                case dmElementData.ElementType.Circle:
                    return dmCharaListFilter.Limitter.MonsterOnly;
            }
            return dmCharaListFilter.Limitter.None;
        }

        /// <summary>
        /// CharaListのUpdateイベント
        /// </summary>
        public void OnListViewUpdate(dmCharaListView listview, dmCharaListItem listitem)
        {
            // Every selection change recomputes the whole preview.
            this.UpdateUI();
        }

        /// <summary>
        /// コミットイベント
        /// </summary>
        public void OnListViewCommit(dmCharaListResult result)
        {
            dmTrainingCharaSetting setting = new dmTrainingCharaSetting();
            setting.baseChara = this.setting.baseChara;
            // Passes a new list built from the list view's current selection to the training
            // character scene.
            setting.feedCharas = new List<dmCharacter>(this.listview.selectedCharas);
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        /// <summary>
        /// キャンセルイベント
        /// </summary>
        public void OnListViewCancel(dmCharaListResult result)
        {
            dmTrainingCharaSetting setting = new dmTrainingCharaSetting();
            setting.baseChara = this.setting.baseChara;
            // Passes back the base and setting.feedCharas as they came in, rather than a list
            // built from the list view's selection.
            setting.feedCharas = this.setting.feedCharas;
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        private void OnClickDaemonTabButton()
        {
            // Switching tabs changes the filter, reinitializes the list and refreshes the
            // owned-count text for the new filter; the preview fields are not recomputed here.
            this.listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
            this.listview.Initialize(false);
            UpdateExpandText();
        }

        private void OnClickMonsterTabButton()
        {
            this.listview.limitter = dmCharaListFilter.Limitter.MonsterOnly;
            this.listview.Initialize(false);
            UpdateExpandText();
        }
    }
}

/// <summary>SceneID.ChoseTrainingFeedsのコントローラに引き渡すデータ</summary>
public class dmChoseTrainingFeedsSetting : dmSceneController.ISceneSetting
{
    public dmCharacter baseChara = null;
    public List<dmCharacter> feedCharas = null;

    public string sceneName { get { return "04220_choseEvoBase"; } }
}
