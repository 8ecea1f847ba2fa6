/*
 * Shows the player's mission list in three tabs (Weekly, Normal and Event) and lets rewards be
 * claimed one at a time or all at once. Start waits for sound data to load and for the mission
 * list request, then Initialize counts claimable missions per tab and applies the saved filter and
 * tab. Each tab switch or filter change rebuilds missions_ through SetupTab, and the infinite
 * scroll pulls rows from that list through OnUpdateItem. Claims go through Mission.Obtain or
 * Mission.ObtainAll, and indicatorTable and the cached genre data are updated only after the
 * reward dialog closes. The interactable flag blocks input while a request or dialog is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Api;
using Mission = Api.Mission;

namespace MyRoom
{
    public class dmMissionController : MonoBehaviour
    {
        /// <summary>
        /// Display filter applied on top of DefaultFilter, cycled in declaration order by the
        /// filter button; Max only marks the end of the cycle and has no label.
        /// </summary>
        public enum Filter
        {
            All,
            Unclear,
            Challenge,
            Clear,
            Complete,

            Max
        }

        [Serializable]
        public struct BgSpriteTable
        {
            public Sprite UnclearSprite;
            public Sprite ChallengeSprite;
            public Sprite ClearSprite;
            public Sprite CompleteSprite;
        }

        [Serializable]
        public struct StateSpriteTable
        {
            public Sprite UnclearSprite;
            public Sprite ClearSprite;
            public Sprite CompleteSprite;
        }

        [Serializable]
        public struct TabButtonSpriteTable
        {
            public Sprite OnButtonSprite;
            public Sprite OffButtonSprite;
        }

        [Serializable]
        public struct GetButtonSpriteTable
        {
            public Sprite OkButtonSprite;
            public Sprite NgButtonSprite;
            public Sprite CompleteButtonSprite;
        }

        [SerializeField] public InfiniteScroll          MissionScrollRect;
        [SerializeField] public RectTransform           MissionContents;
        [SerializeField] public TextMeshProUGUI         FilterText;
        [SerializeField] public TextMeshProUGUI         RemainText;
        [SerializeField] public GameObject              RemainObject;
        [SerializeField] public dmNumberIndicator       WeeklyIndicator;
        [SerializeField] public dmNumberIndicator       NormalIndicator;
        [SerializeField] public dmNumberIndicator       EventIndicator;
        [SerializeField] public Button                  WeeklyTabButton;
        [SerializeField] public Button                  NormalTabButton;
        [SerializeField] public Button                  EventTabButton;
        [SerializeField] public Button                  FilterButton;
        [SerializeField] public Button                  AllGetButton;
        [SerializeField] public Button                  BackButton;
        [SerializeField] public dmMissionObtainDialog   ObtainDialogPrefab;
        [SerializeField] public StateSpriteTable        StateSprites = default(StateSpriteTable);
        [SerializeField] public TabButtonSpriteTable    TabButtonSprites = default(TabButtonSpriteTable);
        [SerializeField] public GetButtonSpriteTable    GetButtonSprites = default(GetButtonSpriteTable);
        [SerializeField] public BgSpriteTable           BgSprites = default(BgSpriteTable);
        [SerializeField] public dmItemFrameResource     frameResource;
        [SerializeField] public TextMeshProUGUI         MissionEmptyText;
        [SerializeField] public GameObject              ConnectingParts;

        [SerializeField] public bool                    debug;

        /// <summary>
        /// Filter button labels indexed by (int)Filter, so the order must match the enum from All
        /// through Complete; five entries for five values, with Max having none.
        /// </summary>
        private readonly string[] filterMessages = new string[] { "ALL", "未達成", "挑戦中", "達成済", "受取済" };
        private string tabname_;
        /// <summary>
        /// Names of every genre loaded from dmMissionDataSet, covering Normal and Weekly and any
        /// number of event genres.
        /// </summary>
        private HashSet<string> genrelist_;
        /// <summary>
        /// Genres shown in the current tab: one entry for Weekly or Normal, every remaining genre
        /// for Event.
        /// </summary>
        private List<dmMissionGenreData> genredata_;
        /// <summary>
        /// Missions passing both filters for the current tab, in display order; OnUpdateItem
        /// indexes into it by row number.
        /// </summary>
        private List<dmMissionData> missions_ = new List<dmMissionData>();
        /// <summary>
        /// Claimable (Clear) mission counts keyed by "Normal", "Weekly" and "Event", which feed the
        /// three tab badges and the all-claim check.
        /// </summary>
        private Dictionary<string, int> indicatorTable = new Dictionary<string, int>();
        private Filter filter_;
        /// <summary>
        /// Predicate chosen by SetupFilter; SetupTab calls it for each mission after DefaultFilter.
        /// </summary>
        private FilterCall filterCall_ = AllFilter;
        private bool interactable_ = true;

        public bool interactable
        {
            get { return interactable_; }
            // Goes through SetInteractive so the buttons' interactable state changes together with
            // the flag.
            set { SetInteractive( value ); }
        }

        // Start is called before the first frame update
        IEnumerator Start()
        {
            // Called for their side effects before dmSe.Achievement is used below.
            dmBGM.Get();
            dmSe.Get();

            MissionScrollRect.onUpdateItem.AddListener( OnUpdateItem );
            WeeklyTabButton.onClick.AddListener( OnClickWeeklyTab );
            NormalTabButton.onClick.AddListener( OnClickNormalTab );
            EventTabButton.onClick.AddListener( OnClickEventTab );
            FilterButton.onClick.AddListener( OnClickChangeFilter );
            AllGetButton.onClick.AddListener( OnClickAllGet );
            BackButton.onClick.AddListener( OnClickBack );

            // Hidden until SetupTab finds a mission with an end date; the connecting indicator
            // shows until the list request returns.
            RemainObject.SetActive( false );
            ConnectingParts.SetActive( true );

            /** SE数値設定 **/
            yield return dmSe.Achievement.Load();

            // The list request comes after the sound data load, and Initialize runs only inside
            // the callback, so no tab is built until the response arrives.
            yield return CallApi.Call<Mission.List>( new Mission.List()
                , ( Mission.List api, Status status ) =>
                {
                    Initialize( api );
                    ConnectingParts.SetActive( false );
                }
            );

            yield break;
        }

        void Initialize( Mission.List api )
        {
            // Initialize takes the genre data from dmMissionDataSet rather than from the api
            // argument.
            genrelist_ = dmMissionDataSet.Get().LoadGenreList();
            InitializeIndicator();

            // Uses the scene's setting when it is a dmMissionSetting, otherwise falls back to the
            // default, so a caller can open a chosen tab and filter.
            dmMissionSetting setting = dmSceneController.Instance.sceneSettting as dmMissionSetting;
            if( setting == null ) setting = dmMissionSetting.LoadDefault();

            // The filter must be set before the tab, because SetupTab reads filterCall_ while
            // building the list.
            SetupFilter( setting.filter );
            switch( setting.tab )
            {
            case dmMissionSetting.Tab.Weekly : SetupWeeklyTab(); break;
            case dmMissionSetting.Tab.Normal : SetupNormalTab(); break;
            case dmMissionSetting.Tab.Event  : SetupEventTab();  break;
            }
        }

        /// <summary>
        /// Rebuilds the three badge counts from scratch. Example: a "Normal" genre with 2 Clear
        /// missions and two event genres with 1 Clear each give Normal=2, Weekly=0, Event=2.
        /// </summary>
        void InitializeIndicator()
        {
            indicatorTable.Clear();

            indicatorTable.Add( "Normal", 0 );
            indicatorTable.Add( "Weekly", 0 );
            indicatorTable.Add( "Event", 0 );

            foreach( string genrename in genrelist_ )
            {
                dmMissionGenreData genre = dmMissionDataSet.Get().Find( genrename );
                
                int numAchievementMission = 0;

                // A listed genre without data is logged and left out of the counts.
                if( genre == null )
                {
                    Debug.LogError( "genrename:" + genrename + " is none" );
                    continue;
                }

                foreach( dmMissionData mission in genre )
                {
                    // Only Clear counts as claimable; Complete is already received and Unclear or
                    // Challenge are not yet earned.
                    if( mission.state != Mission.List.MissionState.Clear ) continue;
                    numAchievementMission++;
                }

                string tabname = Genre2Tab( genrename );
                indicatorTable[ tabname ] += numAchievementMission;
            }
            
            NormalIndicator.Setup( indicatorTable[ "Normal" ] );
            WeeklyIndicator.Setup( indicatorTable[ "Weekly" ] );
            EventIndicator.Setup( indicatorTable[ "Event" ] );
        }

        /// <summary>
        /// Runs after a single claim's dialog closes and takes one off the tab that owns the
        /// mission's genre.
        /// </summary>
        void SetupIndicatorDecreaseByGenre( string genre )
        {
            // ジャンルからタブに変換
            string tabname = Genre2Tab( genre );
            indicatorTable[ tabname ]--;

            NormalIndicator.Setup( indicatorTable[ "Normal" ] );
            WeeklyIndicator.Setup( indicatorTable[ "Weekly" ] );
            EventIndicator.Setup( indicatorTable[ "Event" ] );
        }
        
        
        /// <summary>
        /// Builds a new dictionary with the same keys all at zero, since values cannot be assigned
        /// while enumerating Keys, then replaces the table.
        /// </summary>
        void ClearIndicator()
        {
            Dictionary<string, int> copy = new Dictionary<string, int>();
            
            foreach( string key in indicatorTable.Keys )
                copy.Add( key, 0 );

            indicatorTable = copy;

            NormalIndicator.Setup( indicatorTable[ "Normal" ] );
            WeeklyIndicator.Setup( indicatorTable[ "Weekly" ] );
            EventIndicator.Setup( indicatorTable[ "Event" ] );
        }

        /// <summary>
        /// Any genre name other than "Normal" or "Weekly" belongs to the Event tab, so a genre
        /// named "Summer" maps to "Event".
        /// </summary>
        string Genre2Tab( string genre )
        {
            if( genre == "Normal" ) return "Normal";
            if( genre == "Weekly" ) return "Weekly";
            return "Event";
        }

        void SetupWeeklyTab()
        {
            genredata_ = new List<dmMissionGenreData>();
            genredata_.Add( dmMissionDataSet.Get().Find( "Weekly" ) );

            SetTabButtonImage( true, false, false );
            SetupTab( "Weekly" );
        }

        void SetupNormalTab()
        {
            genredata_ = new List<dmMissionGenreData>();
            genredata_.Add( dmMissionDataSet.Get().Find( "Normal" ) );

            SetTabButtonImage( false, true, false );
            SetupTab( "Normal" );
        }

        void SetupEventTab()
        {
            genredata_ = new List<dmMissionGenreData>();
            // Every genre that is not Normal or Weekly is gathered, so the Event tab can merge
            // several event genres.
            foreach( string genre in genrelist_ )
            {
                if( genre == "Normal" || genre == "Weekly" ) continue;
                genredata_.Add( dmMissionDataSet.Get().Find( genre ) );
            }

            SetTabButtonImage( false, false, true );
            SetupTab( "Event" );
        }

        /// <summary>
        /// Rebuilds the visible list for a tab: it applies both filters, resizes the scroll
        /// content, shows the time left until the earliest end date, and chooses the empty message.
        /// </summary>
        void SetupTab( string tabname )
        {
            tabname_ = tabname;
            // Cleared before the null check so that an early return leaves an empty scroll.
            missions_.Clear();

            if( genredata_ == null )
            {
                MissionScrollRect.Setup();
                return;
            }

            bool missionExists = false;
            // Earliest end date across every mission in the tab, filtered out or not, so the
            // remaining-time label reflects the whole tab.
            DateTime? minimumDate = null;
            foreach( dmMissionGenreData genre in genredata_ )
            {
                foreach( dmMissionData mission in genre )
                {
                    DateTime? endDate = mission.endDate;
                    if( endDate != null )
                    {
                        if( minimumDate == null || minimumDate.Value > endDate.Value ) minimumDate = endDate;
                    }

                    // Set for any mission in the tab before filtering, so the empty message can
                    // tell "nothing running" apart from "nothing matches the filter".
                    missionExists = true;

                    if( !DefaultFilter( genre, mission ) ) continue;
                    if( !filterCall_.Invoke( mission ) ) continue;

                    missions_.Add( mission );
                }
            }

            RectTransform rt = this.MissionScrollRect.GetComponent<RectTransform>();
            Vector2 size = rt.sizeDelta;
            // Content height grows linearly with row count; for example, an itemScale of 120 with
            // 5 missions gives 600.
            size.y = this.MissionScrollRect.itemScale * missions_.Count;
            rt.sizeDelta = size;

            // Setup is called after the resize so the scroll lays out its rows for the new height.
            this.MissionScrollRect.Setup();

            if( minimumDate != null )
            {
                RemainText.text = GetRemainText( minimumDate.Value );
                RemainObject.SetActive( true );
                // Sizes the label background to the text plus 50 units of padding.
                RemainObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, RemainText.preferredWidth + 50.0f );
            }
            else
            {
                RemainObject.SetActive( false );
                RemainText.text = string.Empty;
            }

            if( missions_.Count > 0 )
            {
                if( MissionEmptyText != null ) MissionEmptyText.gameObject.SetActive( false );
            }
            else if( MissionEmptyText != null )
            {
                MissionEmptyText.text = MissionEmptyString( tabname, missionExists );
                MissionEmptyText.gameObject.SetActive( true );
            }
        }

        // 「開催中の○○ミッションはありません」or
        // 「条件に当てはまる○○ミッションはありません」を返す
        string MissionEmptyString( string tabname, bool missionExists )
        {
            // The "running" wording is used only when the tab has no missions at all; otherwise
            // the wording says none match the filter.
            string header = ( missionExists == false ) ? "開催中の" : "条件に当てはまる";
            return header + Genre2Japanease( tabname ) + "ミッションはありません";
        }
        /// <summary>
        /// Returns an empty string for an unknown tab name, so the message then has no tab word.
        /// </summary>
        string Genre2Japanease( string tabname )
        {
            switch( tabname )
            {
            case "Weekly": return "週間";
            case "Normal": return "通常";
            case "Event":  return "イベント";
            }

            return String.Empty;
        }

        void OnClickChangeFilter()
        {
            if( !interactable ) return;

            // Steps to the next enum value and wraps Max back to All: All, Unclear, Challenge,
            // Clear, Complete, then All again.
            Filter mode = filter_ + 1;
            if( mode == Filter.Max ) mode = Filter.All;

            SetupFilter( mode );
            // Reuses the current tab name so only the filter changes.
            SetupTab( this.tabname_ );
        }

        // 表示されるmissionをsetting経由で変更する
        void SetupFilter( Filter filter )
        {
            // filter must be below Max, or the label lookup goes out of range.
            FilterText.text = this.filterMessages[ (int)filter ];
            filter_ = filter;
            switch( filter )
            {
            case Filter.All: filterCall_ = AllFilter; break;
            case Filter.Unclear: filterCall_ = UnclearFilter; break;
            case Filter.Challenge: filterCall_ = ChallengeFilter; break;
            case Filter.Clear: filterCall_ = ClearFilter; break;
            case Filter.Complete: filterCall_ = CompleteFilter; break;
            }
        }

        // 左前ミッションが無印の場合無条件で許可する
        static bool DefaultFilter( dmMissionGenreData genre, dmMissionData mission )
        {
            if( mission.display ) return true;
            if( mission.no == 0 ) return true;

            dmMissionGroupData group = genre.FindGroup( mission.id );
            if( group == null ) return true; // Group見つからない奴はもう勘弁な

            // 一つ左のミッションがクリア済みなら表示する
            dmMissionData before = group.Find( mission.no - 1 );
            if( before == null ) return true; // 見つからない奴はもう勘弁な

            return before.state >= Api.Mission.List.MissionState.Clear;
        }

        private delegate bool FilterCall( dmMissionData mission );
        /// <summary>
        /// Hides Unclear missions and keeps every other state.
        /// </summary>
        static bool AllFilter( dmMissionData mission )
        {
            return mission.state != Mission.List.MissionState.Unclear;
        }

        /// <summary>
        /// Covers both Unclear and Challenge, meaning anything not yet achieved.
        /// </summary>
        static bool UnclearFilter( dmMissionData mission )
        {
            return mission.state == Mission.List.MissionState.Unclear ||
                   mission.state == Mission.List.MissionState.Challenge;
        }

        static bool ChallengeFilter( dmMissionData mission )
        {
            return mission.state == Mission.List.MissionState.Challenge;
        }

        static bool ClearFilter( dmMissionData mission )
        {
            return mission.state == Mission.List.MissionState.Clear;
        }

        static bool CompleteFilter( dmMissionData mission )
        {
            return mission.state == Mission.List.MissionState.Complete;
        }


        void OnClickNormalTab()
        {
            if( !interactable ) return;
            SetupNormalTab();
        }

        void OnClickWeeklyTab()
        {
            if( !interactable ) return;
            SetupWeeklyTab();
        }

        void OnClickEventTab()
        {
            if( !interactable ) return;
            SetupEventTab();
        }

        /// <summary>
        /// Only Clear missions can be claimed. Input stays locked until the reward dialog closes,
        /// or until a refused claim comes back.
        /// </summary>
        void OnClickObtain( dmMissionData mission )
        {
            // The state check comes before the input check, so clicking a row that is not Clear
            // has no effect even while idle.
            if( mission.state != Mission.List.MissionState.Clear ) return;
            if( !interactable ) return;
            interactable = false;
            CallApi.Call<Mission.Obtain>( this, new Mission.Obtain( mission.id, mission.no )
                , ( Mission.Obtain api, Status status ) =>
                {
                    // On failure the lock is released at once and no state changes.
                    if( status != Status.Success ) { interactable = true; return; }

                    // The dialog is parented under the scene object named "Canvas".
                    GameObject canvas = GameObject.Find( "Canvas" );
                    dmMissionObtainDialog dialog = Instantiate
                    (
                        ObtainDialogPrefab,
                        canvas.GetComponent<RectTransform>()
                    );
                    dialog.Setup
                    (
                        api,
                        () =>
                        {
                            // Local state is updated only after the dialog closes, so the list and
                            // badges change once the reward display is dismissed.
                            interactable = true;
                            UpdateMissionToComplete( mission );
                            SetupIndicatorDecreaseByGenre( mission.genre );
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Marks one mission as received, refreshes its row only if that row is currently in the
        /// scroll's item pool, then saves every genre of the current tab to cache. missions_ is not
        /// rebuilt, so the row stays listed under the current filter until the tab is set up again.
        /// </summary>
        void UpdateMissionToComplete( dmMissionData mission )
        {
            mission.stateData.state = Mission.List.MissionState.Complete;

            foreach( RectTransform child in MissionScrollRect.itemList )
            {
                dmMissionItem item = child.GetComponent<dmMissionItem>();
                // Rows match on both id and no, since missions in one group share an id.
                if( item.mission.id == mission.id && 
                    item.mission.no == mission.no )
                {
                    item.Setup
                    (
                        mission, 
                        StateSprites, 
                        GetButtonSprites, 
                        BgSprites, 
                        frameResource, 
                        OnClickObtain
                    );
                    // At most one row shows a given mission.
                    break;
                }
            }

            // 保存もついでにね
            foreach( dmMissionGenreData missiondata in genredata_ )
            {
                dmMissionDataSet.Get().SaveGenreDataToCache( missiondata );
            }
        }

        /// <summary>
        /// Runs after a successful claim-all: every Clear mission in every genre becomes Complete
        /// and each genre is saved, then the current tab is rebuilt so filters see the new states.
        /// </summary>
        void UpdateMissionToComplete()
        {
            List<dmMissionData> clearDatas = new List<dmMissionData>();
            foreach( string genrename in genrelist_ )
            {
                dmMissionGenreData genre = dmMissionDataSet.Get().Find( genrename );
                if( genre == null )
                {
                    Debug.LogError( "genrename:" + genrename + " is none" );
                    continue;
                }

                foreach( dmMissionData mission in genre )
                {
                    if( mission.state != Mission.List.MissionState.Clear ) continue;
                    mission.stateData.state = Mission.List.MissionState.Complete;
                    clearDatas.Add( mission );
                }

                dmMissionDataSet.Get().SaveGenreDataToCache( genre );
            }

            // Rebuilding through the tab setup refreshes missions_, the scroll and the empty
            // message together.
            switch( tabname_ )
            {
            case "Weekly": SetupWeeklyTab(); break;
            case "Normal": SetupNormalTab(); break;
            case "Event":  SetupEventTab();  break;
            }

        }

        void OnClickAllGet()
        {
            if( !interactable ) return;
            
            // The total over all tabs of missions still counted as claimable.
            int allMissionNum = 0;
            foreach( KeyValuePair<string,int> data in indicatorTable )
                allMissionNum += data.Value;

            // 受取できる報酬がない場合、ダイアログ表示のみで通信はしない
            if( allMissionNum == 0 )
            {
                dmConfirmDialog.Create( "受け取れる報酬はありません。", "閉じる", false, true );
                return;
            }

            // SetInteractive leaves AllGetButton enabled, so this method and OnClickObtain rely on
            // the flag check to ignore clicks while locked.
            interactable = false;

            CallApi.Call<Mission.ObtainAll>( this, new Mission.ObtainAll()
                , ( Mission.ObtainAll api, Status status ) =>
                {
                    if( status != Status.Success ) { interactable = true; return; }

                    var canvas = GameObject.Find( "Canvas" );
                    dmMissionObtainDialog dialog = GameObject.Instantiate
                    (
                        ObtainDialogPrefab,
                        canvas.GetComponent<RectTransform>()
                    );
                    dialog.Setup
                    (
                        api,
                        () =>
                        {
                            interactable = true;
                            // The local update runs before the badges are zeroed, and both run
                            // only after the reward dialog is closed.
                            UpdateMissionToComplete();
                            ClearIndicator();
                        }
                    );
                }
            );

        }

        void OnClickBack()
        {
            if( !interactable ) return;

            // Input stays locked so nothing else runs while the previous scene loads.
            interactable = false;
            dmSceneController.Instance.LoadPreviousScene();
        }


        void SetTabButtonImage( bool weekly, bool normal, bool events )
        {
            SetTabButtonImage( WeeklyTabButton, weekly );
            SetTabButtonImage( NormalTabButton, normal );
            SetTabButtonImage( EventTabButton,  events );
        }

        void SetTabButtonImage( Button button, bool on )
        {
            button.GetComponent<Image>().sprite = on ? this.TabButtonSprites.OnButtonSprite : this.TabButtonSprites.OffButtonSprite;
        }

        /// <summary>
        /// Toggles the tab, filter and back buttons; the claim-all button and the item buttons are
        /// left alone, and their handlers check interactable_ instead.
        /// </summary>
        void SetInteractive( bool value )
        {
            WeeklyTabButton.interactable = value;
            NormalTabButton.interactable = value;
            EventTabButton.interactable = value;
            FilterButton.interactable = value;
            BackButton.interactable = value;

            this.interactable_ = value;
        }

        /// <summary>
        /// Uses the largest whole unit left. Example: 2 days 3 hours gives a "2 days" text; 0 days
        /// 5 hours gives "5 hours"; 40 minutes gives "40 minutes". A date already past returns an
        /// empty string.
        /// </summary>
        string GetRemainText( DateTime timeval )
        {
            var span = timeval - DateTime.Now;
            if( span.Ticks < 0 ) return string.Empty;

            int d = span.Days;
            int h = span.Hours;

            if( d > 0 ) return $"開催期間：あと{d}日";
            if( h > 0 ) return $"開催期間：あと{h}時間";

            return $"開催期間：あと{span.Minutes}分";
        }

        /// <summary>
        /// Called by the infinite scroll for each pooled row; itemCount is the row index into
        /// missions_, and rows outside the list are hidden rather than filled.
        /// </summary>
        void OnUpdateItem( int itemCount, GameObject obj )
        {
            if( itemCount < 0 || itemCount >= missions_.Count )
            {
                obj.SetActive( false );
                return;
            }

            dmMissionItem item = obj.GetComponent<dmMissionItem>();
            item.Setup
            (
                missions_[ itemCount ],
                this.StateSprites,
                this.GetButtonSprites,
                this.BgSprites,
                this.frameResource,
                OnClickObtain
            );
        }
    }

}
