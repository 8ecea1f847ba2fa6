namespace Ready
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Party;
    using Api;
    using Api.Quest;
#if UNITY_EDITOR
    #pragma warning disable 0219
#endif

    public class dmReadyFriendList : MonoBehaviour
    {
        public Canvas DialogCanvas;
        public RectTransform Contents;
        public GameObject ItemPrefab;
        public GameObject Loading;
        public dmCharaListFilter FilterPrefab;
        public dmCharaListFilterButton FilterButton;
        public Image SortOrderImage;
        public TMPro.TextMeshProUGUI SortKeyText;
        public List<Button> SortKeyButtons;
        public Sprite SortAscSprite;
        public Sprite SortDescSprite;
        public CharaDialog.dmCharaWindow CharaWindowPrefab;
        public Button BackButton;
        public Button UpdateListButton;
        public Button CommitWithNoFriendButton;

        private dmQuestData quest_;
        private dmQuestData.dmDegreeData degree_;
        private int degreeIndex_;
        public dmCharaListSort sort = new dmCharaListSort();
        private List<dmReadyFriendListItem> items = new List<dmReadyFriendListItem>();

        // Start is called before the first frame update
        void Start()
        {
            BackButton.onClick.AddListener(OnClickBack);
            UpdateListButton.onClick.AddListener(OnClickUpdateFriendList);
            CommitWithNoFriendButton.onClick.AddListener(OnClickCommitWithNoFriend);
            FilterButton.GetComponent<Button>().onClick.AddListener(OnClickFilter);
            SortOrderImage.GetComponent<Button>().onClick.AddListener(OnClickSortOrder);
            foreach (var button in SortKeyButtons)
            {
                button.onClick.AddListener(OnClickSortKey);
            }
            if (!JsonTool.LoadFromFile(this.sort_setting_path, this.sort))
            {
                this.sort.key = dmCharaListSort.Key.Level;
                this.sort.order = dmCharaListSort.Order.Desc;
            }
            for (int i = Contents.childCount - 1; i >= 0; i--)
            {
                Destroy(Contents.GetChild(i).gameObject);
            }
            Initialize();
        }

        // Update is called once per frame
        void Update()
        {
            UpdateFilterDialog();
            UpdateCharaDialog();
        }

        private void Initialize()
        {
            var setting = dmSceneController.Instance.sceneSettting as dmReadyFriendSetting;
            quest_ = dmQuestDataSet.Instance.FindQuest(setting.no);
            degree_ = quest_.degrees[setting.degree];
            degreeIndex_ = setting.degree;
            UpdateFriendList();
        }

        private void UpdateFriendList()
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
            Loading.SetActive(true);
            StartCoroutine(Api.CallApi.Call<Api.Quest.Friend>(new Friend(quest_.no, degreeIndex_), (Api.Quest.Friend res, Api.Status status) =>
            {
                if (degree_.subCharas != null)
                {
                    foreach (var value in degree_.subCharas)
                    {
                        var instantiateGameObject = Instantiate(ItemPrefab, Contents);
                        var item = instantiateGameObject.GetComponent<dmReadyFriendListItem>();
                        item.Setup(quest_, degree_, this, new dmReadyFriendData(value));
                        items.Add(item);
                    }
                }
                foreach (var value in res.friends)
                {
                    var instantiateGameObject = Instantiate(ItemPrefab, Contents);
                    var item = instantiateGameObject.GetComponent<dmReadyFriendListItem>();
                    item.Setup(quest_, degree_, this, value);
                    items.Add(item);
                }
                var filterData = dmCharaListFilter.FilterData.Load(dmCharaListFilter.Limitter.DaemonOnly, false);
                var prop = new CharacterProperty();
                foreach (var item in items)
                {
                    prop.Setup(item.chara);
                    if (!filterData.IsFiltering(prop, null))
                    {
                        item.gameObject.SetActive(false);
                    }
                }
                FilterButton.OnFilterChange(filterData.isChange);
                Sort();
                Loading.SetActive(false);
            }));
        }

        private void Sort()
        {
            items.Sort(sort);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                item.gameObject.transform.SetSiblingIndex(i);
            }
            SortKeyText.text = dmCharaListSort.KeyToJapanease(sort.key);
            SortOrderImage.sprite = sort.order == dmCharaListSort.Order.Asc ? this.SortAscSprite : this.SortDescSprite;
        }

        // 並び順の項目をクリック
        private void OnClickSortKey()
        {
            // ソート順を変更する
            do {
                this.sort.key = this.sort.key + 1;
                if (this.sort.key == dmCharaListSort.Key.Max)
                {
                    this.sort.key = dmCharaListSort.Key.Default;
                }
            } while (dmCharaListSort.IsExceptKeyForFriend(this.sort.key));
            // ソート順をファイルに保存する
            JsonTool.WriteToFile(this.sort_setting_path, this.sort);
            Sort();
        }

        // 昇順降順のボタンをクリック
        private void OnClickSortOrder()
        {
            // ソート順を変更する
            this.sort.order = this.sort.order == dmCharaListSort.Order.Asc ? dmCharaListSort.Order.Desc : dmCharaListSort.Order.Asc;
            // ソート順をファイルに保存する
            JsonTool.WriteToFile(this.sort_setting_path, this.sort);
            Sort();
        }

        private void OnClickBack()
        {
            var quest_no = quest_ == null ? 0 : quest_.no;
            dmSceneController.Instance.LoadScene(new dmQuestChoiceSetting(quest_.genre, quest_no, degreeIndex_), null);
        }

        private void OnClickUpdateFriendList()
        {
            UpdateFriendList();
        }

        private void OnClickCommitWithNoFriend()
        {
            var setting = new dmPartySetting();
            setting.Load();
            setting.decide = dmPartySetting.DecideState.Quest;
            setting.friend = null; //フレンド無し
            setting.quest = quest_;
            setting.degree = degree_;
            dmSceneController.Instance.LoadScene(setting, null);
        }

        private dmCharaListFilter filterDialog;

        private void OnClickFilter()
        {
            if (filterDialog != null)
            {
                return;
            }
            filterDialog = Instantiate(FilterPrefab, DialogCanvas.GetComponent<RectTransform>());
            filterDialog.limitter = dmCharaListFilter.Limitter.DaemonOnly;
            // 操り魂の演出を非表示にする
            var objects = GameObject.FindGameObjectsWithTag("SpriteStudio");
            foreach (var obj in objects)
            {
                obj.transform.localScale = new Vector3(0f, 0f, 0f);
            }
        }

        private void UpdateFilterDialog()
        {
            if (filterDialog == null)
            {
                return;
            }
            if (!filterDialog.commit)
            {
                return;
            }
            if (!filterDialog.cancel)
            {
                var prop = new CharacterProperty();
                foreach (var item in items)
                {
                    prop.Setup(item.chara);
                    item.gameObject.SetActive(filterDialog.IsFiltering(prop, null));
                }
                FilterButton.OnFilterChange(filterDialog.isChange);
            }
            Destroy(filterDialog.gameObject);
            filterDialog = null;
        }

        // ソート順のJSON設定ファイル名
        private string sort_setting_path {
            get {
                return "/charalist/sort_" + dmSceneController.Instance.sceneName + ".json";
            }
        }

        private CharaDialog.dmCharaWindow charaDialog;

        private void UpdateCharaDialog()
        {
            if (charaDialog == null)
            {
                return;
            }
            if (!charaDialog.done)
            {
                return;
            }
            Destroy(charaDialog.gameObject);
            charaDialog = null;
        }

        public void OnClickCharaDialog(dmCharacter chara)
        {
            if (charaDialog != null)
            {
                return;
            }
            charaDialog = Instantiate(CharaWindowPrefab, DialogCanvas.GetComponent<RectTransform>());
            charaDialog.Setup(chara);
        }
    #if UNITY_EDITOR
        #pragma warning restore 219
    #endif
    }
}
