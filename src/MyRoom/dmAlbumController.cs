/*
 * Drives an album screen that lists playable story scenarios as a tree, with one tree per tab
 * (main, side, event). Start plays menu music, waits for the Achieve.List call to store the
 * permitted quest numbers, then builds the tree for the tab that the scene setting picks and
 * renders it. Three fields share the navigation state: top is the tree root, cursor is the node
 * whose children are listed, and display is the child to scroll to after a rebuild. Tab clicks
 * rebuild a tree from scratch, item clicks either descend or confirm playback, and the back-tab
 * button climbs one level; each of these ends in UpdateList.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom {
    public class dmAlbumController : MonoBehaviour {

        public enum Tab {
            Main,
            Side,
            Event
        }

        /// <summary>
        /// Read-only view of tab_; only this controller's handlers change the tab.
        /// </summary>
        public Tab tab {
            get { return tab_; }
        }

        public Button MainTabButton;

        public Button SideTabButton;

        public Button EventTabButton;

        public ScrollRect ScrollView;

        public RectTransform Contents;

        public dmAlbumNormalButton NormalButtonPrefab;

        public dmAlbumLogoButton LogoButtonPrefab;

        /// <summary>
        /// The hex components over 255 give roughly (1.0, 0.96, 0.51): 0xf5 is 245/255 and 0x82 is
        /// 130/255.
        /// </summary>
        public Color ActiveTabTextColor = new Color(0xff / 255.0f, 0xf5 / 255.0f, 0x82 / 255.0f);

        public Color InactiveTabTextColor = Color.white;

        public Button BackTabButton;

        public Button BackButton;

        Tab tab_;

        /// <summary>
        /// Root of the tree for the current tab, rebuilt from questlist on every tab switch.
        /// </summary>
        dmAlbumData top;
        /// <summary>
        /// Child of cursor that UpdateList scrolls into view; null means the list is not scrolled
        /// to any item.
        /// </summary>
        dmAlbumData display;
        /// <summary>
        /// Node whose children are currently shown as buttons, and the node that the back-tab
        /// button climbs from.
        /// </summary>
        dmAlbumData cursor;

        /// <summary>
        /// Quest numbers from the Achieve.List response, used as the permit list for every tree
        /// build; when it is null, Strip prunes everything and each tab shows an empty list.
        /// </summary>
        HashSet<int> questlist;

        TextMeshProUGUI MainTabText;

        TextMeshProUGUI SideTabText;

        TextMeshProUGUI EventTabText;

        private IEnumerator Start()
        {
            dmBGM.Get();
            MainTabText = MainTabButton.GetComponentInChildren<TextMeshProUGUI>();
            SideTabText = SideTabButton.GetComponentInChildren<TextMeshProUGUI>();
            EventTabText = EventTabButton.GetComponentInChildren<TextMeshProUGUI>();
            dmBGM.Instance.Play(dmBGM.Menu);

            // The tree is built only after this call completes, so questlist already holds
            // whatever the callback stored.
            yield return Api.CallApi.Call(new Api.Achieve.List(), (api, status) =>
            {
                questlist = api.questlist;
            });

            dmAlbumSetting setting = dmSceneController.Instance.sceneSettting as dmAlbumSetting;
            // A non-zero selectQuestNo comes from the dmAlbumSetting that OnClickButton builds
            // before playback, so the screen reopens on the tab and level that contain that quest.
            if (setting != null && setting.selectQuestNo != 0) {
                dmQuestData quest = dmQuestDataSet.Instance.FindQuest(setting.selectQuestNo);
                switch (quest.genre) {
                    case dmQuestData.Genre.MainStory:
                        tab_ = Tab.Main;
                        top = dmAlbumData.CreateMainStory(questlist);
                        break;
                    case dmQuestData.Genre.SideStory:
                        tab_ = Tab.Side;
                        top = dmAlbumData.CreateSideStory(questlist);
                        break;
                    case dmQuestData.Genre.Event:
                        tab_ = Tab.Event;
                        top = dmAlbumData.CreateEventStory(questlist);
                        break;
                }
                // Find searches the whole tree; when the quest sits under a parent, that parent is
                // listed and the quest is scrolled to, e.g. a quest inside group G gives cursor =
                // G and display = the quest.
                dmAlbumData target = top.Find(quest.no);
                if (target != null && target.parent != null) {
                    cursor = target.parent;
                    display = target;
                }
                else {
                    // When the quest is missing (target is null) or has no parent, the root is
                    // listed, and display only matches a button if it is one of the root's
                    // children.
                    cursor = top;
                    display = target;
                }
            }
            else {
                tab_ = Tab.Main;
                top = dmAlbumData.CreateMainStory(questlist);
                cursor = top;
                display = null;
            }

            // Tab toggles and their images are synced once here; after this, only the text colour
            // in UpdateList reflects tab changes.
            MainTabButton.GetComponent<ToggleButton>().toggle = (tab_ == Tab.Main);
            SideTabButton.GetComponent<ToggleButton>().toggle = (tab_ == Tab.Side);
            EventTabButton.GetComponent<ToggleButton>().toggle = (tab_ == Tab.Event);
            MainTabButton.GetComponent<ToggleButton>().UpdateButtonImage();
            SideTabButton.GetComponent<ToggleButton>().UpdateButtonImage();
            EventTabButton.GetComponent<ToggleButton>().UpdateButtonImage();

            // Listeners are attached only after the first render, so clicks made during the API
            // wait reach no handler while cursor and top are still unset.
            UpdateList();

            MainTabButton.onClick.AddListener(OnClickMainTabButton);
            SideTabButton.onClick.AddListener(OnClickSideTabButton);
            EventTabButton.onClick.AddListener(OnClickEventTabButton);
            BackTabButton.onClick.AddListener(OnClickBackTabButton);
            BackButton.onClick.AddListener(OnClickBackButton);
        }

        /// <summary>
        /// Recolours the tab labels, replaces every item button with one per child of cursor, shows
        /// the back-tab button only when cursor has a parent, and scrolls to the button for display
        /// if one was created.
        /// </summary>
        void UpdateList()
        {
            switch (tab) {
                case Tab.Main:
                    MainTabText.color = ActiveTabTextColor;
                    SideTabText.color = InactiveTabTextColor;
                    EventTabText.color = InactiveTabTextColor;
                    break;
                case Tab.Side:
                    MainTabText.color = InactiveTabTextColor;
                    SideTabText.color = ActiveTabTextColor;
                    EventTabText.color = InactiveTabTextColor;
                    break;
                case Tab.Event:
                    MainTabText.color = InactiveTabTextColor;
                    SideTabText.color = InactiveTabTextColor;
                    EventTabText.color = ActiveTabTextColor;
                    break;
            }

            // Destroy is deferred to the end of the frame, so the old buttons still sit beside the
            // new ones during this frame, which is why MoveToItem waits a frame before it reads
            // sizes.
            for (int i = Contents.childCount - 1; i >= 0; i--) {
                Destroy(Contents.GetChild(i).gameObject);
            }
            // Cancels any inertia left over from the previous list, so it does not carry into the
            // new one.
            ScrollView.StopMovement();

            dmAlbumButton displayButton = null;

            // Children are null for a leaf and for an empty tree, and in both cases no buttons are
            // created.
            if (cursor.children != null) {
                foreach (dmAlbumData data in cursor.children) {
                    var button = Instantiate(ItemPrefab(data), Contents);
                    button.Setup(data, OnClickButton);
                    if (data == display) {
                        displayButton = button;
                    }
                }
            }

            BackTabButton.gameObject.SetActive(cursor.parent != null);

            if (displayButton != null) {
                StartCoroutine(MoveToItem(displayButton));
            }
        }

        /// <summary>
        /// After one frame, once the old buttons are gone and the layout has sized Contents, this
        /// shifts the content by the item's anchored y; e.g. an item at y = -480 sets the content y
        /// to 480. It does nothing when the content fits inside the viewport.
        /// </summary>
        IEnumerator MoveToItem(dmAlbumButton album)
        {
            yield return null;

            float height = ScrollView.GetComponent<RectTransform>().sizeDelta.y;
            float contentsHeight = Contents.sizeDelta.y;

            if (contentsHeight <= height) {
                yield break;
            }

            RectTransform itemtrans = album.GetComponent<RectTransform>();

            float y = itemtrans.anchoredPosition.y;

            Contents.anchoredPosition = new Vector2(Contents.anchoredPosition.x, -y);
        }

        /// <summary>
        /// Each tab handler rebuilds the tree, lists its root and clears the scroll target.
        /// </summary>
        void OnClickMainTabButton()
        {
            tab_ = Tab.Main;
            top = dmAlbumData.CreateMainStory(questlist);
            cursor = top;
            display = null;
            UpdateList();
        }

        void OnClickSideTabButton()
        {
            tab_ = Tab.Side;
            top = dmAlbumData.CreateSideStory(questlist);
            cursor = top;
            display = null;
            UpdateList();
        }

        void OnClickEventTabButton()
        {
            tab_ = Tab.Event;
            top = dmAlbumData.CreateEventStory(questlist);
            cursor = top;
            display = null;
            UpdateList();
        }

        /// <summary>
        /// The node being left becomes display, so the parent list scrolls back to the entry the
        /// user came from.
        /// </summary>
        void OnClickBackTabButton()
        {
            if (cursor.parent == null) {
                return;
            }
            display = cursor;
            cursor = cursor.parent;
            UpdateList();
        }

        void OnClickBackButton()
        {
            dmSceneController.Instance.LoadScene(new dmLibrarySetting());
        }

        /// <summary>
        /// Leaves (children nulled by Strip) are single quests, so they open a play confirmation;
        /// on OK the scenario loads in Album mode and carries a dmAlbumSetting with the quest
        /// number back to this screen. Any other node is entered instead.
        /// </summary>
        void OnClickButton(dmAlbumButton button)
        {
            if (button.data.children == null) {
                var dialog = dmConfirmDialog.Create(button.data.confirmDialogText, "再生する", "キャンセル", false);
                dialog.OnClose.AddListener(ok => {
                    if (ok) {
                        var albumSetting = new dmAlbumSetting(button.data.data.no);
                        var setting = new dmScenarioSetting(dmScenarioSetting.PlayMode.Album, button.data.data.no, albumSetting);
                        dmSceneController.Instance.LoadScene(setting);
                    }
                });
                return;
            }
            cursor = button.data;
            display = null;
            UpdateList();
        }

        /// <summary>
        /// Main-story entries use the title-and-caption button; every other genre uses the logo
        /// button.
        /// </summary>
        dmAlbumButton ItemPrefab(dmAlbumData data)
        {
            if (data.tab.genre == dmQuestData.Genre.MainStory) {
                return NormalButtonPrefab;
            }
            return LogoButtonPrefab;
        }
    }

}
