/*
 * Drives the quest selection screen. On start it wires the button listeners and shows a connecting
 * overlay while it waits up to 30 seconds for the quest data set to load. It then requests the
 * quest list and builds the tab buttons and quest buttons. When a dmQuestChoiceSetting is the
 * current scene setting, it picks the first tab, the group to open and the scroll position. The
 * handlers share the tab_, group_ and buttons_ state, and each rebuild destroys the old buttons
 * first. Picking a quest opens the info window and blocks input until it has shown; starting
 * checks stamina, expansion data and character limits before loading the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Api;

namespace Ready
{
    public partial class dmQuestChoiceController : MonoBehaviour
    {
        public RectTransform Tabs;
        public ScrollRect QuestScrollView;
        public RectTransform QuestContents;
        public dmQuestInfoWindow QuestInfoWindow;
        public dmQuestTabButton TabPrefab;
        public dmQuestNormalButton NormalButtonPrefab;
        public dmQuestEventButton EventButtonPrefab;
        public dmQuestLogoButton LogoButtonPrefab;
        public dmStaminaRecoverDialog StaminaRecoverPrefab;
        public dmCardLimitOverDialog CardLimitOverDialog;
        public GameObject ConnectingPrefab;
        public Image BgImage;
        public Button LeftArrow;
        public Button RightArrow;
        public Button PrevButton;
        public Button BackButton;
        public Button EventRewardButton;

        public dmItemFrameResource frameResource;
        //レビューダイアログ
        public dmFixTextDialog reviewConfirmDialogPrefab;

        /// <summary>
        /// Currently selected tab button. Initialize sets it to the button of the default tab, and
        /// OnClickTab replaces it. Its tab is passed to every quest button built.
        /// </summary>
        private dmQuestTabButton tab_;
        /// <summary>
        /// Group whose children are listed now, or null when the tab's top level is shown.
        /// OnClickPrev reads it to go up one level.
        /// </summary>
        private dmQuestGroupData group_;
        /// <summary>
        /// Background load in progress, kept so that a newer request can stop it before starting
        /// its own.
        /// </summary>
        private Coroutine LoadBgRoutine_;
        /// <summary>
        /// Overlay shown during the first load; ClearObject destroys it once Initialize runs.
        /// </summary>
        private GameObject connecting_;

        private List<dmQuestTabButton> tabs_ = new List<dmQuestTabButton>();
        private List<dmQuestButton> buttons_ = new List<dmQuestButton>();

        /// <summary>
        /// False from opening a quest's info window until its show animation ends. The tab, quest,
        /// prev and start handlers return early while it is false, but the back button does not
        /// check it.
        /// </summary>
        private bool interactive_ = true;

        private IEnumerator Start()
        {
            PrevButton.onClick.AddListener(OnClickPrev);
            BackButton.onClick.AddListener(OnClickBack);

            RightArrow.onClick.AddListener(OnClickRightArrow);
            LeftArrow.onClick.AddListener(OnClickLeftArrow);

            QuestInfoWindow.SetOnCall(OnClickQuestStart);
            QuestInfoWindow.SetOnAnimEndCall(OnQuestWindowVisibled);

            QuestScrollView.onValueChanged.AddListener(OnScrollQuestList);

            if (EventRewardButton != null)
            {
                EventRewardButton.onClick.AddListener(OnClickEventReward);
            }

            dmBGM.Instance.CrossFade(dmBGM.Menu);

            // The overlay is parented to the object named Canvas.
            connecting_ = Instantiate(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
            connecting_.SetActive(true);
            // The timeout is checked after each frame's yield. If the data set is still not loaded
            // 30 seconds later, the error dialogs run and Initialize is never reached.
            float timeup = Time.time + 30f;
            while (!dmQuestDataSet.Instance.loaded)
            {
                yield return null;
                if (Time.time > timeup)
                {
                    yield return ErrorSequence();
                    yield break;
                }
            }

            // Waits for the quest list request to finish before building buttons from the data
            // set.
            yield return CallApi.Call(new Api.Quest.List());

            Initialize();

        }

        //通信エラーでタイトルに戻る
        private IEnumerator ErrorSequence()
        {
            // Shows the two dialogs one after the other, polling each one every frame until it is
            // closed, then loads the title scene with a fatal status.
            string message = "通信エラーが発生しました。\n通信環境の良いところでプレイしてください。";
            dmConfirmDialog dialog = dmConfirmDialog.Create(message, "閉じる", false, true);
            while (!dialog.closed)
            {
                yield return null;
            }

            dialog = dmConfirmDialog.Create("タイトルに戻ります。", "閉じる", false, true);
            while (!dialog.closed)
            {
                yield return null;
            }

            dmSceneController.Instance.LoadScene(new Title.dmTitleSetting(Status.Fatal));
        }

        private void Update()
        {
        }

        private void Initialize()
        {
            // The expansion request is sent without waiting for it; OnClickQuestStart handles the
            // case where the data has not arrived yet.
            if (dmPlayer.Instance.expand == null)
            {
                CallApi.Call(this, new Api.My.Expand());
            }

            //全部消す
            ClearObject();

            //クエストデータをタブにしてリストに並べる
            dmQuestTab defaultTab = GetDefaultTab();
            foreach (dmQuestTab tab in dmQuestDataSet.Instance.tabs)
            {
                // Every tab gets a button. The one whose id matches the default tab is marked
                // selected and becomes tab_.
                dmQuestTabButton button = Instantiate(TabPrefab, Tabs);
                button.Setup(tab, OnClickTab);
                tabs_.Add(button);
                if (defaultTab.id == tab.id)
                {
                    button.SetSelected();
                    tab_ = button;
                }
            }

            //選択中の（またはデフォルト）タブのクエストをリストに並べる
            int defaultNo = 0;
            // If the setting names a quest inside a group of this tab, that group is listed and
            // scrolled to the quest. Otherwise the tab's top level is listed.
            dmQuestGroupData defaultQuest = GetDefaultQuest(tab_.tab, ref defaultNo);
            if (defaultQuest != null)
            {
                CreateQuestButton(defaultQuest);
                StartCoroutine(ListviewToPreviousSelect(defaultNo));
            }
            else
            {
                CreateQuestButton(tab_);
                dmQuestChoiceSetting s = dmSceneController.Instance.sceneSettting as dmQuestChoiceSetting;
                // Scrolls only when the setting's quest number is a direct child of the tab.
                if (s != null && s.no > 0)
                {
                    if (tab_.tab.children.IndexOf(s.no) >= 0)
                    {
                        StartCoroutine(ListviewToPreviousSelect(s.no));
                    }
                }
            }

            Tutorial.dmTutoriwlWindowForceDisplay displayer = this.GetComponent<Tutorial.dmTutoriwlWindowForceDisplay>();

            //強制表示ダイアログはすぐに表示しない
            bool nextOpen = false;
            if (displayer != null)
            {
                // Check reports whether a forced tutorial window is opening; if so, the review
                // dialog waits for that window to close.
                nextOpen = displayer.Check();
            }

            if (EventRewardButton != null && dmPlayer.Instance.openEventCount > 0)
            {
                EventRewardButton.gameObject.SetActive(true);
            }

            //レビュー依頼ダイアログ
            if (PlayerPrefs.GetInt("ReviewDialogFlag") > 0)
            {
                // The flag is reset before the quest is checked, so each flag set by
                // OnClickQuestStart gives at most one attempt to offer the review dialog.
                PlayerPrefs.SetInt("ReviewDialogFlag", 0);
                PlayerPrefs.Save();

                dmQuestData d = dmQuestDataSet.Instance.FindQuest("M0223");
                if (d != null)
                {
                    // Statuses are compared by their order, so any status at or beyond Clear
                    // passes.
                    if (d.status >= dmQuestData.Status.Clear)
                    {
                        if (nextOpen)
                        {
                            //強制表示ダイアログが表示されたらレビューダイアログを開く
                            displayer.window.onClose.AddListener(() =>
                            {
                                OpenReviewConfirmDialog();
                            });
                        }
                        else
                        {
                            OpenReviewConfirmDialog();
                        }
                    }
                }
            }
        }

        //レビューダイアログを表示する
        private void OpenReviewConfirmDialog()
        {
            // Nothing opens when no prefab is assigned.
            if (reviewConfirmDialogPrefab == null) return;

            dmFixTextDialog.Create(reviewConfirmDialogPrefab,
                GameObject.Find("Canvas").GetComponent<RectTransform>(),
                OnCloseReviewConfirmDialog, true);
        }

        //レビューダイアログの戻り値を処理する
        private void OnCloseReviewConfirmDialog(dmFixTextDialog.Result r)
        {
            // Only the Close result opens the external page; any other result does nothing.
            if (r == dmFixTextDialog.Result.Close)
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.nordeto.dm");
            }
        }


        /// <summary>
        /// Waits one frame so the new buttons have their layout positions. It then moves the
        /// content left by the matching button's x minus its width. For a button at x = 600 with
        /// width 200, the content x becomes -600 + 200 = -400.
        /// </summary>
        private IEnumerator ListviewToPreviousSelect(int no)
        {
            yield return null;
            foreach (dmQuestButton q in buttons_)
            {
                if (q.spec.no == no)
                {
                    RectTransform rect = q.GetComponent<RectTransform>();
                    Vector2 p = QuestContents.anchoredPosition;
                    Vector2 r = rect.anchoredPosition;
                    p.x = r.x * -1f + rect.sizeDelta.x;
                    QuestContents.anchoredPosition = p;
                }
            }
        }

        /// <summary>
        /// Moves the content left by its full width.
        /// </summary>
        private void ListviewToRight()
        {
            Vector2 p = QuestContents.anchoredPosition;
            p.x = QuestContents.sizeDelta.x * -1f;
            QuestContents.anchoredPosition = p;
        }

        /// <summary>
        /// Lists the tab's top level. It hides the info window and the Prev button, clears group_
        /// and resets the scroll to x = 0.
        /// </summary>
        private void CreateQuestButton(dmQuestTabButton tab)
        {
            QuestInfoWindow.gameObject.SetActive(false);
            PrevButton.gameObject.SetActive(false);
            group_ = null;

            LoadBgImage(tab.tab.bg);

            CreateQuestButton(tab.tab.childData);

            Vector2 p = QuestContents.anchoredPosition;
            p.x = 0f;
            QuestContents.anchoredPosition = p;
        }

        /// <summary>
        /// Lists a group's children and shows Prev so the player can go back up.
        /// </summary>
        private void CreateQuestButton(dmQuestGroupData group)
        {
            QuestInfoWindow.gameObject.SetActive(false);
            PrevButton.gameObject.SetActive(true);
            group_ = group;

            LoadBgImage(group.bg);

            CreateQuestButton(group.childData);
        }

        private void CreateQuestButton(IEnumerable<dmQuestBaseData> quests)
        {
            // The previous buttons are destroyed first. Entries with Hidden status get no button,
            // and every button is set up with the current tab_.
            foreach (dmQuestButton q in buttons_)
            {
                Destroy(q.gameObject);
            }
            buttons_.Clear();

            foreach (dmQuestBaseData q in quests)
            {
                //非表示なら除外
                if (q.status == dmQuestData.Status.Hidden) continue;

                dmQuestButton prefab = GetQuestButtonPrefab(q);
                dmQuestButton button = Instantiate(prefab, QuestContents);
                button.Setup(tab_.tab, q, OnClickQuest);
                buttons_.Add(button);
            }
        }

        /// <summary>
        /// Destroys the tab buttons, the quest buttons and the start-up overlay before Initialize
        /// rebuilds everything.
        /// </summary>
        private void ClearObject()
        {
            foreach (dmQuestTabButton t in tabs_)
            {
                Destroy(t.gameObject);
            }
            tabs_.Clear();

            foreach (dmQuestButton q in buttons_)
            {
                Destroy(q.gameObject);
            }
            buttons_.Clear();

            if (connecting_ != null)
            {
                Destroy(connecting_);
                connecting_ = null;
            }
        }

        private dmQuestTab GetDefaultTab()
        {
            //初期タブはシーンの条件かデフォルトの1番目のタブ

            int quest = 0;
            dmQuestData.Genre genre = dmQuestData.Genre.MainStory;

            dmQuestChoiceSetting s = dmSceneController.Instance.sceneSettting as dmQuestChoiceSetting;
            if (s != null)
            {
                quest = s.no;
                genre = s.genre;
            }

            // The first tab is kept as a fallback. Without a setting, the first MainStory tab is
            // chosen. With a quest number, the first tab containing that quest is chosen, and
            // genre is ignored. If no tab matches, the first tab is used, and null is returned
            // only when there are no tabs.
            dmQuestTab def = null;
            foreach (dmQuestTab tab in dmQuestDataSet.Instance.tabs)
            {
                if (def == null) def = tab;

                if (quest > 0)
                {
                    if (tab.quests.Contains(quest)) return tab;
                }
                else
                {
                    if (tab.genre == genre) return tab;
                }

            }

            return def;
        }

        /// <summary>
        /// Returns the parent group of the setting's quest and writes the quest's number to
        /// questno. It returns null, leaving questno untouched, when there is no number, the tab
        /// lacks the quest, the quest is unknown, the quest has no parent, or the parent is Close
        /// or Hidden.
        /// </summary>
        private dmQuestGroupData GetDefaultQuest(dmQuestTab tab, ref int questno)
        {
            int quest = 0;

            dmQuestChoiceSetting s = dmSceneController.Instance.sceneSettting as dmQuestChoiceSetting;
            if (s != null)
            {
                quest = s.no;
            }

            if (quest == 0) return null;
            if (!tab.quests.Contains(quest)) return null;
            dmQuestBaseData q = dmQuestDataSet.Instance.Find(quest);
            if (q == null) return null;
            if (q.parent == null) return null;
            if (q.parent.status == dmQuestData.Status.Close || q.parent.status == dmQuestData.Status.Hidden) return null;

            questno = quest;
            return q.parent;
        }

        /// <summary>
        /// Checked in order: an icon gives the logo button, then a caption image gives the event
        /// button. Otherwise, a condition with a renew date also gives the event button; the
        /// condition comes from the quest itself, or from a group's first child. Everything else
        /// gets the normal button.
        /// </summary>
        private dmQuestButton GetQuestButtonPrefab(dmQuestBaseData spec)
        {
            if (spec.icon != null) return LogoButtonPrefab;
            if (spec.captionImage != null) return EventButtonPrefab;

            dmConditionData condition = null;
            if (spec.condition != null)
            {
                condition = spec.condition;
            }
            else
            if (spec.kind == dmQuestBaseData.Kind.Group
                && spec.group.childData.Count > 0
                && spec.group.childData[0].condition != null
                )
            {
                condition = spec.group.childData[0].condition;
            }
            if (condition != null)
            {
                if (condition.renewDate != null) return EventButtonPrefab;
            }

            return NormalButtonPrefab;
        }

        private void OnClickTab(dmQuestTabButton tab)
        {
            //入力不可なら触らない
            if (!interactive_) return;

            tab_ = tab;
            // Highlights by matching tab id, then lists the clicked tab's top level.
            foreach (dmQuestTabButton t in tabs_)
            {
                if (t.tab.id == tab.tab.id)
                {
                    t.SetSelected();
                }
                else
                {
                    t.SetNormal();
                }
            }

            CreateQuestButton(tab);
        }

        private void OnClickQuest(dmQuestTab tab, dmQuestBaseData spec)
        {
            //入力不可なら触らない
            if (!interactive_) return;

            // A group drills one level down. A single quest opens the info window, loads its
            // background and locks input until OnQuestWindowVisibled runs.
            if (spec.kind == dmQuestBaseData.Kind.Group)
            {
                CreateQuestButton(spec.group);
            }
            else
            {
                QuestInfoWindow.gameObject.SetActive(false);
                QuestInfoWindow.Setup(spec.data, -1, frameResource);
                QuestInfoWindow.gameObject.SetActive(true);

                LoadBgImage(spec.bg);
                interactive_ = false;
            }
        }


        private void OnClickBack()
        {
            // Does not check interactive_, so it still works while the info window is animating.
            dmSceneController.Instance.LoadScene(new Menu.dmMainMenuSetting());
        }

        private void OnClickPrev()
        {
            //入力不可なら触らない
            if (!interactive_) return;

            // At the top level Prev does nothing. Inside a nested group it lists the parent group;
            // otherwise it returns to the tab's top level.
            if (group_ == null) return;

            if (group_.parent != null)
            {
                CreateQuestButton(group_.parent);
            }
            else
            {
                CreateQuestButton(tab_);
            }
        }

        private void OnQuestWindowVisibled()
        {
            interactive_ = true;
        }

        private void OnClickQuestStart(dmQuestData spec, int degree)
        {
            //入力不可なら触らない
            if (!interactive_) return;

            //スタミナが足りない場合は回復ダイアログを表示する
            if (dmPlayer.Instance.stamina.current < spec.stamina)
            {
                GameObject canvas = GameObject.Find("Canvas");
                dmStaminaRecoverDialog d = Instantiate(StaminaRecoverPrefab, canvas.GetComponent<RectTransform>());
                d.Setup(spec, true);
                return;
            }

            if (dmPlayer.Instance.expand == null)
            {
                // WaitExpandData calls this method again once the data arrives, so every check
                // runs again.
                StartCoroutine(WaitExpandData(spec, degree));
                return;
            }

            if (IsLimitOver(dmPlayer.Instance.expand))
            {
                GameObject canvas = GameObject.Find("Canvas");
                dmCardLimitOverDialog d = Instantiate(CardLimitOverDialog, canvas.GetComponent<RectTransform>());
                d.Setup(dmPlayer.Instance.expand);
                return;
            }

            // Starting the quest with id M0223 at degree 0 before it is cleared sets the flag. On
            // the next Initialize, the review dialog is offered if that quest is cleared by then.
            if (spec.id == "M0223" && degree==0 && spec.status < dmQuestData.Status.Clear)
            {
                //最終確認クエストフラグをセットしておく
                PlayerPrefs.SetInt("ReviewDialogFlag",1);
                PlayerPrefs.Save();
            }

            //開始前に演出つきのクリアフラグを消す
            spec.ClearAchievement();
            dmReadyFriendSetting s = new dmReadyFriendSetting(spec.no, degree);
            dmSceneController.Instance.LoadScene(s);
        }

        /// <summary>
        /// Counts owned characters by element type, with Circle and Monster sharing one count.
        /// Returns true when any count exceeds its capacity; for example, 31 daemons against a
        /// daemon capacity of 30 gives true.
        /// </summary>
        private bool IsLimitOver(dmPlayerExpandData expand)
        {
            int dc = 0;
            int mc = 0;
            int gc = 0;
            foreach (KeyValuePair<long, dmCharacter> p in dmPlayer.Instance.characters)
            {
                switch (p.Value.elemtype)
                {
                    case dmElementData.ElementType.Daemon:
                        dc++;
                        break;
                    case dmElementData.ElementType.Circle:
                    case dmElementData.ElementType.Monster:
                        mc++;
                        break;
                    case dmElementData.ElementType.Gimmick:
                        gc++;
                        break;
                }
            }

            return dc > expand.daemon || mc > expand.monster || gc > expand.gimmick;
        }

        private IEnumerator WaitExpandData(dmQuestData spec, int degree)
        {
            GameObject canvas = GameObject.Find("Canvas");
            GameObject connecting = Instantiate(ConnectingPrefab, canvas.GetComponent<RectTransform>());
            connecting.SetActive(true);
            // Shows an overlay and sends the expansion request again every 5 seconds until the
            // data is present, then removes the overlay and retries the start.
            float tick = Time.time;
            while (dmPlayer.Instance.expand == null)
            {
                yield return null;

                if ((Time.time - tick) >= 5.0f)
                {
                    tick = Time.time;
                    CallApi.Call(this, new Api.My.Expand());
                }
            }

            Destroy(connecting);

            OnClickQuestStart(spec, degree);
        }

        private void OnScrollQuestList(Vector2 pos)
        {
        }

        private void LoadBgImage(string path)
        {
            // A null or empty path keeps the current background. Otherwise any load in progress is
            // stopped so that an earlier, slower image cannot replace the newer one.
            if (path == null || path.Length == 0) return;
            if (LoadBgRoutine_ != null)
            {
                StopCoroutine(LoadBgRoutine_);
                LoadBgRoutine_ = null;
            }
            LoadBgRoutine_ = StartCoroutine(LoadBgImageRoutine(path));
        }

        private IEnumerator LoadBgImageRoutine(string path)
        {
            dmResourceData res = dmResourcePath.Parse(path, "bg/");
            yield return res.LoadImage(BgImage);
        }

        public void OnClickEventReward()
        {
            // Moves to the first open event that has a spec. When none qualifies, it shows an
            // event-ended dialog and hides the button.
            if (dmPlayer.Instance.openEventCount <= 0) return;

            //イベント1つ
            if (dmPlayer.Instance.openEventCount == 1)
            {
                foreach (dmSpecialOpenData data in dmPlayer.Instance.openEvents)
                {
                    if (data.isOpening == false) continue;

                    if (data.spec == null) continue;

                    data.MoveToSpecialEventScene(data.specialId, data.specialModel);
                    return;
                }
            }
            //イベント2つ以上
            else
            {
                foreach (dmSpecialOpenData data in dmPlayer.Instance.openEvents)
                {
                    if (data.isOpening == false) continue;

                    if (data.spec == null) continue;

                    data.MoveToSpecialEventScene(data.specialId, data.specialModel);
                    return;
                }

            }
            dmConfirmDialog.Create("イベントは終了しました", "閉じる", false, true);
            if (EventRewardButton != null)
            {
                EventRewardButton.gameObject.SetActive(false);
            }
        }
    }
}
