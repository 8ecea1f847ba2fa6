/*
 * Runs the party-formation screen, where the player pages through saved decks, switches card-type
 * tabs, renames a deck, saves edits or starts a quest. Start wires the page scroll, the tab labels
 * and the friend-daemon button, then Initialize loads a dmPartySetting and shows the saved deck.
 * Unsaved edits are tracked by the public changed flag, and every navigation goes through
 * ExecPageChange, which offers to roll those edits back before acting. Saving commits the visible
 * card set, stores it in the player's deck list, sends a DeckUpdate call, waits for a confirmation
 * dialog and refreshes the UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Api;
using Api.My;
using Quest;
using Ready;
using Menu;

namespace Party
{
	public class dmPartyGameController : MonoBehaviour {

		[Header("インジケーター関連")]
		public TextMeshProUGUI DeckNameText;
		public List<Image> DeckIndicator;
		public Sprite DeckIndicatorOnImage;
		public Sprite DeckIndicatorOffImage;
		public Button LeftButton;
		public Button RightButton;
		public Button DeckNameEditButton;
		public dmEditDeckNameDialog EditDeckNameDialog;

		[ Header("タブ関連" )]
		public GameObject TabObject;
		public Image DaemonTabButton;
		public Image MonsterTabButton;
		public Image GimmickTabButton;
		public Image MasterSkillTabButton;
		/// <summary>
		/// Found in Start as children of the tab images, so UpdateUI can recolor and shift each tab
		/// label.
		/// </summary>
		TextMeshProUGUI DaemonTabText;
		TextMeshProUGUI MonsterTabText;
		TextMeshProUGUI GimmickTabText;
		TextMeshProUGUI MasterSkillTabText;
		public Sprite TabButtonOnImage;
		public Sprite TabButtonOffImage;
		public Color TabButtonOnColor;
		public Color TabButtonOffColor;
		public Image TabBackgroundImage;

		[Header("編成メイン")]
		public PageScrollRect PageScroll;
		public InfiniteScroll InfiniteScroll;
		/// <summary>
		/// Holds the current deck index, tab, friend, decide state and quest; it is loaded in
		/// Initialize and saved after each slide or tab change.
		/// </summary>
		dmPartySetting setting;
		/// <summary>
		/// Non-null only while the friend-daemon dialog is open; OnClickBack closes the dialog
		/// instead of leaving, and the dialog's close callback sets this back to null.
		/// </summary>
		dmDaemonForFriendDialog daemonForFriendDialog;

		[Header("ヘッダー関連")]
		public TextMeshProUGUI SceneExplainText;
		/// <summary>
		/// While true, navigation asks for confirmation first and the decide button saves instead
		/// of starting a quest.
		/// </summary>
		[System.NonSerialized] public bool changed = false;
		[System.NonSerialized] public bool changeDaemonForFriend = false;

		[Header("フッター関連")]
		public TextMeshProUGUI ManaText;
		public Button DecideButton;
		public TextMeshProUGUI DecideButtonText;

		[Header("フレンド用魔人設定")]
		public dmDaemonForFriendDialog DaemonForFriendDialog;
		public Button DaemonForFriendButton;
		public GameObject[] PartySettingObjects;
		ScrollText SceneExplainScroll;
		/// <summary>
		/// Filled through a ref argument by dmPartySetting.LoadDefault and passed on to every card
		/// set and to the friend-daemon dialog.
		/// </summary>
		dmSceneController.ISceneSetting previous_scene;

		private string party_chose_explain = "クエストで使用する味方を編成をします。右端の魔人は、フレンド使用時、フレンドと入れ替わります";
		private string friend_choce_explain = "フレンドを助ける魔人を設定できます。";

		[Header("ローディングオブジェクト")]
		public GameObject ConnectingParts;

		// Use this for initialization
		void Start () {
			// The debug canvas is destroyed unless the config enables debug display.
			if (!Config.Get().debugDisplay)
			{
				GameObject debugCanvas = GameObject.Find("DebugCanvas");
				if (debugCanvas)
				{
					Destroy(debugCanvas);
				}
			}

			SceneExplainScroll = SceneExplainText.GetComponent<ScrollText>();
			DaemonTabText = DaemonTabButton.GetComponentInChildren<TextMeshProUGUI>();
			MonsterTabText = MonsterTabButton.GetComponentInChildren<TextMeshProUGUI>();
			GimmickTabText = GimmickTabButton.GetComponentInChildren<TextMeshProUGUI>();
			MasterSkillTabText = MasterSkillTabButton.GetComponentInChildren<TextMeshProUGUI>();

			PageScroll.OnSlideStart.AddListener(OnSlideStart);
			PageScroll.OnSlideFinish.AddListener(OnSlideFinish);
			// The scroll asks this delegate before a drag; returning false blocks it.
			PageScroll.onDragPermit = DragScrollEnable;

			InfiniteScroll.onUpdateItem.AddListener(OnUpdateItem);

			// Kept hidden until Initialize has moved it to the saved deck's page.
			PageScroll.gameObject.SetActive(false);
			DaemonForFriendButton.onClick.AddListener(OnClickDaemonForFriend);

			Initialize();
		}

		// Update is called once per frame
		void Update () {
		}

		void Initialize()
		{
			// LoadDefault can also reset changed and set previous_scene through its ref arguments.
			setting = dmPartySetting.LoadDefault(ref changed, ref previous_scene);

			ManaText.text = ManaTextString();

			PageScroll.SetPage(setting.deck);
			PageScroll.gameObject.SetActive(true);

			TabBackgroundImage.gameObject.SetActive(false);

			UpdateUI();

			// フレンド用魔人設定から遷移してきた場合
			dmCharaListResult res = dmSceneController.Instance.sceneResult as dmCharaListResult;
			// A character-list result without an optionDeck means the user came back from picking
			// a friend daemon; exactly one selection is passed to the dialog, and a cancel or any
			// other count opens it with null.
			if (res != null && res.optionDeck == null)
			{
				changed = false;
				UpdateUI( );
				OpenDaemonForFriendDialog( res.cancel || res.select.Count != 1 ? null : res.select[0] );
			}
		}

		string ManaTextString()
		{
			return string.Format( "{0} / {1}", dmPlayer.Instance.initialMana, dmPlayer.Instance.maximumMana );
		}

		/// <summary>
		/// With unsaved edits the drag is refused and the confirm dialog runs an empty action, so
		/// after a rollback the user has to drag again.
		/// </summary>
		bool DragScrollEnable( PageScrollRect pageScrollRect, int targetPage, int previousPage )
		{
			if( changed ) {
				// 変更があったら確認を表示
				ExecPageChange( ( ) => {
				} );
				return false;
			}
			return true;
		}

		void OnSlideStart( int page )
		{
			Debug.Log( "Slide Start: " + page );
		}

		void OnSlideFinish( int page )
		{
			Debug.Log( "Slide Finish: " + page );

			// Wraps the page into the deck range: with 3 decks, page -1 becomes 2 and page 4
			// becomes 1. With no decks setting.deck is left as it was.
			if( dmPlayer.Instance.deck.Count > 0 ) {
				while( page < 0 ) {
					page += dmPlayer.Instance.deck.Count;
				}
				setting.deck = page % dmPlayer.Instance.deck.Count;
			} else {
				page = 0;
			}

			setting.Save();
			UpdateUI( );
		}

		void OnUpdateItem( int i, GameObject obj )
		{
			// Item indices from the infinite scroll can be negative or past the deck count; with 3
			// decks, i = -4 becomes -1, then 2.
			if( dmPlayer.Instance.deck.Count == 0 ) {
				return;
			}
			while( i < 0 ) {
				i += dmPlayer.Instance.deck.Count;
			}
			int num = i % dmPlayer.Instance.deck.Count;
			dmDeck deck = dmPlayer.Instance.deck[num];
			dmPartyCardSet party = obj.GetComponentInChildren<dmPartyCardSet>();
			// Each card set gets the current tab, friend and decide state, so the pages match the
			// screen's mode.
			party.SetDeck( this, deck, setting.tab, setting.friend, setting.decide, previous_scene );
		}

		public void OnClickEditDeckName( )
		{
			StartCoroutine( ExecEditDeckName( ) );
		}

		IEnumerator ExecEditDeckName( )
		{
			// Polls every frame until the dialog commits; a null name leaves the deck untouched.
			EditDeckNameDialog.SetDeckName( dmPlayer.Instance.deck[ setting.deck ].name );

			while( !EditDeckNameDialog.commit ) {
				yield return null;
			}

			if( EditDeckNameDialog.deckName != null ) {
				dmPartyCardSet party = FindDeck( setting.deck );
				// The rename is stored and sent to the server only if the current deck's card set
				// is among the scroll's children.
				if( party != null ) {
					party.SetDeckName( EditDeckNameDialog.deckName );
					Save( null );
				}
			}
		}

		public void OnClickTab( string tabname )
		{
			// An unknown tab name leaves Empty, which highlights no tab in UpdateUI.
			CardType tab = CardType.Empty;
			switch( tabname ) {
				case "daemon":
					tab = CardType.Daemon;
					break;
				case "monster":
					tab = CardType.Monster;
					break;
				case "gimmick":
					tab = CardType.Gimmick;
					break;
				case "master":
				case "masterskill":
					tab = CardType.MasterSkill;
					break;
			}

			setting.tab = tab;
			setting.Save();
			UpdateUI( );
		}

		public void OnClickRight( )
		{
			ExecPageChange( ( ) => {
				PageScroll.OnClickArrowRight( );
			} );
		}

		public void OnClickLeft( )
		{
			ExecPageChange( ( ) => {
				PageScroll.OnClickArrowLeft( );
			} );
		}

		public void OnMovePage( int page )
		{
			ExecPageChange( ( ) => {
				PageScroll.MovePage( page );
			} );
		}

		public void OnClickDaemonForFriend( )
		{
			ExecPageChange( ( ) => {
				OpenDaemonForFriendDialog( null );
			} );
		}

		public void OnClickSave( )
		{
			// With unsaved edits this saves; without edits it only acts in the Quest decide state,
			// and in Normal it does nothing.
			if( changed ) {
				Save( null );
			} else if( setting.decide == dmPartySetting.DecideState.Quest ) {
				// A scenario counts as used only while the quest is not yet cleared and it has a
				// before or after scenario id.
				bool usedScenario = ( int )setting.quest.status < ( int )dmQuestData.Status.Clear &&
					( setting.quest.beforeScenarioId != null || setting.quest.afterScenarioId != null );
				dmSceneController.ISceneSetting next = new dmQuestSetting( setting.quest, setting.degree, setting.friend, setting.deck, usedScenario );
				// A before-scenario is wrapped around the quest setting, so the scenario scene
				// loads first and carries the quest setting with it.
				if( usedScenario && setting.quest.beforeScenarioId != null ) {
					next = new dmScenarioSetting( dmScenarioSetting.PlayMode.QuestBefore, setting.quest.no, next );
				}
				dmSceneController.Instance.LoadScene( next.sceneName, next );
			}
		}

		public void OnClickBack( )
		{
			// An open friend-daemon dialog is closed first, and the scene stays.
			if( daemonForFriendDialog != null ) {
				daemonForFriendDialog.Close();
				return;
			}

			ExecPageChange( ( ) => {
				// Coming from the friend choice scene, the user returns there whatever the decide
				// state.
				if( dmSceneController.Instance.PreviousScene() == "02100_friendchoice" ) {
					dmSceneController.Instance.LoadPreviousScene();
				} else if( setting.decide == dmPartySetting.DecideState.Quest ) {
					// クエスト準備から来る場合
					if( setting.quest == null || setting.degree == null ) {
						// シナリオ再生で中断した場合
						dmSceneController.Instance.LoadScene( new dmMainMenuSetting() );
					} else {
						dmSceneController.Instance.LoadScene( new dmReadyFriendSetting( setting.quest.no, setting.quest.degreeIndex( setting.degree ) ) );
					}
				} else {
					// フッターから来る場合
					dmSceneController.Instance.LoadScene( new dmOrganizationTopSetting( ) );
				}
			} );
		}

		void ExecPageChange( System.Action call )
		{
			// A false result rolls back the current deck's card set, clears changed and then runs
			// call; a true result keeps the edits and drops call.
			if( changed ) {
				dmConfirmDialog dlg = dmConfirmDialog.Create( "編成中のセットをキャンセルし、変更前の状態に戻しますか？", "編成を続ける", "編成をキャンセル" );
				dlg.OnClose.AddListener( ( r ) => {
					if( !r ) {
						dmPartyCardSet party = FindDeck( setting.deck );
						party.Rollback( );
						changed = false;
						call( );
					}
				} );
			} else {
				call( );
			}
		}

		void Save( System.Action call )
		{
			StartCoroutine( RunSave( call ) );
		}

		IEnumerator RunSave( System.Action call )
		{
			// Commits the current deck's card set and stores the result in the player's deck list
			// before the server call, so the local list already holds the edit while the request
			// runs.
			dmPartyCardSet cardset = FindDeck( setting.deck );
			dmDeck deck = cardset.Commit( );

			dmPlayer.Instance.deck[ setting.deck ] = deck;

			// The connecting overlay is shown only for the length of the DeckUpdate call.
			ConnectingParts.SetActive(true);
			yield return CallApi.Call( new DeckUpdate( deck ) );
			ConnectingParts.SetActive(false);

			dmConfirmDialog dialog = dmConfirmDialog.Create( "編成を変更しました", "OK" );
			// Waits for the user to close the confirmation, then destroys it before clearing
			// changed and running the callback.
			while( !dialog.closed ) {
				yield return null;
			}
			Destroy( dialog.gameObject );

			changed = false;
			UpdateUI();
			if( call != null ) {
				call( );
			}
		}

		dmPartyCardSet FindDeck(int deckno)
		{
			// Searches the scroll's children, skipping the ItemBase template and sets with no
			// deck; returns the first set whose deck index matches, or null.
			for(int i=0;i<InfiniteScroll.transform.childCount;i++)
			{
				Transform child = InfiniteScroll.transform.GetChild( i );
				dmPartyCardSet party = child.GetComponentInChildren<dmPartyCardSet>();
				if( party && party.name != "ItemBase" && party.deck != null && party.deck.index == deckno ) {
					return party;
				}
			}
			return null;
		}

		void UpdateUI( )
		{
			dmPlayer player = dmPlayer.Instance;
			// Indexes the player's deck list with setting.deck directly, so it must be a valid
			// index.
			DeckNameText.text = player.deck[ setting.deck ].name;
			int i;
			// Indicators past the deck count are hidden; the current deck's indicator uses the on
			// sprite.
			for( i = 0; i < DeckIndicator.Count; i++ ) {
				if( i < player.deck.Count ) {
					DeckIndicator[ i ].sprite = ( i == setting.deck ? DeckIndicatorOnImage : DeckIndicatorOffImage );
					DeckIndicator[ i ].gameObject.SetActive( true );
				} else {
					DeckIndicator[ i ].gameObject.SetActive( false );
				}
			}

			DaemonTabButton.sprite = TabButtonOffImage;
			MonsterTabButton.sprite = TabButtonOffImage;
			GimmickTabButton.sprite = TabButtonOffImage;
			MasterSkillTabButton.sprite = TabButtonOffImage;

			DaemonTabText.color = TabButtonOffColor;
			MonsterTabText.color = TabButtonOffColor;
			GimmickTabText.color = TabButtonOffColor;
			MasterSkillTabText.color = TabButtonOffColor;

			// Every tab is first reset to off with a 15-unit top text margin; the selected tab
			// then gets the on look and a zero margin.
			DaemonTabText.margin = new Vector4( 0, 15, 0, 0 );
			MonsterTabText.margin = new Vector4( 0, 15, 0, 0 );
			GimmickTabText.margin = new Vector4( 0, 15, 0, 0 );
			MasterSkillTabText.margin = new Vector4( 0, 15, 0, 0 );

			switch( setting.tab ) {
				case CardType.Daemon:
					DaemonTabButton.sprite = TabButtonOnImage;
					DaemonTabText.color = TabButtonOnColor;
					DaemonTabText.margin = new Vector4( 0, 0, 0, 0 );
					break;
				case CardType.Monster:
					MonsterTabButton.sprite = TabButtonOnImage;
					MonsterTabText.color = TabButtonOnColor;
					MonsterTabText.margin = new Vector4( 0, 0, 0, 0 );
					break;
				case CardType.Gimmick:
					GimmickTabButton.sprite = TabButtonOnImage;
					GimmickTabText.color = TabButtonOnColor;
					GimmickTabText.margin = new Vector4( 0, 0, 0, 0 );
					break;
				case CardType.MasterSkill:
					MasterSkillTabButton.sprite = TabButtonOnImage;
					MasterSkillTabText.color = TabButtonOnColor;
					MasterSkillTabText.margin = new Vector4( 0, 0, 0, 0 );
					break;
			}

			// Passes the tab to the card sets found under the scroll.
			foreach( dmPartyCardSet change in InfiniteScroll.GetComponentsInChildren<dmPartyCardSet>() ) {
				change.SetTab( setting.tab );
			}

			// Outside Normal, with no edits, the button reads as the quest start; in Normal
			// without edits it is hidden.
			DecideButtonText.text = ( setting.decide != dmPartySetting.DecideState.Normal && !changed ? "迎撃する！" : "決定" );
			if( !changed && setting.decide == dmPartySetting.DecideState.Normal ) {
				DecideButton.gameObject.SetActive( false );
			} else {
				DecideButton.gameObject.SetActive( true );
			}
		}

		void OpenDaemonForFriendDialog( dmCharacter chara )
		{
			// The close callback restores the party explanation and its scrolling and clears the
			// dialog field.
			daemonForFriendDialog = dmDaemonForFriendDialog.Create( DaemonForFriendDialog, chara, setting.tab, previous_scene, PartySettingObjects, ( ) => {
				this.SceneExplainText.text = party_chose_explain;
				this.SceneExplainScroll.scroll = true;
				daemonForFriendDialog = null;
			} );
			// While the dialog is open the header shows the friend explanation, with the scroll
			// restored and then stopped.
			this.SceneExplainText.text = friend_choce_explain;
			SceneExplainScroll.Restore();
			this.SceneExplainScroll.scroll = false;
		}
	}
}
