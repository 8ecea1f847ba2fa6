/*
 * Runs one quest battle as a singleton MonoBehaviour. Start reads the scene's dmQuestSetting, gets
 * enemy waves from the Start API or from tutorial data, and runs LoadData. Update then drives a
 * state machine from Loading through Ready, Go and Run to Finish/Result or
 * Failuer/Continue/Retired. SetState only records the next state; the switch happens at the top of
 * the next Update, which also raises the one-frame stateChange flag that each Do* handler uses for
 * entry work. Quest time comes from scaled Time.time and stops while suspended. Trigger conditions
 * sit in eight shared dictionaries written by Change*TriggerCond and read by GetCondValue and
 * CheckTrigger.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;

namespace Quest
{
	/// <summary>
	/// The quest controller for the whole scene. Start registers it as the singleton and
	/// ClearObject unregisters it, so Instance is null before Start runs and after teardown. It
	/// holds the state machine, timers, mana, trigger condition tables and effect pools that every
	/// method here reads and writes.
	/// </summary>
	public class dmQuest : MonoBehaviour
	{
		//シングルトンインスタンス
		private static dmQuest instance_;
		//回復時間
		public const float MANA_RECOVER_TIME = 5.0f;
		//回復量
		public const int MANA_RECOVER_VALUE = 8;
		//マナゲージのバー座標Max
		private const float MANA_WAVE_MAX_POSITION = 100f;
		//マナゲージのバー座標Min
		private const float MANA_WAVE_MIN_POSITION = -100f;
		//REMAINゲージの出現閾値
		public const float REMAIN_ALERT_TIME = 10;

		//召喚種類
		private SummonType summonType_ = SummonType.Daemon;

		/// <summary>
		/// One panel per SummonType. SetSummonPanel activates the chosen panel's root object and
		/// copies its bgSprite and iconSprite into the shared panelBgImage and slotIconImage. Start
		/// gathers the Script_SpriteStudio_ManagerDraw components under each panel so
		/// SetSpriteStudioEffect can toggle them.
		/// </summary>
		[System.Serializable]
		public class SummonPanel
		{
			//パネル
			public GameObject panel;
			//スロットボタン
			public GameObject slot;
			//矢印
			public Image arrow;
			//アイコン画像
			public Sprite iconSprite;
			//背景画像
			public Sprite bgSprite;
			//召喚可能キャラのボタン
			public List<GameObject> buttons = new List<GameObject>( 5 );
		};

		/// <summary>
		/// レディ中に自動的に呼び出す項目
		/// </summary>
		[System.Serializable]
		public class ReadyAutoloadItem
		{
			/// <summary>
			/// Chooses how DoReady brings in an item when the floored remaining ready time equals
			/// its timing.
			/// </summary>
			public enum Method
			{
				/// <summary>
				/// Instantiate clones the target with no parent.
				/// </summary>
				Instantiate,
				/// <summary>
				/// Clones the target at the world origin with identity rotation.
				/// </summary>
				InstantiateWorld,
				/// <summary>
				/// Clones the target under uiCanvas so it renders in the UI.
				/// </summary>
				InstantiateCanvas,
				/// <summary>
				/// Enables the existing target object instead of cloning it.
				/// </summary>
				Active
			}

			//呼び出す残り時間
			public int timing;
			//呼び出し方法
			public Method method;
			//対象
			public GameObject target;
			//呼び出し済みか
			private bool awake_;

			/// <summary>
			/// DoReady sets this flag after firing an item and skips items whose flag is already
			/// set. An item therefore fires only once while the flag stays set, even though the
			/// floored remaining time matches its timing for a whole second.
			/// </summary>
			public bool awake {
				get { return awake_; }
				set { awake_ = value; }
			}
		}

		/// <summary>
		/// クエストの状態
		/// </summary>
		public enum QuestState
		{
			/// <summary>
			/// Order matters here: stateLaps_ is sized by (int)Max and indexed by (int)state, so
			/// Max must stay last. The quest starts with state_ = Init and next_ = Loading, so the
			/// first Update switches straight into Loading with stateChange true.
			/// </summary>
			Loading,
			Ready,
			ReadyPause,
			Go,
			Run,
			Pause,
			/// <summary>
			/// Entered when degree.failureTrigger passes during Run. It shows the lose still, then
			/// either the continue dialog or a move to Retired.
			/// </summary>
			Failuer,
			Continue,
			Retired,
			Finish,
			Result,
			/// <summary>
			/// Initial placeholder state. Update has no handler for it, and the first frame
			/// replaces it with Loading.
			/// </summary>
			Init,
			/// <summary>
			/// Count sentinel used only to size stateLaps_; it is never set as a state.
			/// </summary>
			Max
		}

		/** 召喚パネルの種類 */
		public enum SummonType
		{
			/// <summary>
			/// Selects which SummonPanel is shown. ChangeSummonCountCond also reads the selected
			/// value to leave gimmick summons out of the overall summon counters.
			/// </summary>
			Daemon,
			Monster,
			Gimmick,
			Master
		}

		//メインカメラ
		public Camera gameCamera;
		//UIカメラ
		public Camera uiCamera;
		//HUDキャンバス
		public Canvas hudCanvas;
		//UIキャンバス
		public Canvas uiCanvas;
		//一時停止ボタン
		public Button pauseButton;
		//レディ中のゲート強制開始ボタン
		public Button goButton;
		//メニューボタン
		public GameObject MenuButton;
		//デーモンパネル
		public SummonPanel daemonPanel;
		//モンスターパネル
		public SummonPanel monsterPanel;
		//ギミックパネル
		public SummonPanel gimmickPanel;
		//マスタースキルパネル
		public SummonPanel masterPanel;
		//スロット切り替えアニメーター
		public GameObject slotSwipeAnimator;
		//スロットメニューのアニメーター
		public Animator slotMenuAnimator;
		//スロットメニューの背景
		public Image panelBgImage;
		//スロットメニューのアイコン
		public Image slotIconImage;
		//マナゲージ
		public GameObject manaWave;
		//マナ表示テキスト
		public TextMeshProUGUI manaText;
		//時間表示テキスト
		public TextMeshProUGUI timeText;
		//敵の数表示テキスト
		public TextMeshProUGUI enemyText;
		//宝箱数表示テキスト
		public TextMeshProUGUI tresureText;
		//SpriteStudio再生のマネージャー
		public GameObject SpriteStudioFrontView;
		//エフェクトの親オブジェクト
		public GameObject questEffect;
		//クエスト開始時のエフェクト
		public GameObject questStartEffectControl;
		//クエストゴー時のエフェクト
		public GameObject questGoEffectControl;
		//クエスト勝利時のエフェクト
		public GameObject questWinEffectControl;
		//クエスト敗北時のエフェクト
		public GameObject questLoseEffectControl;
		//クエスト撤退時のエフェクト
		public GameObject questRetireEffectControl;
		//クエストコンティニュー時のエフェクト
		public GameObject questContinueEffectControl;
		//アクティブスキル発動時のエフェクト
		public GameObject activeSkillCutinEffectControl;
		//ポーズ時のダイアログ表示
		public GameObject PauseDialogPrefab;
		//キャラ詳細表示のダイアログ
		public GameObject CharaDetailDialogPrefab;
		//ゴー確認ダイアログ
		public GameObject GoConfirmDialogPrefab;
		//撤退確認ダイアログ
		public GameObject RetiredConfirmDialogPrefab;
		//撤退ダイアログ
		public dmRetireTipsDialog RetireTipsDialogPrefab;
		//勝利時のダイアログ
		public GameObject WinDialogPrefab;
		//勝利時のドロップアイテムダイアログ
		public GameObject WinDropItemDialogPrefab;
		//フレンド強化の確認ダイアログ
		public GameObject FriendConfirmDialogPrefab;
		//敗北時のダイアログ
		public GameObject LoseDialogPrefab;
		//宝箱のプレハブ
		public dmTreasureEffect TreasurePrefab;
		//フレンドのHUDアイコン
		public Sprite FriendHudIconImage;
		//レディ時のタイム数値用リスト
		public List<Texture2D> StartEffectTimeNumberTextures;
		//レディ時に自動的にロードするキャラのデータ
		public List<ReadyAutoloadItem> ReadyAutoloadList;
		//ローディング表示
		public dmTipsWindow LoadingPrefab;
		//APIサーバー接続表示
		public GameObject ConnectingPrefab;
		//最後にマナを増やした時間
		private float lastManaRecorverTime_ = 0;
		//残り時間
		private float remainTime_ = 0;
		//SE用の保持
		public dmQuestSe se;
		//ボイス用の再生キュー
		public class AudioSourceQueue
		{
			//AudioSourceのコンポーネントのキャッシュ
			private AudioSource[] sources;
			//使われているSourceのインデックス
			private int[] user;
			//未使用キューのインデックス
			private int[] queue;
			//未使用キューの先頭
			private int queTop;
			//未使用キューの終端
			private int queEnd;
			//ワークサイズ
			private int queSize;

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			/// <param name="behaviour">AudioSourceを持つコンポーネント</param>
			public AudioSourceQueue( MonoBehaviour behaviour )
			{
				//コンポーネント取得
				sources = behaviour.GetComponents<AudioSource>();
				//コンポーネント数＝初期キュー数
				queSize = sources.Length;
				//メモリ確保
				user = new int[queSize];
				// queue is a ring of free AudioSource indices. Pop reads at queTop and Push writes
				// back at queEnd. Both start at 0 with the ring full, so successive pops hand out
				// sources 0, 1, 2 ... in order.
				queue = new int[queSize];
				//初期化
				for( int i = 0; i < queSize; i++ )
				{
					// An entry of 0 in user means no objectNo owns that slot. Pop searches owners
					// here, and Push writes 0 back.
					user[i] = 0;
					queue[i] = i;
				}
				queTop = 0;
				queEnd = 0;

				// Applies the current dmVoice.volume and turns looping off. WaitRoutine frees a
				// source after exactly one clip length, which only matches a non-looping clip.
				UpdateVolume();
			}
			
			/// <summary>
			/// 再生。
			/// 同一objectNoが再生中なら再生中のキューを再利用し、
			/// なければキューから排出して使用。
			/// </summary>
			/// <param name="objectNo">再生オブジェクトNo</param>
			/// <param name="clip">再生クリップ</param>
			public void Play( MonoBehaviour behaviour, int objectNo, AudioClip clip )
			{
				//ポップ
				int idx = Pop( objectNo );
				//再生リクエスト
				AudioSource src = sources[idx];
				// Pop returns the source already owned by the same objectNo when there is one, so
				// a new line from the same character restarts that source instead of overlapping
				// it. WaitRoutine then waits clip.length seconds with WaitForSeconds, which
				// follows Time.timeScale, before handing the index back through Push.
				src.clip = clip;
				src.Play();
				//再生終了を待ってプッシュ
				behaviour.StartCoroutine( WaitRoutine( idx, clip.length ) );
			}

			/// <summary>
			/// Re-reads dmVoice.volume into every source. It is called by the constructor and again
			/// on entering Ready and Go, so a volume changed before those states is applied.
			/// </summary>
			public void UpdateVolume()
			{
				foreach( var src in sources )
				{
					src.volume = dmVoice.volume;
					src.loop = false;
				}
			}

			/// <summary>
			/// 再生終了待ち
			/// </summary>
			/// <param name="idx">キューインデックス</param>
			/// <param name="sec">再生時間</param>
			/// <returns></returns>
			private IEnumerator WaitRoutine( int idx, float sec )
			{
				//再生終了を待つ
				yield return new WaitForSeconds( sec );
				//終了したのでプッシュ
				Push( idx );
			}

			/// <summary>
			/// ポップ処理。
			/// </summary>
			/// <param name="objectNo"></param>
			/// <returns>排出したキューのインデックス</returns>
			private int Pop( int objectNo )
			{
				//同一objectNoの使用中キューを探す
				for( int i = 0; i < queSize; i++ )
				{
					// Linear scan over every slot. On a match the same index is returned without
					// advancing queTop, so reusing an owned source consumes no free entry.
					if( user[i] == objectNo )
					{
						//見つけたので再利用
						return i;
					}
				}

				//排出
				int idx = queue[queTop];
				// The owner is stored at position queTop of user, and queTop then advances with
				// wraparound. With 3 sources, queTop goes 0, 1, 2 and back to 0.
				user[queTop] = objectNo;	//使用マーク
				if( ++queTop >= queSize ) queTop = 0;

				// The index returned is the value taken from the free ring, which is the
				// AudioSource that Play uses.
				return idx;
			}

			/// <summary>
			/// プッシュ処理。
			/// </summary>
			/// <param name="idx"></param>
			private void Push( int idx )
			{
				//格納
				queue[queEnd] = idx;
				// Writes the finished index at queEnd, clears the owner mark at that same position
				// to 0, and advances queEnd with wraparound, in the same way Pop advances queTop.
				user[queEnd] = 0;	//未使用マーク
				if( ++queEnd >= queSize ) queEnd = 0;
			}
		}
		/// <summary>
		/// Created in Start. Until then PlayVoice returns without playing.
		/// </summary>
		private AudioSourceQueue voiceQueue;

		//わざとクエストクリアする
		private bool forceclear_ = false;

		//現在階層
		private int currFloor_ = 0;
		//カメラY
		private float cameraY_ = 0;
		//HUDプレハブ
		public dmHud hudPrefab;
		//カーソルプレハブ
		public dmCursor cursorPrefab;
		//ダメージ表示プレハブ
		public dmDamageEffect damageNumberPrefab;
		//召喚可能カーソル
		public GameObject summonOkPlanePrefab;
		//召喚可能を示すカーソル
		private dmCursor summonOkCursor;
		//召喚可能を示す枠
		private GameObject summonOkPlane;
		//Dialogのプレハブ
		public dmConfirmDialog confirmDialogPrefab;
		//キャラのプレハブ
		public dmQuestChara questCharaPrefab;
		//チュートリアル実行
		public dmTutorialRunner tutorial;
		/// <summary>
		/// Counts lines appended by DebugLog. Once it reaches 10, each new line also drops the
		/// oldest line, so the on-screen log stays at about ten lines.
		/// </summary>
		private int logint = 0;
		//デバッグ用トリガービュアー
		private dmTriggerView triggerView_;

		//フロアの移動じかん
		private const float FloorMoveTime = 0.8f;

		//フレンドキャラを召喚したか
		private bool summonFriendCharacter_ = false;

		//デッキ
		private dmDeck deck_;
		//クエスト
		private dmQuestData spec_;
		//デグリー
		private dmQuestData.dmDegreeData degree_;
		//マップ
		private dmMap map_;
		//クエスト後のシナリオを再生するか
		private bool playAfterScenario_ = false;

		//クエスト内時間
		private float time_;
		//前回の時間
		private float lasttime_;
		//前回からの経過時間
		private float deltaTime_;
		//クエストスタートからの経過時間
		private float lap_;
		//現在ステートの経過時間
		private float stateLap_;
		//クエスト制限時間
		private float limitLap_;
		//プレイ時間
		private float totalPlayLapTime_;
		//一時停止中
		private bool suspended_;
		//一時停止要求
		private bool wantsuspend_;
		//タイムリープ設定
		private int timeleaper_;
		//再開要求
		private bool resume_;
		//再開時間
		private float resumeTime_;

		//ロード完了
		private bool loaded = false;
		//スタートAPI完了
		private bool callStartDone = false;
		//ゴーAPI完了
		private bool callGoDone = false;
		//ゴーのアニメ完了
		private bool animGoDone = false;

		//マナ
		public int mana = 200;
		//マナ最大値
		public int maxMana = 300;
		//マナ回復時間
		public float manaRecoverTime = 5f;
		//マナ回復量
		private int manaRecoverValue = 8;

		//SpriteStudioのスケール
		private Vector3 SpriteStudioScale_ = new Vector3( 0.01f, 0.01f, 0.01f );

		//各パネルのSpriteStudio
		private Script_SpriteStudio_ManagerDraw[] daemonSpriteSdudioViews;
		/// <summary>
		/// Filled in Start from each panel's children. SetSpriteStudioEffect walks all four arrays
		/// to show or hide the panel animations.
		/// </summary>
		private Script_SpriteStudio_ManagerDraw[] monsterSpriteSdudioViews;
		private Script_SpriteStudio_ManagerDraw[] gimmickSpriteSdudioViews;
		private Script_SpriteStudio_ManagerDraw[] masterSpriteSdudioViews;

		//ローディング表示
		private dmTipsWindow nowloadingObject;
		//再生中のスプライトスタジオ
		private Script_SpriteStudio_ControlPrefab sscPrefab;
		//ポーズダイアログ
		private dmPauseDialog pauseDialog;
		//撤退時のロード数
		private int retiredLoadDone;
		//撤退アニメーション終了
		private bool retiredAnimDone;
		//撤退ダイアログ
		private dmRetireTipsDialog retiredTipsDialog;
		//撤退SE
		private AudioClip retiredClip;
		//敗北ダイアログ
		private dmLoseDialog failureDialog;
		//敗北ダイアログ表示要求
		private bool failureDialogRequest;
		//勝利ダイアログ
		private dmResult1Dialog successDialog1;
		/// <summary>
		/// Created when the first result dialog reports done and destroyed when it reports done
		/// itself. Its completion leads to the friend dialog or to leaving the scene.
		/// </summary>
		private dmResult2Dialog successDialog2;
		//フレンドダイアログ
		private dmFriendConfirmDialog friendDialog;

		//召喚可能範囲の最小X
		public const int SummonOkMinX = 1;
		//マナゲージの現在座標
		private float manaWaveCurrPos;
		//マナゲージの目標座標
		private float manaWaveTargetPos;
		//マナゲージの移動速度
		private const float manaWaveSpeed = 30f;

		//クエスト成功条件の対象キャラ
		private dmQuestChara charaForSuccess;
		//クエスト失敗条件の対象キャラ
		private dmQuestChara charaForFailure;
		//リアルタイム進化のSE
		private AudioSource realtimeEvolvePlayer;

		//召喚したキャラ（フレンド除く）
		private HashSet<int> summonElemSet = new HashSet<int>();
		//援軍キャラの番号とオブジェクト番号
		private Dictionary<int, int> helpcharas = new Dictionary<int, int>();

		//回復SE
		private dmAudioResourceData healClip = new dmAudioResourceData( "se/", "attack_heal.bundle", "attack_heal" );

		/// <summary>
		/// Wraps Time.timeScale, so it changes the speed of the whole application. Scaled
		/// Time.time, which all quest timing derives from, and WaitForSeconds speed up or slow down
		/// with it.
		/// </summary>
		public static float battleSpeed {
			set { Time.timeScale = value; }
			get { return Time.timeScale; }
		}

		/// <summary>
		/// Null until Start calls SetInstance, and null again after ClearObject calls
		/// ResetInstance.
		/// </summary>
		public static dmQuest Instance
		{
			get { return instance_; }
		}

		/// <summary>
		/// インスタンス登録。
		/// </summary>
		/// <param name="instance"></param>
		private static void SetInstance( dmQuest instance )
		{
			// Called in Start after voiceQueue and asyncLoadManager exist, so objects that reach
			// the quest through Instance find those ready.
			instance_ = instance;
		}

		/// <summary>
		/// インスタンスクリア。
		/// </summary>
		private static void ResetInstance()
		{
			// Called from ClearObject so that the torn-down quest is no longer reachable through
			// Instance.
			instance_ = null;
		}

		/** 召喚パネルの種類 */
		public SummonType summonType {
			// Changes only through SetSummonPanel, and only when the requested type maps to a
			// panel.
			get { return summonType_; }
		}

		public Vector3 SpriteStudioScale
		{
			// Fixed uniform scale of 0.01 on every axis.
			get { return SpriteStudioScale_; }
		}

		//追加の召喚キャラのボイス再生
		public void PlayVoice( int objectId, AudioClip clip )
		{
			// Voice requests that arrive before Start has built the queue are dropped silently.
			if ( voiceQueue == null )
			{
				return;
			}
			voiceQueue.Play( this, objectId, clip );
		}

		/// <summary>
		/// Forces a clear. DoRunQuestClear checks this flag after the success and failure checks,
		/// and the last SetState call in a frame wins, so a forced clear overrides a failure
		/// detected in the same frame.
		/// </summary>
		public void SetForceClear()
		{
			forceclear_ = true;
		}

		//現在表示中のフロア
		public dmFloor floor {
			// Indexes map.floors by currFloor_. RunFloorMove updates currFloor_ only after its
			// camera animation ends, so during a floor move this still returns the old floor.
			get { return map.floors[currFloor]; }
		}

		//現在のフロアはどれ
		public int currFloor {
			get { return currFloor_; }
		}

		//カメラの高さ
		public float cameraY {
			// Captured once in Start from the camera's initial height; later camera moves do not
			// update it.
			get { return cameraY_; }
		}

		//キャラのプレハブ
		public dmQuestChara QuestCharaPrefab {
			// Exposes the serialized character prefab to other code unchanged.
			get { return questCharaPrefab; }
		}

		/// <summary>
		/// デバッグ出力。
		/// </summary>
		/// <param name="msg">出力文字列</param>
		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		public void DebugLog( string msg )
		{
			// Because of the Conditional attribute, calls to this method, including the evaluation
			// of their string arguments, are compiled out unless OUTPUT_DEBUGLOG is defined. When
			// InitialDebugLog found a DebugLog Text, lines go on screen; otherwise they go to the
			// Unity console.
			if( debugLog!=null )
			{
				string logtext = debugLog.text;
				if( logint>=10 ){
					// After ten or more lines, everything up to and including the first newline is
					// cut. If the text has no newline, IndexOf returns -1 and Substring(0) keeps
					// the whole text.
					int line1 = logtext.IndexOf("\n");
					logtext = logtext.Substring(line1+1);
				}
				logtext = logtext + msg + "\n";
				debugLog.text = logtext;
				logint++;
			} else {
				Debug.Log( msg );
			}
		}

		/// <summary>
		/// 再計算が必要なトリガーのターゲット
		/// </summary>
		/// <remarks>
		/// dmTriggerViewからView側から参照されるので場合によっては使われる。
		/// </remarks>
		public List<dmTriggerTarget> triggerTarget
		{
			// Returns the list object itself, not a copy, so the trigger viewer sees later changes
			// to it.
			get { return triggerTargets_; }
		}

		private List<dmTriggerTarget> triggerTargets_ = new List<dmTriggerTarget>();


		/// <summary>
		/// トリガービュアーの可視状態を得る。
		/// </summary>
		/// <returns></returns>
		public bool GetTriggerViewVisible()
		{
			// False when no viewer was found, which is always the case when InitialDebugLog is
			// compiled out.
			return triggerView_ != null && triggerView_.gameObject.activeInHierarchy;
		}

		//人格召喚チェック用
		private Dictionary<string,int> summonOnlyPersonalityChecker = new Dictionary<string, int>();

		/// <summary>
		/// トリガービュアーの可視状態を変更する。
		/// </summary>
		/// <param name="value"></param>
		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		public void SetTriggerViewVisible( bool value )
		{
			// Compiled out without OUTPUT_DEBUGLOG; it does nothing while no viewer exists.
			if( triggerView_ != null )
			{
				triggerView_.gameObject.SetActive( value );
			}
		}

		/// <summary>
		/// トリガービュアーの表示更新処理。
		/// </summary>
		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		public void UpdateTriggerViewVisible()
		{
			// Before the viewer is set up, each SummonOnlyPersonality target records its
			// personality in summonOnlyPersonalityChecker with 1, so IsMeasureTrigger reports that
			// trigger as measured. The whole method is compiled out without OUTPUT_DEBUGLOG;
			// SetMeasureTrigger(dmTriggerData) records the same entries in every build.
			foreach( var target in triggerTarget )
			{
				//必要な人格条件を記録
				if( target.trigger == dmTrigger.SummonOnlyPersonality && target.personality != null )
				{
					// 1 means every summon so far carried this personality. ChangeSummonCountCond
					// writes 0 once a summon lacks the tag.
					summonOnlyPersonalityChecker[target.personality] = 1;
				}
			}
			if( triggerView_ != null )
			{
				triggerView_.Setup( triggerTarget );
			}
		}

		/// <summary>
		/// 指定した座標はゲーム盤上なのか。
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public bool InGameField( dmChipPos pos )
		{
			//範囲外はNG
			if( pos.y<0 || pos.y>=map.floors.Count ) return false;
			// The chip y is a floor index. It is range-checked before indexing, and the x and z
			// checks are left to the floor.
			return map.floors[pos.y].InGameField( pos );
		}

		/// <summary>
		/// 指定した座標はゲーム盤上なのか。
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public bool InGameField( int x, int y, int z )
		{
			//範囲外はNG
			if( y<0 || y>=map.floors.Count ) return false;
			// Same check as the dmChipPos overload, with y as the floor index and x and z passed
			// on.
			return map.floors[y].InGameField( x, z );
		}

		//現在のステート
		private QuestState state_ = QuestState.Init;
		//次のステート
		private QuestState next_ = QuestState.Loading;
		//ひとつ前のステート
		private QuestState prev_ = QuestState.Loading;

		//現在のステート
		public QuestState state {
			// state_ changes only at the top of Update, so every caller sees the same state for
			// the rest of that frame.
			get { return state_; }
		}

		//ひとつ前のステート
		public QuestState prevState {
			// The state that was current before the last switch. Handlers use it to tell how they
			// were entered, for example Retired from ReadyPause versus from Pause.
			get { return prev_; }
		}

		//デッキの内容
		public dmDeck deck {
			// Set in Start from a Clone() of the chosen player deck, a new empty deck, or the
			// tutorial deck.
			get { return deck_; }
		}

		//クエストの内容
		public dmQuestData spec {
			// Taken from the scene's dmQuestSetting in Start; it stays null when the scene setting
			// is not a quest setting.
			get { return spec_; }
		}

		//デグリーの内容
		public dmQuestData.dmDegreeData degree {
			// The difficulty data: time limits, waves, helpers and success and failure triggers.
			// It also comes from the quest setting in Start.
			get { return degree_; }
		}

		//装飾を含めたマップ情報
		public dmMap map {
			// A fresh dmMap is created in Start; LoadData fills it and DoLoading instantiates it.
			get { return map_; }
		}

		//レディにかける制限時間
		private float readyLimit_ = 30.0f;

		//クエストスタートから何秒経過したか
		public float lap {
			// Total quest time since Start. It grows by deltaTime_ only while not suspended, and
			// it counts time spent in every state.
			get { return lap_; }
		}

		//このステートに入ってから何秒経過したか
		public float stateLap {
			// Time spent in the current state. Re-entering a state resumes from that state's
			// stored total unless ResetStateLap clears it.
			get { return stateLap_; }
		}

		//クエスト開始から何秒経過したか(クエスト始まるまでの時間除く)
		public float questLap {
			// Reads the Run slot of stateLaps_. That slot grows only while the state is Run and
			// unsuspended, and ResetStateLap clears it when Run is entered from anything but
			// Pause.
			get { return stateLaps_[(int)QuestState.Run]; }
		}

		/// <summary>
		/// プレイ中の時間
		/// </summary>
		public float totalPlayLapTime
		{
			// Grows only in DoRun while not suspended, so Ready, Go, dialogs and pauses are
			// excluded.
			get { return totalPlayLapTime_; }
		}

		//操作可能時間
		public float time {
			// Starts at Time.time in Start rather than at 0 and then advances by quest deltaTime.
			// RegistActionDelay schedules against this clock, so delayed actions wait out
			// suspensions.
			get { return time_; }
		}

		//一つ前のフレームからの経過時間
		public float deltaTime {
			// 0 on every frame the quest is suspended, so anything scaled by it freezes.
			get { return deltaTime_; }
		}

		//一時停止しているか
		public bool suspended {
			get { return suspended_; }
		}

		/// <summary>
		/// タイムリープの設定。
		/// </summary>
		public int timeleaper {
			// Set by SetSuspended(int) and cleared to 0 by SetSuspended() and SetResume; this file
			// only stores it.
			get { return timeleaper_; }
		}

		/// <summary>
		/// オブジェクト番号からキャラを得る。
		/// </summary>
		/// <param name="objNo"></param>
		public dmQuestChara charaByObjNo( int objNo )
		{
			//辞書から検索
			dmQuestChara chara;
			// Returns null for numbers never issued or already passed to removeByObjNo.
			if( charadic.TryGetValue( objNo, out chara ) )
			{
				return chara;
			}
			return null;
		}

		/// <summary>
		/// 指定したキャラは削除された。
		/// </summary>
		/// <param name="objNo"></param>
		public void removeByObjNo( int objNo )
		{
			//辞書から削除
			charadic.Remove( objNo );

			//キャラ条件からも削除
			foreach( var pair in charaConds )
			{
				// Only the charaConds table is pruned; the CharaElement and CharaPersonal tables
				// keep their entries for this number. Object numbers are not reissued until
				// ClearObject resets the counter.
				if( pair.Value!=null ) pair.Value.Remove( objNo );
			}
		}

		/// <summary>
		/// 依存バフを消去
		/// </summary>
		public void SetBuffClearOnDependency( int objectNo )
		{
			foreach( var pair in charadic )
			{
				// Passes the object number to the buff set of every live character through
				// SetClearOnDependency.
				pair.Value.buffs.SetClearOnDependency( objectNo );
			}
		}

		public void FloorMoveToUp()
		{
			// Up means floor index minus one, so at index 0 nothing happens.
			if( currFloor<=0 ) return;
			// The move suspends quest time for FloorMoveTime (0.8 seconds of scaled time) while
			// the camera travels.
			StartCoroutine( RunFloorMove( currFloor-1, 0,  false, true, FloorMoveTime) );
		}

		public void FloorMoveToDown()
		{
			// Down means index plus one and stops at the last floor.
			if( currFloor>=(map.floors.Count-1) ) return;
			StartCoroutine( RunFloorMove( currFloor+1, 0,  false, true, FloorMoveTime ) );
		}

		public void FloorMoveForChara( dmQuestChara chara, bool suspend )
		{
			// On the current floor only a horizontal camera pan is needed; on another floor the
			// vertical floor transition runs instead.
			if( currFloor==chara.floor.index ){
				
				StartCoroutine( RunCameraMove( chara.transform.position.x, suspend, FloorMoveTime ) );
			} else {
				StartCoroutine( RunFloorMove( chara.floor.index,  chara.transform.position.x, true, suspend, FloorMoveTime ) );
			}
		}

		public void FloorMove( int floor, float x, bool suspend )
		{
			// Same choice as FloorMoveForChara, but for an explicit floor index and x.
			if( currFloor==floor ){
				StartCoroutine( RunCameraMove( x, suspend, FloorMoveTime ) );
			} else {
				StartCoroutine( RunFloorMove( floor, x,  true, suspend, FloorMoveTime ) );
			}
		}

		/// <summary>
		/// Pans the camera's x along an ease-in-out curve. Because the curve is keyed on Time.time,
		/// the pan keeps moving while quest time is suspended.
		/// </summary>
		private IEnumerator RunCameraMove( float x, bool suspend, float sec )
		{
			Vector3 curpos = gameCamera.transform.position;
			// Targets within 1 world unit snap immediately, and the coroutine ends without ever
			// suspending.
			if( Mathf.Abs( x - curpos.x )<1.0f ){
				curpos.x = x;
				gameCamera.transform.position = curpos;
				yield break;
			}
			float now = Time.time;
			// The curve maps absolute Time.time values, from now to now + sec, onto x positions,
			// so Evaluate takes the current time directly.
			AnimationCurve animcurve = AnimationCurve.EaseInOut( now, curpos.x, now + sec, x );

			if( suspend ){
				// SetSuspended only raises a request; quest time actually stops at the next
				// Update.
				SetSuspended();
			}

			// The loop stops once the time window has passed. The last evaluated frame may fall
			// short of the target, so x is snapped to the exact value afterwards.
			while( Time.time < now+sec)
			{
				var nowx = animcurve.Evaluate( Time.time );
				var pos = gameCamera.transform.position;
				pos.x = nowx;
				gameCamera.transform.position = pos;
				yield return null;
			}
			var posend = gameCamera.transform.position;
			posend.x = x;
			gameCamera.transform.position = posend;

			// Resume only what this coroutine suspended. SetResume stamps the current Time.time,
			// so the pan is not counted as quest time.
			if( suspend ){
				SetResume();
			}
		}

		/// <summary>
		/// Moves the camera vertically while keeping its height above the floor. For example,
		/// camera y 12 over a current floor at world y 2 gives height 10; if the next floor's world
		/// y is -8, the camera ends at y 2.
		/// </summary>
		private IEnumerator RunFloorMove( int to, float x,  bool isMoveX, bool suspend, float sec )
		{
			// Only the floor index of the target chip matters here; x and z stay zero.
			dmChipPos next = dmChipPos.zero;
			next.y = to;

			Vector3 currpos = map.ChipPos2World( new dmChipPos( 0, currFloor, 0 ) );
			Vector3 nextpos = map.ChipPos2World( next );

			float now = Time.time;
			var pos = gameCamera.transform.position;
			var height = pos.y - currpos.y;
			// Linear in time, unlike the eased horizontal pan.
			AnimationCurve animcurve = AnimationCurve.Linear(now, gameCamera.transform.position.y, now+sec, nextpos.y + height );

			if( suspend ){
				SetSuspended();
			}

			while( Time.time < now+sec)
			{
				var y = animcurve.Evaluate( Time.time );
				pos = gameCamera.transform.position;
				pos.y = y;
				gameCamera.transform.position = pos;
				yield return null;
			}
			var posend = gameCamera.transform.position;
			posend.y = nextpos.y + height;
			gameCamera.transform.position = posend;
			// The floor index is committed only after the animation, so floor-based conversions
			// such as ScreenPos2ChipPos use the old floor until then.
			currFloor_ = to;
			if( suspend ){
				SetResume();
			}
		}

		/// <summary>
		/// 味方が一番攻められている座標
		/// </summary>
		public dmChipPos enemyMostInvasion {
			// Rewritten each Run frame by UpdateMostInvasion.
			get;
			private set;
		}

		/// <summary>
		/// 使い魔が一番攻めている座標
		/// </summary>
		public dmChipPos friendMostInvasion {
			// Rewritten each Run frame by UpdateMostInvasion.
			get;
			private set;
		}

		/// <summary>
		/// 指定したキャラは今の最前線かどうかの判定。
		/// </summary>
		/// <param name="chara"></param>
		/// <returns></returns>
		public bool InFrontFloor( dmQuestChara chara )
		{
			// Side 2 is treated as the enemy side, matching CheckTrigger, which assigns side 2 to
			// non-friend characters. Only the floor index is compared with that side's front.
			if( chara.side==2 ){
				var pos = enemyMostInvasion;
				return pos.y==chara.chipPos.y;
			} else {
				var pos = friendMostInvasion;
				return pos.y==chara.chipPos.y;
			}
		}

		/// <summary>
		/// 敵と味方の最前線を更新する。
		/// </summary>
		private void UpdateMostInvasion()
		{
			//初期値は敵が最下層の左端、味方が最上層の右端
			dmChipPos top = map.floors[map.floors.Count-1].spec.size;
			// Start values: the enemy front at the zero position, and the friend front on the last
			// floor index with x equal to that floor's width, one past its last column. Any enemy
			// or friend found on the map replaces these.
			top.y = map.floors.Count-1;
			enemyMostInvasion = dmChipPos.zero;
			friendMostInvasion = top;

			// Enemies keep the largest floor index and, within that floor, the largest x. Daemons
			// and monsters keep the smallest floor index and the smallest x. Other types are
			// ignored.
			foreach( var pair in charadic )
			{
				var chara = pair.Value;
				if( chara.spec.type == dmElementData.ElementType.Enemy )
				{
					//一番上の階の一番右にいる敵
					var pos = chara.chipPos;
					if( pos.y < enemyMostInvasion.y ) continue;
					if( pos.y == enemyMostInvasion.y ){
						if( pos.x > enemyMostInvasion.x ) enemyMostInvasion = pos;
					} else {
						enemyMostInvasion = pos;
					}
				}
				else if( chara.spec.type == dmElementData.ElementType.Daemon || chara.spec.type == dmElementData.ElementType.Monster )
				{
					//一番下の階の一番左にいる味方
					var pos = chara.chipPos;
					if( pos.y > friendMostInvasion.y ) continue;
					if( pos.y == friendMostInvasion.y ){
						if( pos.x < friendMostInvasion.x ) friendMostInvasion = pos;
					} else {
						friendMostInvasion = pos;
					}
				}
			}

			// Uses the int overloads, so no coefficient is applied. Fronts are encoded as
			// floor*100 + x, for example floor 2, x 15 gives 215, which orders correctly only
			// while x stays below 100.
			ChangeMaxTriggerCond( dmTrigger.EnemyDeepestFloor, 0, 0, null, 0, 0, null, enemyMostInvasion.y );
			ChangeMaxTriggerCond( dmTrigger.EnemyFrontLine, 0, 0, null, 0, 0, null, enemyMostInvasion.y*100 + enemyMostInvasion.x );
			// Max for the enemy and Min for the friend keep the furthest front ever reached, not
			// the current one, because those updates never move back.
			ChangeMinTriggerCond( dmTrigger.FriendFrontLine, 0, 0, null, 0, 0, null, friendMostInvasion.y*100 + friendMostInvasion.x );
		}

		/// <summary>
		/// 指定したフロア上で召喚可能な初期位置
		/// </summary>
		/// <param name="floor"></param>
		/// <returns></returns>
		public int MinimamPlacementPosition( int floor )
		{
			// Returns -1 for a floor past the last one; only the upper bound is checked.
			if( floor>=map.floors.Count ) return -1;
			// During Ready, floors above 0 allow placement from column 0. Floor 0 starts at its
			// centre, one column narrower when the gate is on it: width 21 with the gate gives
			// 20/2 = 10.
			if( state==QuestState.Ready || state==QuestState.ReadyPause ){
				//レディ中なら設置フロアの中央
				if( floor>0 ){
					return 0;
				}
				var posg = map.floors[floor].spec.size.x;
				if( map.spec.gate!=null && map.spec.gate.pos.y==floor ) --posg;
				return posg/2;
			} else {
				//敵が来ているフロアなら、もっとも奥に進軍している敵からの一歩奥か、設置フロアの中央。
				//ゲートはその座標より左側。
				if( floor>friendMostInvasion.y ) return 0;
				// A floor below both fronts returns its full width. UpdateSummonOkPlate treats
				// that as nothing placeable and hides the plate.
				if( floor<friendMostInvasion.y && floor<enemyMostInvasion.y ) return map.floors[floor].spec.size.x;

				//奥さんを乗っ取られないように詰める関係座標
				var minx = 0;
				// On the enemy front floor, placement starts one column past the furthest enemy;
				// on floors below the enemy front, nothing is placeable.
				if( floor==enemyMostInvasion.y ) minx = enemyMostInvasion.x+1;
				else if( floor<enemyMostInvasion.y ) minx = map.floors[floor].spec.size.x;
				// The upper bound is the floor width, reduced to the friend front column on that
				// floor, and kept at least 5 columns left of the gate.
				var maxx = map.floors[floor].spec.size.x;
				if( floor==friendMostInvasion.y ){
					maxx = friendMostInvasion.x;
				}
				if( map.spec.gate!=null && map.spec.gate.pos.y==floor ) maxx = Mathf.Min( maxx, map.spec.gate.pos.x-5 );

				//中央
				var posg = map.floors[floor].spec.size.x;
				// The centre is clamped with Max first and Min last, so maxx wins when minx >
				// maxx. Example: width 30 and no gate gives centre 15; an enemy front at x 20
				// raises it to 21; a friend front at x 18 then caps it at 18.
				if( map.spec.gate!=null && map.spec.gate.pos.y==floor ) --posg;
				posg /= 2;
				posg = Mathf.Max( posg, minx );
				return Mathf.Min( posg, maxx );
			}
		}

		/// <summary>
		/// キャラ作成時の計測ターゲット登録
		/// </summary>
		public void SetMeasureTrigger( dmCharacter chara )
		{
			//属性
			SetMeasureTrigger( chara.elem );

			//アクティブスキル
			if( chara.activeSkill!=null ) SetMeasureTrigger( chara.activeSkill.abilities );

			//パッシブスキル
			if( chara.passiveSkills!=null )
			{
				// Each passive skill's ability list is registered in turn, along with the element
				// and active skill above.
				foreach( var skill in chara.passiveSkills ){
					SetMeasureTrigger( skill.abilities );
				}
			}
		}

		/// <summary>
		/// キャラ作成時の計測ターゲット登録
		/// </summary>
		public void SetMeasureTrigger( dmElementData elem )
		{
			//リアルタイム進化
			if( elem.realtimeEvolve!=null && elem.realtimeEvolve.elementNo!=0 )
			{
				// Registers the evolution's own trigger, then recurses into the evolved element,
				// so trigger registration follows the whole evolution chain. elementNo 0 means no
				// evolution.
				SetMeasureTrigger( elem.realtimeEvolve.trigger );

				dmElementData evolveelem = dmElementDataSet.Get().Find(elem.realtimeEvolve.elementNo);
				// An evolved element missing from the data set is skipped rather than recursed
				// into.
				if( evolveelem!=null )
					SetMeasureTrigger(evolveelem);
			}

			//攻撃データ
			if( elem.attackData!=null ) SetMeasureTrigger( elem.attackData.abilities );

			//アクティブスキル
			if( elem.activeSkill!=null ) SetMeasureTrigger( elem.activeSkill.abilities );

			//パッシブスキル
			if( elem.passiveSkills!=null )
			{
				foreach( var skill in elem.passiveSkills ){
					// Each passive skill's abilities are registered the same way as the attack and
					// active skill.
					SetMeasureTrigger( skill.abilities );
				}
			}
		}

		/// <summary>
		/// 計測ターゲット登録
		/// </summary>
		public void SetMeasureTrigger( List<dmAbilityData> abilities )
		{
			// A null ability list registers nothing.
			if( abilities==null ) return;

			foreach( var ability in abilities )
			{
				// Each ability adds its own trigger and the triggers of the buffs it adds.
				SetMeasureTrigger(ability);
			}
		}

		public void SetMeasureTrigger( dmAbilityData ability )
		{
			if( ability!=null )
			{
				//トリガー
				if( ability.trigger!=null ) SetMeasureTrigger(ability.trigger);

				//バフ
				if( ability.addbuffset!=null )
				{
					// Each buff number is resolved in dmBuffDataSet; unknown numbers are skipped.
					foreach( var buffno in ability.addbuffset )
					{
						var buffspec = dmBuffDataSet.Get().Find(buffno);
						if( buffspec!=null )
						{
							// A temporary buff is built only so that it can register its own
							// measure triggers; it is not attached to any character here.
							var buff = dmBuffSet.MakeBuff( this, buffspec, null, 0, 1, 10 );
							if(buff!=null ) buff.SetMeasureTrigger( this );
						}
					}
				}
			}
		}

		/// <summary>
		/// 計測ターゲット登録
		/// </summary>
		public void SetMeasureTrigger( IEnumerable<MeasureTriggerData> measureTriggers )
		{
			foreach( var target in measureTriggers )
			{
				// Each entry goes through the (trigger, genre) overload.
				SetMeasureTrigger( target );
			}
		}

		public void SetMeasureTrigger( MeasureTriggerData measureTrigger )
		{
			// Splits the pair and registers it under its genre.
			SetMeasureTrigger( measureTrigger.trigger, measureTrigger.genre );
		}

		public void SetMeasureTrigger( dmTriggerData trigger )
		{
			// A null trigger is ignored, so callers may pass optional triggers directly.
			if( trigger==null ) return;

			//リストの登録
			foreach( var cond in trigger.conds ){
				if( cond.condId == dmTrigger.SummonOnlyPersonality ){
					// SummonOnlyPersonality is tracked in summonOnlyPersonalityChecker, keyed by
					// cond.option, rather than in the condition tables.
					summonOnlyPersonalityChecker[cond.option] = 1;
				} else {
					SetMeasureTrigger( cond.condId, cond.genre );
				}
			}
		}

		/// <summary>
		/// 計測トリガーを登録する。
		/// </summary>
		public void SetMeasureTrigger( dmTrigger trigger, dmTriggerData.Genre genre )
		{
			//登録されていないものは登録しておく
			switch( genre )
			{
			// Creates an empty slot for the trigger in the table matching its genre and leaves
			// existing slots alone, so repeated registration is harmless. Only the All genre gets
			// a starting value; the other genres get empty inner dictionaries that
			// Change*TriggerCond fills once it has a key.
			case dmTriggerData.Genre.All:
				{
					if( !allConds.ContainsKey( trigger ) ){
						// GetDefaultCondValue reads degree for QuestRemainTime, so degree must be
						// set before this runs. The CondValue constructor also sets inc or dec
						// from the sign of the default.
						allConds.Add( trigger, new CondValue( GetDefaultCondValue( trigger ) ) );
					}
				}
				break;
			case dmTriggerData.Genre.Side:
				{
					if( !sideConds.ContainsKey( trigger ) ){
						sideConds.Add( trigger, new Dictionary<int, CondValue>() );
					}
				}
				break;
			case dmTriggerData.Genre.Element:
				{
					if( !elemConds.ContainsKey( trigger ) ){
						elemConds.Add( trigger, new Dictionary<int, CondValue>() );
					}
				}
				break;
			case dmTriggerData.Genre.Personality:
				{
					if( !personConds.ContainsKey( trigger ) ){
						personConds.Add( trigger, new Dictionary<string, CondValue>() );
					}
				}
				break;
			case dmTriggerData.Genre.Character:
				{
					if( !charaConds.ContainsKey( trigger ) ){
						charaConds.Add( trigger, new Dictionary<int, CondValue>() );
					}
				}
				break;
			case dmTriggerData.Genre.CharaElement:
				{
					if( !charaElemConds.ContainsKey( trigger ) ){
						charaElemConds.Add( trigger, new Dictionary<int, Dictionary<int, CondValue>>() );
					}
				}
				break;
			case dmTriggerData.Genre.CharaPersonal:
				{
					if( !charaPersonConds.ContainsKey( trigger ) ){
						charaPersonConds.Add( trigger, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
				}
				break;
			case dmTriggerData.Genre.ElementPersonal:
				{
					if( !elemPersonConds.ContainsKey( trigger ) ){
						elemPersonConds.Add( trigger, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
				}
				break;
			}
		}

		/// <summary>
		/// 計測トリガーが登録されているかどうか確認する。
		/// </summary>
		/// <param name="trigger"></param>
		/// <returns></returns>
		public bool IsMeasureTrigger( dmTrigger trigger )
		{
			// True when the trigger is registered under any genre; each genre is tried in turn
			// through the two-argument overload.
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.All ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.Side ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.Element ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.Element ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.Personality ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.Character ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.CharaElement ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.CharaPersonal ) ) return true;
			if( IsMeasureTrigger( trigger, dmTriggerData.Genre.ElementPersonal ) ) return true;
			return false;
		}

		/// <summary>
		/// 計測トリガーが登録されているかどうか確認する。
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool IsMeasureTrigger( MeasureTriggerData data )
		{
			// Forwards the stored trigger and genre.
			return IsMeasureTrigger( data.trigger, data.genre );
		}

		/// <summary>
		/// 計測トリガーが登録されているかどうか確認する。
		/// </summary>
		/// <param name="trigger"></param>
		/// <param name="genre"></param>
		/// <returns></returns>
		public bool IsMeasureTrigger( dmTrigger trigger, dmTriggerData.Genre genre )
		{
			// SummonOnlyPersonality counts as measured only for the All genre, and only once at
			// least one personality has been recorded.
			switch( trigger )
			{
			//共通
			case dmTrigger.SummonOnlyPersonality:
				{
					if( genre!=dmTriggerData.Genre.All ) return false;
					return summonOnlyPersonalityChecker.Count>0;
				}
			}

			// Every other trigger is measured when its table for the given genre has a slot for
			// it.
			switch( genre )
			{
			case dmTriggerData.Genre.All:
				{
					return allConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.Side:
				{
					return sideConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.Element:
				{
					return elemConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.Personality:
				{
					return personConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.Character:
				{
					return charaConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.CharaElement:
				{
					return charaElemConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.CharaPersonal:
				{
					return charaPersonConds.ContainsKey( trigger );
				}
			case dmTriggerData.Genre.ElementPersonal:
				{
					return elemPersonConds.ContainsKey( trigger );
				}
			default:
				return false;
			}
		}

		/// <summary>
		/// トリガーの条件値を変更する。（Set混じり）
		/// </summary>
		public void ChangeSetTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personalities, int objNo, int targetElemNo, HashSet<string> targetPersonalities, int value )
		{
			//共通フィルターの追加
			if( !allConds.ContainsKey( cond ) ){
				// Every call updates the All entry. Each filter table is touched only when its key
				// is positive or non-empty, so side 0, element 0 and object 0 mean no filter. Set
				// overwrites the value but keeps the sticky inc and dec flags: new 5 then Set(3)
				// leaves value 3 with both flags true.
				allConds.Add( cond, new CondValue( value ) );
			} else {
				allConds[cond].Set( value );
			}

			//サイドフィルターありの記録があるか
			if( side>0 ){
				// Positive side numbers only; 0 means no side filter.
				if( !sideConds.ContainsKey( cond ) ){
					sideConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !sideConds[cond].ContainsKey( side ) ){
					sideConds[cond].Add( side, new CondValue( value ) );
				} else {
					sideConds[cond][side].Set( value );
				}
			}

			//属性フィルターありの記録があるか
			if( elemNo>0 ){
				// Element number 0 means no element filter.
				if( !elemConds.ContainsKey( cond ) ){
					elemConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !elemConds[cond].ContainsKey( elemNo ) ){
					elemConds[cond].Add( elemNo, new CondValue( value ) );
				} else {
					elemConds[cond][elemNo].Set( value );
				}
			}

			//人格フィルターがあるか
			if( personalities!=null && personalities.Count>0 ){
				// Each personality in the set gets its own entry, with the same value written to
				// all of them.
				if( !personConds.ContainsKey( cond ) ){
					personConds.Add( cond, new Dictionary<string, CondValue>() );
				}
				foreach( var personal in personalities ){
					if( !personConds[cond].ContainsKey( personal ) ){
						personConds[cond].Add( personal, new CondValue( value ) );
					} else {
						personConds[cond][personal].Set( value );
					}
				}
			}

			//キャラ単体フィルターありの記録があるか
			if( objNo>0 ){
				// Per-character entries are keyed by object number; removeByObjNo deletes them
				// when the character goes.
				if( !charaConds.ContainsKey( cond ) ){
					charaConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !charaConds[cond].ContainsKey( objNo ) ){
					charaConds[cond].Add( objNo, new CondValue( value ) );
				} else {
					charaConds[cond][objNo].Set( value );
				}
			}

			//キャラ（属性）フィルターありの記録があるか
			if( objNo>0 && targetElemNo>0 ){
				// Needs both an acting object and a positive target element.
				if( !charaElemConds.ContainsKey( cond ) ){
					charaElemConds.Add( cond, new Dictionary<int, Dictionary<int, CondValue>>() );
				}
				if( !charaElemConds[cond].ContainsKey( objNo ) ){
					charaElemConds[cond].Add( objNo, new Dictionary<int, CondValue>() );
				}
				if( !charaElemConds[cond][objNo].ContainsKey( targetElemNo ) ){
					charaElemConds[cond][objNo].Add( targetElemNo, new CondValue( value ) );
				} else {
					charaElemConds[cond][objNo][targetElemNo].Set( value );
				}
			}

			//キャラ（人格）フィルターありの記録があるか
			if( objNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				// The outer dictionaries are created on the first loop pass only; ContainsKey
				// keeps later passes from re-adding them.
				foreach( var personal in targetPersonalities )
				{
					if( !charaPersonConds.ContainsKey( cond ) ){
						charaPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !charaPersonConds[cond].ContainsKey( objNo ) ){
						charaPersonConds[cond].Add( objNo, new Dictionary<string, CondValue>() );
					}
					if( !charaPersonConds[cond][objNo].ContainsKey( personal ) ){
						charaPersonConds[cond][objNo].Add( personal, new CondValue( value ) );
					} else {
						charaPersonConds[cond][objNo][personal].Set( value );
					}
				}
			}

			//属性（人格）フィルターありの記録があるか
			if( elemNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				// Keyed by element number first and target personality second.
				foreach( var personal in targetPersonalities )
				{
					if( !elemPersonConds.ContainsKey( cond ) ){
						elemPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !elemPersonConds[cond].ContainsKey( elemNo ) ){
						elemPersonConds[cond].Add( elemNo, new Dictionary<string, CondValue>() );
					}
					if( !elemPersonConds[cond][elemNo].ContainsKey( personal ) ){
						elemPersonConds[cond][elemNo].Add( personal, new CondValue( value ) );
					} else {
						elemPersonConds[cond][elemNo][personal].Set( value );
					}
				}
			}
		}

		/// <summary>
		/// トリガーの条件値を変更する。（Add混じり）
		/// </summary>
		public void ChangeAddTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personal, int objNo, int targetElemNo, HashSet<string> targetPersonalities, int value )
		{
			//共通フィルターの追加
			if( !allConds.ContainsKey( cond ) ){
				// Accumulates. A first sighting stores the value as is, which is the same as
				// adding to 0: UseMana 30 then 20 stores 50.
				allConds.Add( cond, new CondValue( value ) );
			} else {
				allConds[cond].Add( value );
			}

			//サイドフィルターありの記録があるか
			if( side>0 ){
				if( !sideConds.ContainsKey( cond ) ){
					sideConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !sideConds[cond].ContainsKey( side ) ){
					sideConds[cond].Add( side, new CondValue( value ) );
				} else {
					// Adds to the existing side entry, with inc or dec set from the sign of the
					// increment.
					sideConds[cond][side].Add( value );
				}
			}

			//属性フィルターありの記録があるか
			if( elemNo>0 ){
				if( !elemConds.ContainsKey( cond ) ){
					elemConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !elemConds[cond].ContainsKey( elemNo ) ){
					elemConds[cond].Add( elemNo, new CondValue( value ) );
				} else {
					elemConds[cond][elemNo].Add( value );
				}

				if( cond == dmTrigger.KillTime ){
					// Compiled out without OUTPUT_DEBUGLOG; it reports the running KillTime total
					// for the element.
					DebugLog( "KillCond elem:" + elemNo + ", value:" + elemConds[cond][elemNo].value );
				}
			}

			//人格フィルターありの記録があるか
			if( personal!=null && personal.Count>0 ){
				if( !personConds.ContainsKey( cond ) ){
					personConds.Add( cond, new Dictionary<string, CondValue>() );
				}
				foreach( var per in personal ){
					if( !personConds[cond].ContainsKey( per ) ){
						personConds[cond].Add( per, new CondValue( value ) );
					} else {
						// Each personality accumulates independently.
						personConds[cond][per].Add( value );
					}
				}
			}

			//キャラ単体フィルターありの記録があるか
			if( objNo>0 ){
				if( !charaConds.ContainsKey( cond ) ){
					charaConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !charaConds[cond].ContainsKey( objNo ) ){
					charaConds[cond].Add( objNo, new CondValue( value ) );
				} else {
					// Per-character running totals.
					charaConds[cond][objNo].Add( value );
				}
			}
			
			//キャラ（属性）フィルターありの記録があるか
			if( objNo>0 && targetElemNo>0 ){
				if( !charaElemConds.ContainsKey( cond ) ){
					charaElemConds.Add( cond, new Dictionary<int, Dictionary<int, CondValue>>() );
				}
				if( !charaElemConds[cond].ContainsKey( objNo ) ){
					charaElemConds[cond].Add( objNo, new Dictionary<int, CondValue>() );
				}
				if( !charaElemConds[cond][objNo].ContainsKey( targetElemNo ) ){
					charaElemConds[cond][objNo].Add( targetElemNo, new CondValue( value ) );
				} else {
					// Totals per acting object and per target element.
					charaElemConds[cond][objNo][targetElemNo].Add( value );
				}
			}

			//キャラ（人格）フィルターありの記録があるか
			if( objNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !charaPersonConds.ContainsKey( cond ) ){
						charaPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !charaPersonConds[cond].ContainsKey( objNo ) ){
						charaPersonConds[cond].Add( objNo, new Dictionary<string, CondValue>() );
					}
					if( !charaPersonConds[cond][objNo].ContainsKey( personal2 ) ){
						charaPersonConds[cond][objNo].Add( personal2, new CondValue( value ) );
					} else {
						// Totals per acting object and per target personality.
						charaPersonConds[cond][objNo][personal2].Add( value );
					}
				}
			}

			//属性（人格）フィルターありの記録があるか
			if( elemNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !elemPersonConds.ContainsKey( cond ) ){
						elemPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !elemPersonConds[cond].ContainsKey( elemNo ) ){
						elemPersonConds[cond].Add( elemNo, new Dictionary<string, CondValue>() );
					}
					if( !elemPersonConds[cond][elemNo].ContainsKey( personal2 ) ){
						elemPersonConds[cond][elemNo].Add( personal2, new CondValue( value ) );
					} else {
						// Totals per element and per target personality.
						elemPersonConds[cond][elemNo][personal2].Add( value );
					}
				}
			}
		}

		/// <summary>
		/// トリガー条件値が変更されているのなら、対象の最大値を得る。
		/// </summary>
		public void ChangeMaxTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personal, int objNo, int targetElemNo, HashSet<string> targetPersonalities, float value )
		{
			// Scales by the trigger's coefficient and floors the result. The added 0.001 keeps a
			// product that should be 3 but comes out as 2.9999 from flooring to 2.
			ChangeMaxTriggerCond( cond, side, elemNo, personal, objNo, targetElemNo, targetPersonalities, Mathf.FloorToInt( value * dmTriggerHelper.GetCondCoef( cond ) + 0.001f ) );
		}

		/// <summary>
		/// トリガー条件値が変更されているのなら、対象の最大値を得る。
		/// </summary>
		public void ChangeMaxTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personal, int objNo, int targetElemNo, HashSet<string> targetPersonalities, int value )
		{
			//共通フィルターの追加
			if( !allConds.ContainsKey( cond ) ){
				// The first value seeds the entry, and later calls only raise it. inc and dec
				// follow the sign of the incoming value, not whether the stored value moved.
				allConds.Add( cond, new CondValue( value ) );
			} else {
				allConds[cond].Max( value );
			}

			//サイドフィルターありの記録があるか
			if( side>0 ){
				if( !sideConds.ContainsKey( cond ) ){
					sideConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !sideConds[cond].ContainsKey( side ) ){
					sideConds[cond].Add( side, new CondValue( value ) );
				} else {
					// Per-side maximum.
					sideConds[cond][side].Max( value );
				}
			}

			//属性フィルターありの記録があるか
			if( elemNo>0 ){
				if( !elemConds.ContainsKey( cond ) ){
					elemConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !elemConds[cond].ContainsKey( elemNo ) ){
					elemConds[cond].Add( elemNo, new CondValue( value ) );
				} else {
					// Per-element maximum.
					elemConds[cond][elemNo].Max( value );
				}
			}

			//人格フィルターありの記録があるか
			if( personal!=null && personal.Count>0 ){
				if( !personConds.ContainsKey( cond ) ){
					personConds.Add( cond, new Dictionary<string, CondValue>() );
				}
				foreach( var per in personal ){
					if( !personConds[cond].ContainsKey( per ) ){
						personConds[cond].Add( per, new CondValue( value ) );
					} else {
						// Each personality keeps its own maximum.
						personConds[cond][per].Max( value );
					}
				}
			}

			//キャラ単体フィルターありの記録があるか
			if( objNo>0 ){
				if( !charaConds.ContainsKey( cond ) ){
					charaConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !charaConds[cond].ContainsKey( objNo ) ){
					charaConds[cond].Add( objNo, new CondValue( value ) );
				} else {
					// Per-character maximum.
					charaConds[cond][objNo].Max( value );
				}
			}

			//キャラ（属性）フィルターありの記録があるか
			if( objNo>0 && targetElemNo>0 ){
				if( !charaElemConds.ContainsKey( cond ) ){
					charaElemConds.Add( cond, new Dictionary<int, Dictionary<int, CondValue>>() );
				}
				if( !charaElemConds[cond].ContainsKey( objNo ) ){
					charaElemConds[cond].Add( objNo, new Dictionary<int, CondValue>() );
				}
				if( !charaElemConds[cond][objNo].ContainsKey( targetElemNo ) ){
					charaElemConds[cond][objNo].Add( targetElemNo, new CondValue( value ) );
				} else {
					// Maximum per acting object and per target element.
					charaElemConds[cond][objNo][targetElemNo].Max( value );
				}
			}

			//キャラ（人格）フィルターありの記録があるか
			if( objNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !charaPersonConds.ContainsKey( cond ) ){
						charaPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !charaPersonConds[cond].ContainsKey( objNo ) ){
						charaPersonConds[cond].Add( objNo, new Dictionary<string, CondValue>() );
					}
					if( !charaPersonConds[cond][objNo].ContainsKey( personal2 ) ){
						charaPersonConds[cond][objNo].Add( personal2, new CondValue( value ) );
					} else {
						// Maximum per acting object and per target personality.
						charaPersonConds[cond][objNo][personal2].Max( value );
					}
				}
			}

			//属性（人格）フィルターありの記録があるか
			if( elemNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !elemPersonConds.ContainsKey( cond ) ){
						elemPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !elemPersonConds[cond].ContainsKey( elemNo ) ){
						elemPersonConds[cond].Add( elemNo, new Dictionary<string, CondValue>() );
					}
					if( !elemPersonConds[cond][elemNo].ContainsKey( personal2 ) ){
						elemPersonConds[cond][elemNo].Add( personal2, new CondValue( value ) );
					} else {
						// Maximum per element and per target personality.
						elemPersonConds[cond][elemNo][personal2].Max( value );
					}
				}
			}
		}

		/// <summary>
		/// トリガー条件値が変更されているのなら、対象の最小値を得る。
		/// </summary>
		public void ChangeMinTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personal, int objNo, int targetElemNo, HashSet<string> targetPersonalities, float value )
		{
			// Same coefficient scaling and 0.001 margin as the float ChangeMaxTriggerCond.
			ChangeMinTriggerCond( cond, side, elemNo, personal, objNo, targetElemNo, targetPersonalities, Mathf.FloorToInt( value * dmTriggerHelper.GetCondCoef( cond ) + 0.001f ) );
		}

		/// <summary>
		/// トリガー条件値が変更されているのなら、対象の最小値を得る。
		/// </summary>
		public void ChangeMinTriggerCond( dmTrigger cond, int side, int elemNo, HashSet<string> personal, int objNo, int targetElemNo, HashSet<string> targetPersonalities, int value )
		{
			//共通フィルターの追加
			if( !allConds.ContainsKey( cond ) ){
				allConds.Add( cond, new CondValue( value ) );
			} else {
				// Keeps the smallest value seen; inc and dec again follow the sign of the incoming
				// value.
				allConds[cond].Min( value );
			}

			//サイドフィルターありの記録があるか
			if( side>0 ){
				if( !sideConds.ContainsKey( cond ) ){
					sideConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !sideConds[cond].ContainsKey( side ) ){
					sideConds[cond].Add( side, new CondValue( value ) );
				} else {
					// Per-side minimum.
					sideConds[cond][side].Min( value );
				}
			}

			//属性フィルターありの記録があるか
			if( elemNo>0 ){
				if( !elemConds.ContainsKey( cond ) ){
					elemConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !elemConds[cond].ContainsKey( elemNo ) ){
					elemConds[cond].Add( elemNo, new CondValue( value ) );
				} else {
					// Per-element minimum.
					elemConds[cond][elemNo].Min( value );
				}
			}

			//人格フィルターありの記録があるか
			if( personal!=null && personal.Count>0 ){
				if( !personConds.ContainsKey( cond ) ){
					personConds.Add( cond, new Dictionary<string, CondValue>() );
				}
				foreach( var per in personal ){
					if( !personConds[cond].ContainsKey( per ) ){
						personConds[cond].Add( per, new CondValue( value ) );
					} else {
						// Each personality keeps its own minimum.
						personConds[cond][per].Min( value );
					}
				}
			}

			//キャラ単体フィルターありの記録があるか
			if( objNo>0 ){
				if( !charaConds.ContainsKey( cond ) ){
					charaConds.Add( cond, new Dictionary<int, CondValue>() );
				}
				if( !charaConds[cond].ContainsKey( objNo ) ){
					charaConds[cond].Add( objNo, new CondValue( value ) );
				} else {
					// Per-character minimum.
					charaConds[cond][objNo].Min( value );
				}
			}

			//キャラ（属性）フィルターありの記録があるか
			if( objNo>0 && targetElemNo>0 ){
				if( !charaElemConds.ContainsKey( cond ) ){
					charaElemConds.Add( cond, new Dictionary<int, Dictionary<int, CondValue>>() );
				}
				if( !charaElemConds[cond].ContainsKey( objNo ) ){
					charaElemConds[cond].Add( objNo, new Dictionary<int, CondValue>() );
				}
				if( !charaElemConds[cond][objNo].ContainsKey( targetElemNo ) ){
					charaElemConds[cond][objNo].Add( targetElemNo, new CondValue( value ) );
				} else {
					// Minimum per acting object and per target element.
					charaElemConds[cond][objNo][targetElemNo].Min( value );
				}
			}

			//キャラ（人格）フィルターありの記録があるか
			if( objNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !charaPersonConds.ContainsKey( cond ) ){
						charaPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !charaPersonConds[cond].ContainsKey( objNo ) ){
						charaPersonConds[cond].Add( objNo, new Dictionary<string, CondValue>() );
					}
					if( !charaPersonConds[cond][objNo].ContainsKey( personal2 ) ){
						charaPersonConds[cond][objNo].Add( personal2, new CondValue( value ) );
					} else {
						// Minimum per acting object and per target personality.
						charaPersonConds[cond][objNo][personal2].Min( value );
					}
				}
			}

			//属性（人格）フィルターありの記録があるか
			if( elemNo>0 && targetPersonalities!=null && targetPersonalities.Count>0  ){
				foreach( var personal2 in targetPersonalities )
				{
					if( !elemPersonConds.ContainsKey( cond ) ){
						elemPersonConds.Add( cond, new Dictionary<int, Dictionary<string, CondValue>>() );
					}
					if( !elemPersonConds[cond].ContainsKey( elemNo ) ){
						elemPersonConds[cond].Add( elemNo, new Dictionary<string, CondValue>() );
					}
					if( !elemPersonConds[cond][elemNo].ContainsKey( personal2 ) ){
						elemPersonConds[cond][elemNo].Add( personal2, new CondValue( value ) );
					} else {
						// Minimum per element and per target personality.
						elemPersonConds[cond][elemNo][personal2].Min( value );
					}
				}
			}
		}

		/// <summary>
		/// サイドフィルターありのトリガー値を取得する。
		/// </summary>
		public Dictionary<int, CondValue> GetSideCondList( dmTrigger condid )
		{
			Dictionary<int, CondValue> list = null;
			// A missing trigger yields a new empty dictionary that is not stored, so writes to it
			// are lost; an existing one is the live table.
			if( !sideConds.TryGetValue( condid, out list ) ){
				list = new Dictionary<int, CondValue>();
			}
			return list;
		}

		/// <summary>
		/// 属性フィルターありのトリガー値を取得する。
		/// </summary>
		public Dictionary<int, CondValue> GetElementCondList( dmTrigger condid )
		{
			Dictionary<int, CondValue> list = null;
			// Same rule as GetSideCondList: empty and unstored when missing, live otherwise.
			if( !elemConds.TryGetValue( condid, out list ) ){
				list = new Dictionary<int, CondValue>();
			}
			return list;
		}

		/// <summary>
		/// 人格フィルターありのトリガー値を取得する。
		/// </summary>
		public Dictionary<string, CondValue> GetPersonalityCondList( dmTrigger condid )
		{
			Dictionary<string, CondValue> list = null;
			// Same rule for the personality table.
			if( !personConds.TryGetValue( condid, out list ) ){
				list = new Dictionary<string, CondValue>();
			}
			return list;
		}

		/// <summary>
		/// 個人フィルターありのトリガー値を取得する。
		/// </summary>
		public Dictionary<int, CondValue> GetCharacterCondList( dmTrigger condid )
		{
			Dictionary<int, CondValue> list = null;
			// Same rule for the per-character table.
			if( !charaConds.TryGetValue( condid, out list ) ){
				list = new Dictionary<int, CondValue>();
			}
			return list;
		}

		/// <summary>
		/// 指定したトリガーの値が無い時の評価値
		/// </summary>
		public int GetDefaultCondValue( dmTrigger condid )
		{
			// Used whenever a condition has no stored value. QuestRemainTime defaults to the
			// degree's full time limit, so the remaining time reads as full before DoRunChangeCond
			// first writes it.
			switch( condid )
			{
			case dmTrigger.QuestRemainTime:
				//残り時間はクエストデータからクリア条件を取得
				return degree.timeLimit;
			default:
				return dmTriggerHelper.GetCondDefault( condid );
			}
		}

		/// <summary>
		/// 指定した条件から対応する条件値を取得する。
		/// </summary>
		/// <param name="condid"></param>
		/// <param name="side"></param>
		/// <param name="elemNo"></param>
		/// <param name="personal"></param>
		/// <returns></returns>
		public CondValue GetCondValue( dmTrigger condid, dmTriggerData.Genre genre, int side = 0, int elemNo = 0, int objNo = 0, string personal = null, int targetElemNo = 0, string targetPersonal = null )
		{
			// A few triggers are computed live from counters or characters. The rest are looked up
			// in the table for the genre. A null result means not recorded, and
			// CondValue.GetIntValue turns that into GetDefaultCondValue.
			switch( condid )
			{
			case dmTrigger.SummonNoPersonality:
				//使用した性格条件がない場合合格
				{
					// Reads the personality's TotalSummonCount and returns 1 when that count is
					// missing or 0, and 0 once the personality has been summoned.
					var count = GetCondValue( dmTrigger.TotalSummonCount, dmTriggerData.Genre.Personality, 0, 0, 0, personal, 0, null );
					return new CondValue( (count != null && count.value != 0) ? 0 : 1 );
				}
			// Reads summonOnlyPersonalityChecker by personality. The key must have been registered
			// first, because the dictionary indexer throws for a key it does not hold.
			case dmTrigger.SummonOnlyPersonality:
				{
					//招喚キャラしかいないかどうか
					return new CondValue( summonOnlyPersonalityChecker[personal] );
				}
			case dmTrigger.FriendFrontLine:
				//これ以上進撃なし-->前線以下に守ればよい。初期値は右端。
				{
					dmQuest.CondValue cv = null;
					// Before the first UpdateMostInvasion the value falls back to the last floor's
					// last column: with 3 floors of width 20 that is 2*100 + 19 = 219.
					if( allConds.TryGetValue( dmTrigger.FriendFrontLine, out cv ) ){
						return cv;
					}
					int floor = map.floors.Count-1;
					return new CondValue( floor*100 + (map.floors[floor].spec.size.x-1) );
				}
			case dmTrigger.KillTime:
				{
					//指定属性での経過時間
					dmQuest.CondValue cv = null;
					// A known trigger with an unrecorded element reads as int.MaxValue. If
					// KillTime has no element table at all the result is null, and the default
					// applies.
					if( elemConds.ContainsKey( condid ) ){
						if( !elemConds[condid].TryGetValue( elemNo, out cv )){
							cv = new CondValue( int.MaxValue );
						}
					}
					return cv;
				}
			case dmTrigger.NoUseMasterSkill:
				//マスタースキル未使用時間
				return new CondValue( Mathf.FloorToInt( noUseMasterSkillTime ) );
			case dmTrigger.NoSummonCircleTime:
				//サークル未召喚時間
				return new CondValue( Mathf.FloorToInt( noSummonCircleTime ) );
			case dmTrigger.NoSummonDaemonTime:
				//召喚器未召喚時間
				return new CondValue( Mathf.FloorToInt( noSummonDaemonTime ) );
			case dmTrigger.NoSummonGimmickTime:
				//ギミック未召喚時間
				return new CondValue( Mathf.FloorToInt( noSummonGimmickTime ) );
			case dmTrigger.CurrApproachEnemy:
				//指定キャラだけ取得
				{
					// Answers only for the Character genre and only for a live character; anything
					// else returns null.
					if( genre != dmTriggerData.Genre.Character ) return null;
					dmQuestChara chara = charaByObjNo( objNo );
					if( chara == null ) return null;
					return new CondValue( chara.approachEnemy );
				}
			case dmTrigger.CurrDebuffCount:
				//指定キャラだけ取得
				{
					if( genre != dmTriggerData.Genre.Character ) return null;
					dmQuestChara chara = charaByObjNo( objNo );
					if( chara == null ) return null;
					// Read live from the character's buff set, not from the tables.
					return new CondValue( chara.buffs.CurrDebuffCount );
				}
			case dmTrigger.TotalDebuffCount:
				//指定キャラなら個別に取得
				if( genre == dmTriggerData.Genre.Character )
				{
					dmQuestChara chara = charaByObjNo( objNo );
					if( chara == null ) return null;
					return new CondValue( chara.buffs.TotalDebuffCount );
				}
				break;
			case dmTrigger.SummonTime:
				//キャラ召喚経過時間は誰か一人で始まればスタート
				if( genre == dmTriggerData.Genre.Character )
				{
					return GetCondValue( dmTrigger.LifeTime, genre, side, elemNo, objNo, personal, targetElemNo, targetPersonal );
				}
				if( genre == dmTriggerData.Genre.Side )
				{
					// summonSide_ holds the lap when a side first had something created, with 0
					// treated as not yet. The result is the seconds since then, truncated. Sides 3
					// and above return null.
					if( side<summonSide_.Length && summonSide_[side]>0 )
					{
						return new CondValue( Mathf.FloorToInt( lap-summonSide_[side] ) );
					}
					return null;
				}
				// Element and personality SummonTime fall through to the tables, which
				// DoRunChangeCond rewrites every Ready and Run frame.
				break;
			}

			CondValue value = null;
			switch( genre )
			{
			case dmTriggerData.Genre.All:
				// The All genre reads one shared entry per trigger.
				if( allConds.ContainsKey( condid ) ) value = allConds[condid];
				break;
			case dmTriggerData.Genre.Side:
				if( sideConds.ContainsKey( condid ) && sideConds[condid].ContainsKey( side ) ) value = sideConds[condid][side];
				break;
			case dmTriggerData.Genre.Element:
				if( elemConds.ContainsKey( condid ) && elemConds[condid].ContainsKey( elemNo ) ) value = elemConds[condid][elemNo];
				break;
			case dmTriggerData.Genre.Personality:
				// The Personality genre keys on the personal argument.
				if( personConds.ContainsKey( condid ) && personConds[condid].ContainsKey( personal ) ) value = personConds[condid][personal];
				break;
			case dmTriggerData.Genre.Character:
				if( charaConds.ContainsKey( condid ) && charaConds[condid].ContainsKey( objNo ) ) value = charaConds[condid][objNo];
				break;
			case dmTriggerData.Genre.CharaElement:
				// Needs both the acting object and the target element present.
				if( charaElemConds.ContainsKey( condid ) && charaElemConds[condid].ContainsKey( objNo ) && charaElemConds[condid][objNo].ContainsKey( targetElemNo ) ) value = charaElemConds[condid][objNo][targetElemNo];
				break;
			case dmTriggerData.Genre.CharaPersonal:
				// Needs both the acting object and the target personality present.
				if( charaPersonConds.ContainsKey( condid ) && charaPersonConds[condid].ContainsKey( objNo ) && charaPersonConds[condid][objNo].ContainsKey( targetPersonal ) ) value = charaPersonConds[condid][objNo][targetPersonal];
				break;
			case dmTriggerData.Genre.ElementPersonal:
				if( elemPersonConds.ContainsKey( condid ) && elemPersonConds[condid].ContainsKey( elemNo ) && elemPersonConds[condid][elemNo].ContainsKey( targetPersonal ) ) value = elemPersonConds[condid][elemNo][targetPersonal];
				break;
			}
			// Null here means nothing was recorded for that key.
			return value;
		}

		/// <summary>
		/// トリガーを評価する。
		/// </summary>
		public bool CheckTrigger( dmQuestChara chara, dmTriggerData trigger )
		{
			// A null trigger never passes.
			if( trigger==null ) return false;

			// And starts from true and can only drop to false; Or starts from false and can only
			// rise to true.
			bool all = (trigger.op == dmTriggerData.Op.And);
			// With no conditions the result is true only when op is Or.
			if( trigger.conds.Count==0 ){
				//条件がひとつもない場合。And/Or条件が明示されている方を無条件とみなす。And優先。
				// 召喚するものが全部敵出現トリガーとか。
				return trigger.op == dmTriggerData.Op.Or;
			}
			// For each condition, the object number is 0 without a character. The element is
			// cond.optnum when positive, else the character's baseElementNo. The side is
			// cond.optnum when positive, else 1 with no character, 2 for a non-friend and 1 for a
			// friend. optnum also serves as the target element, and option serves as both
			// personality arguments.
			foreach( var cond in trigger.conds ){

				bool check = false;

				//指定キャラ
				int objNo = (chara==null ? 0 : chara.objectNo);
				//キャラ判定指定時の属性はキャラの属性
				int eno = (cond.optnum<=0 && chara!=null) ? chara.baseElementNo : cond.optnum;
				//サイド
				int side = cond.optnum<=0 ? (chara==null) ? 1 : (!chara.spec.isFriend) ? 2 : 1 : cond.optnum;

				//キャラ個別の指定
				CondValue condval = GetCondValue( cond.condId, cond.genre, side, eno, objNo, cond.option, cond.optnum, cond.option );
				// Missing values become the trigger's default before comparison.
				int value = CondValue.GetIntValue( this, cond.condId, condval );
				// Less is <, LessThan is <=, Greater is >, GreaterThan is >=. With threshold 10
				// and value 10, Less fails and LessThan passes. Increase and Decrease ignore the
				// threshold and read the sticky flags, so a missing value fails them.
				switch( cond.limit )
				{
				case dmTriggerData.Limit.Less:
					check = (value<cond.threshold);
					break;
				case dmTriggerData.Limit.LessThan:
					check = (value<=cond.threshold);
					break;
				case dmTriggerData.Limit.Greater:
					check = (value>cond.threshold);
					break;
				case dmTriggerData.Limit.GreaterThan:
					check = (value>=cond.threshold);
					break;
				case dmTriggerData.Limit.Equal:
					check = (value==cond.threshold);
					break;
				case dmTriggerData.Limit.Increase:
					check = (condval!=null && condval.inc);
					break;
				case dmTriggerData.Limit.Decrease:
					check = (condval!=null && condval.dec);
					break;
				}

				// Every condition is evaluated; there is no early exit for And or Or.
				if( trigger.op == dmTriggerData.Op.And )
				{
					all = all && check;
				} else {
					if( check ) all = true;
				}
			}
			return all;
		}

		/// <summary>
		/// 達成度付きでトリガーを評価する。
		/// </summary>
		public bool CheckTriggerAchievement( dmQuestChara chara, dmTriggerData trigger, ref float achievement )
		{
			// A null trigger reports 0 progress and false.
			if( trigger==null )
			{
				achievement = 0.0f;
				return false;
			}

			// With no conditions, progress is 1 for Or and 0 for And, and the method returns
			// false. false therefore means nothing to measure, not a failed check.
			if( trigger.conds.Count==0 ){
				//条件がひとつもない場合。And/Or条件が明示されている方を無条件とみなす。And優先。
				// 召喚するものが全部敵出現トリガーとか。
				achievement = (trigger.op==dmTriggerData.Op.Or) ? 1 : 0;
				return false;
			}

			// And starts at 1 and keeps the lowest condition progress; Or starts at 0 and keeps
			// the highest.
			achievement = (trigger.op==dmTriggerData.Op.Or) ? 0 : 1;
			foreach( var cond in trigger.conds ){

				float check = 0.0f;

				//指定キャラ
				int objNo = (chara==null ? 0 : chara.objectNo);
				//キャラ判定指定時の属性はキャラの属性
				int eno = (cond.optnum<=0 && chara!=null) ? chara.baseElementNo : cond.optnum;
				//サイド
				int side = cond.optnum<=0 ? (chara==null) ? 1 : (!chara.spec.isFriend) ? 2 : 1 : cond.optnum;

				//キャラ個別の指定
				CondValue condval = GetCondValue( cond.condId, cond.genre, side, eno, objNo, cond.option, cond.optnum, cond.option );
				// Same value resolution as CheckTrigger, kept as a float for the ratios below.
				float value = CondValue.GetIntValue( this, cond.condId, condval );
				switch( cond.limit )
				{
				case dmTriggerData.Limit.Less:
					// Less gives (t-1-v)/(t+1): threshold 10 and value 4 gives 5/11, about 0.45.
					// LessThan gives (t-v)/t, Greater gives v/(t+1), and GreaterThan gives v/t, so
					// threshold 20 and value 5 gives 0.25.
					check = (cond.threshold-1-value)/(cond.threshold+1f);
					break;
				case dmTriggerData.Limit.LessThan:
					check = (cond.threshold-value)/cond.threshold;
					break;
				case dmTriggerData.Limit.Greater:
					check = (1.0f*value)/(cond.threshold+1f);
					break;
				case dmTriggerData.Limit.GreaterThan:
					check = (1.0f*value)/cond.threshold;
					break;
				case dmTriggerData.Limit.Equal:
					// Equal, Increase and Decrease are all-or-nothing: 1 or 0.
					check = (value==cond.threshold) ? 1 : 0;
					break;
				case dmTriggerData.Limit.Increase:
					check = (condval!=null && condval.inc) ? 1 : 0;
					break;
				case dmTriggerData.Limit.Decrease:
					check = (condval!=null && condval.dec) ? 1 : 0;
					break;
				}
				// Each condition's progress is clamped to 0..1 before it is combined.
				if( check<0.0f ) check = 0.0f;
				if( check>1.0f ) check = 1.0f;

				if( trigger.op==dmTriggerData.Op.And ){
					if( check<achievement ) achievement = check;
				} else {
					if( check>achievement ) achievement = check;
				}
			}

			// true means progress was computed; whether the trigger passes is a separate question
			// for CheckTrigger.
			return true;
		}

		/// <summary>
		/// マスタースキル使用記録。
		/// </summary>
		public void SetUseMasterSkill()
		{
			// Once set, DoRunChangeCond stops adding to noUseMasterSkillTime.
			useMasterSkill = true;
		}

		public IEnumerable<int> summonElementListWithoutFriends {
			// Returns the set itself. Friend summons and circles summoned as friends are never
			// added to it.
			get { return summonElemSet; }
		}

		public bool summonFriendCharacter {
			get { return summonFriendCharacter_; }
		}

		/// <summary>
		/// 召喚したキャラを記録する。
		/// </summary>
		public void SetSummonChara( dmElementData elem, bool isFriend )
		{
			// Once any friend character is summoned, the flag stays set.
			if( isFriend ) summonFriendCharacter_ = true;

			switch( elem.type )
			{
			//サークル
			case dmElementData.ElementType.Circle:
				// A non-friend circle records its creature's base element, not the circle's own. A
				// friend circle still marks summonCircle.
				if( elem.circle!=null && !isFriend )
				{
					dmElementData monstem = dmElementDataSet.Get().Find( elem.circle.creatureNo );
					summonElemSet.Add( monstem.baseElementNo );
				}
				summonCircle = true;
				break;

			//デーモン
			case dmElementData.ElementType.Daemon:
				// Friend daemons are left out of the set but still stop the no-daemon timer.
				if( !isFriend ) summonElemSet.Add( elem.baseElementNo );
				summonDaemon = true;
				break;

			//ギミック 
			case dmElementData.ElementType.Gimmick:
				// Friend gimmicks are left out of the set but still stop the no-gimmick timer.
				if( !isFriend ) summonElemSet.Add( elem.baseElementNo );
				summonGimmick = true;
				break;
			}
		}

		/// <summary>
		/// 非同期ロードマネージャ
		/// </summary>
		public dmBundleManager.AsyncLoadManager asyncLoadManager { get; private set; }

		//アクションデリゲート
		public delegate void Action();

		/// <summary>
		/// アクションをリストに登録。
		/// </summary>
		/// <param name="action">処理</param>
		public void RegistAction( Action action )
		{
			// The action runs in this frame's ExecAction if it is registered before that point in
			// Update. If it is registered while ExecAction is running, it runs on the next frame.
			actionList.Add( action );
		}

		/// <summary>
		/// Holds an action with the absolute quest time at which it becomes due.
		/// </summary>
		private class DelayActionItem
		{
			public Action action;
			public float time;

			public DelayActionItem( Action action, float time )
			{
				this.action = action;
				this.time = time;
			}
		}

		/// <summary>
		/// Qest内時間でのアクションをリストに登録。
		/// </summary>
		/// <param name="delay">登録してから実行される時間までの遅延時間</param>
		/// <param name="action">処理</param>
		public void RegistActionDelay( Action action, float delay )
		{
			// The due time is on the quest clock (time), which stops while suspended, so pausing
			// delays these actions.
			delayActionList.Add( new DelayActionItem( action, time + delay ) );
		}

		/// <summary>
		/// 遅延アクションの判定ループ。
		/// </summary>
		private void ExecWaitAction()
		{
			// Walks backwards so RemoveAt does not skip entries. Items due in the same frame
			// therefore run in reverse order of registration, and items added during the pass wait
			// for the next frame.
			for( int i = delayActionList.Count-1; i>=0; --i ){
				if( delayActionList[i].time>time ) continue;

				//実行
				delayActionList[i].action();
				delayActionList.RemoveAt( i );
			}
		}

		/// <summary>
		/// アクションリストの実行。
		/// 加算分は次回実行になる。
		/// </summary>
		private void ExecAction()
		{
			//コピー
			var framelist = actionList;
			//新規
			actionList = new List<Action>();
			// The list is swapped out before running, so actions that register more actions add to
			// the fresh list instead of changing the one being enumerated.
			foreach( var action in framelist )
			{
				action();
			}
		}

		//アクションリスト
		private List<Action> actionList = new List<Action>();
		//遅延アクションリスト
		private List<DelayActionItem> delayActionList = new List<DelayActionItem>();

		/// <summary>
		/// アビリティを起動させる。
		/// </summary>
		/// <param name="ability">アビリティ情報。</param>
		/// <param name="level">能力レベル。</param>
		/// <param name="maxlevel">素材の召喚器の最大レベル。</param>
		///	<param name="pos">発動地点。</param>
		/// <param name="angle">発動方向。</param>
		/// <returns>true:正常発動,false:発動失敗。</returns>
		public bool AwakeAbility( dmAbilityData ability, int level, int maxlevel, dmChipPos pos, float angle, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities = null, dmQuestChara chara = null, List<AwakeAbilityCharaEvent> events = null, dmAwakeAbilityOption option = null )
		{
			// The set is shared across a chain of abilities triggered by one another. An ability
			// is marked before the state and trigger checks, so one rejected in a chain is not
			// tried again in that chain.
			if( alreadyAbilities == null ){
				alreadyAbilities = new HashSet<dmAbilityData>();
			}

			//すでに発動したものは除外
			if( alreadyAbilities.Contains( ability ) ) return false;
			alreadyAbilities.Add( ability );

			//リザルト中は無効
			if( state == QuestState.Result || state == QuestState.Finish || state == QuestState.Failuer || state == QuestState.Retired )
			{
				// No ability fires once the quest is finishing, failing, retired or showing
				// results.
				return false;
			}

			//トリガーがある場合は条件評価する
			if( ability.trigger!=null && !CheckTrigger( chara, ability.trigger ) ){
				// Conditions are evaluated with the acting character, which affects element, side
				// and per-character lookups.
				return false;
			}

			//指定の能力を起動させる
			switch( ability.type )
			{
			// Each type goes to its own handler object, which receives the same shared set, event
			// list and option.
			case dmAbilityData.Type.Attack:
				return attackAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.AddBuff:
				return addbuffAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.DelBuff:
				return delbuffAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.Create:
				return createAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.Mana:
				return manaAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.Knockback:
				return nockbackAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.SkillGauge:
				return skillGaugeAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.RecastCycle:
				return recastCycleAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.PopCycle:
				return popCycleAbility.Awake( this, ability, level, maxlevel, pos, angle, hiteffect, alreadyAbilities, chara, events, option );
			case dmAbilityData.Type.GuideStone:
				// Strength is fixedValue + (level-1)*coefValue, plus bonusValue only at max level.
				// Fixed 10, coef 2, level 5 of 5 and bonus 3 gives 10 + 8 + 3 = 21.
				float bonus = (level<maxlevel) ? ( 0 ) : ( ability.bonusValue );
				//ガイド石を生成
				map.floors[pos.y].CreateGuideStone(this, pos, ability.fixedValue + (level-1)*ability.coefValue + bonus );
				return true;
			}
			// Any other ability type fails.
			return false;
		}

		/// <summary>
		/// デバッグ表示の切り替え。
		/// </summary>
		private void OnClickDebugButtonChange()
		{
			// Toggles every child of DebugCanvas except TriggerPanel, which keeps its own
			// visibility.
			GameObject debugCanvas = GameObject.Find( "DebugCanvas" );
			if( debugCanvas != null )
			{
				for( int i = 0; i < debugCanvas.transform.childCount; i++ )
				{
					var child = debugCanvas.transform.GetChild( i ).gameObject;
					//トリガービュアーは切り替えない
					if( child.name != "TriggerPanel" )
					{
						child.SetActive( !child.activeSelf );
					}
				}
			}
		}

		/// <summary>
		/// Awake関数
		/// </summary>
		private void Awake()
		{
			// Level-up parameters load first, before anything else in Awake.
			dmLevelupParamData.LoadParams();

			//デバッグ表示
			GameObject debugCanvas = GameObject.Find( "DebugCanvas" );
			// With debugDisplay on, the debug children are shown, the time display's background
			// becomes a toggle button for them, and the trigger panel starts hidden; otherwise the
			// whole debug canvas is hidden.
			if( debugCanvas != null )
			{
				if( Config.Get().debugDisplay )
				{
					for( int i = 0; i < debugCanvas.transform.childCount; i++ )
					{
						debugCanvas.transform.GetChild( i ).gameObject.SetActive( true );
					}
					//時間表示の背景をデバッグ表示の切り替えボタンにする
					if( timeText != null )
					{
						var image = timeText.transform.parent.GetComponent<Image>();
						if( image != null )
						{
							// A Button with no transition is added at runtime; raycastTarget must
							// be on for the image to receive the click.
							var button = image.gameObject.AddComponent<Button>();
							button.onClick.AddListener( OnClickDebugButtonChange );
							button.transition = Selectable.Transition.None;
							button.interactable = true;
							image.raycastTarget = true;
						}
					}
					var panel = debugCanvas.transform.Find( "TriggerPanel" );
					if( panel != null )
					{
						panel.gameObject.SetActive( false );
					}
				}
				else
				{
					debugCanvas.SetActive( false );
				}
			}

			//チュートリアルデータの取得
			dmQuestSetting questSetting = dmSceneController.Instance.sceneSettting as dmQuestSetting;
			Tutorial.dmQuestTutorialData data = null;
			// Tutorial data comes from the scene setting when given, otherwise from the tutorial
			// manager using the player's tutorial progress and the quest id.
			if( questSetting != null && questSetting.tutorial != null )
			{
				data = questSetting.tutorial;
			}
			else if( questSetting != null )
			{
				data = Tutorial.dmTutorialManager.Instance.Find( dmPlayer.Instance.tutorial, questSetting.quest.id );
			}
			// Runs in Awake so the tutorial runner is already set up, or destroyed and nulled,
			// before Start checks tutorial.
			SetupTutorial( data );
		}

		/// <summary>
		/// チュートリアルの設定。
		/// </summary>
		/// <param name="data"></param>
		private void SetupTutorial( Tutorial.dmQuestTutorialData data )
		{
			//チュートリアルでなければ実行オブジェクトを削除
			if( data == null )
			{
				// In a normal quest the tutorial runner is destroyed and the field nulled. Later
				// code treats tutorial == null as a normal quest.
				if( tutorial != null )
				{
					Destroy( tutorial.gameObject );
				}
				tutorial = null;
				return;
			}

			// The tutorial's feature restrictions are copied into setting, which the rest of the
			// quest consults.
			setting.canRealtimeEvolve = data.canRealtimeEvolve;
			setting.canContinue = data.canContinue;
			setting.canActiveSkill = data.canActiveSkill;
			setting.immortalDaemonAndCircle = data.immortalDaemonAndCircle;

			//チュートリアルではゴーボタンを使わない
			if( goButton != null )
			{
				// goButton is null from here on; every later use checks for null.
				Destroy( goButton.gameObject );
			}
			goButton = null;

			// readyData exists only for tutorials, and DoGo clears it. readyData == null therefore
			// selects the normal Ready flow.
			readyData = new ReadyData( data );
			tutorial.Setup( this, data );
		}

		/// <summary>
		/// チュートリアル用のデッキを設定する。
		/// </summary>
		/// <param name="deckdata"></param>
		private void SetupTutorialDeck( Tutorial.dmQuestTutorialDeckData deckdata )
		{
			// Replaces the player's characters and deck with tutorial ones. After the Clear,
			// characters.Count + 1 numbers them 1, 2, 3 ... in creation order across all slots.
			// CallWinResult fetches the real data again from the server once the tutorial quest is
			// won.
			dmDeck tutorialDeck = new dmDeck();
			var characters = dmPlayer.Instance.characters;
			characters.Clear();

			//召喚器
			if( deckdata.daemon != null )
			{
				for( int i = 0; i < deckdata.daemon.Length; i++ )
				{
					var charadata = deckdata.daemon[i];
					dmElementData elem = dmElementDataSet.Get().Find( charadata.id );
					// Creates the character at the requested level with zero extras and all flags
					// false.
					dmCharacter chara = dmCharacter.Create( characters.Count+1, elem.no, 0, charadata.level, 0, 0, 0, 0, false, false, false );
					characters.Add( chara.characterNo, chara );
					tutorialDeck.daemon( i, chara );
				}
			}
			//モンスター
			if( deckdata.monster != null )
			{
				for( int i = 0; i < deckdata.monster.Length; i++ )
				{
					var charadata = deckdata.monster[i];
					dmElementData elem = dmElementDataSet.Get().Find( charadata.id );
					dmCharacter chara = dmCharacter.Create( characters.Count+1, elem.no, 0, charadata.level, 0, 0, 0, 0, false, false, false );
					characters.Add( chara.characterNo, chara );
					tutorialDeck.monster( i, chara );
				}
			}
			//ギミック
			if( deckdata.gimmick != null )
			{
				for( int i = 0; i < deckdata.gimmick.Length; i++ )
				{
					var charadata = deckdata.gimmick[i];
					dmElementData elem = dmElementDataSet.Get().Find( charadata.id );
					dmCharacter chara = dmCharacter.Create( characters.Count+1, elem.no, 0, charadata.level, 0, 0, 0, 0, false, false, false );
					characters.Add( chara.characterNo, chara );
					tutorialDeck.gimmick( i, chara );
				}
			}
			//マスタースキル
			if( deckdata.masterskill != null )
			{
				for( int i = 0; i < deckdata.masterskill.Length; i++ )
				{
					var skilldata = deckdata.masterskill[i];
					// The level from the tutorial data is written onto the skill object returned
					// by Find before it goes into the deck.
					dmMasterSkillData skill = dmMasterSkillDataSet.Get().Find( skilldata.id );
					skill.level = skilldata.level;
					tutorialDeck.masterskill( i, skill );
				}
			}

			// The tutorial deck becomes the player's only deck and the deck this quest uses.
			dmPlayer.Instance.deck.Clear();
			dmPlayer.Instance.deck.Add( tutorialDeck );
			deck_ = tutorialDeck;
		}

		/// <summary>
		/// All allows placement from column 0, ExceptZero from column 1, and ByFront from
		/// MinimamPlacementPosition, raised to at least 1.
		/// </summary>
		public enum SummonOkFlag
		{
			All,
			ExceptZero,
			ByFront
		};
		/// <summary>
		/// The placement rule used by UpdateSummonOkPlate; SetSummonOkPlate changes it.
		/// </summary>
		private SummonOkFlag summonOkByFront = SummonOkFlag.ByFront;

		/// <summary>
		/// 召喚可能を示すプレートのを出現位置を示すプレートを表示する。
		/// </summary>
		public void SetSummonOkPlate( SummonOkFlag byFront, Color color )
		{
			// While the plate is already shown, only the placement rule changes and the colour
			// stays; the first call to show it sets both.
			if( summonOkPlateVisible )
			{
				summonOkByFront = byFront;
				return;
			}
			summonOkPlane.SetActive( true );
			summonOkPlateVisible = true;
			summonOkByFront = byFront;
			summonOkColor = color;
		}
		//プレースフラグの通常色
		private Color summonOkColor = new Color( 1f, 1f, 0.55f, 0.5f );
		/// <summary>
		/// Index 0 picks the first colour; any other index picks the second.
		/// </summary>
		private readonly Color[] cursorColors = new Color[] {
			new Color( 1f, 1f, 0.55f, 0.5f ),
			new Color( 1f, 0.55f, 1f, 0.5f )
		};

		public void SetSummonOkPlate( SummonOkFlag byFront )
		{
			// Same colour as cursorColors[0].
			SetSummonOkPlate( byFront, new Color( 1f, 1f, 0.55f, 0.5f ) );
		}

		/// <summary>
		/// 召喚可能を示すプレートを非表示にする。
		/// </summary>
		public void ResetSummonOkPlate()
		{
			// Hides the plate and clears the visible flag, so UpdateSummonOkPlate stops
			// repositioning it.
			if( !summonOkPlateVisible ) return;
			summonOkPlane.SetActive( false );
			summonOkPlateVisible = false;
		}

		/// <summary>
		/// UIObject探索。
		/// 3Dスプライトはコリジョンを持つのでこれでOK。
		/// UGUIはCanvasがRenderCameraでスプライトと同じ位置でカメラ指定していることが条件。
		/// </summary>
		/// <param name="screenPos"></param>
		public GameObject FindUiObject( Vector3 screenPos )
		{
			// Only objects with 2D colliders can be found, and the first one hit is returned.
			Ray ray = uiCamera.ScreenPointToRay( screenPos );
			RaycastHit2D hit = Physics2D.Raycast( ray.origin, ray.direction );
			if( hit.collider ){
				return hit.collider.gameObject;
			}
			return null;
		}
		

		/// <summary>
		/// エネミー出現処理。
		/// </summary>
		public class EnemyAppearanceData
		{
			/// <summary>
			/// 連動WAVE。
			/// </summary>
			public dmQuestData.dmWaveData wave;
			/// <summary>
			/// Filled only for limited waves. Nolimit waves spawn from wave.enemies directly.
			/// </summary>
			public List<dmEnemyAppearance> enemies = new List<dmEnemyAppearance>();

			/// <summary>
			/// 出現時間。
			/// </summary>
			public float appearTime;

			/// <summary>
			/// 出現担当の敵インデックス。
			/// </summary>
			public int appearIndex;
		};
		//出現予定の敵一覧
		private List<EnemyAppearanceData> appearwaves = new List<EnemyAppearanceData>();

		/// <summary>
		/// Wave numbers past the degree's wave list are skipped. Each enemy then joins the first
		/// group whose wave lists its enemy number, and enemies that match no group are dropped.
		/// </summary>
		private void SetupEnemyAppearanceData( List<int> waves, List<dmEnemyAppearance> enemies )
		{
			// 仕様上、サーバよりウェーブの無いレコードは除く。
			foreach( var wave in waves ){
				// Out-of-range wave numbers from the server are ignored.
				if( wave >= degree.waves.Count ) continue;

				EnemyAppearanceData group = new EnemyAppearanceData();
				group.wave = degree.waves[wave];
				appearwaves.Add( group );
			}
			foreach( var espec in enemies ){
				// Linear search over the groups built just above.
				var group = FindEnemyAppearanceData( espec.enemyno );
				if( group == null ) continue;

				group.enemies.Add( espec );
			}

			//-----------------

			//連動エネミーのインスタンス毎の通し番号をつける

			//まず同じ属性のエネミーの数を数える
			Dictionary<int, int> nowcntByElem = new Dictionary<int, int>();
			foreach( var group in appearwaves ){
				// Nolimit waves force a count of 2 per element, since they can repeat without end.
				// Limited waves count each scheduled appearance, so two of one element in limited
				// waves also gives 2.
				if( group.wave.nolimit )
				{
					foreach( var data in group.wave.enemies )
					{
						nowcntByElem[data.elementNo] = 2;
						if( nowcntByElem.ContainsKey( data.elementNo ) ){
							nowcntByElem[data.elementNo] = 2;
						}
						else {
							nowcntByElem.Add( data.elementNo, 2 );
						}
					}
				}
				else 
				{
					foreach( var espec in group.enemies ){
						if( nowcntByElem.ContainsKey( espec.spec.elementNo ) ){
							nowcntByElem[espec.spec.elementNo] = nowcntByElem[espec.spec.elementNo]+1;
						}
						else {
							nowcntByElem.Add( espec.spec.elementNo, 1 );
						}
					}
				}
			}

			//高位の数が1より大きいものは必ず末尾に通し番号をつける
			var printname = new Dictionary<int, NamePostfixer>();
			// Elements that can appear more than once share one NamePostfixer, so every instance
			// of that element is given one.
			foreach( var pair in nowcntByElem )
			{
				if( pair.Value > 1 )
				{
					printname.Add( pair.Key, new NamePostfixer() );
				}
			}
			//名前を一新する
			foreach( var group in appearwaves ){
				if( group.wave.nolimit )
				{
					foreach( var espec in group.wave.enemies )
					{
						NamePostfixer postfixname;
						// Only entries without an explicit name receive the postfixer.
						if( espec.name==null && printname.TryGetValue( espec.elementNo, out postfixname ) ){
							espec.SetNamePostfixer( postfixname );
						}
					}
				}
				else 
				{
					foreach( var espec in group.enemies ){
						NamePostfixer postfixname;
						if( espec.spec.name==null && printname.TryGetValue( espec.spec.elementNo, out postfixname ) ){
							espec.spec.SetNamePostfixer( postfixname );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first group whose wave lists the enemy number, or null.
		/// </summary>
		public EnemyAppearanceData FindEnemyAppearanceData( int enemyno )
		{
			//指定したエネミーを含むウェーブを探す
			foreach( var group in appearwaves ){
				foreach( var espec in group.wave.enemies ){
					if( espec.no!=enemyno ) continue;
					return group;
				}
			}
			return null;
		}
			
		/// <summary>
		/// クエストにいるエネミーの数。
		/// </summary>
		public int TotalEnemyCount {
			// Counts scheduled enemies in limited waves plus helper characters whose element type
			// is Enemy; nolimit waves are left out. Two limited waves of 3 and 4 and one enemy
			// helper give 8.
			get {
				int cnt = 0;
				foreach( var group in appearwaves ){
					if( group.wave.nolimit ) continue;
					cnt += group.enemies.Count;
				}
				//援軍
				foreach( var help in degree.helpCharas )
				{
					var elem = dmElementDataSet.Get().Find( help.elementNo );
					if( elem != null && elem.type == dmElementData.ElementType.Enemy ) cnt++;
				}
				return cnt;
			}
		}

		//これまでに出現したエネミーの属性のリスト
		private HashSet<int> popup_enemy_list = new HashSet<int>();

		/// <summary>
		/// Element numbers of every enemy spawned so far, each recorded once.
		/// </summary>
		public IEnumerable<int> GetPopupEnemies()
		{
			return popup_enemy_list;
		}

		//獲得アイテムのリスト
		private List<dmRewardData> acquire = new List<dmRewardData>();

		/// <summary>
		/// Rewards collected from killed enemies and drop items, in the order they were gained.
		/// </summary>
		public IEnumerable<dmRewardData> GetAcquireData()
		{
			return acquire;
		}

		public int GetAcquireCount()
		{
			return acquire.Count;
		}

		//倒したエネミーのリスト
		private LinkedList<int> kill_list = new LinkedList<int>();
		/// <summary>
		/// kill_list keeps the appear numbers of scheduled enemies in kill order; kill_enemies
		/// counts kills per element, including nolimit enemies whose appear number is 0.
		/// </summary>
		private Dictionary<int, int> kill_enemies = new Dictionary<int, int>();
		
		public IEnumerable<int> GetKillNormalEnemies()
		{
			return kill_list;
		}

		public Dictionary<int, int> GetKillAllEnemies()
		{
			return kill_enemies;
		}

		/// <summary>
		/// エネミーを倒したか
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="elemno"></param>
		/// <param name="enemyno"></param>
		/// <param name="appearno"></param>
		/// <param name="rewards"></param>
		public void SetEnemyKilled( Vector3 pos, int elemno, int enemyno, int appearno, IEnumerable<dmRewardData> rewards )
		{
			// Only scheduled enemies (appear number above 0) go into the ordered list, and only
			// they add rewards and spawn a treasure effect.
			if( appearno > 0 ) kill_list.AddLast( appearno );
			if( appearno > 0 && rewards != null )
			{
				acquire.AddRange( rewards );
				var eff = Instantiate( TreasurePrefab, hudCanvas.GetComponent<RectTransform>() );
				eff.Setup( this, pos, rewards );
			}

			// The per-element kill count starts at 1 on the first kill and then increments.
			int value = 0;
			//属性ごとの撃破数
			if( kill_enemies.TryGetValue( elemno, out value ) )
			{
				value++;
				kill_enemies[elemno] = value;
			} else {
				kill_enemies[elemno] = 1;
			}
		}

		/// <summary>
		/// A display-only counter, separate from the acquire list.
		/// </summary>
		private int acquire_count = 0;
		public void AddAcquireCount( int num )
		{
			acquire_count += num;
			if( tresureText != null ){
				// The text shows only this counter's value.
				tresureText.text = acquire_count.ToString();
			}
		}

		public void SetAcquireDropItem( dmEnemyAppearance espec )
		{
			//ドロップアイテム
			if( espec.rewards!=null ){
				// Drop rewards join the same list as kill rewards; null rewards add nothing.
				acquire.AddRange( espec.rewards );
			}
		}

		/// <summary>
		/// One stateless handler per ability type. AwakeAbility passes this quest into each call.
		/// </summary>
		private dmAttackAbility attackAbility = new dmAttackAbility();
		private dmAddBuffAbility addbuffAbility = new dmAddBuffAbility();
		private dmDelBuffAbility delbuffAbility = new dmDelBuffAbility();
		private dmCreateAbility createAbility = new dmCreateAbility();
		private dmAddManaAbility manaAbility = new dmAddManaAbility();
		private dmKnockbackAbility nockbackAbility = new dmKnockbackAbility();
		private dmAddSkillGaugeAbility skillGaugeAbility = new dmAddSkillGaugeAbility();
		private dmBaseAbility recastCycleAbility;
		private dmBaseAbility popCycleAbility;

		/// <summary>
		/// 計測リセット用カウンター
		/// </summary>
		private float noUseMasterSkillTime = 0.0f;
		/// <summary>
		/// These timers grow by quest deltaTime in DoRunChangeCond while the matching flag below is
		/// false, and GetCondValue reports them in whole seconds.
		/// </summary>
		private float noSummonGimmickTime = 0.0f;
		private float noSummonCircleTime = 0.0f;
		private float noSummonDaemonTime = 0.0f;
		/// <summary>
		/// Set by SetUseMasterSkill and SetSummonChara; once true, the matching timer stops
		/// growing.
		/// </summary>
		private bool useMasterSkill = false;
		private bool summonGimmick = false;
		private bool summonCircle = false;
		private bool summonDaemon = false;

		//通し番号
		private int objectNoNumber = 0;
		//キャラ管理辞書
		private Dictionary<int, dmQuestChara> charadic = new Dictionary<int, dmQuestChara>();

		//シリアル番号取得
		public int GetNewObjectNo( dmQuestChara chara )
		{
			// Pre-increment makes the first number 1, leaving 0 free to mean no character in
			// trigger filters, which test objNo > 0.
			int objno = ++objectNoNumber;
			charadic.Add( objno, chara );
			return objno;
		}

		/// <summary>
		/// Collects every element number the quest can field (wave enemies, gate, helpers), lets
		/// the panel controller register its own, and then registers each element's triggers,
		/// abilities and evolutions.
		/// </summary>
		public void SetupElementsTrigger()
		{
			//必要な属性のトリガービュアー
			HashSet<int> elementListUsingQuest = new HashSet<int>();
			foreach( var group in appearwaves ){
				if( group.wave.nolimit ) {
					foreach( var espec in group.wave.enemies ){
						elementListUsingQuest.Add( espec.elementNo );
					}
				}
				else {
					foreach( var espec in group.enemies ){
						elementListUsingQuest.Add( espec.spec.elementNo );
					}
				}
			}
			//テンキーによる召喚など実質は使わないだけどパネルが持っている場合
			panelController.SetMeasureTrigger();
			//ゲート（攻略対象は無いことがある）
			if( degree.gate!=null ) elementListUsingQuest.Add( degree.gate.elementNo );
			//援軍キャラ
			foreach( var help in degree.helpCharas ) elementListUsingQuest.Add( help.elementNo );

			//属性から作成
			foreach( var no in elementListUsingQuest )
			{
				var spec = dmElementDataSet.Get().Find(no);
				SetMeasureTrigger( spec );
			}
		}

		/// <summary>
		/// トリガー条件の監視値を更新する
		/// </summary>
		private void DoRunChangeCond()
		{
			//クエスト残り時間
			if( state==QuestState.Run ){
				// Remaining time is truncated toward zero: limit 180 with stateLap 42.7 stores
				// 137. Both values are Set every Run frame, so they only move downward and upward
				// respectively.
				ChangeSetTriggerCond( dmTrigger.QuestRemainTime, 0, 0, null, 0, 0, null, (int)(limitLap_ - stateLap) );
				ChangeSetTriggerCond( dmTrigger.QuestLapTime, 0, 0, null, 0, 0, null, (int)stateLap );
			}

			//キャラ召喚経過時間
			foreach( var pair in summonedList_ )
			{
				// Seconds since each base element first appeared, truncated and rewritten each
				// frame.
				var value = Mathf.FloorToInt( lap-pair.Value );
				ChangeSetTriggerCond( dmTrigger.SummonTime, 0, pair.Key, null, 0, 0, null, value );
			}
			//キャラ人格召喚経過時間
			foreach( var pair2 in summonedPersonalitiesList_ )
			{
				// Each tag is wrapped in a one-item set to fit the personality parameter.
				var value = Mathf.FloorToInt( lap - pair2.Value );
				var set = new HashSet<string>();
				set.Add( pair2.Key );
				ChangeSetTriggerCond( dmTrigger.SummonTime, 0, 0, set, 0, 0, null, value );
			}

			//マスタースキルを使ってない時間
			if( !useMasterSkill )
			{
				// deltaTime is 0 while suspended, so these timers do not run during pauses.
				noUseMasterSkillTime += deltaTime;
			}
			//召喚器を出していない時間
			if( !summonDaemon )
			{
				noSummonDaemonTime += deltaTime;
			}
			//サークルを出していない時間
			if( !summonCircle )
			{
				noSummonCircleTime += deltaTime;
			}
			//ギミックを出してない時間
			if( !summonGimmick )
			{
				noSummonGimmickTime += deltaTime;
			}
		}

		/// <summary>
		/// 一定間隔でマナ回復
		/// </summary>
		private void DoRunManaRecover()
		{
			// Recovery fires when lap reaches the last recovery plus the interval, and the new
			// mark is the current lap. With interval 5, last 10 and lap 15.03, the next recovery
			// comes at 20.03.
			if( lap >= lastManaRecorverTime_ + manaRecoverTime )
			{
				// AddMana caps the result at maxMana.
				AddMana( manaRecoverValue );
				lastManaRecorverTime_ = lap;
			}
			// The display is refreshed even on frames with no recovery.
			DoRunManaUpdate();
		}

		/// <summary>
		/// マナUI更新
		/// </summary>
		private void DoRunManaUpdate()
		{
			// マナ表示テキスト
			if( manaText != null )
			{
				// Shows the current mana number.
				manaText.text = mana.ToString();
			}
			// 残り時間表示テキスト
			if( timeText != null )
			{
				// 残り時間
				timeText.text = RemainString( remainTime_ );
			}
			//残り敵数表示テキスト
			if( enemyText != null && state == QuestState.Run && spec.canRemainDisplay )
			{
				// CurrEnemyRemain is seeded in InitialMeasureTrigger, which runs before Run
				// starts. The display caps it at 99.
				var val = allConds[dmTrigger.CurrEnemyRemain].value;
				if( val > 99 ){
					val = 99;
				}
				enemyText.text = val.ToString();
			}

			// マナゲージの貯め具合を表示
			if( manaWave != null )
			{
				// マナゲージの座標を調整
				float manaRatio = ( maxMana <= 0 ) ? 0f : ( mana * 1f / maxMana );
				// Maps mana to a y position of 200*ratio - 100: empty is -100, full is 100, and
				// 150 of 300 gives 0. maxMana 0 or less counts as empty.
				manaWaveTargetPos = 200f * manaRatio + MANA_WAVE_MIN_POSITION;
				// Moves at most 30 units per second of quest time and snaps once within one step.
				// deltaTime is 0 while suspended, which freezes the gauge.
				float add = manaWaveSpeed * deltaTime;
				float sub = manaWaveTargetPos - manaWaveCurrPos;
				if( -add <= sub && sub <= add ){
					manaWaveCurrPos = manaWaveTargetPos;
				}
				else {
					if( sub < 0 ) add *= -1;
					manaWaveCurrPos += add;
				}
				Vector3 pos = manaWave.transform.localPosition;
				pos.y = manaWaveCurrPos;
				manaWave.transform.localPosition = pos;
			}
		}

		/// <summary>
		/// マナゲージの座標を修正
		/// </summary>
		private void FixManaWave()
		{
			// Jumps straight to the target instead of animating. Unlike DoRunManaUpdate it does
			// not check manaWave for null.
			float manaRatio = ( maxMana <= 0 ) ? 0f : ( mana * 1f / maxMana );
			manaWaveTargetPos = 200f * manaRatio + MANA_WAVE_MIN_POSITION;
			manaWaveCurrPos = manaWaveTargetPos;
			Vector3 pos = manaWave.transform.localPosition;
			pos.y = manaWaveTargetPos;
			manaWave.transform.localPosition = pos;
		}

		/// <summary>
		/// 秒数->文字列
		/// </summary>
		/// <param name="remain"></param>
		/// <returns></returns>
		private string RemainString( float remain )
		{
			// Truncates to whole seconds. Above 60 it shows m:ss, so 125.9 gives "2:05" and 61
			// gives "1:01"; at 60 or below it shows the plain number, so 60 gives "60".
			int iremain = (int)remain;
			if( iremain > 60 ){
				int min = iremain / 60;
				int sec = iremain - min*60;
				return string.Format( "{0}:{1:00}", min, sec );
			} else {
				return iremain.ToString();
			}
		}

		/// <summary>
		/// マナ増加。
		/// </summary>
		/// <param name="value"></param>
		public void AddMana( float value )
		{
			// FloorToInt rounds down, so -2.5 becomes -3.
			AddMana( Mathf.FloorToInt( value ) );
		}
		public void AddMana( int value )
		{
			//下方はマイナスになった数字を記録
			if( value<0 ){
				// A negative amount is recorded as positive UseMana.
				ChangeAddTriggerCond( dmTrigger.UseMana, 0, 0, null, 0, 0, null, value*-1 );
			}

			//プラスマイナスどちらも増減させる
			mana += value;
			// Only the upper bound is applied here.
			if( mana>maxMana ) mana = maxMana;
		}

		public bool UseMana( int value )
		{
			// Refuses when mana is short and changes nothing; an exact match is allowed and leaves
			// 0.
			if( mana < value ) return false;
			ChangeAddTriggerCond( dmTrigger.UseMana, 0, 0, null, 0, 0, null, value );
			mana -= value;
			return true;
		}

		/// <summary>
		/// 援軍チェック
		/// </summary>
		private void DoRunHelpCharaPopup()
		{
			// Each helper number spawns at most once through this path. Its trigger is evaluated
			// with no character, so side defaults to 1.
			if( degree.helpCharas == null ) return;

			foreach( var helper in degree.helpCharas )
			{
				if( helpcharas.ContainsKey( helper.no ) ) continue;
				if( !CheckTrigger( null, helper.trigger ) ) continue;

				CreateHelpChara( helper );
			}
		}

		private dmQuestChara CreateHelpChara( dmQuestData.dmHelpCharaData helper )
		{
			// Built from the helper's fixed data, with the helper number as the character number.
			var chara = new dmCharacter();
			chara.Setup( helper.no, helper.elementNo, 0, helper.level, helper.level, helper.maxHp, helper.atk, 0, false, false, false, helper.fixedParam);
			chara.SetName( helper.name );
			chara.SetupSkillLevel( helper.activeSkillLevel, helper.passiveSkillLevel );
			// Placed facing angle 0, whereas enemies face 270.
			var charaobj = CreateObject( chara, helper.pos, 0, null );

			//サークル
			if( charaobj.spec.type == dmElementData.ElementType.Circle )
			{
				// A circle helper also gets a creature character from the circle's creature
				// number.
				var circleChara = new dmCharacter();
				circleChara.Setup( helper.no, charaobj.spec.circle.creatureNo, 0, helper.level, helper.level, helper.maxHp, helper.atk, 0, false, false, false, helper.fixedParam);
				charaobj.SetupCircle( circleChara );
			}
			// An optional preset primary target.
			if( helper.target.HasValue ) charaobj.SetupPrimaryTarget( helper.target.Value, false );

			if( chara.elemtype == dmElementData.ElementType.Daemon ) charaobj.SetupDaemon();


			//スキルゲージ指定があればそれを記録 無ければ3割
			if( helper.skillGauge > 0 ){
				// An explicit gauge value wins. Without one, helpers spawned during Ready start at
				// 30% of the active skill maximum, and helpers spawned in other states keep
				// whatever CreateObject gave them.
				charaobj.skillGauge = helper.skillGauge;
			} else if( state==QuestState.Ready ){
				charaobj.skillGauge = charaobj.activeSkill==null ? 0 : Mathf.FloorToInt(charaobj.activeSkill.maxSkillGauge * 0.3f);
			}

			// The mapping is overwritten when ExecContinue respawns a fallen helper.
			if( helpcharas.ContainsKey( helper.no ) ){
				helpcharas[helper.no] = charaobj.objectNo;
			}
			else {
				helpcharas.Add( helper.no, charaobj.objectNo );
			}

			charaobj.SetupHelpChara( helper.no );
			return charaobj;
		}

		/// <summary>
		/// エネミー出現チェック
		/// </summary>
		private void DoRunEnemyPopup()
		{
			// A group spawns once stateLap reaches its appearTime and its wave trigger passes with
			// no character.
			foreach( var group in appearwaves )
			{
				var wave = group.wave;
				if( stateLap < group.appearTime ) continue;

				if( !CheckTrigger( null, wave.trigger ) ) continue;

				// When the ratios add up to at least the number of entries (for example three
				// entries of 1 each), the group cycles through them in order. Otherwise it picks
				// by weight: ratios 0.2 and 0.3 give a roll in 0..0.5, and a roll up to 0.2 picks
				// the first entry.
				if( wave.nolimit ){
					float total = 0f;
					foreach( var data in wave.enemies )
					{
						total += data.ratio;
					}
					if( total >= wave.enemies.Count ){
						//出現比率の辻褄が合う
						var spec = wave.enemies[group.appearIndex];
						PopupEnemy( group, wave, spec, 0, null );

						//次の出現
						group.appearIndex = group.appearIndex + 1;
						if( group.appearIndex >= wave.enemies.Count ) group.appearIndex = 0;
					} else {
						//出現比率を使う
						float rand = UnityEngine.Random.Range( 0f, total );
						float f = 0f;
						foreach( var data in wave.enemies )
						{
							f += data.ratio;
							if( rand > f ) continue;

							PopupEnemy( group, wave, data, 0, null );
							break;
						}
					}
				} else {
					// Limited waves spawn their list in order, one per popup span, and stop when
					// it is exhausted.
					if( group.appearIndex >= group.enemies.Count ){
						//行動終了
						continue;
					}
					var espec = group.enemies[group.appearIndex];
					var spec = espec.spec;
					PopupEnemy( group, wave, spec, espec.appearno, espec.rewards );
					group.appearIndex++;
				}
			}
		}

		private void PopupEnemy( EnemyAppearanceData group, dmQuestData.dmWaveData wave, dmQuestData.dmEnemyGroupData espec, int appearno, IEnumerable<dmRewardData> rewards )
		{
			// The element number doubles as the character number.
			var chara = new dmCharacter();
			chara.Setup( espec.elementNo, espec.elementNo, 0, espec.level, espec.level, espec.maxHp, espec.atk, 0,  false, false, false, espec.fixedParam );
			chara.SetName( espec.GetEnemyName( chara.elem.name ) );
			chara.SetupSkillLevel( espec.activeSkillLevel, espec.passiveSkillLevels );
			// Enemies face angle 270.
			var charaobj = CreateObject( chara, espec.chipPos, 270, null );
		
			if( espec.target.HasValue ) charaobj.SetupPrimaryTarget( espec.target.Value, false );

			charaobj.SetupEnemy( wave, espec, appearno, rewards );

			// The skill gauge comes from the group data unconditionally.
			charaobj.skillGauge = espec.skillGauge;

			//次回出現時間
			group.appearTime = stateLap + wave.popupSpan;

			//エネミー出現リストに記録
			popup_enemy_list.Add( espec.elementNo );
		}

		/// <summary>
		/// Used to find the subject of character-genre success and failure conditions. It returns
		/// the first map character whose baseElementId equals such a condition's option, checking
		/// conditions in order, or null.
		/// </summary>
		private dmQuestChara GetTriggerTargetChara( dmTriggerData trigger )
		{
			if( trigger.conds == null || trigger.conds.Count == 0 ) return null;

			//今の所決めうちで探す
			foreach( var cond in trigger.conds )
			{
				switch( cond.genre )
				{
				case dmTriggerData.Genre.Character:
				case dmTriggerData.Genre.CharaElement:
				case dmTriggerData.Genre.CharaPersonal:
					foreach( var floor in map.floors )
					{
						foreach( var chara in floor.charas )
						{
							if( chara.chara.baseElementId == cond.option ) return chara;
						}
					}
					break;
				}
			}

			return null;
		}

		/// <summary>
		/// クエストの進行チェック
		/// </summary>
		private void DoRunQuestClear()
		{
			// 残り時間が指定値を切った場合にアラートSEを再生
			bool isAlert = remainTime_ < REMAIN_ALERT_TIME;
			// The alert starts when under REMAIN_ALERT_TIME seconds remain and is stopped when the
			// remaining time is exactly 0.
			if( isAlert && !se.IsAlertPlaying() )
			{
				se.PlayAlert();
			}
			else if( remainTime_ == 0f )
			{
				se.StopAlert();
			}

			// The cached subjects are dropped once dead, and a new search runs on a later frame.
			if( charaForSuccess == null )
			{
				charaForSuccess = GetTriggerTargetChara( degree.successTrigger );
			}
			else if( charaForSuccess.state == dmQuestChara.State.Dead || charaForSuccess.state == dmQuestChara.State.DeadWait ) 
			{
				charaForSuccess = null;
			}
			if( charaForFailure == null )
			{
				charaForFailure = GetTriggerTargetChara( degree.failureTrigger );
			}
			else if( charaForFailure.state == dmQuestChara.State.Dead  || charaForFailure.state == dmQuestChara.State.DeadWait ){
				charaForFailure = null;
			}

			//クエストクリアフラグは達成済みか
			if( CheckTrigger( charaForSuccess, degree.successTrigger ) )
			{
				SetState(QuestState.Finish);
			}
			// クエスト失敗？
			else if( CheckTrigger( charaForFailure, degree.failureTrigger ) )
			{
				SetState(QuestState.Failuer);
			}
			//わざとクリア
			if( forceclear_ ){
				SetState(QuestState.Finish);
			}
		}

		/// <summary>
		/// 属性分岐するトリガーを組み立てる。
		/// </summary>
		/// <param name="div"></param>
		/// <param name="baseIndex"></param>
		/// <returns></returns>
		public static dmTrigger GetDivisionTrigger( dmElementData.DivisionType div, dmTrigger baseIndex )
		{
			// Assumes each family of division triggers is laid out consecutively in dmTrigger in
			// DivisionType order: division value 2 picks the base value plus 2.
			return (dmTrigger)((int)baseIndex + (int)div );
		}

		//プレハブ
		private GameObject[] hitmarkPrefab;
		/// <summary>
		/// Loaded by LoadHealPrefab; MakeHealMark returns null while it is missing.
		/// </summary>
		dmHitMark healPrefab;
		//プール
		private Dictionary<dmResourceData, ObjectPool<dmHitMark>> hiteffectPool = new Dictionary<dmResourceData, ObjectPool<dmHitMark>>();
		private Dictionary<dmElementData.DivisionType, ObjectPool<dmHitMark>> divisionPool = new Dictionary<dmElementData.DivisionType, ObjectPool<dmHitMark>>();
		private ObjectPool<dmHitMark> healeffectPool = new ObjectPool<dmHitMark>();

		/// <summary>
		/// A small reuse queue for MonoBehaviour effects. Push deactivates and stores an object
		/// until the queue already holds more than MaxQueue, so it can reach 11 before objects are
		/// destroyed instead.
		/// </summary>
		public class ObjectPool<Type> where Type : MonoBehaviour
		{
			//プールの最大数
			private const int MaxQueue = 10;
			//オブジェクトプール
			private Queue<Type> queue_ = new Queue<Type>();

			/// <summary>
			/// プッシュ処理。
			/// </summary>
			/// <param name="obj"></param>
			public void Push( Type obj )
			{
				if( queue_.Count > MaxQueue ){
					Destroy( obj.gameObject );
					return;
				}
				// Pooled objects stay inactive until Pop turns them back on.
				obj.gameObject.SetActive( false );
				queue_.Enqueue( obj );
			}

			/// <summary>
			/// ポップ処理。
			/// </summary>
			/// <returns></returns>
			public Type Pop()
			{
				// An empty pool returns null, and the caller creates a new object.
				if( queue_.Count == 0 ) return null;
				Type obj = queue_.Dequeue();
				obj.gameObject.SetActive( true );
				return obj;
			}

			/// <summary>
			/// プールのオブジェクトを削除して空にする。
			/// </summary>
			public void ClearObject()
			{
				// Only pooled objects are destroyed; objects currently in use are not tracked
				// here.
				while( queue_.Count>0 )
				{
					var obj = queue_.Dequeue();
					Destroy( obj.gameObject );
				}
			}
		}

        //ゲームオブジェクト用プール用
        public class GameObjectPool
        {
            //プールの最大数
            private const int MaxQueue = 10;
            //オブジェクトプール
            private Queue<GameObject> queue_ = new Queue<GameObject>();

            /// <summary>
            /// プッシュ処理。
            /// </summary>
            /// <param name="obj"></param>
            public void Push( GameObject obj )
            {
                // Same queue rule as ObjectPool, for plain GameObjects.
                if( queue_.Count > MaxQueue ){
                    Destroy( obj );
                    return;
                }
                obj.SetActive( false );
                queue_.Enqueue( obj );
            }

            /// <summary>
            /// ポップ処理。
            /// </summary>
            /// <returns></returns>
            public GameObject Pop()
            {
                // Returns null when empty; the Create* methods then instantiate from the prefab.
                if( queue_.Count == 0 ) return null;
                var obj = queue_.Dequeue();
                obj.SetActive( true );
                return obj;
            }

            /// <summary>
            /// プールのオブジェクトを削除して空にする。
            /// </summary>
            public void ClearObject()
            {
                // Only pooled objects are destroyed.
                while( queue_.Count>0 )
                {
                    var obj = queue_.Dequeue();
                    Destroy( obj );
                }
            }
        }

        //プールの実体
        private GameObjectPool daemonEffectForRealtimeEvolvePool = new GameObjectPool();
        private GameObjectPool daemonEffectForActiveSkillPool = new GameObjectPool();
        //リアルタイム進化時の使い魔のエフェクト
        private const string daemonEffectForBundle = "daemon_aura";
        private const string daemonEffectForRealtimeEvolveName = "effect_revolution_Demon";
        private const string daemonEffectForActiveSkillName = "Aura_1";

        /// <summary>
        /// Prefabs set by LoadData's asset load callbacks.
        /// </summary>
        private GameObject daemonEffectForRealtimeEvolve;
        private GameObject daemonEffectForActiveSkill;

        /// <summary>
        /// リアルタイム進化時のエフェクトを作成
        /// </summary>
        /// <param name="parent">使い魔GameObject</param>
        public GameObject CreateDaemonEffectForRealtimeEvolve( GameObject parent )
        {
            // A pooled effect is moved under the new parent; otherwise a fresh one is cloned
            // there. Either way it is centred on the parent.
            var daemonEffect = daemonEffectForRealtimeEvolvePool.Pop();
            if( daemonEffect == null ) daemonEffect = Instantiate( daemonEffectForRealtimeEvolve, parent.transform );
            else daemonEffect.transform.SetParent( parent.transform );
            daemonEffect.transform.localPosition = Vector3.zero;
            return daemonEffect;
        }

        /// <summary>
        /// リアルタイム進化時のエフェクトを削除
        /// </summary>
        /// <param name="effect">リアルタイムエフェクト</param>
        public void RemoveDaemonEffectForRealtimeEvolve( GameObject effect )
        {
            // Parented back to the quest object while pooled, so the effect is not destroyed along
            // with the daemon it left.
            effect.transform.SetParent( transform );
            daemonEffectForRealtimeEvolvePool.Push( effect );
        }

        /// <summary>
        /// アクチィブスキル時のエフェクトを作成
        /// </summary>
        /// <param name="parent">使い魔GameObject</param>
        public GameObject CreateDaemonEffectForActiveSkill( GameObject parent )
        {
            // Same reuse rule as the realtime evolve effect.
            var daemonEffect = daemonEffectForActiveSkillPool.Pop();
            if( daemonEffect == null ) daemonEffect = Instantiate( daemonEffectForActiveSkill, parent.transform );
            else daemonEffect.transform.SetParent( parent.transform );
            daemonEffect.transform.localPosition = Vector3.zero;
            return daemonEffect;
        }

        /// <summary>
        /// アクチィブエフェクトを削除
        /// </summary>
        /// <param name="effect">アクティブスキルエフェクト</param>
        public void RemoveDaemonEffectForActiveSkill( GameObject effect )
        {
            // Same return path as the realtime evolve effect.
            effect.transform.SetParent( transform );
            daemonEffectForActiveSkillPool.Push( effect );
        }

		/// <summary>
		/// 次フレームに変更されているステート。
		/// </summary>
		public bool stateChange {
			// True on exactly one frame after each switch. It starts true, which with the
			// Init→Loading switch lets DoLoading run its entry work.
			get { return stateChange_; }
		}
		private bool stateChange_ = true;

		//残りロード対象数。
		//ステージのオブジェクトと、パネル系。

		//最大ロード対象数整数
		private int LoadDataCount {
			// The map's own loads, plus the panel loads, plus 1 for LoadData's own step.
			get {
				int cnt = 0;
				//タワーもどき
				cnt += map.loadDataCount( this, degree );
				//列数も所定の数
				cnt += panelController.LoadDataCount;
				//キャラのロード分
                cnt += 1;
				return cnt;
			}
		}

		//すでにロード済みの数
		private int loadProgress = 0;
		//最大数
		private int loadTotal = 0;

		/// <summary>
		/// Order matters: buff and gimmick maps come first, then the map, panels, music, SE, hit
		/// marks and effect prefabs. loaded is set only at the very end.
		/// </summary>
		private IEnumerator LoadData()
		{
			//バフ発生エフェクト/ギミック一覧
			//このタイミングで読み込まないといけない。（他のデータが読み込まれるタイミングと前後があるので確実に前にしておく）
			yield return dmBuffSet.SetupBuffMap();
			yield return dmGimmickBase.SetupGimmickMap();

			//地形データロード
			dmDebug.Pop("map");
			//１つロードしたので数更新
			UpdateLoadProgress();
			// Progress is advanced before the map load starts.
			yield return map.LoadMapData( this, degree );

			// パネル系のデータロード
			dmDebug.Pop("panel");
			yield return panelController_.Load();

			//ＢＧＭのロード
			dmDebug.Pop("bgm");
			// Quest BGM is optional.
			if( spec.bgm!=null ) yield return spec.bgm.Load();
			// The ready music is loaded and cross-faded in only when the degree has ready time.
			if( degree.readyTimeLimit > 0 )
			{
				yield return dmBGM.QuestReady.Load<AudioClip>( (clip, r, m) =>{
					if( r && clip != null ) dmBGM.Instance.CrossFade( clip );
				} );
			}

			//SE系のデータロード
			dmDebug.Pop("se");
			yield return se.Load();
			yield return dmBGM.QuestClearIn.Load();
			yield return dmBGM.QuestClearLoop.Load();
			yield return dmBGM.QuestFailure.Load();

			//ヒットマークのロードとチュートリアルへの通知
			LoadHitMarkPrefabs();
			// The tutorial is told once the hit mark prefabs are in place.
			if( tutorial != null ) tutorial.OnQuestLoadEnded();

			//リアルタイム進化
			yield return dmBundleManager.Get().LoadAsset<GameObject>( "effect/", daemonEffectForBundle, daemonEffectForRealtimeEvolveName, ( prefab, r, m ) => {
				daemonEffectForRealtimeEvolve = prefab;
			} );

			//アクティブスキル
			yield return dmBundleManager.Get().LoadAsset<GameObject>( "effect/", daemonEffectForBundle, daemonEffectForActiveSkillName, ( prefab, r, m ) => {
				daemonEffectForActiveSkill = prefab;
			} );

			//回復エフェクト
			yield return LoadHealPrefab();

			//SE
			yield return healClip.Load();


			//車輪を進める
			UpdateLoadProgress();

			//通信エラーだったらエラー表示する
			if( dmPlayer.Instance.error != dmPlayer.Error.None )
			{
				// On a communication error the error sequence runs and loaded stays false, so
				// DoLoading never leaves Loading.
				yield return dmPlayer.ErrorSequence( null );
				yield break;
			}

			loaded = true;
		}

		/// <summary>
		/// ロード進捗加算。
		/// </summary>
		public void UpdateLoadProgress()
		{
			// The total is computed on the first call. The text shows the count before
			// incrementing, so the first call displays 0/N, and progress never exceeds the total.
			if( loadTotal == 0 ) loadTotal = LoadDataCount;
			if( nowloadingObject != null ) nowloadingObject.ProgressMessageText.text = string.Format( "{0}/{1}", loadProgress, loadTotal );
			if( ++loadProgress > loadTotal ) loadProgress = loadTotal;
		}

		/// <summary>
		/// 召喚パネルを設定する。
		/// </summary>
		/// <param name="summon"></param>
		public void SetSummonPanel( SummonType summon )
		{
			//選ばれた召喚パネル
			SummonPanel panel = null;

			// An unmapped type leaves the current panel unchanged.
			switch( summon )
			{
			case SummonType.Daemon: panel = daemonPanel;  break;
			case SummonType.Monster: panel = monsterPanel; break;
			case SummonType.Gimmick: panel = gimmickPanel; break;
			case SummonType.Master: panel = masterPanel; break;
			}

			if( panel != null )
			{
				summonType_ = summon;

				// Only the chosen panel stays active.
				daemonPanel.panel.SetActive( (daemonPanel == panel) );
				monsterPanel.panel.SetActive( (monsterPanel == panel) );
				gimmickPanel.panel.SetActive( (gimmickPanel == panel) );
				masterPanel.panel.SetActive( (masterPanel == panel) );

				panelBgImage.sprite = panel.bgSprite;
				slotIconImage.sprite = panel.iconSprite;

				// Tells the tutorial, if any, that a panel was decided.
				OnPanelDecide();
			}
		}

		/// <summary>
		/// スプライトエフェクトを再生する
		/// </summary>
		/// <param name="value">true:再生</param>
		/// <returns>スプライトエフェクトを再生していたらtrue</returns>
		public bool SetSpriteStudioEffect( bool value )
		{
			//再生してるか
			bool prev = SpriteStudioFrontView.activeInHierarchy;

			// Also toggles the HUD canvas, so hiding effects hides the HUD too. The return value
			// is the front view's previous active state.
			hudCanvas.gameObject.SetActive( value );
			SpriteStudioFrontView.SetActive( value );

			//設置後のエフェクト再生の設定
			foreach( var view in daemonSpriteSdudioViews )	//召喚器
			{
				view.gameObject.SetActive( value );
			}
			foreach( var view in monsterSpriteSdudioViews )	//モンスター
			{
				view.gameObject.SetActive( value );
			}
			foreach( var view in gimmickSpriteSdudioViews )	//ギミック
			{
				view.gameObject.SetActive( value );
			}
			foreach( var view in masterSpriteSdudioViews )	//マスタースキル
			{
				view.gameObject.SetActive( value );
			}

			return prev;
		}

		/// <summary>
		/// インタラクションの可否
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetInteractive( bool value )
		{
			// Returns the previous pause button state so callers can restore it.
			bool ret = pauseButton.interactable;
			inputController.interactive = value;
			pauseButton.interactable = value;
			if( goButton != null )
			{
				goButton.interactable = value;
			}
			return ret;
		}

		/// <summary>
		/// 一時停止済み、または一時停止中か。
		/// </summary>
		public bool isWantOrNowSuspended
		{
			// Also true during the frame between a suspend request and Update applying it.
			get { return suspended || wantsuspend_; }
		}

		/// <summary>
		/// 一時停止。
		/// </summary>
		/// <returns></returns>
		public bool SetSuspended()
		{
			// Only a request, applied at the next Update. It returns whether quest time was
			// already suspended and clears timeleaper.
			wantsuspend_ = true;
			timeleaper_ = 0;
			return suspended;
		}

		/// <summary>
		/// 一時停止。
		/// </summary>
		public void SetSuspended( int timeleaper )
		{
			// Same request, but it also stores the given timeleaper value.
			wantsuspend_ = true;
			timeleaper_ = timeleaper;
		}

		/// <summary>
		/// 一時停止解除
		/// </summary>
		public void SetResume()
		{
			// The resume point is this call's Time.time. Update copies it into lasttime_, so the
			// time between this call and that Update is counted.
			timeleaper_ = 0;
			resume_ = true;
			resumeTime_ = Time.time;
		}

		/// <summary>
		/// 現在のステートにかかった時間をクリアする。
		/// </summary>
		public void ResetStateLap()
		{
			// Clears the current state's stored lap and refills the remaining time: readyLimit_ in
			// Ready, ReadyPause and Go, and limitLap_ otherwise.
			stateLaps_[(int)state] = 0;
			stateLap_ = 0;
			remainTime_ = ( state != QuestState.Ready && state != QuestState.ReadyPause && state != QuestState.Go ) ? limitLap_ : readyLimit_;
		}

		//クエストスタートからの各ステートにかかった時間
		private float[] stateLaps_ = new float[(int)QuestState.Max];

		/// <summary>
		/// Update関数
		/// </summary>
		private void Update()
		{
			//ステート処理

			if( state_ != next_ )
			{
				// Applies the pending state. Time already spent in the new state is restored from
				// stateLaps_, and any panel action in progress is cancelled.
				prev_ = state_;
				state_ = next_;
				stateLap_ = stateLaps_[(int)state];
				stateChange_ = true;

				panelController.Cancel();

				dmDebug.Log( "STAGE CHANGE:" + prevState + "("+stateLaps_[(int)prev_]+")" + " => " + state + "("+stateLaps_[(int)state_]+")" );
			} else {
				// stateChange stays true for this single frame only.
				stateChange_ = false;
			}

			//一時停止制御
			if( wantsuspend_ )
			{
				// Suspend is applied before resume, so a suspend and a resume requested in the
				// same frame leave the quest running.
				wantsuspend_ = false;
				suspended_ = true;
			}
			if( resume_ )
			{
				resume_ = false;
				suspended_ = false;
				lasttime_ = resumeTime_;
			}
			//クエスト内時間制御
			if( !suspended_ )
			{
				// Elapsed time comes from scaled Time.time, so battleSpeed speeds it up and
				// timeScale 0 stops it.
				deltaTime_ = Time.time - lasttime_;

				lap_ += deltaTime_;
				stateLap_ += deltaTime_;
				stateLaps_[(int)state] = stateLap_;

				time_ += deltaTime_;

				lasttime_ = Time.time;

				// Remaining time stops at 0 and never goes negative.
				if( remainTime_ > deltaTime_ ){
					remainTime_ -= deltaTime_;
				} else {
					remainTime_ = 0f;
				}
			} else {
				// A zero delta freezes every deltaTime-driven timer and animation.
				deltaTime_ = 0.0f;
			}

			//マップ処理
			map.Update( this );

			//各ステートで処理
			switch( state )
			{
			// Init has no handler; the first frame has already switched to Loading.
			case QuestState.Loading: DoLoading(); break;
			case QuestState.Ready: DoReady(); break;
			case QuestState.ReadyPause: DoReadyPause(); break;
			case QuestState.Go: DoGo(); break;
			case QuestState.Run: DoRun(); break;
			case QuestState.Pause: DoPause(); break;
			case QuestState.Retired: DoRetired(); break;
			case QuestState.Failuer: DoFailure(); break;
			case QuestState.Continue: DoContinue(); break;
			case QuestState.Finish: DoFinish(); break;
			case QuestState.Result: DoResult(); break;
			}
			// Queued actions run after the state handler, then delayed actions, then the evolve
			// sound check.
			ExecAction();
			ExecWaitAction();
			UpdateRealtimeEvolve();
		}

		//GC判定
		private int gc_counter = 0;

		/// <summary>
		/// LateUpdate関数
		/// </summary>
		private void LateUpdate()
		{
			//定期的にガベージ処理
			if( ++gc_counter > 30 ){
				// Forces a full garbage collection every 31st frame.
				gc_counter = 0;
				System.GC.Collect();
			}

			foreach( var floor in map.floors )
			{
				// Each floor runs its own late update every frame in every state.
				floor.LateUpdate();
			}
		}

		/// <summary>
		/// 状態制御。
		/// </summary>
		/// <param name="state"></param>
		private void SetState( QuestState state )
		{
			dmDebug.Log( "SetState:"+ state_+ "=>"+  state );
			// Only records the target; the last call in a frame wins, and the switch happens next
			// Update.
			next_ = state;
		}

		//バトルスピード
		private int battleSpeedQueue = 0;

		public void PushBattleSpeed()
		{
			// A reference count: the first push forces 1x speed, and the pop that returns the
			// count to 0 restores the saved battleSpeed preference, defaulting to 1.
			if( battleSpeedQueue == 0 )
			{
				battleSpeed = 1.0f;
			}
			++battleSpeedQueue;
		}

		public void PopBattleSpeed()
		{
			--battleSpeedQueue;
			// Restored only when no pushes remain outstanding.
			if( battleSpeedQueue == 0 )
			{
				battleSpeed = PlayerPrefs.GetFloat( "battleSpeed", 1 );
			}
		}

		/// <summary>
		/// Loading処理。
		/// </summary>
		private void DoLoading()
		{
			if( stateChange )
			{
				// On entry the camera is centred on floor 0's width, or on a default 20-deep size
				// when no degree exists. Effects are hidden and the loading window is shown.
				var size = (degree == null) ? new dmChipPos( 0, 0, 20 ) : degree.floors[0].size;
				var pos = gameCamera.transform.position;
				pos.x = ( map.ChipPos2World( size ) / 2f ).x;
				gameCamera.transform.position = pos;

				SetSpriteStudioEffect( false );

				// ロード画面用Prefabの取得
				nowloadingObject = Instantiate( LoadingPrefab, uiCanvas.GetComponent<RectTransform>() );
			}
			// Leaves Loading only after the map, panels, LoadData, the Start API reply and the
			// required async data are all in.
			if( map.loaded && panelController.loaded && loaded && callStartDone && asyncLoadManager.isMustDataLoaded )
			{
				// Panels and the map are instantiated before InitialMeasureTrigger, which needs
				// the appearance groups and degree triggers.
				panelController.Instantiate();
				map.Instantiate( this );
				map.InitTargetAtRouteMissing( this );
				InitialMeasureTrigger();

				//ローディングのPrefab削除
				nowloadingObject.Close();
				nowloadingObject = null;

				// The placement plate is created hidden; SetSummonOkPlate shows it.
				summonOkPlane = Instantiate( summonOkPlanePrefab, Vector3.zero, Quaternion.identity );
				summonOkPlane.SetActive( false );

				summonOkCursor = summonOkPlane.GetComponentInChildren<dmCursor>( true );

				SetState(QuestState.Ready);

				//ローディング終了
				asyncLoadManager.SetMaxRoutineNumber(1);
			}
		}

		/// <summary>
		/// 計測開始。
		/// </summary>
		private void InitialMeasureTrigger()
		{
			//計測トリガー現在値の作成

			//デフォルトで計測してるトリガー
			foreach( var target in dmTriggerHelper.DefaultMeasureTrigger() )
			{
				// The defaults come first. Scene effects, challenges, wave triggers, success and
				// failure triggers, and element triggers are then registered, and starting values
				// are seeded.
				SetMeasureTrigger( target );
			}

			//シーン演出
			foreach( var floor in degree.floors )
			{
				foreach( var scene in floor.sceneEffects )
				{
					SetMeasureTrigger( scene.trigger );
				}
			}

			//チャレンジ
			foreach( var target in degree.challenges )
			{
				if( target == null ) continue;
				SetMeasureTrigger( target.trigger );
			}

			//エネミー出現条件
			foreach( var group in appearwaves ){
				if( group.wave.trigger == null ) continue;
				SetMeasureTrigger( group.wave.trigger );
			}

			//クエスト成功条件
			SetMeasureTrigger( degree.successTrigger );
			//クエスト失敗条件
			SetMeasureTrigger( degree.failureTrigger );

			//必要な属性のトリガービュアー
			SetupElementsTrigger();

			//クエストにいる敵の総数
			ChangeSetTriggerCond( dmTrigger.CurrEnemyRemain, 0, 0, null, 0, 0, null, TotalEnemyCount );
			//クエストゲートHP
			ChangeSetTriggerCond( dmTrigger.CurrMasterGateHp, 0, 0, null, 0, 0, null, 0 );
			//最小レア
			ChangeSetTriggerCond( dmTrigger.MinRarity, 0, 0, null, 0, 0, null, 999999 );
		}

		//指定した秒数を時間単位に分解する
		private void SplitTimeNumber( int second, out int min10, out int min01, out int sec10, out int sec01 )
		{
			// 135 seconds splits into 2 minutes 15 seconds, giving digits 0, 2, 1, 5.
			int min = second / 60;
			int sec = second - (min * 60);
			min10 = min / 10;
			min01 = min % 10;
			sec10 = sec / 10;
			sec01 = sec % 10;
		}

		/// <summary>
		/// ポーズボタンを押した時のコールバック
		/// </summary>
		public void OnClickPauseButton()
		{
			// Pause works only from Ready, which becomes ReadyPause, and from Run, which becomes
			// Pause.
			if( !setting.canClickPause ) return;

			switch( state )
			{
			//Readyステート中にpauseボタンを押した時
			case QuestState.Ready:
				SetState( QuestState.ReadyPause );
				break;
			//RunステートでボタンがONの時
			case QuestState.Run:
				SetState( QuestState.Pause );
				break;
			}
		}

		/// <summary>
		/// GOボタンを押した時のコールバック
		/// </summary>
		public void OnClickGoButton()
		{
			// Skips the rest of Ready. Effects are shown again before Go.
			if( !setting.canClickPause ) return;

			//GOボタンはRedaステート中のみ動作
			if( state != QuestState.Ready ) return;

			SetSpriteStudioEffect( true );
			SetState( QuestState.Go );
		}

		/// <summary>
		/// レディ前の演出ストップを解除
		/// </summary>
		public void SetReadyStartOk() 
		{
			// Has no effect outside tutorials, where readyData is null.
			if( readyData != null ) readyData.startFlag = true;
		}

		/// <summary>
		/// Readyが終わってゴーまで待つのを解除
		/// </summary>
		public void SetReadyEndOk()
		{
			// Has no effect outside tutorials.
			if( readyData != null ) readyData.endFlag = true;
		}

		/// <summary>
		/// ResetStateLap refills the remaining time with readyLimit_. When that time is positive,
		/// the start still plays with input off and time suspended. With no ready time and a gate,
		/// the gate HP trigger is set to full.
		/// </summary>
		private void DoReadyStart()
		{
			//スプライトエフェクト再生
			SetSpriteStudioEffect( true );

			//レディ開始時間記録
			ResetStateLap();

			//スタートのチュートリアル演出を通りました
			if( readyData != null ) readyData.started = true;

			//開始前のスタートスチル再生
			if( remainTime_ > 0 )
			{
				//一時停止処理
				SetInteractive( false );
				// Paired with the SetResume in the still's end callback in DoReady, so ready time
				// starts counting only after the still.
				SetSuspended();
				// スチル再生
				var scontrol = Instantiate( questStartEffectControl, questEffect.transform );
				// DoReady picks this prefab up once its root exists.
				sscPrefab = scontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();
			}
			else if( degree.gate != null )	//オブジェクトの生成はReady待ち中より後で行われる想定
			{
				// Gate HP is seeded only in the no-ready-time path; the still path leaves it at
				// the 0 from InitialMeasureTrigger.
				ChangeSetTriggerCond( dmTrigger.CurrMasterGateHp, 0, 0, null, 0, 0, null, degree.gate.maxHp );
			}
		}

		/// <summary>
		/// Ready中処理。
		/// </summary>
		private void DoReady()
		{
			if( stateChange )
			{
				// Entry work snaps the mana gauge and refreshes voice volume, and coming from
				// Loading also centres the camera, hides the time and starts ready. Later each
				// frame, Ready moves to Go at 0 remaining for normal quests, or when the tutorial
				// sets endFlag (automatically at 0 unless controlReadyEnd). Input, panels, plate,
				// triggers, mana display and helpers run every Ready frame, but mana recovery and
				// enemy popups do not.
				FixManaWave();
				//音量更新
				voiceQueue.UpdateVolume();

				//開始時にカメラの位置更新
				if( prevState == QuestState.Loading )
				{
					//カメラ位置補正
					var pos = gameCamera.transform.position;
					pos.x = ( map.ChipPos2World( floor.spec.size ) / 2f ).x;
					gameCamera.transform.position = pos;

					//クエスト時間表示非表示化
					if( timeText != null )
					{
						timeText.gameObject.SetActive( false );
					}

					ResetStateLap();

					if( readyData == null || readyData.startFlag )
					{
						DoReadyStart();
					}
				}
			}

			//スタートイベントが遅らせてあって、ゲート開放フラグが解除されてるならチュートリアル演出開始
			if( readyData != null && readyData.startFlag && !readyData.started ) 
			{
				// A tutorial that delayed the start begins it here once SetReadyStartOk sets
				// startFlag.
				DoReadyStart();
			}

			// The still's root may take frames to appear. Each frame until it does, the ready lap
			// is reset.
			if( sscPrefab != null )
			{
				var root = sscPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null )
				{
					//レディ中は経過時間をリセットしておく
					ResetStateLap();

					//スチルが終わるのタイミングまで必ず時間経過停止しておく
					int min10, min01, sec10, sec01;
					// The ready time digits are written into texture slots 1 to 4, so
					// StartEffectTimeNumberTextures needs one texture per digit value 0 to 9.
					SplitTimeNumber( degree.readyTimeLimit, out min10, out min01, out sec10, out sec01 );
					foreach( var r in root.GetComponentsInChildren<Script_SpriteStudio_Root>() )
					{
						//時間部分のスチル
						r.TextureChangeTableMaterial( 1, StartEffectTimeNumberTextures[min10] );
						r.TextureChangeTableMaterial( 2, StartEffectTimeNumberTextures[min01] );
						r.TextureChangeTableMaterial( 3, StartEffectTimeNumberTextures[sec10] );
						r.TextureChangeTableMaterial( 4, StartEffectTimeNumberTextures[sec01] );
					}

					// Cleared so that this setup runs only once.
					sscPrefab = null;

					//レディスチル終了をトリガーとして時間経過停止を解除する
					root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
					{
						// クエスト時間表示
						if( timeText != null )
						{
							if( readyData == null || readyData.displayTime )
							{
								timeText.gameObject.SetActive( true );
							}
						}

						//遊んだ時間は0に戻す
						ResetStateLap();

						// Input is turned back on and quest time resumes only when the still ends.
						SetInteractive( true );
						//一時停止解除
						SetResume();
						return false;
					};
					root.AnimationPlay(0, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, System.Int32.MinValue, string.Empty, System.Int32.MaxValue);

					// The ready sound starts along with the still.
					se.PlayReady();
				}
			}

			//Readyタイムライン外の自動呼び出し
			if( readyData == null )
			{
				// Outside tutorials, items fire when the floored remaining time equals their
				// timing: timing 10 fires while between 10 and 11 seconds remain.
				foreach( var item in ReadyAutoloadList )
				{
					if( item.awake ) continue;
					if( Mathf.FloorToInt( remainTime_ ) != item.timing ) continue;
					item.awake = true;
					switch( item.method )
					{
					case ReadyAutoloadItem.Method.Active:
						item.target.SetActive( true );
						break;
					case ReadyAutoloadItem.Method.Instantiate:
						Instantiate( item.target );
						break;
					case ReadyAutoloadItem.Method.InstantiateWorld:
						Instantiate( item.target, Vector3.zero, Quaternion.identity );
						break;
					case ReadyAutoloadItem.Method.InstantiateCanvas:
						Instantiate( item.target, uiCanvas.GetComponent<RectTransform>() );
						break;
					}
				}
			}

			//チュートリアル(ReadyEnd)
			if( readyData != null && !readyData.controlReadyEnd && remainTime_ == 0.0f ) readyData.endFlag = true;
			//通常
			if( readyData == null && remainTime_ == 0.0f || readyData != null && readyData.endFlag ) SetState( QuestState.Go );

			//入力
			inputController.Update( this, panelController );
			//パネル
			panelController.Update();

			//召喚可能エリア表示
			UpdateSummonOkPlate();

			//トリガー更新
			DoRunChangeCond();

			//マナ回復
			DoRunManaUpdate();

			//援軍チェック
			DoRunHelpCharaPopup();
		}

		/// <summary>
		/// ReadyPause中処理。
		/// </summary>
		private void DoReadyPause()
		{
			// On entry the pause dialog opens and quest time and effects stop. Each frame then
			// waits for the dialog to close and routes Go, retire or back to Ready.
			if( stateChange )
			{
				//ポーズ画面
				var dialog = Instantiate( PauseDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
				pauseDialog = dialog.GetComponent<dmPauseDialog>();
				pauseDialog.closed = false;

				SetSuspended();
				SetSpriteStudioEffect( false );
			}

			if( pauseDialog.closed )
			{
				//ゴーでスタート
				if( pauseDialog.selectGo )
				{
					//スプライトエフェクトを再生する
					SetSpriteStudioEffect( true );

					SetState( QuestState.Go );
				}
				//撤退
				else if( pauseDialog.selectRetire )
				{
					SetState( QuestState.Retired );
				}
				//戻る
				else
				{
					//スプライトエフェクトを再生する
					SetSpriteStudioEffect( true );
					SetState( QuestState.Ready );
				}

				Destroy( pauseDialog.gameObject );
				// Retired entered from here skips the retire animation, because DoRetired checks
				// prevState for ReadyPause.
				SetResume();
				pauseDialog = null;
			}
		}

		/// <summary>
		/// Go中処理。
		/// </summary>
		private void DoGo()
		{
			// On entry the go still starts and input and the HUD are turned off. The Go API is
			// called unless this is an offline tutorial, the quest BGM starts, and goButton and
			// readyData are discarded.
			if( stateChange )
			{
				//スプライトエフェクトを再生する
				SetSpriteStudioEffect( true );
				voiceQueue.UpdateVolume();

				//レディ中ギミック処理の解除
				hudCanvas.gameObject.SetActive( false );
				inputController.interactive = false;

				//ゴーのスチル再生
				var gcontrol = Instantiate( questGoEffectControl, questEffect.transform );
				sscPrefab = gcontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();

				// ゴーの時にクリアの時間を表示
				if( timeText != null )
				{
					timeText.gameObject.SetActive( true );
					timeText.text = RemainString( limitLap_ );
				}

				//ここで始めてQuestStartのAPIを呼び出す
				callGoDone = false;
				animGoDone = false;
				if( tutorial != null && !tutorial.data.connectApiServer ){
					callGoDone = true;
				} else {
					Api.CallApi.Call<Api.Quest.Go>( this, new Api.Quest.Go( spec ), (api, status) =>
					{
						// A failed reply leaves callGoDone false, so the quest stays in Go.
						if( status != Api.Status.Success ) return;
						callGoDone = true;
					} );
				}

				//クエストのBGM変更
				dmBGM.Instance.CrossFade( spec.bgm );

				//一度演出を始めたら見なくていいのでゴー用のボタンを解除
				if( goButton != null )
				{
					Destroy( goButton.gameObject );
					goButton = null;
				}

				// From here on readyData is null, so the tutorial ready handling no longer
				// applies.
				readyData = null;
			}

			//スプライトエフェクトの再生が終わったら Running 中へ
			if( sscPrefab != null )
			{
				var root = sscPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null )
				{
					// The end callback only sets animGoDone; the switch to Run happens below.
					root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
					{
						//スチルが終わったらアニメフラグオン
						animGoDone = true;
						return false;
					};
					root.AnimationPlay(-1, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, System.Int32.MinValue, string.Empty, System.Int32.MaxValue);

					// Cleared so the callback is hooked once.
					sscPrefab = null;

					se.PlayGo();
				}
			}

			// Run starts only when both the server reply and the still are finished.
			if( callGoDone && animGoDone ){
				hudCanvas.gameObject.SetActive( true );
				SetState( QuestState.Run );
				inputController.interactive = true;
			}
		}

		/// <summary>
		/// Run中処理。
		/// </summary>
		private void DoRun()
		{
			// Entering from anything but Pause resets the Run lap and remaining time, so a
			// Continue grants the full time limit again while a pause keeps the clock. The saved
			// battle speed is applied on each entry.
			if( stateChange )
			{
				//レディから復帰
				if( prevState != QuestState.Pause )
				{
					ResetStateLap();
				}

				//マナゲージの座標修正
				FixManaWave();

				//バトルスピード修正
				Time.timeScale = PlayerPrefs.GetFloat( "battleSpeed", 1 );
			}
			//プレイ時間記録
			if( !suspended )
			{
				// Per-frame order: input, panels, fronts, plate, triggers, mana recovery, enemy
				// spawns, helpers. The clear check comes last so it sees this frame's updates.
				totalPlayLapTime_ += deltaTime;
			}

			//入力
			inputController.Update( this, panelController );
			//パネル
			panelController.Update();
			//敵進行状況
			UpdateMostInvasion();

			//召喚可能エリア表示
			UpdateSummonOkPlate();

			//トリガー更新
			DoRunChangeCond();

			//マナ回復
			DoRunManaRecover();
			//エネミー出現
			DoRunEnemyPopup();
			//援軍チェック
			DoRunHelpCharaPopup();
			//クエストクリアのチェック
			DoRunQuestClear();
		}

		/// <summary>
		/// Pause中処理。
		/// </summary>
		private void DoPause()
		{
			// Same dialog and suspend as ReadyPause, without touching effects; closing chooses
			// Retired or back to Run.
			if( stateChange )
			{
				//ポーズ画面
				var dialog = Instantiate( PauseDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
				pauseDialog = dialog.GetComponent<dmPauseDialog>();
				pauseDialog.closed = false;

				SetSuspended();
			}
			if( pauseDialog.closed )
			{
				//撤退
				if( pauseDialog.selectRetire )
				{
					SetState( QuestState.Retired );
				}
				else
				{
					// Returning to Run from Pause keeps its lap and remaining time.
					SetState( QuestState.Run );
				}

				Destroy( pauseDialog.gameObject );
				pauseDialog = null;
				SetResume();
			}
		}

		/// <summary>
		/// Retired中処理。
		/// </summary>
		private void DoRetired()
		{
			// On entry, input stops, speed resets to 1, and two jobs start: the Lose API and the
			// retire sound. retiredLoadDone counts their completions.
			if( stateChange )
			{
				//ギミックの再生をオン(撤退エフェクト消失用)
				SetSpriteStudioEffect( true );

				hudCanvas.gameObject.SetActive(false);

				//戦闘速度もとに
				battleSpeed = 1f;

				//アニメーション終了フラグ
				retiredAnimDone = false;

				//撤退ダイアログ
				retiredTipsDialog = null;

				//スプライトスタジオ
				sscPrefab = null;

				//撤退ロード中フラグクリア
				retiredLoadDone = 0;

				//警告SEを止める
				se.StopAlert();

				//タッチとかの操作を止める。
				SetInteractive( false );
				inputController.SetFinish();

				//撤退をサーバへ通知
				Api.CallApi.Call<Api.Quest.Lose>( this, new Api.Quest.Lose( this ), (api, status) => {
					// Counts completion whatever the status.
					retiredLoadDone++;
				} );

				//クリップがnullだったらサーバから撤退用のSEを取ってくる
				if( retiredClip == null )
				{
					// The retire sound loads once per quest and is kept for later retires.
					StartCoroutine( dmQuestSe.Retired.Load<AudioClip>( (clip, r, m) => {
						retiredClip = clip;
						retiredLoadDone++;
					} ) );
				}
				else
				{
					// Already loaded, so it counts as done.
					retiredLoadDone++;
				}
			}

			//ロード終わってる場合
			if( retiredLoadDone == 2 )
			{
				// Both jobs done. Retiring from ReadyPause leaves for quest choice right away,
				// without the animation.
				retiredLoadDone = 0;
				//レディ中からの撤退なら
				if( prevState == QuestState.ReadyPause )
				{
					dmSceneController.Instance.LoadScene( new Ready.dmQuestChoiceSetting( spec.genre, spec.no, spec.degreeIndex( degree ) ), null, () => {
						ClearObject();
					} );
					return;
				}
				//アニメーションの読み込みと再生
				var gcontrol = Instantiate( questRetireEffectControl, questEffect.transform );
				// The retire still starts playing below.
				sscPrefab = gcontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();
			}
			if( sscPrefab != null )
			{
				var root = sscPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null )
				{
					// The end callback marks the animation done for the next check.
					root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
					{
						retiredAnimDone = true;
						return false;
					};
					root.AnimationPlay(-1, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, System.Int32.MinValue, string.Empty, System.Int32.MaxValue);
					sscPrefab = null;

					//SEを入れる
					if( retiredClip != null ) dmSe.Instance.Play( retiredClip );
				}
			}

			//アニメーション終わってる場合
			if( retiredAnimDone )
			{
				// After the animation, retiring from Pause leaves directly; other paths, such as
				// from Failuer, show the tips dialog first.
				retiredTipsDialog = null;
				retiredAnimDone = false;
				//ポーズからの撤退なら
				if( prevState == QuestState.Pause )
				{
					dmSceneController.Instance.LoadScene( new Ready.dmQuestChoiceSetting( spec.genre, spec.no, spec.degreeIndex( degree ) ), null, () => {
						ClearObject();
					} );
					return;
				}
				//撤退ダイアログ
				retiredTipsDialog = Instantiate( RetireTipsDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
			}

			//撤退OKだったら
			if( retiredTipsDialog != null && retiredTipsDialog.done )
			{
				// Once the tips dialog is done, the scene changes to quest choice, and ClearObject
				// runs now and again in the load callback.
				dmSceneController.Instance.LoadScene( new Ready.dmQuestChoiceSetting( spec.genre, spec.no, spec.degreeIndex( degree ) ), null, () => {
					ClearObject();
				} );
				ClearObject();
			}
		}

		/// <summary>
		/// Failure中処理。
		/// </summary>
		private void DoFailure()
		{
			// On entry the HUD and input are turned off, the alert stops, the lose still starts,
			// the BGM fades out and the failure sound plays if loaded.
			if( stateChange )
			{
				//スプライトエフェクトを再生する
				SetSpriteStudioEffect( true );

				hudCanvas.gameObject.SetActive( false );

				//警告SEを止める
				se.StopAlert();

				SetInteractive( false );

				//敗北のスチル再生
				var lcontrol = Instantiate( questLoseEffectControl, questEffect.transform );
				sscPrefab = lcontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();

				//敗北のSE
				var clip = dmBundleManager.Get().GetAsset<AudioClip>( dmBGM.QuestFailure );
				dmBGM.Instance.FadeOut();
				if( clip != null ) dmSe.Instance.Play( clip );
			}

			if( sscPrefab != null )
			{
				var root = sscPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null )
				{
					// The end callback restores battle speed and requests the lose dialog.
					root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
					{
						PopBattleSpeed();
						sscPrefab = null;
						//スチルが終わったらダイアログを出す
						failureDialogRequest = true;
						return false;
					};
					// Forces 1x speed while the lose still plays.
					PushBattleSpeed();
					sscPrefab = null;
				}
			}

			//敗北ダイアログ
			if( failureDialogRequest )
			{
				failureDialogRequest = false;
				// Continue needs both the setting and the quest to allow it; otherwise the quest
				// goes straight to Retired.
				if( setting.canContinue && spec.canContinue )
				{
					var dialog = Instantiate( LoseDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
					failureDialog = dialog.GetComponent<dmLoseDialog>();
					failureDialog.Setup( dmPlayer.Instance.point.stone, GetAcquireData() );
				}
				else
				{
					//コンティニューできないなら撤退
					SetState( QuestState.Retired );
					SetInteractive( true );
				}
			}

			//ダイアログで選んだ結果
			if( failureDialog != null && failureDialog.done )
			{
				// The dialog's choice routes to Continue or Retired, and then the dialog is
				// closed.
				switch( failureDialog.method )
				{
				case dmLoseDialog.Method.Continue:
					SetState( QuestState.Continue );
					break;
				case dmLoseDialog.Method.Retired:
					SetState( QuestState.Retired );
					break;
				}
				SetInteractive( true );
				failureDialog.OnClickClose();
				failureDialog = null;
			}
		}

		/// <summary>
		/// Continue中処理。
		/// </summary>
		private void DoContinue()
		{
			// Closes any leftover lose dialog each frame, and starts the continue routine once on
			// entry.
			if( failureDialog != null )
			{
				failureDialog.OnClickClose();
				failureDialog = null;
			}
			if( stateChange )
			{
				StartCoroutine( ExecContinue() );
			}
		}

		/// <summary>
		/// コンティニュー処理。
		/// </summary>
		/// <returns></returns>
		private IEnumerator ExecContinue()
		{
			// Holds 1x speed until the routine pops it at the end.
			PushBattleSpeed();

			//警告SEを止める
			se.StopAlert();

			//コンティニューをサーバへ通知
			var api = new Api.Quest.Continue( 10 );
			// The Continue API is skipped for tutorials that do not connect.
			if( tutorial == null || tutorial.data.connectApiServer )
			{
				yield return Api.CallApi.Call<Api.Quest.Continue>( api );
			}

			//コンティニューのSE
			AudioClip continueClip = null;
			AudioSource continueSource = null;
			yield return dmBundleManager.Get().LoadAsset<AudioClip>( dmQuestSe.Continue, ( clip, r, m ) => {
				continueClip = clip;
			} );

			if( failureDialog != null )
			{
				failureDialog.OnClickClose();
				failureDialog = null;
			}

			//コンティニューのスチル再生
			var ccontrol = Instantiate( questContinueEffectControl, questEffect.transform );
			var controlPrefab = ccontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();
			bool animdone = false;
			Script_SpriteStudio_Root root = null;
			while( true )
			{
				// Waits until the continue still's root exists before playing it.
				root = controlPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null ) break;
				yield return null;
			}
			root.AnimationPlay(0, 1, -1, 0.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, System.Int32.MinValue, string.Empty, System.Int32.MaxValue);
			root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
			{
				animdone = true;
				return false;
			};

			// The continue sound uses a free SE source at 40% of SE volume.
			if( continueClip != null )
			{
				continueSource = dmSe.Instance.GetFreeAudioSource();
				continueSource.clip = continueClip;
				continueSource.volume = dmSe.volume * 0.4f;
				continueSource.loop = false;
				continueSource.Play();
			}

			//マナ全回復
			if( mana < maxMana ) mana = maxMana;

			//パネルとキャラのコンティニュー処理
			panelController.ExecContinue( this );
			// Keys are copied first so the loop can run ExecContinue on every character without
			// enumerating charadic directly.
			var keys = new List<int>( charadic.Keys );
			foreach( var key in keys )
			{
				charadic[key].ExecContinue();
			}

			// Increments the continue count trigger by 1.
			ChangeAddTriggerCond( dmTrigger.CountinueCount, 0, 0, null, 0, 0, null, 1 );

			//ゲートが壊れていたら作り直す
			if( map.spec.gate != null )
			{
				// A missing or destroyed gate is rebuilt from map data, and the gate HP trigger is
				// reset to its new HP.
				if( map.gate == null || map.gate.hp <= 0 )
				{
					if( map.gate != null ) map.gate.ClearObject();

					var gatespec = map.spec.gate;
					Quaternion rot = Quaternion.identity;
					float angle = 0f;
					if( gatespec.rot.HasValue )
					{
						rot = Quaternion.Euler( 0f, gatespec.rot.Value, 0f );
						angle = gatespec.rot.Value;
					}
					dmElementData gateelem = dmElementDataSet.Get().Find( gatespec.elementNo );
					map.gate = dmQuestChara.CreateObject( this, dmCharacter.CreateGate( gatespec ), "model/", gateelem.bundle, gateelem.prefab, gatespec.pos, rot, angle, null );
					map.gate.SetupGate( gatespec );
					ChangeSetTriggerCond( dmTrigger.CurrMasterGateHp, 0, 0, null, 0, 0, null, map.gate.hp );
				}
			}

			//倒された味方の援軍を復活させる
			if( degree.helpCharas != null )
			{
				foreach( var helper in degree.helpCharas )
				{
					int objno = 0;
					// Only helpers spawned earlier are considered. Living ones are kept, and enemy
					// helpers are not revived.
					if( !helpcharas.TryGetValue( helper.no, out objno ) ) continue;

					var chara = charaByObjNo( objno );
					if( chara != null && chara.hp >= 0 ) continue;

					var elem = dmElementDataSet.Get().Find( helper.elementNo );
					if( elem.isEnemy ) continue;

					var helpchara = CreateHelpChara( helper );
					// Subtracts the fallen helper from the kill counters, and the cached clear
					// subjects are dropped so they are searched again.
					ChangeAddTriggerCond( dmTrigger.Killed, helpchara.side, helpchara.baseElementNo, helpchara.spec.tags, helpchara.objectNo, 0, null, -1 );
					ChangeAddTriggerCond( dmTrigger.TotalKilledHelpChara, helpchara.side, helpchara.baseElementNo, helpchara.spec.tags, helpchara.objectNo, 0, null, -1 );
					charaForSuccess = null;
					charaForFailure = null;
				}
			}

			//スチルの終了を待つ
			while( !animdone ) yield return null;

			// After the still: input, HUD, speed and quest BGM are restored and Run resumes; Run
			// then resets its timer because prevState is Continue.
			SetInteractive( true );
			hudCanvas.gameObject.SetActive( true );
			PopBattleSpeed();
			dmBGM.Instance.CrossFade( spec.bgm );
			SetState( QuestState.Run );

			if( continueSource != null )
			{
				// The continue clip is detached and its audio data unloaded.
				continueSource.clip = null;
				continueClip.UnloadAudioData();
				continueClip = null;
			}
		}

		/// <summary>
		/// クエストのクリアBGMのロード
		/// </summary>
		/// <returns></returns>
		private IEnumerator WinBgmRoutine()
		{
			// Fades out, loads the intro and loop, and plays the loop once the intro's length has
			// passed on the scaled clock.
			dmBGM.Instance.FadeOut();

			float delay = 0.0f;
			AudioClip clearintro = null;
			yield return dmBGM.QuestClearIn.Load<AudioClip>( ( clip, r, m ) => {
				delay = Time.time + clip.length;
				clearintro = clip;
			} );

			AudioClip clearloop = null;
			yield return dmBGM.QuestClearLoop.Load<AudioClip>( ( clip, r, m ) => {
				clearloop = clip;
			} );

			if( clearintro != null )
			{
				dmBGM.Instance.Play( clearintro );
			}

			while( Time.time < delay ) yield return null;

			if( clearloop != null )
			{
				dmBGM.Instance.Play( clearloop );
			}
		}
		/// <summary>
		/// クリア画面のSEクラス
		/// </summary>
		public class WinSe
		{
			/// <summary>
			/// Result screen sounds. Load fills any that load; each Play* method skips a missing
			/// clip.
			/// </summary>
			public AudioClip challenge;		//チャレンジコンプリート
			public AudioClip firstClearFee;	//プレイヤー経験値
			public AudioClip challengeFee;	//所持品経験値
			public AudioClip playerLevelup;	//キャラ経験値
			public AudioClip skillLevelup;	//スキルレベルアップ
			/// <summary>
			/// SE読み込み
			/// </summary>
			/// <returns></returns>
			public IEnumerator Load()
			{
				//チャレンジ完了
				yield return dmBundleManager.Get().LoadAsset<AudioClip>( "se/", "challenge.bundle", "challenge.mp3", ( clip, r, m ) => {
					if( clip != null ) challenge = clip;
				} );
				//プレイヤー経験値	>プレイヤー（所持）経験値
				yield return dmBundleManager.Get().LoadAsset<AudioClip>( "se/", "achievement.bundle", "achievement.wav", ( clip, r, m ) => {
					if( clip != null ) firstClearFee = clip;
				} );
				//所持品経験値	>召喚器経験値
				yield return dmBundleManager.Get().LoadAsset<AudioClip>( "se/", "achievement.bundle", "achievement.wav", ( clip, r, m ) => {
					if( clip != null ) challengeFee = clip;
				} );
				//キャラ経験値 >キャラレベル
				yield return dmBundleManager.Get().LoadAsset<AudioClip>( "se/", "level_up.bundle", "level_up.wav", ( clip, r, m ) => {
					if( clip != null ) playerLevelup = clip;
				} );
				//スキル経験値 >召喚器レベル
				yield return dmBundleManager.Get().LoadAsset<AudioClip>( "se/", "level_up.bundle", "level_up.wav", ( clip, r, m ) => {
					if( clip != null ) skillLevelup = clip;
				} );
			}

			/// <summary>
			/// Each Play* method plays its clip through the shared SE player only when the clip
			/// loaded.
			/// </summary>
			public void PlayChallenge()
			{
				if( challenge != null ) dmSe.Instance.Play( challenge );
			}

			public void PlayFirstClearFee()
			{
				if( firstClearFee != null ) dmSe.Instance.Play( firstClearFee );
			}

			public void PlayChallengeFee()
			{
				if( challengeFee != null ) dmSe.Instance.Play( challengeFee );
			}

			public void PlayPlayerLevelup()
			{
				if( playerLevelup != null ) dmSe.Instance.Play( playerLevelup );
			}

			public void PlaySkillLevelup()
			{
				if( skillLevelup != null ) dmSe.Instance.Play( skillLevelup );
			}
		};
		//クエストクリアのＳＥ
		private WinSe winse;

		/// <summary>
		/// Null until WinSeLoad has created it.
		/// </summary>
		public WinSe winSe {
			get { return winse; }
		}

		//勝利した結果を受け取るAPI処理
		public Api.Quest.Win WinResult {
			get { return winResult; }
		}
		private Api.Quest.Win winResult;

		public Api.Quest.Stat WinStat {
			get { return winStat; }
		}
		private Api.Quest.Stat winStat;

		private IEnumerator CallWinResult()
		{
			//チュートリアルだったら勝利サーバを呼び出さない（後始末でサーバから持ってくる）
			if( tutorial == null || tutorial.data.connectApiServer ){
				// Sends the Win result, builds a Stat from it and sends that, then copies the
				// player and point data back. Stamina is refetched when the player level changed.
				yield return Api.CallApi.Call( winResult );

				//補正値を獲得して、更新をかける
				winStat = new Api.Quest.Stat( winStat, winResult );
				yield return Api.CallApi.Call( winStat );
				winResult.UpdateData( winStat.player, winStat.point );

				//プレイヤーのレベルアップがあったなら、スタミナ回復量を更新
				if( (winResult).player.level != winResult.beforePlayer.level )
				{
					yield return Api.CallApi.Call<Api.My.Stamina>( new Api.My.Stamina() );
				}
			}
			else
			{
				//完了フラグ
				winResult.Done( Api.Status.Success );
				winStat.Done( Api.Status.Success );
			}

			//チュートリアルでデッキを差し替えていたならユーザーデータを取り直す
			if( tutorial != null && tutorial.data.deckEnable ){
				// A tutorial that swapped in its own deck reloads the player's real characters,
				// master skills and deck.
				dmPlayer.Instance.deck.Clear();
				dmPlayer.Instance.characters.Clear();
				dmPlayer.Instance.masterskills.Clear();
				yield return Api.CallApi.Call<Api.My.Characters>( new Api.My.Characters() );
				yield return Api.CallApi.Call<Api.My.MasterSkills>( new Api.My.MasterSkills() );
				yield return Api.CallApi.Call<Api.My.Deck>( new Api.My.Deck() );
			}

			//終了カウンタ
			finishStatusToResultFlag--;
		}

		/// <summary>
		/// Finish中処理。
		/// </summary>
		private void DoFinish()
		{
			// On entry, input and panels stop, the HUD hides and speed resets. The win still, the
			// Win API, the clear BGM and the result sounds then start. The API, the sound load and
			// the still's end callback each lower finishStatusToResultFlag from 3.
			if( stateChange )
			{
				SetInteractive( false );
				inputController.SetFinish();

				panelController.SetModeFinish();

				if( sscPrefab != null )
				{
					dmDebug.LogError( "ERRORRRRRRRRRRRRRRRRRRRR SSC PREFAB ALREADY CREATED");
					Destroy(sscPrefab);
				}

				//警告SEを止める
				se.StopAlert();

				hudCanvas.gameObject.SetActive(false);

				//戦闘速度もとに
				battleSpeed = 1f;

				// 勝利時のスチル再生
				var scontrol = Instantiate( questWinEffectControl, questEffect.transform );
				sscPrefab = scontrol.GetComponent<Script_SpriteStudio_ControlPrefab>();

				winResult = new Api.Quest.Win( this );
				winStat = new Api.Quest.Stat( this );
				StartCoroutine( CallWinResult() );

				//ＢＧＭ還って
				StartCoroutine( WinBgmRoutine() );
				//ＳＥ取って
				StartCoroutine( WinSeLoad() );
			}

			if( sscPrefab != null )
			{
				var root = sscPrefab.GetComponentInChildren< Script_SpriteStudio_Root >();
				if( root != null )
				{
					// The still's end is one of the three completions counted down.
					root.FunctionPlayEnd = ( InstanceRoot, ObjectControl ) =>
					{
						sscPrefab = null;

						finishStatusToResultFlag--;
						return false;
					};

					sscPrefab = null;
				}
			}

			// When all three are done, normal quests go to Result. Tutorials wait until the
			// tutorial ends, then go to Result or clear the tutorial quest once.
			if( finishStatusToResultFlag == 0 )
			{
				//チュートリアルじゃなければ、普通に次の状態へ
				if( tutorial == null )
				{
					SetState( QuestState.Result );
				}
				else
				{
					//最終スチル再生後に次の状態へ進むかのフラグがたってるならリザルトへ
					if( tutorial.isTutorialEnded )
					{
						if( tutorial.data.hasResultState ) {
							SetState( QuestState.Result );
						} else {
							//復帰方法によってはチュートリアルを終了するまで待ちが必要
							if( tutorialEndRoutine == null )
							{
								ClearTutorialQuest();
							}
						}
					}
				}
			}
		}

		private Coroutine tutorialEndRoutine;

		/// <summary>
		/// チュートリアルクエストをクリアする
		/// </summary>
		private void ClearTutorialQuest()
		{
			//シーン変更を待たずにプールを削除する
			ClearPool();

			//チュートリアル終了
			if( tutorialEndRoutine != null ) return;
			// The routine handle guards against starting the tutorial end twice; its callback
			// leaves the scene.
			tutorialEndRoutine = StartCoroutine( Tutorial.dmTutorialManager.Instance.TutorialEnd( dmPlayer.Instance.tutorial, setting =>
			{
				ClearSceneChange( setting );
			} ) );
		}

		/// <summary>
		/// 勝利時のSEを読み込む
		/// </summary>
		/// <returns></returns>
		private IEnumerator WinSeLoad()
		{
			//既にロード済みだったら飛ばす
			if( winse != null ) {
				// Already loaded, so it counts as done right away.
				finishStatusToResultFlag--;
				yield break;
			}
			winse = new WinSe();
			yield return winse.Load();
			finishStatusToResultFlag--;
		}

		/// <summary>
		/// Result中処理。
		/// </summary>
		private void DoResult()
		{
			// On entry the pause and go buttons are hidden, speed resets, the first result dialog
			// opens and the effect pools are cleared.
			if( stateChange )
			{
				//ポーズボタンをはずす
				pauseButton.gameObject.SetActive( false );

				if( goButton != null ) goButton.gameObject.gameObject.SetActive( false );

				//戦闘スピードもとに
				battleSpeed = 1f;

				//成功ダイアログ1を作る
				var dialog = Instantiate( WinDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
				successDialog1 = dialog.GetComponent<dmResult1Dialog>();

				//各種解除
				ClearPool();
			}

			//ダイアログ１完了で、
			if( successDialog1 != null && successDialog1.done )
			{
				//成功ダイアログ２を作る
				var dialog2 = Instantiate( WinDropItemDialogPrefab, uiCanvas.GetComponent<RectTransform>(), false );
				// The second dialog replaces the first once the first reports done.
				successDialog2 = dialog2.GetComponent<dmResult2Dialog>();

				//成功ダイアログ1を削除する
				Destroy( successDialog1.gameObject );
				successDialog1 = null;
			}

			if( successDialog2 != null && successDialog2.done )
			{
				//成功ダイアログ2を削除する
				Destroy( successDialog2.gameObject );
				successDialog2 = null;

				//完了後にフレンドのダイアログが出る場合
				var data = GetFriendData();
				// Only a guest friend triggers the friend dialog; otherwise the quest leaves right
				// away.
				if( data != null && data.kind == dmFriendKind.Guest ) {
					//フレンド強化ダイアログを作り、
					var dialog = Instantiate( FriendConfirmDialogPrefab, uiCanvas.GetComponent<RectTransform>() );
					friendDialog = dialog.GetComponent<dmFriendConfirmDialog>();
					//情報を設定。
                    friendDialog.Setup( data );
				}

				//そうでないならチュートリアルだったらチュートリアル完了になる。
				if( friendDialog == null ) {
					// Normal quests change scene; tutorials go through ClearTutorialQuest.
					if( tutorial == null ) ClearSceneChange();
					else ClearTutorialQuest();
				}
			}

			//完了後にフレンドのダイアログが出る場合
			if( friendDialog != null && friendDialog.done )
			{
				// After the friend dialog the same exit applies.
				Destroy( friendDialog.gameObject );
				friendDialog = null;
				//「本番」なら遷移
				if( tutorial == null ) ClearSceneChange();
				else ClearTutorialQuest();
			}
		}

		/// <summary>
		/// ゲームを抜けるための整理をしてシーン変更を行う処理
		/// </summary>
		/// <param name="setting">ここで指定していないシーン設定</param>
		private void ClearSceneChange( dmSceneController.ISceneSetting setting = null )
		{
			//シーン設定が指定されていないならクエストの選択画面へ
			if( setting == null ) {
				// With no target scene, the quest returns to quest choice for this quest and
				// degree.
				setting = new Ready.dmQuestChoiceSetting( spec.genre, spec.no, spec.degreeIndex( degree ) );
			}

			//クエスト後のシナリオあるならシーン前に指定する
			if( playAfterScenario_ && spec.afterScenarioId != null )
			{
				//クエスト後のシナリオ
				setting = new dmScenarioSetting( dmScenarioSetting.PlayMode.QuestAfter, spec.no, setting );
			}

			//ここから離脱する整理
			dmSceneController.Instance.LoadScene( setting.sceneName, setting, null, () => {
				// ClearObject runs once the new scene has loaded.
				ClearObject();
			} );
		}

		/// <summary>
		/// フレンドのデータを取得
		/// </summary>
		/// <returns></returns>
		private Ready.dmReadyFriendData GetFriendData()
		{
			// Null when the scene setting is not a quest setting or has no friend.
			var setting = dmSceneController.Instance.sceneSettting as dmQuestSetting;
			if( setting != null && setting.friend != null ) return setting.friend;
			return null;
		}

		/// <summary>
		/// キャラをインスタンス化する。
		/// </summary>
		/// <param name="chara">作りたいキャラの情報</param>
		/// <param name="chipPos">座標</param>
		/// <param name="angle">向く方向</param>
		/// <returns></returns>
		public dmQuestChara CreateObject( dmCharacter chara, dmChipPos chipPos, float angle = 0f, dmCharacter popupMonster = null )
		{
			// Floor indexes below 0 are rejected, and null is returned.
			if( chipPos.y < 0 || chipPos.y > map.floors.Count ) return null;

			//角度を作って
			Quaternion rot = Quaternion.Euler( 0f, angle, 0f );
			dmQuestChara obj = dmQuestChara.CreateObject( this, chara, "model/", chara.elem.bundle, chara.elem.prefab, chipPos, rot, angle, popupMonster );

			//召喚後経過時間記録
			if( !summonedList_.ContainsKey( chara.baseElementNo ) )
			{
				// Only the first creation of each base element records its lap, and the same holds
				// for each tag below. SummonTime counts from there.
				summonedList_.Add( chara.baseElementNo, lap );
			}
			if( chara.elem.tags != null )
			{
				//召喚後人格経過時間記録
				foreach( var item in chara.elem.tags )
				{
					if( !summonedPersonalitiesList_.ContainsKey( item ) )
					{
						summonedPersonalitiesList_.Add( item, lap );
					}
				}
			}

			//サイド判定に必要で表示クリックキャラから呼ばれた時だけ表示されるものを置いておく
			if( obj.side < summonSide_.Length && summonSide_[obj.side] == 0 )
			{
				// The first lap per side is kept; a value of 0 means the side has not appeared
				// yet.
				summonSide_[obj.side] = lap;
			}
			DebugLog("MAKE "+ chara.elem.name + "Lv:"+chara.level+", HP:"+obj.hp+", ATK:"+chara.atk );
			return obj;
		}
		//召喚後経過時間計測用
		private Dictionary<int,float> summonedList_ = new Dictionary<int, float>();
		//召喚後人格経過時間計測用
		private Dictionary<string,float> summonedPersonalitiesList_ = new Dictionary<string, float>();
		//サイドごとの初召喚経過時間
		private float[] summonSide_ = new float[3];

		/// <summary>
		/// キャラ用のHUDを作る。
		/// </summary>
		/// <param name="chara"></param>
		/// <returns></returns>
		public dmHud MakeHud( dmQuestChara chara )
		{
			//体力バー非表示キャラはスキップ
			if( chara.spec.type==dmElementData.ElementType.Obstacle && !chara.spec.canBroken ) return null;
			//体力バー非表示キャラはスキップ（ギミック）
			if( chara.spec.type == dmElementData.ElementType.Gimmick && !chara.spec.canBroken ) return null;

			// Indestructible obstacles and gimmicks get no HUD. Friend characters get the friend
			// icon.
			var hud = Instantiate( hudPrefab, hudCanvas.GetComponent<Transform>() );
			hud.Setup( chara, !chara.chara.friendFlag ? null : FriendHudIconImage );
			return hud;
		}

		/// <summary>
		/// ヒットマークプレハブのロード
		/// </summary>
		private void LoadHitMarkPrefabs()
		{
			// Loads one prefab per DivisionType value, numbered 0 to 5, naming each file by a
			// prefix plus the first letter of the division name. dmHitMark is added to the prefab
			// if missing so every clone carries it.
			hitmarkPrefab = new GameObject[6];

			for(int i = 0;i < 6;i++){
				dmElementData.DivisionType divType = (dmElementData.DivisionType)i;
				string fileName = "hiti_2_" + divType.ToString().Substring(0, 1);
				hitmarkPrefab[i] = dmBundleManager.Get().GetPrefab( "effect/", "hit", fileName );
				if( hitmarkPrefab[i].GetComponent<dmHitMark>() == null ) {
					hitmarkPrefab[i].AddComponent<dmHitMark>();
				}
			}
		}

		/// <summary>
		/// Healギミック用のマーキングエフェクトのプレハブのロード
		/// </summary>
		private IEnumerator LoadHealPrefab()
		{
			// The heal mark component is taken from the prefab, or added to it if missing.
			yield return dmBundleManager.Get().LoadAsset<GameObject>( "effect/", "buff", "effect_heal", (prefab, r, m) => {
				if( prefab != null )
				{
					healPrefab = prefab.GetComponent<dmHitMark>();
					if( healPrefab == null ) healPrefab = prefab.AddComponent<dmHitMark>();
				}
			});
		}

		/// <summary>
		/// キャラ誕生エフェクトの発生。
		/// </summary>
		/// <param name="chara"></param>
		/// <returns></returns>
		public GameObject MakeBirthEffect( dmQuestChara chara )
		{
			//誕生時のエフェクト取り出し
			string filename = null;
			// Only gimmicks, monsters, circles and daemons have a birth effect; other types return
			// null.
			switch( chara.spec.type )
			{
			case dmElementData.ElementType.Gimmick: //ギミック
				filename = "Placement_gimic";
				break;
			case dmElementData.ElementType.Monster: //モンスター
				filename = "Placement_monster";
				break;
			case dmElementData.ElementType.Circle://サークル
				filename = "Placement_seal";
				break;
			case dmElementData.ElementType.Daemon://デーモン
				filename = "Placement_demon";
				break;
			case dmElementData.ElementType.Gate://ゲート
				break;
			case dmElementData.ElementType.Enemy://エネミー
				break;
			case dmElementData.ElementType.Obstacle://障害物
				break;
			}
			if( filename == null ) return null;

			var obj =  dmBundleManager.Get().GetPrefab( "effect/", "lifecycle", filename );
			if( obj == null ) return null;
			// Any exception while instantiating is swallowed, and null is returned.
			try
			{
				return Instantiate( obj, chara.transform.position + chara.centerPosition, Quaternion.identity );
			}
			catch
			{

			}
			return null;
		}

		/// <summary>
		/// キャラ死亡エフェクトの発生。
		/// </summary>
		/// <param name="chara"></param>
		/// <returns></returns>
		public GameObject MakeRemoveEffect( dmQuestChara chara )
		{
			//killエフェクト取り出し
			string filename = "death_A";
			// death_A is used for any type without its own case; the gate has no effect at all.
			switch( chara.spec.type )
			{
			case dmElementData.ElementType.Gimmick:		//ギミック
				filename = "death_G";
				break;
			case dmElementData.ElementType.Monster:	//モンスター
				filename = "death_M";
				break;
			case dmElementData.ElementType.Daemon:	//デーモン
				filename = "death_D";
				break;
			case dmElementData.ElementType.Gate://ゲート
				//ゲートが消えたらクリアなのでエフェクトはなし。
				filename = null;
				break;
			}
			if( filename == null ) return null;

			//消えるエフェクト再生
			if( chara.visible ) chara.quest.se.PlayDead( chara );

			// A missing prefab or a failed instantiate returns null.
			var source = dmBundleManager.Get().GetPrefab( "effect/", "lifecycle", filename );
			if( source == null ) return null;

			try { return Instantiate( source, chara.transform.position, Quaternion.identity ); }
			catch { }
			return null;
		}

		/// <summary>
		/// ダメージエフェクトはプール経由で生成する 最大プール数はObjectPool.MaxQueue
		/// </summary>
		public ObjectPool<dmDamageEffect> DamagEeffectPool {
			// Shared pool for damage number effects.
			get { return damageeffectPool; }
		}
		private ObjectPool<dmDamageEffect> damageeffectPool = new ObjectPool<dmDamageEffect>();

		/// <summary>
		/// ヒットマークのプールから取得
		/// </summary>
		private dmHitMark GetHitmarkFromPool( Vector3 pos, dmResourceData hiteffect, dmElementData.DivisionType div )
		{
			// The pool is chosen by the explicit resource when one is given, otherwise by
			// division. Pools are created on first use.
			ObjectPool<dmHitMark> pool = null;
			//リソースがあったらリソースでプール
			if( hiteffect != null )
			{
				if( !hiteffectPool.TryGetValue( hiteffect, out pool ) )
				{
					pool = new ObjectPool<dmHitMark>();
					hiteffectPool.Add( hiteffect, pool );
				}
			}
			else
			{
				//属性でプールする
				if( !divisionPool.TryGetValue( div, out pool ) )
				{
					pool = new ObjectPool<dmHitMark>();
					divisionPool.Add( div, pool );
				}
			}

			//ポップして存在すればプールから取る
			dmHitMark work = pool.Pop();
			if( work != null )
			{
				work.transform.position = pos;
			}
			else
			{
				GameObject obj = null;
				if( hiteffect != null )
				{
					obj = Instantiate( hiteffect.prefab, pos, Quaternion.identity );
				}
				else
				{
					//属性で作る
					try
					{
						// A division with no loaded prefab throws here, and null is returned.
						obj = Instantiate( hitmarkPrefab[(int)div], pos, Quaternion.identity );
					}
					catch
					{
						return null;
					}
				}
				work = obj.GetComponent<dmHitMark>();
				if( work == null ) work = obj.AddComponent<dmHitMark>();
				// The new object records its pool as owner.
				work.owner = pool;
			}

			return work;
		}

		/// <summary>
		/// キャラ回復のエフェクトはプール経由で生成する。
		/// </summary>
		public GameObject MakeHealMark( dmQuestChara chara )
		{
			// Any exception returns null; a missing heal prefab also returns null.
			try
			{
				//ポップして存在すればプールから取る
				dmHitMark work = healeffectPool.Pop();
				if( work == null )
				{
					if( healPrefab == null ) return null;

					work = Instantiate( healPrefab );
					work.owner = healeffectPool;
				}

				work.transform.SetPositionAndRotation( chara.transform.position + chara.centerPosition, Quaternion.Euler( -90f, 0f, 0f ) );
				//オブジェクト名書き換え
				work.name = chara.objectNo.ToString() + chara.transform.position.ToString();

				return work.gameObject;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// HealEffectのサウンドを再生
		/// </summary>
		public void PlayHealSe()
		{
            // Silent until the heal clip has loaded.
            if( healClip.clip != null ) dmSe.Instance.Play( healClip.clip );
        }

		/// <summary>
		/// キャラへのダメージマークのエフェクトはプール経由で生成する。
		/// 座標はキャラ座標に行われる
		/// </summary>
		/// <param name="chara">動かしてほしいキャラ</param>
		/// <param name="lifetime">生存時間（秒)</param>
		/// <returns></returns>
		public GameObject MakeHitMark( dmQuestChara chara, dmResourceData hiteffect, dmElementData.DivisionType div, float lifetime = 1.0f, float scale = 1.0f )
		{
			//位置計算
			Vector3 pos = chara.transform.position + chara.centerPosition + chara.spec.damageEffectPos;
			//プールされているゲームオブジェクトを取り出す
			dmHitMark effect  = GetHitmarkFromPool( pos, hiteffect, div );
			//スケール設定がされていたら設定
			if( scale != 1.0f )
			{
				// Scale is written only when it differs from 1. The value is also stored on the
				// effect along with its lifetime.
				Vector3 localScale = new Vector3( scale, scale, scale );
				effect.gameObject.transform.localScale = localScale;
			}
			effect.scale = scale;
			//寿命記録
			effect.lifecycle = lifetime;

			return effect.gameObject;
		}

		/// <summary>
		/// カーソルを作る。
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="signal"></param>
		/// <returns></returns>
		public dmCursor MakeCursor( dmChipPos pos, bool signal )
		{
			//配置場所
			var point = map.ChipPos2World( pos );
			// Raised 0.1 above the chip's world position.
			point.y = point.y + 0.1f;
			//生成させる
			var obj = Instantiate( cursorPrefab, point, Quaternion.identity );
			//モード設定してからのStartになる。
			obj.signaled = signal;
			return obj;
		}

		public Color GetCursorColor( int index )
		{
			// 0 gives the first colour; any other index gives the second.
			return (index==0) ? cursorColors[0] : cursorColors[1];
		}

		/// <summary>
		/// 召喚可能を示す枠の表示位置設定
		/// </summary>
		private void UpdateSummonOkPlate()
		{
			// Runs only while the plate is visible.
			if( !summonOkPlateVisible ) return;

			if( summonOkCursor != null )
			{
				// Keeps the cursor in the colour chosen when the plate was shown.
				summonOkCursor.color = summonOkColor;
			}
			//フロアの奥行きの終端
			int width = floor.spec.size.x-1;
			//ゲートがこのフロアなら
			if( map.spec.gate!=null && map.spec.gate.pos.y == currFloor ){
				// The gate's column is excluded from the range on its floor.
				--width;
			}

			//召喚可能な最小座標
			int min = 0;
			//召喚可能範囲の条件
			switch( summonOkByFront )
			{
			case SummonOkFlag.All:	//無条件
				break;
			case SummonOkFlag.ExceptZero:	//ゼロ列を除く
				// Column 0 is excluded.
				min = 1;
				break;
			case SummonOkFlag.ByFront:	//今のフロントを除く
				// Uses the current front, raised to at least 1. When no column is left the plate
				// is hidden but summonOkPlateVisible stays true, so it reappears once space opens.
				min = MinimamPlacementPosition( currFloor );
				if( min < 1 ) min = 1;	//ゼロ列ならライン＋１から
				if( min >= floor.spec.size.x ){
					summonOkPlane.SetActive( false );
					return;
				}
				break;
			}

			//カーソルの最小座標
			Vector3 min3 = map.ChipPos2World( new dmChipPos( min, currFloor, 0 ) );
			//カーソルの最大座標
			Vector3 max3 = map.ChipPos2World( new dmChipPos( width, currFloor, floor.spec.size.z-1 ) );
			//その他のプロパティは初期化時固定で良い

			//大きさを計算
			Vector3 size = Vector3Size( min3, max3 );
			//場所を計算
			Vector3 cd = (min3 + max3)/2f;
			// Centred between the corners and lifted 0.05 in y.
			cd.y = cd.y + 0.05f;

			//設定
			summonOkPlane.transform.localScale = new Vector3( size.x, 1f, size.z );
			summonOkPlane.transform.position = cd;

			//召喚可能枠の可視化
			if( !summonOkPlane.activeSelf ){
				// Turned back on after a frame where no column was left.
				summonOkPlane.SetActive( true );
			}
		}

		private Vector3 Vector3Size( Vector3 v1, Vector3 v2 )
		{
			Vector3 ret = Vector3.zero;
			// Inclusive span: corners at x 2 and 10 give 9.
			ret.x = (( v1.x < v2.x ) ? v2.x - v1.x : v1.x - v2.x) + 1f;
			ret.y = 0f;
			ret.z = (( v1.z < v2.z ) ? v2.z - v1.z : v1.z - v2.z) + 1f;
			return ret;
		}

		/// <summary>
		/// 召喚可能を示すプレートを表示しているか。
		/// </summary>
		private bool summonOkPlateVisible = false;

		public class CondValue
		{
			/// <summary>
			/// value holds the measure. inc and dec are sticky flags that, once set, are never
			/// cleared by this class.
			/// </summary>
			public int value;
			public bool inc;
			public bool dec;

			/// <summary>
			/// The starting value sets inc when positive and dec when negative; 0 sets neither.
			/// </summary>
			public CondValue( int val )
			{
				value = val;
				if( val > 0 ) inc = true;
				if( val < 0 ) dec = true;
			}

			public static int GetIntValue( dmQuest quest, dmTrigger trigger, CondValue value )
			{
				// A missing value falls back to the trigger default.
				return (value==null) ? quest.GetDefaultCondValue( trigger ) : value.value;
			}

			public static float GetFloatValue( dmQuest quest, dmTrigger trigger, CondValue value )
			{
				// Divides by the coefficient to undo the scaling done by the float Change*
				// overloads; a missing value returns the default unscaled.
				return (value==null) ? quest.GetDefaultCondValue( trigger ) : ((value.value*1f) / dmTriggerHelper.GetCondCoef( trigger ));
			}

			public void Set( int val )
			{
				// inc or dec follow the direction of the change.
				if( val > value ) inc = true;
				if( val < value ) dec = true;
				value = val;
			}

			public void Add( int val )
			{
				// inc or dec follow the sign of the increment.
				value += val;
				if( val > 0 ) inc = true;
				if( val < 0 ) dec = true;
			}

			public void Max( int val )
			{
				// Flags follow the sign of the input, and the value only rises.
				if( val > 0 ) inc = true;
				if( val < 0 ) dec = true;
				if( value < val ) value = val;
			}

			public void Min( int val )
			{
				// Flags follow the sign of the input, and the value only falls.
				if( val > 0 ) inc = true;
				if( val < 0 ) dec = true;
				if( value > val ) value = val;
			}

			public override string ToString()
			{
				return "value:" + value + "/inc:" + (inc ? "O" : "X") + "/dec:" + (dec ? "O" : "X");
			}

			public override bool Equals( object obj )
			{
				var val = obj as CondValue;
				if( val == null ) return false;
				// Equal when value and both flags match; the hash code uses value only.
				return (value == val.value && inc == val.inc && dec == val.dec);
			}

			public override int GetHashCode()
			{
				return value;
			}
		}

		/// <summary>
		/// The All table holds one entry per trigger.
		/// </summary>
		private Dictionary<dmTrigger, CondValue> allConds = new Dictionary<dmTrigger, CondValue>();
		/// <summary>
		/// These tables hold one entry per trigger and per filter key.
		/// </summary>
		private Dictionary<dmTrigger, Dictionary<int, CondValue>> sideConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();
		private Dictionary<dmTrigger, Dictionary<int, CondValue>> elemConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();
		private Dictionary<dmTrigger, Dictionary<string, CondValue>> personConds = new Dictionary<dmTrigger, Dictionary<string, CondValue>>();
		private Dictionary<dmTrigger, Dictionary<int, CondValue>> charaConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();

		/// <summary>
		/// These tables are keyed by trigger, then object or element, then target element or
		/// personality.
		/// </summary>
		private Dictionary<dmTrigger, Dictionary<int, Dictionary<int, CondValue>>> charaElemConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<int, CondValue>>>();
		private Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>> charaPersonConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>>();
		private Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>>  elemPersonConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>>();

		[System.Serializable]
		public class Setting
		{
			/// <summary>
			/// Feature switches. Tutorials and degree prohibits turn them off, and input and panels
			/// read them.
			/// </summary>
			public bool immortalDaemonAndCircle = false;
			public bool canActiveSkill = true;
			public bool canRealtimeEvolve = true;
			public bool canContinue = true;
			public bool canSummonDaemon = true;
			public bool canSummonMonster = true;
			public bool canSummonGimmick = true;
			public bool canSummonMasterSkill = true;
			public bool canClickPause = true;
			public bool canDisplayCharaDialog = true;
			/// <summary>
			/// One flag per summon slot, five per panel.
			/// </summary>
			public bool[] canClickSummonDaemon = new bool[] {true,true,true,true,true};
			public bool[] canClickSummonMonster = new bool[] {true,true,true,true,true};
			public bool[] canClickSummonGimmick = new bool[] {true,true,true,true,true};
			public bool[] canClickSummonMasterSkill = new bool[] {true,true,true,true,true};
			public bool canClickSlotChange = true;
			public bool canClickChangeToDaemon = true;
			public bool canClickChangeToMonster = true;
			public bool canClickChangeToGimmick = true;
			public bool canClickChangeToMasterSkill = true;
		};
		/// <summary>
		/// Shared instance; Start and SetupTutorial change its fields in place.
		/// </summary>
		public Setting setting = new Setting();

		/// <summary>
		/// リザルトへ遷移するまでの残り完了数（API、SE、スチル）
		/// </summary>
		private int finishStatusToResultFlag = 3;
		/// <summary>
		/// 遷移前に破棄しておくオブジェクトのプール
		/// </summary>
		private void ClearPool()
		{
			// Empties every effect pool. Effects currently in use are not touched.
			foreach( var p in hiteffectPool.Values )
			{
				p.ClearObject();
			}
			foreach( var p1 in divisionPool.Values )
			{
				p1.ClearObject();
			}

			//リアルタイム進化エフェクトのプールを個別にクリア
			daemonEffectForRealtimeEvolvePool.ClearObject();
			daemonEffectForActiveSkillPool.ClearObject();

			healeffectPool.ClearObject();
		}

		/// <summary>
		/// オブジェクト削除
		/// </summary>
		private void ClearObject()
		{
			// Tears down the quest: hides the HUD, stops the alert, clears the map, replaces every
			// condition table and the character dictionary with empty ones, resets object
			// numbering, and clears pools and the singleton.
			hudCanvas.gameObject.SetActive( false );

			//警告SEを止める
			se.StopAlert();

			//フロアからゲートとか拾えない
			map.ClearObject();

			// New dictionaries replace the old ones, so inner lists handed out earlier keep their
			// old contents.
			allConds = new Dictionary<dmTrigger, CondValue>();
			sideConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();
			elemConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();
			personConds = new Dictionary<dmTrigger, Dictionary<string, CondValue>>();
			charaConds = new Dictionary<dmTrigger, Dictionary<int, CondValue>>();
			charaElemConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<int, CondValue>>>();
			charaPersonConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>>();
			elemPersonConds = new Dictionary<dmTrigger, Dictionary<int, Dictionary<string, CondValue>>>();

			loaded = false;
			//現在の識別番号
			objectNoNumber = 0;
			charadic = new Dictionary<int, dmQuestChara>();

			if( summonOkPlane != null ) Destroy( summonOkPlane );

			FinalizeDebugPopText();
			ClearPool();
			ResetInstance();
		}

		/// <summary>
		/// 召喚数集計
		/// </summary>
		public void ChangeSummonCountCond( int elemno, int side, dmElementData.ElementType type, dmElementData.DivisionType div, HashSet<string> tags )
		{
			//ギミックは撃破対象にはいらない
			if( summonType != SummonType.Gimmick )
			{
				//限定条件から外れた人格判定用
				if( tags!=null ){
					// Keys are copied first, because writing values through the indexer while
					// enumerating Keys can invalidate the enumerator. Any personality this summon
					// lacks is marked 0.
					foreach( var key in new List<string>( summonOnlyPersonalityChecker.Keys ) ){
						if( !tags.Contains(key) ){
							summonOnlyPersonalityChecker[key] = 0;
						}
					}
				} else {
					// A summon with no tags clears every personality.
					foreach( var key in new List<string>( summonOnlyPersonalityChecker.Keys ) ){
						summonOnlyPersonalityChecker[key] = 0;
					}
				}
			
				//総召喚回数
				ChangeAddTriggerCond( dmTrigger.TotalSummonCount, side, elemno, tags, 0, 0, null, 1 );
				//総召喚回数-属性
				ChangeAddTriggerCond( GetDivisionTrigger( div, dmTrigger.TotalSummonCountVoid ), 0, 0, null, 0, 0, null, 1 );
			}
			//召喚回数-種類
			switch( type )
			{
			// The gimmick exclusion tests the selected panel (summonType), while these per-type
			// counters use the type argument.
			case dmElementData.ElementType.Circle:
				ChangeAddTriggerCond( dmTrigger.TotalSummonCountCircle, 0, 0, null, 0, 0, null, 1 );
				break;
			case dmElementData.ElementType.Daemon:
				ChangeAddTriggerCond( dmTrigger.TotalSummonCountDaemon, 0, 0, null, 0, 0, null, 1 );
				break;
			case dmElementData.ElementType.Gimmick:
				ChangeAddTriggerCond( dmTrigger.TotalSummonCountGimmick, 0, 0, null, 0, 0, null, 1 );
				break;
			case dmElementData.ElementType.Monster:
				ChangeAddTriggerCond( dmTrigger.TotalSummonCountMonster, 0, 0, null, 0, 0, null, 1 );
				break;
			}

			//配置前は別条件を増加
			if( state == QuestState.Ready )
			{
				//ギミックは撃破対象にはいらない
				if( summonType != SummonType.Gimmick )
				{
					//Ready中総召喚回数
					ChangeAddTriggerCond( dmTrigger.ReadySummonCount, 0, 0, null, 0, 0, null, 1 );
					//Ready中総召喚回数-属性
					ChangeAddTriggerCond( GetDivisionTrigger( div, dmTrigger.ReadySummonCountVoid ), 0, 0, null, 0, 0, null, 1 );
				}
				//召喚回数-種類
				switch( type )
				{
				// Ready summons also count toward the Ready counters.
				case dmElementData.ElementType.Circle:
					ChangeAddTriggerCond( dmTrigger.ReadySummonCountCircle, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Daemon:
					ChangeAddTriggerCond( dmTrigger.ReadySummonCountDaemon, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Gimmick:
					ChangeAddTriggerCond( dmTrigger.ReadySummonCountGimmick, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Monster:
					ChangeAddTriggerCond( dmTrigger.ReadySummonCountMonster, 0, 0, null, 0, 0, null, 1 );
					break;
				}

			//配置後は配置中の条件を増加
			} else if( state == QuestState.Run )
			{
				//ギミックは撃破対象にはいらない
				if( summonType != SummonType.Gimmick )
				{
					//総召喚回数
					ChangeAddTriggerCond( dmTrigger.PlaySummonCount, 0, 0, null, 0, 0, null, 1 );
					//総召喚回数-属性
					ChangeAddTriggerCond( GetDivisionTrigger( div, dmTrigger.PlaySummonCountVoid ), 0, 0, null, 0, 0, null, 1 );
				}
				//召喚回数-種類
				switch( type )
				{
				// Run summons also count toward the play counters; other states only update the
				// totals.
				case dmElementData.ElementType.Circle:
					ChangeAddTriggerCond( dmTrigger.PlaySummonCountCircle, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Daemon:
					ChangeAddTriggerCond( dmTrigger.PlaySummonCountDaemon, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Gimmick:
					ChangeAddTriggerCond( dmTrigger.PlaySummonCountGimmick, 0, 0, null, 0, 0, null, 1 );
					break;
				case dmElementData.ElementType.Monster:
					ChangeAddTriggerCond( dmTrigger.PlaySummonCountMonster, 0, 0, null, 0, 0, null, 1 );
					break;
				}
			}
		}

		/// <summary>
		/// マウス座標からチップ座標へ変換
		/// </summary>
		/// <returns></returns>
		public dmChipPos MousePos2ChipPos()
		{
			// Converts the current mouse position.
			return ScreenPos2ChipPos( Input.mousePosition );
		}

		/// <summary>
		/// スクリーン座標からチップ座標へ変換
		/// </summary>
		/// <returns></returns>
		public dmChipPos ScreenPos2ChipPos( Vector3 screenPos )
		{
			//ここでY=0.0平面上の座標を得る。カメラが水平を向いていないなら当然このメソッドは不適切。
			Ray ray = gameCamera.ScreenPointToRay( screenPos );
			// Intersects the camera ray with the horizontal plane at the current floor's base
			// elevation: origin y 10, elevation 0 and direction y -0.5 give d = 20.
			float d = ( ray.origin.y - floor.baseElevation ) / Mathf.Abs( ray.direction.y );
			var worldPos = ray.origin + ray.direction * d;
			return map.World2ChipPos( worldPos );
		}

		/// <summary>
		/// スクリーン座標からチップ座標へ変換
		/// </summary>
		/// <returns></returns>
		public dmChipPos ScreenPos2ChipPos( Vector2 screenPos )
		{
			// Widens to Vector3 with z 0.
			var cp3 = new Vector3( screenPos.x, screenPos.y, 0 );
			return ScreenPos2ChipPos( cp3 );
		}

		/// <summary>
		/// スクリーン座標からワールド座標の地面変換
		/// </summary>
		/// <returns></returns>
		public Vector3 ScreenPos2Ground( Vector3 screenPos )
		{
			//ここでY=0.0平面上の座標を得る。カメラが水平を向いていないなら当然このメソッドは不適切。
			Ray ray = gameCamera.ScreenPointToRay( screenPos );
			// Same plane intersection, returning the world point.
			float d = (ray.origin.y-floor.baseElevation) / Mathf.Abs( ray.direction.y );
			return ray.origin + ray.direction * d;
		}

		/// <summary>
		/// ボタンへのタップを通知する。
		/// </summary>
		/// <param name="button"></param>
		public void OnClickButton( GameObject button )
		{
			// Hands the click to the input controller.
			inputController.OnClickButton( this, button );
		}


		/// <summary>
		/// スロットを丸ボタンへのドラッグを最初の座標で通知する。
		/// </summary>
		/// <param name="button"></param>
		public void OnDownSlotButton( Vector2 screenPos, float minflicklimit )
		{
			// Ignored when slot change is off; otherwise the window sound plays before the
			// controller handles the drag.
			if( !setting.canClickSlotChange ) return;

			//SEを再生する
			se.PlaySlotWindow();

			inputController.OnDownSlotButton( this, screenPos, minflicklimit );
		}

        /// <summary>
        /// リアルタイム進化のセット
        /// </summary>
        /// <param name="elem"></param>
        public void SetRealtimeEvolve(dmElementData elem)
        {
            // Ignored when realtime evolution is off.
            if( !setting.canRealtimeEvolve ) return;
            DebugLog( "REALTIME EVOLVE:" + elem.name );
            //リアルタイム進化先サーチが増えるため、サークルの時はモンスターのIDをレアルタイム進化に記録しておく
            realtimeEvolve_.Add( elem.no );
            // A circle also records its creature. A non-circle records its base element for the
            // count, and a monster also records its circle from the lazy data map.
            if(elem.type == dmElementData.ElementType.Circle ) {
                //サークルだったらモンスターのIDを加算
                realtimeEvolve_.Add( elem.circle.creatureNo );
            }
            else {
                //リアルタイム進化を記録
                realtimeEvolveWithoutCircle_.Add( elem.baseElementNo );

                //リアルタイム進化先のサーチでエルピス対応。
                if( elem.type == dmElementData.ElementType.Monster )
                {
                    int circleno = 0;
                    var lazy = dmElementDataSet.Get().lazyData();
                    if( lazy!=null && lazy.elem2circle.TryGetValue( elem.no, out circleno ) ) {
                        realtimeEvolve_.Add( circleno );
                    }
                }
            }

            // 進化の素材側
            if( elem.baseElementNo != elem.no )
            {
                // For an evolved element, the base element and its creature or circle are recorded
                // too.
                dmElementData baseelement = dmElementDataSet.Get().Find( elem.baseElementNo );
                if( baseelement != null )
                {
                    //リアルタイム進化先
                    if( !realtimeEvolve_.Contains( baseelement.no ) ) realtimeEvolve_.Add( baseelement.no );
                    //リアルタイム進化先があればサークルの時はモンスターのIDをレアルタイム進化に記録しておく
                    if( baseelement.type == dmElementData.ElementType.Circle ) {
                        //サークルだったらモンスターのIDを加算
                        if( !realtimeEvolve_.Contains( baseelement.circle.creatureNo ) ) realtimeEvolve_.Add( baseelement.circle.creatureNo );
                    }
                    else if( baseelement.type == dmElementData.ElementType.Monster )
                    {
                        int basecircleno = 0;
                        var lazy = dmElementDataSet.Get().lazyData();
                        if( lazy!=null && lazy.elem2circle.TryGetValue( baseelement.no, out basecircleno ) && !realtimeEvolve_.Contains( basecircleno ) ) realtimeEvolve_.Add( basecircleno );
                    }
                }
            }

            // The trigger counts distinct non-circle base elements.
            ChangeSetTriggerCond( dmTrigger.TotalRealtimeEvolveCount, 0, 0, null, 0, 0, null, realtimeEvolveWithoutCircle_.Count );
            //リアルタイム進化演出開始
            if( realtimeEvolvePlayer == null )
            {
                // The evolve sound starts only when none is playing; UpdateRealtimeEvolve clears
                // the handle when it ends.
                realtimeEvolvePlayer = se.PlayRealtimeEvolve();
            }
            //リアルタイム進化獲得フラグ
            elem.realtimeEvolve.SetAlreadyAcquireFlag( true );
        }

		/// <summary>
		/// リアルタイム進化中
		/// </summary>
		private void UpdateRealtimeEvolve()
		{
			//シーケンスの終了を検知
			if( realtimeEvolvePlayer != null && !realtimeEvolvePlayer.isPlaying )
			{
				// The handle is released once the sound stops.
				realtimeEvolvePlayer = null;
			}
		}

		/// <summary>
		/// 指定した属性のリアルタイム進化が溜まっているか。
		/// </summary>
		/// <param name="elementNo">サーチしたい属性</param>
		/// <returns></returns>
		public bool GetRealtimeEvolve( int elementNo )
		{
			// Always false when realtime evolution is off.
			if( !setting.canRealtimeEvolve ) return false;
			return realtimeEvolve_.Contains( elementNo );
		}

		/// <summary>
		/// 登録索引を得る。
		/// </summary>
		/// <returns></returns>
		public IEnumerator<int> GetRealtimeEvolveList()
		{
			// Enumerates the live set.
			return realtimeEvolve_.GetEnumerator();
		}

		//リアルタイム進化したキャラリスト
		private HashSet<int> realtimeEvolve_ = new HashSet<int>();
		//サークルは含んでいないリアルタイム進化したキャラリスト
		private HashSet<int> realtimeEvolveWithoutCircle_ = new HashSet<int>();

		public void TutorialSummonCircleHyperplasia( dmCharacter monster, int number, float period )
		{
			// Starts the spawning routine.
			var work = TutorialSummonCircleHyperplasiaRoutine( monster, number, period );

			StartCoroutine( work );
		}

		private IEnumerator TutorialSummonCircleHyperplasiaRoutine( dmCharacter monster, int number, float period )
		{
			//デフォルトで右のマスにおいて召喚
			dmChipPos pos = dmChipPos.Add( floor.spec.size, -1, 0);

			//キャラ情報をに変換
			dmElementData spec = dmElementDataSet.Get().FindCircle( monster.elementNo );
			// Copies the monster's stats onto the matching circle element.
			dmCharacter circle = dmCharacter.Create( monster.characterNo, spec.no, monster.exp, monster.level, monster.maxLevel, monster.hpCoef, monster.atkCoef, monster.maten, monster.favFlag, monster.lockFlag, monster.newFlag );

			for(int i = 0;i < number;i++)
			{
				// Each spawn moves to the next free invadable cell.
				pos = TutorialSummonCircleHyperplasiaEmptyPosition( pos );

				// キャラ生成
				dmQuestChara chara = CreateObject( circle, pos, 0.0f );
				// The circle is linked to the original monster.
				chara.SetupCircle( monster );
				//間隔開けて次へ
				yield return new WaitForSeconds( period );

				//次は同じ場所に
				pos = dmChipPos.Add( pos, 0, 1 );
			}
		}

		private dmChipPos TutorialSummonCircleHyperplasiaEmptyPosition( dmChipPos pos )
		{
			//Xは開始座標用
			int startx = pos.x;
			// Scans columns from pos.x down to 0. The first column starts at pos.z and later ones
			// at 0, so the search continues after the last spot. Zero is returned when nothing is
			// free.
			for( int x = pos.x; x >= 0; x--)
			{
				//綺麗に渡ってきたら開始座標のチップ位置が０になってしまう系数
				int zstart = (x==startx) ? pos.z : 0;
				for( int z = zstart; z<floor.spec.size.z; z++ )
				{
					if( !floor.CanInvasion( x,z ) ) continue;
					if ( floor.charamap( x, z) != null ) continue;

					// The result is always on the current floor.
					return new dmChipPos(x, currFloor, z);
				}
			}
			return dmChipPos.zero;
		}

		/// <summary>
		/// クエスト制限時間変更
		/// </summary>
		public void SetLimitTime( float limit )
		{

			//クエストセッティングデータ
			degree.timeLimit = (int)limit;
			//制限時間を更新
			limitLap_ = limit;
		}

		public void SetReadyLimitTime( float limit )
		{
			// Takes effect the next time ResetStateLap runs in a ready state.
			readyLimit_ = limit;
		}

		/// <summary>
		/// Tutorial control of Ready. Non-tutorial quests have no instance.
		/// </summary>
		private class ReadyData
		{
			//Readyの後のタイムラインの終了待ちフラグ
			public bool endFlag = false;
			//Readyの前のタイムラインの銀天待ちフラグ
			public bool startFlag = true;
			//ここからタイムラインが始まることがあるのでその制御変数
			public bool started = false;

			/// <summary>
			/// When true, reaching 0 does not end Ready, and the tutorial must call SetReadyEndOk.
			/// </summary>
			public bool controlReadyEnd = false;

			/// <summary>
			/// Whether the time shows after the ready still.
			/// </summary>
			public bool displayTime = true;

			public ReadyData( Tutorial.dmQuestTutorialData tutorial )
			{
				if( tutorial != null )
				{
					// startOnPreReady delays the start until SetReadyStartOk.
					startFlag = !tutorial.startOnPreReady;
					endFlag = false;

					controlReadyEnd = tutorial.controlReadyEnd;

					displayTime = tutorial.displayTimeAtReady;
				}
			}
		};
		private ReadyData readyData = null;


		/// <summary>
		/// Found by InitialDebugLog; while null, DebugLog writes to the console.
		/// </summary>
		private Text debugLog = null;

		/// <summary>
		/// デバッグログ初期化処理。
		/// </summary>
		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		private void InitialDebugLog()
		{
			// デバッグログ出力場所のハンドルをキャッシュしておく
			GameObject log = GameObject.Find( "DebugLog" );
			// Caches the on-screen log and trigger viewer, and hides the viewer.
			if (log != null)
			{
				debugLog = log.GetComponent<Text>();
			}
			log = GameObject.Find( "DebugCanvas" );
			if( log != null )
			{
				var transform = log.transform.Find( "TriggerPanel" );
				if( transform != null )
				{
					triggerView_ = transform.GetComponent<dmTriggerView>();
				}
				if( triggerView_ != null )
				{
					triggerView_.gameObject.SetActive( false );
				}
			}
		}

		//管理するミニパネルコントローラー
		public dmPanelController panelController {
			// Created in Start before anything uses it.
			get { return panelController_; }
		}
		private dmPanelController panelController_;

		//入力系コントローラー
		public dmInputController inputController {
			// Created in Start.
			get { return inputController_; }
		}
		private dmInputController inputController_;

		/// <summary>
		/// このクエストが大災reiの勇者かどうかの判定。
		/// </summary>
		/// <param name="degree"></param>
		/// <param name="friend"></param>
		/// <returns></returns>
		private static bool isImmortalByFriendChara( dmQuestData.dmDegreeData degree, Ready.dmReadyFriendData friend )
		{
			//友人じゃない
			if( friend.kind != dmFriendKind.Sub )
			{
				// Only Sub friends can qualify.
				return false;
			}
			//不死属性のサブキャラじゃない
			dmQuestData.dmSubCharacterData subchara = degree.subCharas[friend.friend_no];
			// friend_no indexes degree.subCharas directly.
			return subchara.immortal;
		}

		//--------------------------------------------------
		//Unityのステートメソッド
		//必要な処理をする
		//通常のクエスト側から読み込んでいる
		private IEnumerator Start()
		{
			// Debug hooks first, then button listeners, panel caches, voice queue, loader,
			// singleton, random seed, BGM and SE players.
			InitializeDebugPopText();

			InitialDebugLog();
			// クエスト中断時のコールバックを登録
			pauseButton.onClick.AddListener( OnClickPauseButton );
			if( goButton != null )
			{
				goButton.onClick.AddListener( OnClickGoButton );
			}

			//スプライトスタジオを持っているかのチェック
			daemonSpriteSdudioViews = daemonPanel.panel.GetComponentsInChildren<Script_SpriteStudio_ManagerDraw>();
			// Script_SpriteStudio_ManagerDraw components are cached for each panel.
			monsterSpriteSdudioViews = monsterPanel.panel.GetComponentsInChildren<Script_SpriteStudio_ManagerDraw>();
			gimmickSpriteSdudioViews = gimmickPanel.panel.GetComponentsInChildren<Script_SpriteStudio_ManagerDraw>();
			masterSpriteSdudioViews = masterPanel.panel.GetComponentsInChildren<Script_SpriteStudio_ManagerDraw>();

			//ボイス用のキューを作る
			voiceQueue = new AudioSourceQueue( this );
			//データロードを開始
			asyncLoadManager = new dmBundleManager.AsyncLoadManager( this, UpdateLoadProgress );

			//シングルトンのインスタンス登録
			SetInstance( this );

			//乱数の初期化
			UnityEngine.Random.InitState( (int)Time.realtimeSinceStartup );

			//BGMのAudioSource生成
			dmBGM.Get();
			//SEのAudioSource生成
			dmSe.Get();

			//各値の初期化
			map_ = new dmMap();
			// spec and degree are cleared before the setting fills them.
			spec_ = null;
			degree_ = null;

			//ステートの初期化
			state_ = QuestState.Init;
			// The first Update switches from Init to Loading.
			next_ = QuestState.Loading;
			prev_ = QuestState.Loading;

			// Both clocks start at Time.time, so the first delta is small.
			time_ = Time.time;
			lasttime_ = Time.time;

			lap_ = 0.0f;
			//各ステート滞在時間
			stateLaps_ = new float[(int)QuestState.Max];
			// Every state's lap starts at 0.
			for( int i = 0; i < stateLaps_.Length; i++ ){
				stateLaps_[i] = 0.0f;
			}
			//現在ステート滞在時間
			stateLap_ = 0.0f;
			//クエスト制限時間
			limitLap_ = 0.0f;
			// The default ready limit is replaced below when a degree exists.
			readyLimit_ = 30.0f;

			// Seeds deltaTime_ with Unity's frame delta until Update overwrites it.
			deltaTime_ = Time.deltaTime;

			//停止・時間再開
			suspended_ = false;
			wantsuspend_ = false;
			resume_ = false;

			//リアルタイム進化発生リストをクリア
			realtimeEvolve_.Clear();
			//サークルを含まないリアルタイム進化発生リストをクリア
			realtimeEvolveWithoutCircle_.Clear();

			// スタートフラグクリア
			callStartDone = false;
			// ゴーフラグクリア
			callGoDone = false;
			animGoDone = false;

			//現在のカメラの高さ保存
			cameraY_ = gameCamera.transform.position.y;

			// Input and panel controllers are created before any panel work.
			inputController_ = new dmInputController();

			panelController_ = new dmPanelController( this );

			//召喚パネルの設定を初期化する
			SetSummonPanel( SummonType.Daemon );

			// Uses the field defaults; DoReady and DoRun snap the gauge again after mana is
			// loaded.
			FixManaWave();

			///クエストのデータ。
			dmQuestSetting setting = dmSceneController.Instance.sceneSettting as dmQuestSetting;
			Ready.dmReadyFriendData friend = null;
			// The quest works on Clone() of the chosen deck, or on a new deck when the index is
			// out of range.
			if( setting!=null ){
				spec_ = setting.quest;
				degree_ = setting.degree;
				//気に入ったデッキのパラメータを読み込んでおく
				if( setting.deckno < dmPlayer.Instance.deck.Count )
				{
					deck_ = (dmDeck)dmPlayer.Instance.deck[setting.deckno].Clone();
				} else {
					deck_ = new dmDeck();
				}
				playAfterScenario_ = setting.playScenario;
				// The friend character joins the deck.
				if( setting.friend!=null )
				{
					deck_.SetFriendChara( setting.friend.chara );

					friend = setting.friend;
				}
				//クエスト設定禁止を導入
				if( degree_.prohibits != null && degree_.prohibits.Count > 0 )
				{
					// Each prohibit turns off the matching summon switch.
					foreach( var p in degree.prohibits )
					{
						switch( p )
						{
						case dmQuestData.Prohibit.Daemon:
							this.setting.canSummonDaemon = false;
							break;
						case dmQuestData.Prohibit.Monster:
							this.setting.canSummonMonster = false;
							break;
						case dmQuestData.Prohibit.Gimmick:
							this.setting.canSummonGimmick = false;
							break;
						case dmQuestData.Prohibit.MasterSkill:
							this.setting.canSummonMasterSkill = false;
							break;
						}
					}
				}
			}

			//SE管理用のコンポーネントをキャッシュしておく
			if( se == null ) se = GetComponentInChildren<dmQuestSe>();

			//マナⅡ対応
			mana = dmPlayer.Instance.initialMana;
			// Starting and maximum mana come from the player.
			maxMana = dmPlayer.Instance.maximumMana;
			// A degree overrides the time limits, and its positive recovery values override the
			// defaults.
			if( degree != null )
			{
				//クエスト時間
				SetLimitTime( degree.timeLimit );
				//レディ時間
				SetReadyLimitTime( degree.readyTimeLimit );
				//回復設定
				if( degree.manaRecoverTime > 0 ) manaRecoverTime = degree.manaRecoverTime;
				if( degree.manaRecoverValue > 0 ) manaRecoverValue = degree.manaRecoverValue;
			}
			//チュートリアルデータがあるなら指定したマナ、初期配置を適用
			if( tutorial != null ){
				// Tutorial mana raises maxMana if needed. A tutorial deck drops the friend.
				if( tutorial.data.initMana > 0 ){
					//マックスマナが小さければそれも調整
					if( maxMana < tutorial.data.initMana ) maxMana = tutorial.data.initMana;
					mana = tutorial.data.initMana;
				}
				if( tutorial.data.deckEnable ){
					SetupTutorialDeck( tutorial.data.deck );
					friend = null;
				}
				// The tutorial's initial panel is selected.
				switch( tutorial.data.initializePanel )
				{
				case Tutorial.Panel.Daemon: SetSummonPanel( SummonType.Daemon ); break;
				case Tutorial.Panel.Monster: SetSummonPanel( SummonType.Monster ); break;
				case Tutorial.Panel.Gimmick: SetSummonPanel( SummonType.Gimmick ); break;
				case Tutorial.Panel.MasterSkill: SetSummonPanel( SummonType.Master ); break;
				}
			}

			//表示の初期化
			if( enemyText != null ) enemyText.text =  "?";
			if( tresureText != null ) tresureText.text = "0";
			if( timeText != null ) timeText.text = string.Empty;

			//スタード情報の受け取り
			if( tutorial!=null && !tutorial.data.connectApiServer ){
				// An offline tutorial builds waves from every degree wave, numbering appearances
				// 1, 2, 3 ... in order.
				List<int> waveNoList = new List<int>();
				List<dmEnemyAppearance> enemyAppearanceList = new List<dmEnemyAppearance>();
				foreach( var wave in degree.waves )
				{
					waveNoList.Add( wave.index );
					foreach(var group in wave.enemies)
					{
						enemyAppearanceList.Add( new dmEnemyAppearance( enemyAppearanceList.Count+1, group.no, null, group ) );
					}
				}

				SetupEnemyAppearanceData( waveNoList, enemyAppearanceList );
				// Marks start done without any server reply.
				callStartDone = true;
			} else {
				//クエスト受注
				//チュートリアルの時はサーバからデータを受け取るなcanAPIServerConnectの見方を変えます
				Api.CallApi.Call<Api.Quest.Start>( this, new Api.Quest.Start( spec, spec.no, spec.degreeIndex( degree ), friend ), (api, status) => {
					// A failed Start reply leaves callStartDone false, so Loading never finishes.
					if( status != Api.Status.Success ) return;

					SetupEnemyAppearanceData( api.waves, api.enemies );
					callStartDone = true;
				} );
			}

			//データロード開始
			yield return LoadData();
		}

		private Text debug_pop_text = null;

		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		private void InitializeDebugPopText()
		{
			// Runs once, and the pop callback is hooked only when DebugText exists.
			if( debug_pop_text != null ) return;

			GameObject log = GameObject.Find( "DebugText" );
			if( log != null )
			{
				debug_pop_text = log.GetComponent<Text>();
			}
			if( debug_pop_text != null ) {
				dmDebug.SetPopCall( DebugPopOutput );
			}
		}

		[System.Diagnostics.Conditional("OUTPUT_DEBUGLOG")]
		private void FinalizeDebugPopText()
		{
			// Unhooks the pop callback.
			dmDebug.SetPopCall( null );
		}

		private void DebugPopOutput( string text )
		{
			// Shows the latest pop text.
			debug_pop_text.text = text;
		}

		/// <summary>
		/// スロットを開けた
		/// </summary>
		public void OnSlotOpen()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnSlotButton();
		}

		/// <summary>
		/// パネルを決定した
		/// </summary>
		public void OnPanelDecide()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnPanelDecide();
		}

		/// <summary>
		/// 召喚ボタンを押した
		/// </summary>
		public void OnSummonButton()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnSummonButton();
		}

		/// <summary>
		/// 召喚を決定
		/// </summary>
		public void OnSummonDecide()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnSummonDecide();
		}

		/// <summary>
		/// マスタースキルを押した
		/// </summary>
		public void OnMasterSkillButton()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnMasterSkillButton();
		}

		/// <summary>
		/// マスタースキルを使用した
		/// </summary>
		public void OnMasterSkillDecide()
		{
			// Tutorial notification; does nothing in normal quests.
			if( tutorial != null ) tutorial.OnMasterSkillDecide();
		}
	}
}
