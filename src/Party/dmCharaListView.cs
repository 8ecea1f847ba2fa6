/*
 * Builds a scrollable list of the player's characters plus any preset items and manages a numbered
 * multi-selection capped at choiceLimit. Start copies scene settings over the inspector values,
 * wires the buttons and calls Initialize, which rebuilds every list item, applies the saved sort
 * and the saved filter, and tracks pending item loads to hide the Loading indicator. The selection
 * lives in a dictionary keyed by character number with 1-based order indices that
 * SetChangeItemChoice keeps in step with each item's choice mark and limit grayout. Update polls
 * the filter dialog and the character window each frame and applies their results when they
 * finish, while commit and back send the selection out through UnityEvents.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Party
{
    /// <summary>
    /// Start fetches this component with GetComponent and passes it to every item Setup, so the
    /// attribute guarantees it is present on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(dmRarityIconResource))]
	public class dmCharaListView : MonoBehaviour {

        /// <summary>
        /// Chooses which gesture opens the character window: with Click a tap opens the window
        /// instead of toggling selection, with LongTouch only a long press opens it, and with None
        /// no window opens at all.
        /// </summary>
        public enum CharaDialogType
        {
            None,
            Click,
            LongTouch,
        }

        /// <summary>
        /// Predicate applied while loading characters; a false result means no item is created for
        /// that character, unlike the filter dialog, which only hides existing items.
        /// </summary>
        public delegate bool dmFilter(dmCharacter c);
        /// <summary>
        /// Hook run on each item right after its Setup, before the grayout and notice lists are
        /// applied to it.
        /// </summary>
        public delegate void dmItemSetupCall(dmCharaListItem item);

        /// <summary>
        /// Pairs a reason with a set of character numbers; LoadCharacter calls SetNotice once for
        /// each entry whose set contains the item's character, in list order.
        /// </summary>
        public class dmNoticeChara
        {
            public string reason;
            public HashSet<long> charas = new HashSet<long>();

            public dmNoticeChara(string reason)
            {
                this.reason = reason;
            }

            public dmNoticeChara(long characterNo, string reason)
            {
                this.charas.Add(characterNo);
                this.reason = reason;
            }

            public dmNoticeChara(IEnumerable<long> characters, string reason)
            {
                this.charas = new HashSet<long>(characters);
                this.reason = reason;
            }
        }
        /// <summary>
        /// Same shape as a notice, but its reason is applied through SetGrayout, both when an item
        /// is created and when SetupCharacter rebuilds it.
        /// </summary>
        public class dmGrayoutChara : dmNoticeChara
        {
            public dmGrayoutChara(string reason) : base(reason)
            {
            }

            public dmGrayoutChara(long characterNo, string reason) : base(characterNo, reason)
            {
            }

            public dmGrayoutChara(IEnumerable<long> characters, string reason) : base(characters, reason)
            {
            }
        }

        /// <summary>
        /// Decides which element types Initialize loads, and is the key for the title image table,
        /// the explain text table and the saved filter data.
        /// </summary>
        public dmCharaListFilter.Limitter limitter;
        public dmCharaListItem.SummaryType summaryType;
        public CharaDialogType charaWindowType;

        /// <summary>
        /// Serializable table mapping a limitter to a title sprite; a limitter with no entry leaves
        /// TitleImage unchanged.
        /// </summary>
        [System.Serializable]
        public class TitleImagePair : Serialize.KeyAndValue<dmCharaListFilter.Limitter, Sprite> {}

        [System.Serializable]
        public class TitleImageTable : Serialize.TableBase<dmCharaListFilter.Limitter, Sprite, TitleImagePair>
        {
        }

        public TitleImageTable TitleImages;
        public Image TitleImage;

        /// <summary>
        /// Serializable table mapping a limitter to explanatory text; a missing key leaves the text
        /// unchanged.
        /// </summary>
        [System.Serializable]
        public class TitleExplainPair : Serialize.KeyAndValue<dmCharaListFilter.Limitter, string> { }

        [System.Serializable]
        public class TitleExplainTable : Serialize.TableBase<dmCharaListFilter.Limitter, string, TitleExplainPair>
        {
        }

        public TextMeshProUGUI TitleExplainText;
        public TitleExplainTable TitleExplainTextTable;

        public Canvas UICanvas;
        public RectTransform Contents;
        public GameObject Prefab;
        public GameObject Loading;
        public dmCharaListFilter FilterPrefab;
        public dmCharaListFilterButton FilterButton;
        public Image SortOrder;
        public TextMeshProUGUI SortKeyText;
        public List<Button> SortKeyButtons = new List<Button>();
        public Sprite SortAsc;
        public Sprite SortDesc;
        public CharaDialog.dmCharaWindow CharaWindowPrefab;
        public Button CommitButton;
        public Button BackButton;

        /// <summary>
        /// Used as the comparer for List.Sort; Initialize replaces it with the JSON saved for this
        /// scene, or with a fresh default when loading fails.
        /// </summary>
        public dmCharaListSort sort = new dmCharaListSort();

        /// <summary>
        /// Selection cap; once the selected count equals it, new items and unselected items get the
        /// limit grayout, and SetChangeItemChoice refuses further selections.
        /// </summary>
        public int choiceLimit = 20;
        /// <summary>
        /// When true, deselecting renumbers the later selections so the indices stay contiguous,
        /// e.g. A=1, B=2, C=3 with B removed leaves C=2.
        /// </summary>
        public bool choiseNumberDisplay = false;
        /// <summary>
        /// With a non-Click dialog type, tapping an item sends a commit result at once instead of
        /// toggling its selection.
        /// </summary>
        public bool closeOnSelected = false;
        /// <summary>
        /// Passed to FilterData.Load and to the filter dialog so the saved filter state is kept
        /// apart per limitter.
        /// </summary>
        public bool useSavePathWithLimitter = false;

        public List<dmGrayoutChara> grayoutCharas = new List<dmGrayoutChara>();
        public List<dmNoticeChara> noticeCharas = new List<dmNoticeChara>();

        /// <summary>
        /// Write-only; defaults to accepting every character and only affects the list the next
        /// time Initialize loads characters.
        /// </summary>
        public dmFilter filter {
            set { filter_ = value; }
        }

        public dmItemSetupCall setupcall {
            set { setupcall_ = value; }
        }

        /// <summary>
        /// Reading yields the selection sorted by index, and writing replaces the whole selection
        /// and refreshes the choice marks on existing items.
        /// </summary>
        public IEnumerable<dmCharacter> selectedCharas {
            get { return this.GetSelectedCharacters(); }
            set { this.SetSelectedCharacters(value); }
        }

        public int selectedCharaCount {
            get {
                return this.selected.Count;
            }
        }

        public bool interactive
        {
            get { return this.interactive_; }
            set { this.SetInteractive(value); }
        }

        private bool interactive_ = true;

        /// <summary>
        /// The ScrollRect and its original scroll axes are cached on first use, so re-enabling
        /// restores them rather than forcing both on; e.g. a vertical-only list goes to (false,
        /// false) when disabled and back to (true, false).
        /// </summary>
        private void SetInteractive(bool value)
        {
            if( this.scrollrect_==null ) {
                this.scrollrect_ = this.Contents.GetComponentInParent<ScrollRect>();
                if( this.scrollrect_!=null ) {
                    this.vertical_ = this.scrollrect_.vertical;
                    this.horizontal_ = this.scrollrect_.horizontal;
                }
            }
            if( this.scrollrect_!=null ) {
                this.scrollrect_.vertical = value && this.vertical_;
                this.scrollrect_.horizontal = value && this.horizontal_;
            }
            this.interactive_ = value;
        }

        private dmRarityIconResource rarityResource;
        private dmCharaListFilter filterDialog;
        private CharaDialog.dmCharaWindow charaDialog;

        private static bool defaultFilter(dmCharacter c)
        {
            return true;
        }

        private static void defaultSetupCall(dmCharaListItem item)
        {
        }

        private dmFilter filter_ = defaultFilter;
        private dmItemSetupCall setupcall_ = defaultSetupCall;
        private ScrollRect scrollrect_;
        private bool vertical_;
        private bool horizontal_;

        /// <summary>
        /// Dictionary enumeration does not follow selection order, so the entries are ordered by
        /// their stored index.
        /// </summary>
        private IEnumerable<dmCharacter> GetSelectedCharacters()
        {
            return this.selected.Values.OrderBy(i => i.index).Select(i => i.chara);
        }

        /// <summary>
        /// Indices start at 1 because of the pre-increment; a duplicate character number makes
        /// Dictionary.Add throw. Every existing item is then re-marked or cleared to match.
        /// </summary>
        private void SetSelectedCharacters(IEnumerable<dmCharacter> charas)
        {
            this.selected.Clear();
            int index = 0;
            if( charas!=null ) {
                foreach( var c in charas ) {
                    this.selected.Add(c.characterNo, new SelectData(++index, c));
                }
            }
            foreach( var item in this.items ) {
                SelectData data;
                if( item.chara!=null && this.selected.TryGetValue(item.chara.characterNo, out data) ) {
                    item.SetChoice(data.index);
                } else {
                    item.ResetChoice();
                }
            }
        }

        /// <summary>
        /// Scene settings, when they are a dmCharaListSetting, override the inspector values;
        /// preset characters missing from the player's collection are skipped, and the others are
        /// numbered from 1 in setting order.
        /// </summary>
        private void Start()
        {
            dmCharaListSetting setting = dmSceneController.Instance.sceneSettting as dmCharaListSetting;
            if( setting!=null ) {
                this.limitter = setting.limitter;
                this.summaryType = setting.summaryType;
                this.choiceLimit = setting.choiceLimit;
                this.charaWindowType = setting.charaDialogType;
                this.choiseNumberDisplay = setting.choiseNumberDisplay;
                this.closeOnSelected = setting.closeOnSelected;
                this.grayoutCharas = setting.grayoutCharas;
                this.noticeCharas = setting.noticeCharas;
                this.useSavePathWithLimitter = setting.useSavePathWithLimitter;
                if( this.noticeCharas==null ) {
                    this.noticeCharas = new List<dmNoticeChara>();
                }
                if( setting.choiseCharas!=null ) {
                    foreach( var charaNo in setting.choiseCharas ) {
                        dmCharacter c = null;
                        if( dmPlayer.Instance.characters.TryGetValue((long)charaNo, out c) ) {
                            this.selected.Add((long)charaNo, new SelectData(this.selected.Count + 1, c));
                        }
                    }
                }
                if( setting.filter!=null ) {
                    this.filter = setting.filter;
                }
                if( setting.setupcall!=null ) {
                    this.setupcall = setting.setupcall;
                }
            }
            
            if( this.CommitButton != null ) {
                this.CommitButton.onClick.AddListener(this.OnClickCommit);
            }
            if( this.BackButton != null ) {
                this.BackButton.onClick.AddListener(this.OnClickBack);
            }
            if( this.FilterButton != null ) {
                this.FilterButton.GetComponent<Button>().onClick.AddListener(this.OnClickFilter);
            }
            if( this.SortOrder != null ) {
                this.SortOrder.GetComponent<Button>().onClick.AddListener(OnClickSortOrder);
			}
			foreach( Button b in this.SortKeyButtons ) {
				b.onClick.AddListener(OnClickSortKey);
			}
            this.rarityResource = GetComponent<dmRarityIconResource>();
            // The list is created before OnStart fires, so OnStart listeners can call
            // AddPresetItem and Initialize will build those items; calls made before Start are
            // dropped.
            this.presetItems = new List<ICharaListItemProperty>();
            this.OnStart.Invoke(this);
			Initialize();
		}

		/// <summary>
		/// Dialogs are polled rather than called back: a finished filter dialog is applied by
		/// UpdateFilter, and a finished character window has its item rebuilt through
		/// SetupCharacter before the window is destroyed.
		/// </summary>
		private void Update()
		{
			if( this.filterDialog != null ) {
				UpdateFilter();
			}
			if( this.charaDialog != null ) {
				if( this.charaDialog.done ) {
					var item = this.charaDialog.userData as dmCharaListItem;
                    if( item!=null ) {
					    SetupCharacter(item);
                    }
					Destroy(this.charaDialog.gameObject);
					this.charaDialog = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole list: it destroys old children, reloads the sort, sets the title,
		/// creates preset items and then character items, sorts them, and applies the saved filter.
		/// The selection survives unless selectReset is true.
		/// </summary>
		public void Initialize(bool selectReset = false)
		{
            if( selectReset ) {
                this.selected.Clear();
            }
            var children = Contents.childCount;
            for( int i = children - 1; i >= 0; --i ) {
                var t = Contents.GetChild(i);
                Destroy(t.gameObject);
            }
            this.items_.Clear();
            // Each created item increments this counter, and each Loaded callback decrements it.
            this.loading = 0;

            if( !JsonTool.LoadFromFile<dmCharaListSort>(sort_setting_path, this.sort) ) {
                this.sort = new dmCharaListSort();
            }

            {
                Sprite sprite;
                if( this.TitleImages != null && this.TitleImages.TryGetValue(limitter, out sprite) ) {
                    this.TitleImage.sprite = sprite;
                }
            }
            {
                string text;
                if( this.TitleExplainText!=null && this.TitleExplainTextTable.TryGetValue(limitter, out text) ) {
                    this.TitleExplainText.text = text;
                }
            }

            this.Loading.SetActive(true);

            // Preset items go in before characters, but the Sort call below reorders everything
            // together.
            foreach (var property in presetItems)
            {
                this.items_.Add(LoadPresetItem(property));
            }

            // None loads all three element types and CharaOnly leaves out gimmicks; any other
            // limitter loads no characters.
            switch ( limitter ) {
            case dmCharaListFilter.Limitter.DaemonOnly:
                this.LoadDaemon();
                break;
            case dmCharaListFilter.Limitter.MonsterOnly:
                this.LoadMonster();
                break;
            case dmCharaListFilter.Limitter.GimmickOnly:
                this.LoadGimmick();
                break;
            case dmCharaListFilter.Limitter.None:
                this.LoadDaemon();
                this.LoadMonster();
                this.LoadGimmick();
                break;
            case dmCharaListFilter.Limitter.CharaOnly:
                this.LoadDaemon();
                this.LoadMonster();
                break;
            }

            Sort();

            {
                // Items hidden by the saved filter are taken off the loading count, so only items
                // left active count toward hiding the indicator; e.g. 5 items with 2 hidden leave
                // 3 Loaded calls to wait for.
                var filter = dmCharaListFilter.FilterData.Load(limitter, this.useSavePathWithLimitter);
                foreach( var item in this.items ) {
                    bool is_filtering = filter.IsFiltering(item.property, item);
                    if( !is_filtering ) {
                        this.loading--;
                    }
                    item.gameObject.SetActive(is_filtering);
                }
                if( this.FilterButton != null ) {
                    FilterButton.OnFilterChange(filter.isChange);
                }
                // If every item was hidden, no Loaded callback would bring the count to zero, so
                // the indicator is hidden here.
                if( this.loading == 0 ) {
                    this.Loading.SetActive(false);
                }
            }
        }

		/// <summary>
		/// Initialize runs without a selection reset, so the chosen characters carry over to the
		/// new limitter.
		/// </summary>
		public void Reload(dmCharaListFilter.Limitter limitter)
		{
			this.limitter = limitter;
			this.Initialize();
		}

		/// <summary>
		/// Does nothing until the dialog sets commit; a cancel together with commit discards the
		/// dialog, and otherwise each item's visibility is recomputed from the dialog's filter.
		/// </summary>
		private void UpdateFilter()
		{
			if( !this.filterDialog.commit ) {
				return;
			}
			if( this.filterDialog.cancel ) {
				Destroy(this.filterDialog.gameObject);
				this.filterDialog = null;
				return;
			}
			foreach( var item in this.items ) {
				item.gameObject.SetActive(this.filterDialog.IsFiltering(item.property, item));
			}
			if( this.FilterButton != null ) {
                FilterButton.OnFilterChange(this.filterDialog.isChange);
			}

			Destroy(this.filterDialog.gameObject);
			this.filterDialog = null;
		}

		/// <summary>
		/// The new order is written to the per-scene file at once, so a later Initialize in the
		/// same scene loads it.
		/// </summary>
		public void OnClickSortOrder()
		{
            if (!this.interactive_)
            {
                return;
            }
            this.sort.order = this.sort.order == dmCharaListSort.Order.Asc ? dmCharaListSort.Order.Desc : dmCharaListSort.Order.Asc;
            JsonTool.WriteToFile(this.sort_setting_path, this.sort);
			this.Sort();
		}

		/// <summary>
		/// Advances the key by one and wraps to Level when it reaches the Max sentinel, then saves
		/// the setting and resorts.
		/// </summary>
		public void OnClickSortKey()
		{
            if (!this.interactive_)
            {
                return;
            }
            this.sort.key = this.sort.key + 1;
			if( this.sort.key == dmCharaListSort.Key.Max ) {
				this.sort.key = dmCharaListSort.Key.Level;
			}
            JsonTool.WriteToFile(this.sort_setting_path, this.sort);
			this.Sort();
		}

		/// <summary>
		/// After sorting, each item's sibling index is set to its list position so the layout order
		/// matches, and the key label and order arrow are refreshed.
		/// </summary>
		private void Sort()
		{
            this.items_.Sort(this.sort);
			for( int i = 0; i < this.items_.Count; ++i ) {
				var item = this.items_[i];
				item.gameObject.transform.SetSiblingIndex(i);
			}
			SortKeyText.text = dmCharaListSort.KeyToJapanease(this.sort.key);
			SortOrder.sprite = this.sort.order == dmCharaListSort.Order.Desc ? SortDesc : SortAsc;
		}

		/// <summary>
		/// The daemon, monster and gimmick loaders each create an item for every player character
		/// of one element type that passes filter_, in dictionary order, which Sort later replaces.
		/// </summary>
		private void LoadDaemon()
		{
			var list = from c in dmPlayer.Instance.characters where c.Value.elem.type == dmElementData.ElementType.Daemon && filter_(c.Value) select c.Value;
			foreach( var chara in list ) {
				this.items_.Add(this.LoadCharacter(chara));
			}
		}

		private void LoadMonster()
		{
			var list = from c in dmPlayer.Instance.characters where c.Value.elem.type == dmElementData.ElementType.Monster && filter_(c.Value) select c.Value;
			foreach( var chara in list ) {
				this.items_.Add(this.LoadCharacter(chara));
			}
		}

		private void LoadGimmick()
		{
			var list = from c in dmPlayer.Instance.characters where c.Value.elem.type == dmElementData.ElementType.Gimmick && filter_(c.Value) select c.Value;
			foreach( var chara in list ) {
				this.items_.Add(this.LoadCharacter(chara));
			}
		}

        /// <summary>
        /// Exposes the live list, including items the filter has hidden.
        /// </summary>
        public IEnumerable<dmCharaListItem> items {
            get { return this.items_; }
        }
        private List<dmCharaListItem> items_ = new List<dmCharaListItem>();

        /// <summary>
        /// Recomputes an existing item: it gets the limit grayout only when the cap is reached and
        /// it is not selected, and it is rebuilt with its own summary type and level flag. Items
        /// without a character use the property and position overload.
        /// </summary>
        private void SetupCharacter(dmCharaListItem item)
        {
            if (selected.Count == choiceLimit && (item.chara == null || !selected.ContainsKey(item.chara.characterNo)))
            {
                item.SetLimitGrayout("選択数上限");
            }
            else
            {
                item.ResetGrayout();
            }
            if (item.chara != null) {
                item.Setup(item.summaryType, item.chara, item.isLevelDisplay, this.rarityResource, this.Loaded, this.OnClickCharacter, this.OnLongTouchCharacter);
            } else {
                item.Setup(item.summaryType, item.property, item.property.position(), item.isLevelDisplay, this.rarityResource, this.Loaded, this.OnClickCharacter, this.OnLongTouchCharacter);
            }
            setupcall_(item);
            if (item.chara != null) {
                foreach (var grayout in this.grayoutCharas) {
                    if (grayout.charas.Contains(item.chara.characterNo)) {
                        item.SetGrayout(grayout.reason);
                    }
                }
            }
        }

        /// <summary>
        /// A selected character shows its index and never gets the limit grayout; otherwise it is
        /// grayed out when the cap is already reached. Grayout and notice lists are applied after
        /// setupcall_.
        /// </summary>
        private dmCharaListItem LoadCharacter(dmCharacter chara)
        {
            var go = Instantiate(this.Prefab, this.Contents);
            var item = go.GetComponent<dmCharaListItem>();
            go.name = chara.name;
            if (this.selected.ContainsKey(chara.characterNo))
            {
                item.SetChoice(this.selected[chara.characterNo].index);
            }
            else if( this.selected.Count == this.choiceLimit )
            {
                item.SetLimitGrayout("選択数上限");
            }
            item.Setup(this.summaryType, chara, true, this.rarityResource, this.Loaded, this.OnClickCharacter, this.OnLongTouchCharacter);
            setupcall_(item);
			foreach( var grayout in this.grayoutCharas ) {
                if( grayout.charas.Contains(chara.characterNo) ) {
                    item.SetGrayout(grayout.reason);
                }
            }
            foreach( var notice in this.noticeCharas ) {
                if( notice.charas.Contains(chara.characterNo) ) {
                    item.SetNotice(notice.reason);
                }
            }
			++this.loading;
            return item;
        }

        /// <summary>
        /// Preset items have no character number, so they get no choice mark and are not checked
        /// against the grayout or notice lists; only the limit grayout applies.
        /// </summary>
        private dmCharaListItem LoadPresetItem(ICharaListItemProperty property)
        {
            var go = Instantiate(this.Prefab, this.Contents);
            var item = go.GetComponent<dmCharaListItem>();
            if (this.selected.Count == this.choiceLimit)
            {
                item.SetLimitGrayout("選択数上限");
            }
            item.Setup(this.summaryType, property, property.position(), true, this.rarityResource, this.Loaded, this.OnClickCharacter, this.OnLongTouchCharacter);
            setupcall_(item);
            ++this.loading;
            return item;
        }

		/// <summary>
		/// The zero guard keeps the counter from going negative when a callback arrives after the
		/// count has already reached zero.
		/// </summary>
		private void Loaded(dmCharaListItem item)
		{
			if( this.loading == 0 ) {
				return;
			}
			--this.loading;
			if( this.loading == 0 ) {
				if( Loading != null ) {
					Loading.SetActive(false);
				}
			}
        }

        /// <summary>
        /// Only one filter dialog can be open at a time; its result is applied later by
        /// UpdateFilter in Update.
        /// </summary>
        public void OnClickFilter()
        {
			if( this.filterDialog != null ) {
				return;
			}
            if (!this.interactive_)
            {
                return;
            }
			this.filterDialog = Instantiate(this.FilterPrefab, this.UICanvas.GetComponent<RectTransform>());
            this.filterDialog.limitter = this.limitter;
            if( this.useSavePathWithLimitter ) {
                this.filterDialog.SetUseSavePathWithLimitter();
            }
            // スプライトスタジオは非active時にエラーが発生するため、スケールゼロ処理
            GameObject[] sprite_studio_list = GameObject.FindGameObjectsWithTag("SpriteStudio");
            foreach (GameObject sprite_studio in sprite_studio_list)
            {
                sprite_studio.transform.localScale = new Vector3(0, 0, 0);
            }
        }

		/// <summary>
		/// Grayed-out items ignore taps. In Click mode a tap opens the character window unless a
		/// window is already open. Otherwise the tap either commits right away or toggles the
		/// choice.
		/// </summary>
		public void OnClickCharacter(dmCharaListItem item)
		{
            if (!this.interactive_)
            {
                return;
            }
            if (item.isGrayout) {
                return;
            }
            if ( this.charaWindowType == CharaDialogType.Click ) {
                if (!item.property.canDetailDialog(item))
                {
                    return;
                }
                if (CharaDialog.dmCharaWindow.isEnableWindow)
				{
					return;
				}
				GameObject Canvas = GameObject.Find("Canvas");
				this.charaDialog = Instantiate(this.CharaWindowPrefab, Canvas.GetComponent<RectTransform>());
				this.charaDialog.Setup(item.chara, item);
			} else {
                if( this.closeOnSelected ) {
                    var result = new dmCharaListResult();
                    // Tapping an already chosen item with closeOnSelected commits an empty
                    // selection.
                    if( !item.isChoice ) {
                        result.select.Add(item.chara);
                    }
                    result.cancel = false;
                    this.OnResultCommit.Invoke(result);
                } else {
				    this.SetChangeItemChoice(item, !item.isChoice);
                }
			}
		}

        /// <summary>
        /// OnPreUpdateItem fires after the item's mark changes but before the dictionary does, and
        /// isChoice is checked again afterward. If a listener reverted the mark, the selection
        /// stays the same and OnUpdateItem does not fire.
        /// </summary>
        public void SetChangeItemChoice(dmCharaListItem item, bool choiceFlag)
        {
            if( !choiceFlag ) {
                item.ResetChoice();
                this.OnPreUpdateItem.Invoke(this, item);
                if( !item.isChoice ) {
                    int remove_index = -1;
                    if( choiseNumberDisplay ) {
                        var data = this.selected[item.chara.characterNo];
                        remove_index = data.index;
                    }
                    this.selected.Remove(item.chara.characterNo);
                    // The dictionary is a map of structs, so each changed entry is written back,
                    // and the item marks above the removed index shift down to match.
                    if( remove_index >= 0 ) {
                        var key_list = new List<long>(this.selected.Keys);
                        foreach( var key in key_list ) {
                            if( this.selected[key].index > remove_index ) {
                                var data = this.selected[key];
                                data.index--;
                                this.selected[key] = data;
                            }
                        }
                        foreach( var refresh_item in this.items ) {
                            if( refresh_item.choice > remove_index ) {
                                refresh_item.SetChoice(refresh_item.choice-1);
                            }
                        }
                    }
                    // A count of limit minus one means the list was just at the cap, so only the
                    // grayouts carrying the limit reason are lifted; grayouts with other reasons
                    // stay.
                    if( selected.Count == choiceLimit - 1 ) {
                        foreach( var refresh_item in this.items ) {
                            if( refresh_item.isLimitGrayout && refresh_item.grayout == "選択数上限" ) {
                                refresh_item.ResetGrayout();
                            }
                        }
                    }
                    this.OnUpdateItem.Invoke(this, item);
                }
            } else {
                // The new index is count plus one, e.g. the third pick gets 3; reaching the cap
                // grays out every unselected item that is not already grayed.
                if( this.selected.Count < this.choiceLimit ) {
                    var index = this.selected.Count+1;
                    item.SetChoice(index);
                    this.OnPreUpdateItem.Invoke(this, item);
                    if( item.isChoice ) {
                        this.selected.Add(item.chara.characterNo, new SelectData(index, item.chara));
                        if (selected.Count == this.choiceLimit)
                        {
                            foreach (var refresh_item in this.items)
                            {
                                if (refresh_item.chara != null && this.selected.ContainsKey(refresh_item.chara.characterNo))
                                {
                                    continue;
                                }
                                if (refresh_item.isGrayout)
                                {
                                    continue;
                                }
                                refresh_item.SetLimitGrayout("選択数上限");
                            }
                        }
                        this.OnUpdateItem.Invoke(this, item);
                    }
                }
            }
        }
        /// <summary>
        /// Value type, so changing an index takes a copy, an edit and a store back into the
        /// dictionary.
        /// </summary>
        private struct SelectData {
            public int index;
            public dmCharacter chara;

            public SelectData(int index, dmCharacter chara)
            {
                this.index = index;
                this.chara = chara;
            }
        }

		/// <summary>
		/// Current selection keyed by character number, with the 1-based order in which each
		/// character was picked.
		/// </summary>
		private Dictionary<long, SelectData> selected = new Dictionary<long, SelectData>();
		/// <summary>
		/// Number of created items still waiting for their Loaded callback; the Loading indicator
		/// hides when it reaches zero.
		/// </summary>
		private int loading;

        /// <summary>
        /// Serializable UnityEvent subclasses so these events can be wired in the inspector.
        /// </summary>
        [System.Serializable]
        public class StartEvent : UnityEngine.Events.UnityEvent<dmCharaListView>{}
        [System.Serializable]
		public class UpdateEvent: UnityEngine.Events.UnityEvent<dmCharaListView, dmCharaListItem>{}
        [System.Serializable]
        public class ResultEvent: UnityEngine.Events.UnityEvent<dmCharaListResult>{}

		public StartEvent OnStart = new StartEvent();
		public UpdateEvent OnUpdateItem = new UpdateEvent();
		public UpdateEvent OnPreUpdateItem = new UpdateEvent();
		public ResultEvent OnResultCommit = new ResultEvent();
		public ResultEvent OnResultBack = new ResultEvent();

		/// <summary>
		/// Opens the character window only in LongTouch mode, when the item allows a detail dialog
		/// and no window is already open; the window is parented to the object named Canvas.
		/// </summary>
		public void OnLongTouchCharacter(dmCharaListItem item)
		{
            if (!this.interactive_)
            {
                return;
            }
            if (charaWindowType != CharaDialogType.LongTouch)
            {
                return;
            }
            if (!item.property.canDetailDialog(item))
            {
                return;
            }
            if (CharaDialog.dmCharaWindow.isEnableWindow)
            {
                return;
            }
            GameObject Canvas = GameObject.Find("Canvas");
			this.charaDialog = Instantiate(this.CharaWindowPrefab, Canvas.GetComponent<RectTransform>());
			this.charaDialog.Setup(item.chara, item);
        }

		/// <summary>
		/// The selected characters are added in dictionary enumeration order, not by index;
		/// selectedCharas gives them in index order.
		/// </summary>
		public void OnClickCommit()
		{
            if (!this.interactive_)
            {
                return;
            }
            var result = new dmCharaListResult();
			if( selected.Count > 0 ) {
                var list = from c in selected select c.Value.chara;
				result.select.AddRange(list);
			}
			result.cancel = false;
			this.OnResultCommit.Invoke(result);
		}

		/// <summary>
		/// Marks the result as cancelled but still carries the current selection for the listener
		/// to use.
		/// </summary>
		public void OnClickBack()
		{
            if (!this.interactive_)
            {
                return;
            }
            var result = new dmCharaListResult();
            result.cancel = true;
			if( selected.Count > 0 ) {
				var list = from c in selected select c.Value.chara;
				result.select.AddRange(list);
			}
			this.OnResultBack.Invoke(result);
        }

        /// <summary>
        /// Stays null until Start creates it.
        /// </summary>
        private List<ICharaListItemProperty> presetItems;

        public void AddPresetItem(ICharaListItemProperty item) {
            if( this.presetItems!=null ) {
                this.presetItems.Add(item);
            }
        }

        /// <summary>
        /// One sort file per scene name, shared by every limitter, e.g. scene "Party" gives
        /// "/charalist/sort_Party.json".
        /// </summary>
        private string sort_setting_path {
            get {
                return "/charalist/sort_" + dmSceneController.Instance.sceneName + ".json";
            }
        }

        /// <summary>
        /// Ready-made dmFilter that leaves boost materials out of the list when assigned to filter
        /// or to the scene setting's filter.
        /// </summary>
        public static bool FilterWithoutBoostMaterial(dmCharacter c)
        {
            return !c.elem.isBoostMaterial;
        }
    }
}
