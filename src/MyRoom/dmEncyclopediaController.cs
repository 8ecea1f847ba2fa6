/*
 * Encyclopedia screen with six tabs. The four character tabs filter the fetched characters by
 * element type and dictionary > 0, the master-skill tab swaps in the skill list, and the item tab
 * shows the item set. Start wires the listeners, restores the saved sort order, fetches the
 * characters, shows the Daemon list, enables the tabs, and then fetches the items. genre records
 * the active tab, so items that arrive late and Sort apply only where they are relevant.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace MyRoom
{
    public class dmEncyclopediaController : MonoBehaviour
    {
        public enum Genre
        {
            Daemon,
            Monster,
            Gimmick,
            MasterSkill,
            Item,
            Enemy,
        }

        public Button DaemonTabButton;

        public Button MonsterTabButton;

        public Button GimmickTabButton;

        public Button MasterSkillTabButton;

        public Button ItemTabButton;

        public Button EnemyTabButton;

        public dmEncyclopediaListView CharaListView;

        public Party.dmSkillListView SkillListView;

        public List<Button> SortButtons;

        public TextMeshProUGUI SortKeyText;

        public Button SortOrder;

        public Sprite SortAsc;
        
        public Sprite SortDesc;

        public Button BackButton;

        public dmMasterSkillDialog SkillDialogPrefab;

        /// <summary>
        /// Active tab; read by Sort and WaitLoaditems to decide whether the character list should
        /// be touched.
        /// </summary>
        Genre genre = Genre.Daemon;

        Image SortOrderImage;

        Party.dmCharaListSort sort = new Party.dmCharaListSort();

        /// <summary>
        /// Filled by the first request in Start; every character tab handler dereferences it.
        /// </summary>
        List<Api.Encyclopedia.CharaData> charas;

        /// <summary>
        /// Stays null until the second request in Start returns; the item tab polls for it.
        /// </summary>
        HashSet<int> items;
        

        IEnumerator Start()
        {
            SkillListView.OnClick.AddListener(OnClickMasterSkillButton);
            DaemonTabButton.onClick.AddListener(OnClickDatemonTab);
            MonsterTabButton.onClick.AddListener(OnClickMonsterTab);
            GimmickTabButton.onClick.AddListener(OnClickGimmickTab);
            MasterSkillTabButton.onClick.AddListener(OnClickMasterSkillTab);
            ItemTabButton.onClick.AddListener(OnClickItemTab);
            EnemyTabButton.onClick.AddListener(OnClickEnemyTab);
            BackButton.onClick.AddListener(OnClickBack);
            SortOrder.onClick.AddListener(OnClickSortOrder);
            SortOrderImage = SortOrder.GetComponent<Image>();
            foreach (var b in SortButtons) {
                b.onClick.AddListener(OnClickSortKey);
            }

            // If no saved file loads, order defaults to Desc; key is reset to Default either way,
            // so only the order persists between visits.
            if (!JsonTool.LoadFromFile(sort_setting_path, sort)) {
                sort.key = Party.dmCharaListSort.Key.Default;
                sort.order = Party.dmCharaListSort.Order.Desc;
            }
            sort.key = Party.dmCharaListSort.Key.Default;

            yield return Api.CallApi.Call(new Api.Encyclopedia.Characters(), (api, status) => {
                charas = api.characters;
            });

            CharaListView.Initialize(charas.Where(x => x.dictionary > 0 && x.chara.elemtype == dmElementData.ElementType.Daemon), sort);
            Sort();

            // Tabs are enabled only after charas has been assigned, since their handlers filter
            // it.
            DaemonTabButton.interactable = true;
            MonsterTabButton.interactable = true;
            GimmickTabButton.interactable = true;
            MasterSkillTabButton.interactable = true;
            ItemTabButton.interactable = true;
            EnemyTabButton.interactable = true;

            // Items are requested last, so character browsing is available while this call is
            // still running.
            yield return Api.CallApi.Call(new Api.Encyclopedia.Items(), (api, status) => {
                items = api.items;
            });
        }

        public void OnClickDatemonTab()
        {
            genre = Genre.Daemon;
            CharaListView.gameObject.SetActive(true);
            SkillListView.gameObject.SetActive(false);

            CharaListView.Initialize(charas.Where(x => x.dictionary > 0 && x.chara.elemtype == dmElementData.ElementType.Daemon), sort);
        }

        public void OnClickMonsterTab()
        {
            genre = Genre.Monster;
            CharaListView.gameObject.SetActive(true);
            SkillListView.gameObject.SetActive(false);

            CharaListView.Initialize(charas.Where(x => x.dictionary > 0 && x.chara.elemtype == dmElementData.ElementType.Monster), sort);
        }

        public void OnClickGimmickTab()
        {
            genre = Genre.Gimmick;
            CharaListView.gameObject.SetActive(true);
            SkillListView.gameObject.SetActive(false);

            CharaListView.Initialize(charas.Where(x => x.dictionary > 0 && x.chara.elemtype == dmElementData.ElementType.Gimmick), sort);
        }

        public void OnClickMasterSkillTab()
        {
            genre = Genre.MasterSkill;
            CharaListView.gameObject.SetActive(false);
            SkillListView.gameObject.SetActive(true);
            SkillListView.MoveToTop();
        }

        public void OnClickItemTab()
        {
            genre = Genre.Item;
            CharaListView.gameObject.SetActive(true);
            SkillListView.gameObject.SetActive(false);

            // Opening the tab before items arrive clears the list and fills it later through
            // WaitLoaditems.
            if (items == null) {
                CharaListView.Clear();
                StartCoroutine(WaitLoaditems());
            }
            else {
                CharaListView.Initialize(items, sort);
            }
        }

        /// <summary>
        /// Polls once per frame; if the user has left the item tab by the time items arrive, the
        /// list is left alone.
        /// </summary>
        IEnumerator WaitLoaditems()
        {
            while (items == null) {
                yield return null;
            }
            if (genre == Genre.Item) {
                CharaListView.Initialize(items, sort);
            }
        }

        public void OnClickEnemyTab()
        {
            genre = Genre.Enemy;
            CharaListView.gameObject.SetActive(true);
            SkillListView.gameObject.SetActive(false);

            CharaListView.Initialize(charas.Where(x => x.dictionary > 0 && x.chara.elemtype == dmElementData.ElementType.Enemy), sort);
        }

        public void OnClickSortKey()
        {
        }

        /// <summary>
        /// Flips the order, saves the whole sort state, and re-sorts the list and updates its icon.
        /// </summary>
        public void OnClickSortOrder()
        {
            sort.order = (sort.order == Party.dmCharaListSort.Order.Asc) ?
                Party.dmCharaListSort.Order.Desc : Party.dmCharaListSort.Order.Asc;

            JsonTool.WriteToFile(sort_setting_path, sort);
            Sort();
        }

        public void OnClickBack()
        {
            dmSceneController.Instance.LoadScene(new dmLibrarySetting());
        }

        /// <summary>
        /// Opens a master-skill dialog for the clicked skill under the object named "Canvas".
        /// </summary>
        public void OnClickMasterSkillButton(Party.dmSkillListView view, Party.dmSkillListItem item)
        {
            var canvasTransform = GameObject.Find("Canvas").GetComponent<RectTransform>();
            var dialog = Instantiate(SkillDialogPrefab, canvasTransform);
            dialog.Setup(item.skill);
        }

        /// <summary>
        /// The character list is re-sorted unless the skill tab is active, and the order icon is
        /// updated in both cases.
        /// </summary>
        public void Sort()
        {
            if (genre != Genre.MasterSkill) {
                CharaListView.Sort(sort);
            }
            SortOrderImage.sprite = (sort.order == Party.dmCharaListSort.Order.Asc) ? SortAsc : SortDesc;
        }

        /// <summary>
        /// The file is specific to each scene, e.g. a scene named "x" gives
        /// "/encyclopedia/sort_x.json".
        /// </summary>
        string sort_setting_path
        {
            get {
                return "/encyclopedia/sort_" + dmSceneController.Instance.sceneName + ".json";
            }
        }
    }
}
