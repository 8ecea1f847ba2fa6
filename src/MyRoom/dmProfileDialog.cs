using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MyRoom
{
	/// <summary>
	/// 魔王名登録・編集ダイアログ.
	/// </summary>
	public class dmProfileDialog : MonoBehaviour
	{
		//=============================================================
		/// <summary>
		/// ボタンモードごとの画像のテーブル.
		/// </summary>
		[System.Serializable]
		public struct ButtonSpriteTable
		{
			/// <summary>
			/// ON時.
			/// </summary>
			public Sprite	on;

			/// <summary>
			/// OFF時.
			/// </summary>
			public Sprite	off;
		}
		/// <summary>
		/// 性別ボタンの画像.
		/// </summary>
		[System.Serializable]
		public struct GenderSpriteTable
		{
			/// <summary>
			/// 性別：男性.
			/// </summary>
			public ButtonSpriteTable	male;
			
			/// <summary>
			/// 性別：女性.
			/// </summary>
			public ButtonSpriteTable	female;
		};

		/// <summary>
		/// 魔王名入力フィールド.
		/// </summary>
		public TMP_InputField	NicknameText;
		
		/// <summary>
		/// 性別ボタン：男性.
		/// </summary>
		public Button	MaleButton;

		/// <summary>
		/// 性別ボタン：女性.
		/// </summary>
		public Button	FemaleButton;

		/// <summary>
		/// プレイヤーに紐づいたテキスト.
		/// </summary>
		public TextMeshProUGUI	ProfileText;

		/// <summary>
		/// 決定ボタン.
		/// </summary>
		public Button	ApplyButton;

		/// <summary>
		/// キャンセルボタン.
		/// </summary>
		public Button	CancelButton;

		/// <summary>
		/// 性別ボタンの画像.
		/// </summary>
		public GenderSpriteTable	GenderSprites;

		/// <summary>
		/// プレイヤーの情報.
		/// </summary>
		private Api.My.Profile	profile_;

		/// <summary>
		/// 編集中の魔王名.
		/// </summary>
		private string	nickname_;

		/// <summary>
		/// 編集中の性別.
		/// </summary>
		private dmPlayer.Gender	gender_;

		/// <summary>
		/// ダイアログ終了時に呼ばれるコールバック.
		/// </summary>
		private System.Action	call_;

		/// <summary>
		/// 操作可能かどうか.
		/// </summary>
		private bool	interactive_;

		/// <summary>
		/// 初期化処理完了フラグ.
		/// </summary>
		private bool	initialized_;

		/// <summary>
		/// 接続中のオブジェクト.
		/// </summary>
		private GameObject	connectingParts_;

		/// <summary>
		/// ダイアログ生成依頼.
		/// </summary>
		/// <param name="owner">このメソッドを呼んでいるモノビヘイビア.</param>
		/// <param name="prefab">生成するPrefab.</param>
		/// <param name="connecting">接続中に表示するオブジェクト.</param>
		/// <param name="call">完了時に呼ばれるコールバック.</param>
		public static void CreateDialog(MonoBehaviour owner, dmProfileDialog prefab, GameObject connecting, System.Action call = null)
		{
			// 生成が終わるまでは接続中表示を出しておく.
			connecting.SetActive(true);
			
			// プレイヤープロフィール取得APIを呼ぶ.
			Api.CallApi.Call(owner, new Api.My.Profile(), (profile, status) => {
				// On a failed call nothing is created and the connecting display stays visible.
				if (status != Api.Status.Success) {
					return;
				}
				// Canvasを探して親に据える.
				var canvas = GameObject.Find("Canvas");
				var dialog = Instantiate(prefab, canvas.GetComponent<RectTransform>()); 
				// 取得したプロフィールを元にダイアログを初期化.
				dialog.Setup(profile, connecting, call);
				// 初期化が終われば接続中表示は消す.
				connecting.SetActive(false);
			});
		}

		/// <summary>
		/// セットアップ.
		/// </summary>
		/// <param name="profile">プレイヤーのプロフィール.</param>
		/// <param name="connecting">接続中に表示するオブジェクト.</param>
		/// <param name="call">完了後に呼ばれるコールバック.</param>
		public void Setup(Api.My.Profile profile, GameObject connecting, System.Action call)
		{
			// Editing starts from the current player's name and gender, not from the fetched
			// profile.
			nickname_ = dmPlayer.Instance.name;
			gender_   = dmPlayer.Instance.gender;
			profile_  = profile;
			call_	  = call;
			connectingParts_ = connecting;
			// The fields are filled only on the next Update after a profile is set, since Setup
			// runs before Start.
			initialized_ = false;
		}

		/// <summary>
		/// 初期化処理・ボタンコールバックの設定.
		/// </summary>
		private void Start()
		{
			// Listeners are added in Start; the text set later in Initialize still raises
			// onValueChanged, which only stores the same name again.
			dmSe.Instance.PlayView();

			NicknameText.onValueChanged.AddListener(OnChangeNickName);
			MaleButton.onClick.AddListener(OnClickMale);
			FemaleButton.onClick.AddListener(OnClickFemale);
			ApplyButton.onClick.AddListener(OnClickApply);
			CancelButton.onClick.AddListener(OnClickCancel);
			interactive_ = true;
		}

		/// <summary>
		/// 初期化処理を含めた更新処理.
		/// </summary>
		private void Update()
		{
			// 初期化.
			if (!initialized_ && profile_ != null) {
				Initialize();
			}
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		private void Initialize()
		{
			NicknameText.text = nickname_;
			ProfileText.text  = GetProfileMessage();
			UpdateGenderButtons();

			initialized_ = true;
		}

		/// <summary>
		/// 性別ボタンのグラフィックを更新.
		/// </summary>
		private void UpdateGenderButtons()
		{
			// Any other gender value leaves both button images unchanged.
			switch (gender_) {
			case dmPlayer.Gender.Female:
				MaleButton.GetComponent<Image>().sprite = GenderSprites.male.off;
				FemaleButton.GetComponent<Image>().sprite = GenderSprites.female.on;
				break;
			case dmPlayer.Gender.Male:
				MaleButton.GetComponent<Image>().sprite = GenderSprites.male.on;
				FemaleButton.GetComponent<Image>().sprite = GenderSprites.female.off;
				break;
			}
		}

		/// <summary>
		/// プレイヤーの情報に合わせたテキストの生成.
		/// </summary>
		/// <returns>プレイヤーの情報のテキスト.</returns>
		public string GetProfileMessage()
		{
			string text = string.Empty;
			
			// Each line ends with a newline, so the text has a trailing newline.
			text += "連続ログイン：" + profile_.chainLoginDays.ToString() + "日\n";
			text += "通算ログイン：" + profile_.totalLoginDays.ToString() + "日\n";
			text += "通常ミッション達成数：" + profile_.totalMissionClear.ToString() + "個\n";
			text += "ストーリークエスト：" + profile_.totalStoryQuestClear.ToString() + "章\n";
			text += "サイドストーリークリア数：" + profile_.totalSideStoryQuestClear.ToString() + "\n"; 
			return text;
		}

		/// <summary>
		/// 魔王名の入力が変わった時の処理.
		/// </summary>
		/// <param name="nickname">新しい魔王名.</param>
		private void OnChangeNickName(string nickname)
		{
			nickname_ = nickname;
		}

		/// <summary>
		/// 男性ボタンが押された時の処理.
		/// </summary>
		private void OnClickMale()
		{
			gender_ = dmPlayer.Gender.Male;
			UpdateGenderButtons();
		}

		/// <summary>
		/// 女性ボタンが押された時の処理.
		/// </summary>
		private void OnClickFemale()
		{
			gender_ = dmPlayer.Gender.Female;
			UpdateGenderButtons();
		}

		/// <summary>
		/// 決定ボタンが押された時の処理.
		/// </summary>
		private void OnClickApply()
		{
			// 接続中表示オン.
			connectingParts_.SetActive(true);

			// 各種ボタンは非アクティブに.
			SetInteractive(false);
			
			// プレイヤー更新リクエスト.
			Api.CallApi.Call(this, new Api.My.PlayerUpdate(
				nickname_,
				gender_,
				dmPlayer.Instance.favorite,
				dmPlayer.Instance.daemonForFriend
			), (api, status) =>{
				// When the status is not Success, the buttons stay disabled and the connecting
				// display stays shown.
				if (status != Api.Status.Success) {
					return;
				}

				// 接続中表示オフ.
				connectingParts_.SetActive(false);
				
				// 0で成功.
				if (api.result == 0) {
					// ひとまず終了.
					OnClickCancel();
				} else {
					// 不正文字列が含まれていたとしてエラーを表示.
					dmConfirmDialog.Create("登録できないワードが含まれていました。別の魔王名でご登録ください。", "閉じる", false, true);
					SetInteractive(true);
				}
			});
		}

		/// <summary>
		/// キャンセルボタンが押された時の処理.
		/// </summary>
		private void OnClickCancel()
		{
			// 操作不能にする.
			SetInteractive(false);

			// ウインドウを閉じる処理.
			GetComponent<Animator>().SetTrigger("window_close");
			// Destruction waits 0.4 s for the close animation; the callback below runs at once.
			Destroy(gameObject, 0.4f);

			// 終了時コールバックが存在した時は呼ぶ.
			if(call_ != null){
				call_();
			}
		}

		/// <summary>
		/// 操作可能かどうかを切り替え.
		/// </summary>
		/// <param name="interactive">切り替え値.</param>
		private void SetInteractive(bool interactive)
		{
			NicknameText.interactable = interactive;
			MaleButton.interactable = interactive;
			FemaleButton.interactable = interactive;
			ApplyButton.interactable = interactive;
			CancelButton.interactable = interactive;
			interactive_ = interactive;
		}
	}
}
