/*
 * Drives an editor panel where the user decides what a trigger target applies to: a genre, a side,
 * an element picked from a tabbed list, a trait string or a character. It then registers the
 * target into dmQuest.Instance.triggerTarget. A Setup call loads the target and its enable flags
 * and clears initialized_, so the next Update runs Initialize. Initialize ticks the genre toggle,
 * rebuilds the element list and refreshes the prompt and explanation texts. The genre, side,
 * element and trait callbacks edit target_ and the flags, then call Initialize again to redraw.
 * Decide, character selection and Back only set mode_ and done_, which the owner reads through the
 * getters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text;

namespace Quest
{
    /// <summary>
    /// Holds its state in target_ plus one enable flag per field. A flag set to true means the
    /// matching target_ field holds a chosen value. The UI is redrawn from these flags instead of
    /// from the toggles themselves.
    /// </summary>
    public class dmTriggerTargetPanel : MonoBehaviour
    {
        // 色々な見た目の変更の情報を設定しておくところ
        //--------------------------------------------------
        #region 外見
        // 表示文字列
        public Text MessageText;
        /// <summary>
        /// Receives the sentence assembled by InitializeExplainText, while MessageText receives the
        /// next-step prompt written by InitializeTitleText.
        /// </summary>
        public Text ExplainText;
        // ジャンルボタン
        public Image GenreImage;
        /// <summary>
        /// Together with GenreImage these backgrounds are set by InitializeBgImage, which gives
        /// exactly one of the four the SelectGroupImage sprite and the rest NoSelectGroupImage.
        /// </summary>
        public Image SideImage;
        public Image ElemImage;
        public Image PersonalImage;
        /// <summary>
        /// OnClickGenreToggle tests these toggles in declaration order, from All to ElemPerson, and
        /// takes the first one that is on as the genre.
        /// </summary>
        public Toggle AllGenreToggle;
        public Toggle SideGenreToggle;
        public Toggle ElemGenreToggle;
        public Toggle PersonalGenreToggle;
        public Toggle CharaGenreToggle;
        public Toggle CharaElemGenreToggle;
        public Toggle CharaPersonGenreToggle;
        public Toggle ElemPersonGenreToggle;

        // 種類ボタン
        public Toggle FriendSideToggle;
        /// <summary>
        /// OnClickSideToggle maps the friend toggle to optnum 1 and the enemy toggle to optnum 2.
        /// InitializeSide reads those same numbers back.
        /// </summary>
        public Toggle EnemySideToggle;

        // 種族タブボタン
        public Button DaemonTabButton;
        public Button MonsterTabButton;
        public Button GimmickTabButton;
        public Button OtherTabButton;

        // 種族ボタン
        public ScrollRect ElemScrollView;
        /// <summary>
        /// Parent of the element buttons; rebuilds destroy every child except index 0 before
        /// cloning new buttons under it.
        /// </summary>
        public RectTransform ElemContents;
        /// <summary>
        /// Template for element buttons: Start deactivates it, and each clone made in
        /// InitializeElemTab is activated, labelled and wired individually.
        /// </summary>
        public Button ElemItemPrefab;

        // 特性
        public InputField PersonalField;
        /// <summary>
        /// Copies PersonalField into target_.personality or target_.optstr, depending on the genre,
        /// inside OnClickPersonalDecide.
        /// </summary>
        public Button PersonalDecideButton;

        // 操作ボタン
        public Button DecideButton;
        public Button MenuButton;

        // プレハブ
        public Sprite SelectGroupImage;
        public Sprite NoSelectGroupImage;

        /// <summary>
        /// Fetched from the decide button's child in Start. Its label switches to the
        /// character-selection wording when a character-based genre has no objNo yet.
        /// </summary>
        Text DecideText;
        #endregion 外見

        #region getter
        /// <summary>
        /// Screen the owner should switch to once done is true: Menu after commit or back,
        /// TriggerChara when a character must be picked.
        /// </summary>
        public dmEditTool.Mode mode { get { return mode_; } }
        /// <summary>
        /// Set to true by Commit, OnBack or the character-selection branch of OnDecide. Each Setup
        /// overload and Start set it back to false.
        /// </summary>
        public bool done { get { return done_; } }
        #endregion getter


        // ボタンのON関係
        //--------------------------------------------------
        #region ボタンの操作
        dmTriggerTarget target_ = null;
        /// <summary>
        /// Genre-level flag: when false, Initialize skips the per-genre setup and only shows the
        /// generic texts and the Daemon tab.
        /// </summary>
        bool genre_enable_;
        bool elem_enable_;
        bool objno_enable_;
        bool personality_enable_;
        bool optnum_enable_;
        bool optstr_enable_;
        dmEditTool.Mode mode_;
        bool done_;
        bool initialized_;
        /// <summary>
        /// Remembers the highlighted element number so switching tabs through OnClickTabButton
        /// keeps the same element highlighted.
        /// </summary>
        int currentSelectedElementNo;
        #endregion ボタンの操作

        #region setup
        /// <summary>
        /// Writes into the existing target_, so the seven-argument overload must have run first. An
        /// objno above zero counts as chosen; 0 leaves objno_enable_ false, and Decide will ask for
        /// a character again.
        /// </summary>
        public void Setup(int objno)
        {
            // Clearing initialized_ below makes the next Update redraw with the new character, for
            // example switching the explanation to include that character's name.
            target_.objNo = objno;
            objno_enable_ = (objno > 0);
            done_ = false;
            initialized_ = false;
        }
        /// <summary>
        /// Flags are taken as given, not checked against target's contents, so a true flag with an
        /// unset field will still enable Decide.
        /// </summary>
        public void Setup(dmTriggerTarget target, bool genre_enable, bool elem_enable, bool objno_enable, bool personality_enable, bool optnum_enable, bool optstr_enable)
        {
            target_ = target;
            genre_enable_ = genre_enable;
            elem_enable_ = elem_enable;
            objno_enable_ = objno_enable;
            personality_enable_ = personality_enable;
            optnum_enable_ = optnum_enable;
            optstr_enable_ = optstr_enable;
            done_ = false;
            initialized_ = false;
        }
        #endregion setup

        /// <summary>
        /// Registers every listener once and caches DecideText. Initialize writes DecideText, which
        /// is safe because Unity runs Start before the first Update.
        /// </summary>
        void Start()
        {
            DecideText = DecideButton.GetComponentInChildren<Text>();
            DaemonTabButton.onClick.AddListener(() => OnClickTabButton(TabKind.Daemon));
            MonsterTabButton.onClick.AddListener(() => OnClickTabButton(TabKind.Monster));
            GimmickTabButton.onClick.AddListener(() => OnClickTabButton(TabKind.Gimmick));
            OtherTabButton.onClick.AddListener(() => OnClickTabButton(TabKind.Other));

            AllGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            SideGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            ElemGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            PersonalGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            CharaGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            CharaElemGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            CharaPersonGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);
            ElemPersonGenreToggle.onValueChanged.AddListener(OnClickGenreToggle);

            FriendSideToggle.onValueChanged.AddListener(OnClickSideToggle);
            EnemySideToggle.onValueChanged.AddListener(OnClickSideToggle);

            PersonalDecideButton.onClick.AddListener(OnClickPersonalDecide);

            DecideButton.onClick.AddListener(OnDecide);
            MenuButton.onClick.AddListener(OnBack);
            // Hides the template so only its clones appear in the list.
            ElemItemPrefab.gameObject.SetActive(false);
            done_ = false;
        }
        /// <summary>
        /// Polls each frame until a target exists, then initializes once; Setup resets initialized_
        /// to trigger another pass.
        /// </summary>
        void Update()
        {
            if(!initialized_)
            {
                if (target_ != null)
                {
                    Initialize();
                }
            }
        }
        /// <summary>
        /// Chooses a genre-specific initializer that ticks the matching toggle, restores stored
        /// selections and redraws texts. The callbacks also call this directly after changing
        /// state, so it must tolerate repeated calls.
        /// </summary>
        void Initialize()
        {
            if (genre_enable_)
            {
                #region ジャンルごとの初期化
                switch (target_.genre)
                {
                    case dmTriggerData.Genre.All:
                        InitializeAll();
                        break;
                    case dmTriggerData.Genre.Side:
                        InitializeSide();
                        break;
                    case dmTriggerData.Genre.Element:
                        InitializeElement();
                        break;
                    case dmTriggerData.Genre.Personality:
                        InitializePersonality();
                        break;
                    case dmTriggerData.Genre.Character:
                        InitializeCharacter();
                        break;
                    case dmTriggerData.Genre.CharaElement:
                        InitializeCharaElement();
                        break;
                    case dmTriggerData.Genre.CharaPersonal:
                        InitializeCharaPersonal();
                        break;
                    case dmTriggerData.Genre.ElementPersonal:
                        InitializeElemPeronal();
                        break;
                }
                #endregion ジャンルごとの初期化
            }
            else
            {
                // No genre chosen: show the generic prompt and explanation and an unhighlighted
                // Daemon tab.
                InitializeTitleText();
                InitializeExplainText();
                InitializeElemTab(TabKind.Daemon, 0);
            }
            initialized_ = true;
        }

        // ジャンルごとの初期化
        //--------------------------------------------------
        #region 初期化処理
        void InitializeAll()
        {
            // ・すべて
            AllGenreToggle.isOn = true;

            // 0 is passed as the selected number, so no element button receives the highlight
            // color unless an element actually numbered 0 exists.
            InitializeElemTab(TabKind.Daemon, 0);
            InitializeTitleText();
            InitializeExplainText();
        }

        void InitializeSide()
        {
            // ・陣営
            SideGenreToggle.isOn = true;

            // 陣営
            if (optnum_enable_)
            {
                // Only 1 (friend) and 2 (enemy) tick a toggle. Any other value leaves both toggles
                // as they are.
                if (target_.optnum == 1)
                {
                    FriendSideToggle.isOn = true;
                }
                if (target_.optnum == 2)
                {
                    EnemySideToggle.isOn = true;
                }
            }
            
            InitializeElemTab(TabKind.Daemon, 0);
            InitializeTitleText();
            InitializeExplainText();
        }
        void InitializeElement()
        {
            // ・種族
            ElemGenreToggle.isOn = true;

            if (elem_enable_)
            {
                // The stored element's type picks the tab, e.g. a Monster element opens the
                // Monster tab with that element highlighted; any type other than Daemon, Monster
                // or Gimmick opens Other.
                switch (target_.elem.type)
                {
                    case dmElementData.ElementType.Daemon:
                        InitializeElemTab(TabKind.Daemon, target_.elem.no);
                        break;
                    case dmElementData.ElementType.Monster:
                        InitializeElemTab(TabKind.Monster, target_.elem.no);
                        break;
                    case dmElementData.ElementType.Gimmick:
                        InitializeElemTab(TabKind.Gimmick, target_.elem.no);
                        break;
                    default:
                        InitializeElemTab(TabKind.Other, target_.elem.no);
                        break;
                }
            }
            else
            {
                InitializeElemTab(TabKind.Daemon, 0);
            }
            InitializeTitleText();
            InitializeExplainText();
        }
        void InitializePersonality()
        {
            // ・特性
            PersonalGenreToggle.isOn = true;

            // 特性指定
            if (personality_enable_)
            {
                // Restores the saved trait into the input field so the user sees and can edit the
                // current value.
                PersonalField.text = target_.personality;
            }
            else
            {
                PersonalField.text = string.Empty;
            }

            InitializeElemTab(TabKind.Daemon, 0);
            InitializeTitleText();
            InitializeExplainText();
        }

        void InitializeCharacter()
        {
            // ・個別
            CharaGenreToggle.isOn = true;

            InitializeElemTab(TabKind.Daemon, 0);
            InitializeTitleText();
            InitializeExplainText();
        }

        void InitializeCharaElement()
        {
            // ・個別種族
            CharaElemGenreToggle.isOn = true;

            // 個別なら
            if(optnum_enable_)
            {
                // 種族タブ
                dmElementData find = dmElementDataSet.Get().Find(target_.optnum);
                // For CharaElement optnum holds an element number, so it is looked up to find
                // which tab contains it.
                if(find != null)
                {
                    #region 種族ごとのタブ
                    switch (find.type)
                    {
                        case dmElementData.ElementType.Daemon:
                            InitializeElemTab(TabKind.Daemon, target_.optnum);
                            break;
                        case dmElementData.ElementType.Monster:
                            InitializeElemTab(TabKind.Monster, target_.optnum);
                            break;
                        case dmElementData.ElementType.Gimmick:
                            InitializeElemTab(TabKind.Gimmick, target_.optnum);
                            break;
                        default:
                            InitializeElemTab(TabKind.Other, target_.optnum);
                            break;
                    }
                    #endregion

                }
                else
                {
                    InitializeElemTab(TabKind.Daemon, 0);
                    // Unknown element number: the stored optnum is cleared and its flag dropped,
                    // so Decide stays disabled until a valid element is chosen.
                    target_.optnum = 0;
                    optnum_enable_ = false;
                }
            }
            else
            {
                InitializeElemTab(TabKind.Daemon, 0);
            }
            InitializeTitleText();
            InitializeExplainText();
        }
        void InitializeCharaPersonal()
        {
            // ・個別特性
            CharaPersonGenreToggle.isOn = true;

            // 特性指定
            if (optstr_enable_)
            {
                PersonalField.text = target_.optstr;
            }
            else
            {
                PersonalField.text = string.Empty;
            }
            InitializeTitleText();
            InitializeExplainText();
        }
        void InitializeElemPeronal()
        {
            // ・種族特性
            ElemPersonGenreToggle.isOn = true;

            // 種族が設定ずみの場合
            if (elem_enable_)
            {
                // Same type-to-tab mapping as InitializeElement, since ElementPersonal also stores
                // its element in target_.elem.
                switch (target_.elem.type)
                {
                    case dmElementData.ElementType.Daemon:
                        InitializeElemTab(TabKind.Daemon, target_.elem.no);
                        break;
                    case dmElementData.ElementType.Monster:
                        InitializeElemTab(TabKind.Monster, target_.elem.no);
                        break;
                    case dmElementData.ElementType.Gimmick:
                        InitializeElemTab(TabKind.Gimmick, target_.elem.no);
                        break;
                    default:
                        InitializeElemTab(TabKind.Other, target_.elem.no);
                        break;
                }
            }
            else
            {
                InitializeElemTab(TabKind.Daemon, 0);
            }

            // 特性指定
            if(optstr_enable_)
            {
                PersonalField.text = target_.optstr;
            }
            else
            {
                PersonalField.text = string.Empty;
            }
            InitializeTitleText();
            InitializeExplainText();
        }
        #endregion 初期化処理
        // ボタンの見た目の切り替え
        //--------------------------------------------------
        #region ボタンの切り替え
        enum State
        {
            Genre,
            Side,
            Elem,
            Personal,
        }

        /// <summary>
        /// Exactly one state maps to the selected sprite; e.g. State.Elem lights ElemImage and dims
        /// Genre, Side and Personal.
        /// </summary>
        void InitializeBgImage(State state)
        {
            GenreImage.sprite = GetBgSprite(state == State.Genre);
            SideImage.sprite = GetBgSprite(state == State.Side);
            ElemImage.sprite = GetBgSprite(state == State.Elem);
            PersonalImage.sprite = GetBgSprite(state == State.Personal);
        }
        /// <summary>
        /// Sets the prompt, the decide label and whether Decide is clickable from the genre and the
        /// enable flags. Decide is only enabled once the fields that genre needs are set, or when
        /// it should open character selection.
        /// </summary>
        void InitializeTitleText()
        {
            if (genre_enable_)
            {
                #region ジャンルごとのメッセージ
                switch (target_.genre)
                {
                    // ・突破条件をクリア時、全てのオブジェクトを削除
                    case dmTriggerData.Genre.All:

                        MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                        DecideText.text = "決定";
                        DecideButton.interactable = true;
                        InitializeBgImage(State.Genre);
                        break;

                    // ・突破条件をクリア時、「陣営」が「敵全体」のオブジェクトを削除
                    case dmTriggerData.Genre.Side:

                        InitializeBgImage(State.Side);
                        if(optnum_enable_)
                        {
                            MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = true;
                        }
                        else
                        {
                            MessageText.text = "対象陣営を選択してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = false;
                        }
                        break;

                    // ・突破条件をクリア時、「種族」が「ドラゴン全体」のオブジェクトを削除
                    case dmTriggerData.Genre.Element:
                        InitializeBgImage(State.Elem);
                        if(elem_enable_)
                        {
                            MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = true;
                        }
                        else
                        {
                            MessageText.text = "対象種族を選択してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = false;
                        }
                        break;

                    // ・突破条件をクリア時、「特性」が特性ワード「不死」をオブジェクトを削除
                    case dmTriggerData.Genre.Personality:
                        InitializeBgImage(State.Personal);
                        if(personality_enable_)
                        {
                            MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = true;
                        }
                        else
                        {
                            MessageText.text = "対象特性を入力して確定ボタンを押下してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = false;
                        }
                        break;

                    // ・突破条件をクリア時、objNoが300のオブジェクトを削除
                    case dmTriggerData.Genre.Character:
                        // Character genre highlights the element area's background, the same as
                        // CharaElement.
                        InitializeBgImage(State.Elem);
                        if (objno_enable_)
                        {
                            MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = true;
                        }
                        else
                        {
                            // Without a character, Decide stays clickable but relabelled, because
                            // OnDecide then switches to character selection instead of committing.
                            MessageText.text = "選択ボタンを押下して対象キャラを選択してください";
                            DecideText.text = "キャラ選択";
                            DecideButton.interactable = true;
                        }
                        break;

                    // ・突破条件をクリア時、objNoが200のキャラのうち「種族」が「マーマン」の場合のみオブジェクトを削除
                    case dmTriggerData.Genre.CharaElement:
                        InitializeBgImage(State.Elem);
                        if (objno_enable_)
                        {
                            if(optnum_enable_)
                            {
                                MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = true;
                            }
                            else
                            {
                                MessageText.text = "個別対象種族を選択してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = false;
                            }
                        }
                        else
                        {
                            MessageText.text = "選択ボタンを押下して対象キャラを選択してください";
                            DecideText.text = "キャラ選択";
                            DecideButton.interactable = true;
                        }
                        break;

                    // ・突破条件をクリア時、objNoが200のキャラのうち「特性」が特性ワード「不死」を含む場合のみオブジェクトを削除
                    case dmTriggerData.Genre.CharaPersonal:
                        InitializeBgImage(State.Personal);
                        if (objno_enable_)
                        {
                            if(optstr_enable_)
                            {
                                MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = true;
                            }
                            else
                            {
                                MessageText.text = "個別対象特性を入力して確定ボタンを押下してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = false;
                            }
                        }
                        else
                        {
                            MessageText.text = "選択ボタンを押下して対象キャラを選択してください";
                            DecideText.text = "キャラ選択";
                            DecideButton.interactable = true;
                        }
                        break;

                    // ・突破条件をクリア時、「種族」が「アンノーン」かつ特性ワード「不死」の場合のみオブジェクトを削除
                    case dmTriggerData.Genre.ElementPersonal:
                        // Element must be chosen first; only after that does the trait field get
                        // the highlight and the trait prompt.
                        if (elem_enable_)
                        {
                            InitializeBgImage(State.Personal);
                            if (optstr_enable_)
                            {
                                MessageText.text = "決定ボタンを押下して達成条件を登録してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = true;
                            }
                            else
                            {
                                MessageText.text = "個別対象特性を入力して確定ボタンを押下してください";
                                DecideText.text = "決定";
                                DecideButton.interactable = false;
                            }
                        }
                        else
                        {
                            InitializeBgImage(State.Elem);
                            MessageText.text = "対象種族を選択してください";
                            DecideText.text = "決定";
                            DecideButton.interactable = false;
                        }
                        break;

                }
                #endregion ジャンルごとのメッセージ
            }
            else
            {
                // Decide's interactable state is not touched here, so it keeps whatever the last
                // genre-specific pass set.
                MessageText.text = "対象ジャンルを選択してください";
                DecideText.text = "決定";
            }
        }
        /// <summary>
        /// Builds the human-readable summary: a genre-specific prefix (character name, element,
        /// trait or side) followed by the translated trigger text and its two surrounding parts.
        /// </summary>
        void InitializeExplainText()
        {
            if (genre_enable_)
            {
                #region ジャンルごとの確認用テキスト
                bool isSummon;
                bool isRush;
                bool isExtra;
                float rate = 1f;
                // Besides the trigger phrase, TranslateJapanease returns trigger1 and trigger2,
                // which are wrapped around it, and reports through isSummon whether the trigger is
                // a summon kind.
                string trigger = dmTriggerHelper.TranslateJapanease(target_.trigger, out isSummon, out isRush, out string trigger1, out string trigger2, out rate, out isExtra);
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // For summon-type triggers the genre prefix is skipped and only the trigger text
                // and its two parts are shown.
                if (!isSummon)
                {
                    switch (target_.genre)
                    {
                        // ・突破条件をクリア時、全てのオブジェクトを削除
                        case dmTriggerData.Genre.All:
                            // All genre only adds a prefix for these two personality-based summon
                            // triggers, and then only when a trait has been entered.
                            if(target_.trigger == dmTrigger.SummonOnlyPersonality || target_.trigger == dmTrigger.SummonNoPersonality)
                            {
                                if(personality_enable_)
                                {
                                    builder.Append(target_.personality);
                                }
                            }
                            break;

                        case dmTriggerData.Genre.Character:
                            if (objno_enable_)
                            {
                                var chara = dmQuest.Instance.charaByObjNo(target_.objNo);
                                if (chara != null)
                                {
                                    builder.Append(chara.name);
                                    builder.Append("の");
                                }
                            }
                            break;

                        case dmTriggerData.Genre.CharaElement:
                            if (objno_enable_)
                            {
                                var chara = dmQuest.Instance.charaByObjNo(target_.objNo);
                                if (chara != null)
                                {
                                    builder.Append(chara.name);
                                    builder.Append("の");
                                }
                            }
                            if (optnum_enable_)
                            {
                                dmElementData elem = dmElementDataSet.Get().Find(target_.optnum);
                                // Element name followed by the "に対して" suffix, so the line reads as
                                // applying to that element.
                                builder.Append(elem.name);
                                builder.Append("に対して");
                            }
                            else
                            {
                                builder.Append("未設定種族に対して");
                            }
                            break;

                        case dmTriggerData.Genre.CharaPersonal:
                            if (objno_enable_)
                            {
                                var chara = dmQuest.Instance.charaByObjNo(target_.objNo);
                                if (chara != null)
                                {
                                    builder.Append(chara.name);
                                    builder.Append("の");
                                }
                            }
                            if (personality_enable_)
                            {
                                builder.Append("特性");
                                builder.Append(target_.personality);
                                builder.Append("に対して");
                            }
                            else
                            {
                                builder.Append("未設定特性に対して");
                            }
                            break;

                        case dmTriggerData.Genre.Element:
                            if (elem_enable_)
                            {
                                builder.Append(target_.elem.name);
                                builder.Append("全体の");
                            }
                            else
                            {
                                builder.Append("未設定種族全体の");
                            }
                            break;


                        case dmTriggerData.Genre.Personality:
                            if (personality_enable_)
                            {
                                builder.Append("特性");
                                builder.Append(target_.personality);
                                builder.Append("に対して");
                            }
                            else
                            {
                                builder.Append("未設定特性に対して");
                            }
                            break;

                        case dmTriggerData.Genre.Side:

                            if (optnum_enable_)
                            {
                                // optnum 1 gives the all-allies prefix and any other positive
                                // value gives the all-enemies prefix; 0 or below gives the plain
                                // side prefix.
                                if(target_.optnum > 0)
                                {
                                    if(target_.optnum == 1)
                                    {
                                        builder.Append("味方全体の");
                                    }
                                    else
                                    {
                                        builder.Append("敵全体の");
                                    }
                                }
                                else
                                {
                                    builder.Append("陣営の");
                                }
                            }
                            else
                            {
                                builder.Append("未設定陣営の");
                            }
                            break;
                    }
                }
                // Final text is prefix + trigger1 + trigger + trigger2, e.g. for Side with optnum
                // 1 the all-allies prefix comes first.
                builder.Append(trigger1);
                builder.Append(trigger);
                builder.Append(trigger2);
                ExplainText.text = builder.ToString();
                #endregion ジャンルごとのメッセージ

            }
            else
            {
                // Without a genre the plain translated trigger is shown with a suffix marking the
                // type as unselected.
                string trigger = dmTriggerHelper.ToJapanease(target_.trigger);
                trigger += "（種別未選択）";
                ExplainText.text = trigger;
            }
        }

        /// <summary>
        /// Picks the highlighted or plain background; used only by InitializeBgImage.
        /// </summary>
        Sprite GetBgSprite(bool active)
        {
            return active ? SelectGroupImage : NoSelectGroupImage;
        }

        #endregion ボタンの切り替え
        // 種族一覧
        //--------------------------------------------------
        #region 種族一覧
        void InitializeElemTab(TabKind tabkind, int selectedElemNo)
        {
            // Counts down to index 1 so child 0 stays while the earlier buttons are destroyed;
            // destruction happens at end of frame, after the new clones are added.
            for (int i = ElemContents.childCount - 1; i > 0; i--)
            {
                Destroy(ElemContents.GetChild(i).gameObject);
            }

            // Light red tint applied only to the button whose number equals selectedElemNo.
            Color selectColor = new Color(1f, 0.7f, 0.7f);
            LazyElemData data = dmElementDataSet.Get().lazyData();
            // No element data yet: the list is left empty after clearing, and no highlight is
            // recorded.
            if (data == null)
            {
                return;
            }
            // Each element number in the data set is looked up again through Find to get its type,
            // name and number.
            foreach (int no in data.elemset.Keys)
            {
                dmElementData elem = dmElementDataSet.Get().Find(no);

                if (tabkind == TabKind.Daemon)
                {
                    if(elem.type != dmElementData.ElementType.Daemon)
                    {
                        continue;
                    }
                }
                else if (tabkind == TabKind.Monster)
                {
                    if(elem.type != dmElementData.ElementType.Monster)
                    {
                        continue;
                    }
                }
                else if (tabkind == TabKind.Gimmick)
                {
                    if(elem.type != dmElementData.ElementType.Gimmick)
                    {
                        continue;
                    }
                }
                else
                {
                    // Other tab shows everything that is not Daemon, Monster, Circle or Gimmick,
                    // so Circle elements appear in no tab.
                    if (elem.type == dmElementData.ElementType.Daemon
                     || elem.type == dmElementData.ElementType.Monster
                     || elem.type == dmElementData.ElementType.Circle
                     || elem.type == dmElementData.ElementType.Gimmick)
                    {
                        continue;
                    }
                }

                int elemno = elem.no;

                // 「elemno」が「selectedElemNo」と一致していればセレクト色
                var select = (elemno == selectedElemNo);

                // ボタンを複製し、種族番号と名前を表示
                Button button = Instantiate(ElemItemPrefab, ElemContents);
                button.gameObject.SetActive(true);
                // Label format is number, colon, name, e.g. element 12 named X shows "12:X".
                button.GetComponentInChildren<Text>().text = elem.no.ToString() + ":" + elem.name;
                // elemno is declared inside the loop, so each lambda captures its own element
                // number rather than the last one.
                button.onClick.AddListener(() => OnClickElemButton(elemno));

                // 選択中の種族なら色を変える
                if (select)
                {
                    button.GetComponent<Image>().color = selectColor;
                    // Recorded only on a match; when nothing matches, the previous value is kept
                    // for later tab switches.
                    currentSelectedElementNo = elemno;
                }
            }
        }
        /// <summary>
        /// Tab filter for the element list; Other collects every type not covered by the first
        /// three tabs.
        /// </summary>
        public enum TabKind
        {
            Daemon,
            Monster,
            Gimmick,
            Other,
        }
        #endregion 種族一覧

        // ユーザー操作時のコールバック
        //--------------------------------------------------
        #region コールバック
        void OnClickGenreToggle(bool r)
        {
            // Previous genre is saved so that clicking the already-selected genre keeps its
            // choices, while switching genres clears them.
            dmTriggerData.Genre lastgenre = target_.genre;
            // ToggleGroup also fires for the toggle being turned off, so the group as a whole is
            // checked for a selection.
            genre_enable_ = GetComponent<ToggleGroup>().AnyTogglesOn();
            if (genre_enable_)
            {
                if (AllGenreToggle.isOn) target_.genre = dmTriggerData.Genre.All;
                else if (SideGenreToggle.isOn) target_.genre = dmTriggerData.Genre.Side;
                else if (ElemGenreToggle.isOn) target_.genre = dmTriggerData.Genre.Element;
                else if (PersonalGenreToggle.isOn) target_.genre = dmTriggerData.Genre.Personality;
                else if (CharaGenreToggle.isOn) target_.genre = dmTriggerData.Genre.Character;
                else if (CharaElemGenreToggle.isOn) target_.genre = dmTriggerData.Genre.CharaElement;
                else if (CharaPersonGenreToggle.isOn) target_.genre = dmTriggerData.Genre.CharaPersonal;
                else if (ElemPersonGenreToggle.isOn) target_.genre = dmTriggerData.Genre.ElementPersonal;
                else
                {
                    // ・オフ系の処理----------
                    genre_enable_ = false;
                }
            }
            // Changing genre or deselecting all clears every enable flag, e.g. going from Element
            // to Side disables Decide until a side is chosen.
            if (lastgenre != target_.genre || !genre_enable_)
            {
                elem_enable_ = false;
                objno_enable_ = false;
                personality_enable_ = false;
                optnum_enable_ = false;
                optstr_enable_ = false;
            }
            //--------------------------------------------------
            Initialize();

        }

        /// <summary>
        /// Only handles the Side genre. Turning both toggles off resets optnum to 0 and clears
        /// optnum_enable_. If both are on, enemy (2) wins.
        /// </summary>
        void OnClickSideToggle(bool r)
        {
            if(genre_enable_ && target_.genre == dmTriggerData.Genre.Side)
            {
                target_.optnum = 0;
                if (FriendSideToggle.isOn)
                {
                    target_.optnum = 1;
                }
                if (EnemySideToggle.isOn)
                {
                    target_.optnum = 2;
                }
                optnum_enable_ = (target_.optnum > 0);
                Initialize();
            }
        }
        /// <summary>
        /// Only changes which elements are listed; target_ and the flags are not touched until an
        /// element button is clicked.
        /// </summary>
        void OnClickTabButton(TabKind kind)
        {
            // ・種族タブ
            InitializeElemTab(kind, currentSelectedElementNo);
        }
        /// <summary>
        /// Element clicks only matter for Element, CharaElement and ElementPersonal; in other
        /// genres the click is ignored.
        /// </summary>
        void OnClickElemButton(int elemno)
        {
            if(genre_enable_)
            {
                switch (target_.genre)
                {
                    // 種族々
                    case dmTriggerData.Genre.Element:
                        // ・選択された「種族」を保存
                        //--------------------------------------------------
                        target_.elem = dmElementDataSet.Get().Find(elemno);
                        if (target_.elem != null)
                        {
                            elem_enable_ = true;
                            Initialize();
                        }
                        break;

                    // 個別種族
                    case dmTriggerData.Genre.CharaElement:
                        // CharaElement needs a character before an element, so clicks are ignored
                        // until objNo is set.
                        if(objno_enable_)
                        {
                            dmElementData elem = dmElementDataSet.Get().Find(elemno);
                            if (elem != null)
                            {
                                target_.optnum = elemno;
                                optnum_enable_ = true;
                                Initialize();
                            }
                        }
                        break;
                    // ElementPersonal stores into target_.elem like Element, and the trait is
                    // entered separately afterwards.
                    case dmTriggerData.Genre.ElementPersonal:
                        target_.elem = dmElementDataSet.Get().Find(elemno);
                        if (target_.elem != null)
                        {
                            elem_enable_ = true;
                            Initialize();
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Reads the trait field. An empty entry is saved as null with its flag cleared, so Decide
        /// stays disabled. For CharaPersonal the text is only taken once a character is chosen
        /// (objno_enable_). ElementPersonal takes it without a character.
        /// </summary>
        void OnClickPersonalDecide()
        {
            if (genre_enable_)
            {
                // ・選択された「特性」を保存
                //--------------------------------------------------
                switch (target_.genre)
                {
                    case dmTriggerData.Genre.All:
                        target_.personality = PersonalField.text;
                        if(target_.personality != string.Empty)
                        {
                            personality_enable_ = true;
                        }
                        else
                        {
                            target_.personality = null;
                            personality_enable_ = false;
                        }
                        Initialize();
                        break;

                    case dmTriggerData.Genre.Personality:
                        target_.personality = PersonalField.text;
                        if(target_.personality != string.Empty)
                        {
                            personality_enable_ = true;
                        }
                        else
                        {
                            target_.personality = null;
                            personality_enable_ = false;
                        }
                        Initialize();
                        break;

                    case dmTriggerData.Genre.CharaPersonal:
                    case dmTriggerData.Genre.ElementPersonal:
                        if(objno_enable_ || target_.genre == dmTriggerData.Genre.ElementPersonal)
                        {
                            target_.optstr = PersonalField.text;
                            if(target_.optstr != string.Empty)
                            {
                                optstr_enable_ = true;
                            }
                            else
                            {
                                target_.optstr = null;
                                optstr_enable_ = false;
                            }
                            Initialize();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Commits only when the genre's required flags are set, or switches to character selection
        /// when a character genre lacks objNo. Otherwise the click does nothing.
        /// </summary>
        void OnDecide()
        {
            if (genre_enable_)
            {
                switch (target_.genre)
                {
                    case dmTriggerData.Genre.All:
                        Commit();
                        break;

                    case dmTriggerData.Genre.Side:
                        if(optnum_enable_)
                        {
                            Commit();
                        }
                        break;

                    case dmTriggerData.Genre.Element:
                        if (elem_enable_)
                        {
                            Commit();
                        }
                        break;
                    case dmTriggerData.Genre.Personality:
                        if (personality_enable_)
                        {
                            Commit();
                        }
                        break;

                    // 個別系の場合はキャラ選択を先に起動
                    case dmTriggerData.Genre.Character:
                        if (objno_enable_)
                        {
                            Commit();
                        }
                        else
                        {
                            // キャラ選択
                            mode_ = dmEditTool.Mode.TriggerChara;
                            done_ = true;
                        }
                        break;

                    case dmTriggerData.Genre.CharaElement:
                        // Character chosen but no element yet: neither branch runs, so Decide does
                        // nothing until an element is picked.
                        if (objno_enable_ && optnum_enable_)
                        {
                            Commit();
                        }
                        else if (!objno_enable_)
                        {
                            // キャラ選択
                            mode_ = dmEditTool.Mode.TriggerChara;
                            done_ = true;
                        }
                        break;

                    case dmTriggerData.Genre.CharaPersonal:
                        if (objno_enable_ && optstr_enable_)
                        {
                            Commit();
                        }
                        else if (!objno_enable_)
                        {
                            // キャラ選択
                            mode_ = dmEditTool.Mode.TriggerChara;
                            done_ = true;
                        }
                        break;

                    case dmTriggerData.Genre.ElementPersonal:
                        // Needs both an element and a trait; no character step is involved for
                        // this genre.
                        if (elem_enable_ && optstr_enable_)
                        {
                            Commit();
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// A non-negative at replaces the entry at that index. A negative at appends and stores the
        /// new index, e.g. with 3 targets at becomes 3 and the target is added at index 3.
        /// </summary>
        void Commit()
        {
            // 突破ターゲットを登録する
            if (target_.at >= 0)
            {
                // 変更
                dmQuest.Instance.triggerTarget[target_.at] = target_;
            }
            else
            {
                // 新規追加
                target_.at = dmQuest.Instance.triggerTarget.Count;
                // at is assigned before Add, so it equals the index the target lands on, and later
                // edits replace it in place.
                dmQuest.Instance.triggerTarget.Add(target_);
            }
            // 画面最下へのビューを更新
            dmQuest.Instance.UpdateTriggerViewVisible();

            // Signals completion back to the owner, which reads mode and done to leave the panel.
            mode_ = dmEditTool.Mode.Menu;
            done_ = true;
        }

        /// <summary>
        /// Leaves without saving: target_ may already be edited by callbacks, but only Commit
        /// writes it into the quest list.
        /// </summary>
        void OnBack()
        {
            mode_ = dmEditTool.Mode.Menu;
            done_ = true;
        }
        #endregion コールバック
    }
}
