/*
 * Shows one quest's details for a chosen difficulty and lets the player switch difficulty or start
 * the quest. Setup only stores the quest, the clamped difficulty index and the frame resource,
 * then clears initialized_. On the next Update, Initialize fills the texts, enemy icons, challenge
 * rows and drop list from the selected degree data. The difficulty buttons change the index and go
 * back through Setup, so each switch rebuilds the panel on the following frame. Starting the quest
 * saves the chosen index as the default for later windows and passes the quest and index to the
 * callback set with SetOnCall.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;
using System.Collections.Generic;


namespace Ready
{
	public class dmQuestInfoWindow : MonoBehaviour
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI CaptionText;
		public TextMeshProUGUI StaminaText;
		public TextMeshProUGUI SuccessText;
		public TextMeshProUGUI FailureText;
		public TextMeshProUGUI RecommandLevelText;
		public TextMeshProUGUI ProhibitText;
		public RectTransform EnemyTypeContents;
		public Image EnemyTypeImage;

		public TextMeshProUGUI Challenge1Text;
		public TextMeshProUGUI Challenge2Text;
		public TextMeshProUGUI Challenge3Text;
		public Image ChallengeClear1Image;
		public Image ChallengeClear2Image;
		public Image ChallengeClear3Image;
		public Sprite ChallengeClearSprite;
		public Sprite ChallengeNotClearSprite;
		public dmQuestFirstClearFee FirstClearFee;
		public dmItemMaterialSmall ChallengeFee1;
		public dmItemMaterialSmall ChallengeFee2;
		public dmItemMaterialSmall ChallengeFee3;
		public ScrollRect DropItemScrollView;
		public RectTransform DropItemContents;
		public dmItemMaterialSmall ItemPrefab;

		public GameObject DifficultSelect;
		public Image DifficultImage;
		public Sprite NormalSprite;
		public Sprite HardSprite;
		public Button DifficultLeftButton;
		public Button DifficultRightButton;
		public Button DifficultChangeButton;
		public Button QuestStartButton;

		/// <summary>
		/// After Setup, degree_ is spec_.degrees[degreeIndex_].
		/// </summary>
		private dmQuestData spec_;
		private dmQuestData.dmDegreeData degree_;
		private int degreeIndex_;
		/// <summary>
		/// Number of selectable degrees: 1 until the quest status reaches Open, otherwise the size
		/// of spec.degrees.
		/// </summary>
		private int maxDegreeIndex_;
		private dmItemFrameResource frameResource_;
		private Action<dmQuestData, int> call_;
		private Action animEndCall_;
		private Coroutine prohibitRoutine_ = null;

		/// <summary>
		/// False until Initialize has run for the current Setup; Update polls it to trigger the
		/// rebuild.
		/// </summary>
		private bool initialized_;
		/// <summary>
		/// Cached default index, where -1 means it has not been read from the save file yet. Setup
		/// overwrites it with each index it settles on, so later calls with a negative index reuse
		/// the last shown degree instead of rereading the file.
		/// </summary>
		private int default_degree_index_ = -1;

		#region DropItemComparer

		/// <summary>
		/// Orders drop rewards by ascending rarity and places null entries after all non-null ones;
		/// for example, rarities 3, null, 1 sort to 1, 3, null.
		/// </summary>
		static Comparison<dmRewardData> dropItemComparer = delegate(dmRewardData r1, dmRewardData r2) {
			if (r1 != null && r2 != null)
			{
				return r1.rarity - r2.rarity;
			}
			if (r1 != r2)
			{
				return (r1 != null) ? -1 : 1;
			}
			return 0;
		};

		/// <summary>
		/// Copy of a drop reward with count 0 that hides its number, so the list shows what can
		/// drop without a quantity.
		/// </summary>
		class DropFeeReward : dmRewardData
		{
			public DropFeeReward(dmRewardData reward)
				: base(reward.genre, reward.no, 0)
			{ }
			public override bool isDisplayNumber
			{
				get { return false; }
			}
		}

		#endregion

		/// <summary>
		/// A negative degreeIndex means use the default, and the result is clamped to the last
		/// allowed index. For example, a saved default of 1 on a quest that is not yet Open
		/// (maxindex 1) becomes 0. Any running note rotation is stopped because it reads the old
		/// degree_.
		/// </summary>
		public void Setup(dmQuestData spec, int degreeIndex, dmItemFrameResource frameResource)
		{
			var maxindex = (int)spec.status < (int)dmQuestData.Status.Open ? 1 : spec.degrees.Count; // 挑戦前は難易度上書きしない
			if (degreeIndex < 0)
			{
				degreeIndex = default_degree_index;
			}

			if (degreeIndex >= maxindex)
			{
				degreeIndex = maxindex - 1;
			}
			default_degree_index_ = degreeIndex;

			spec_ = spec;
			degree_ = spec.degrees[degreeIndex];
			degreeIndex_ = degreeIndex;
			maxDegreeIndex_ = maxindex;
			frameResource_ = frameResource;
			if(prohibitRoutine_ != null)
			{
				StopCoroutine(prohibitRoutine_);
				prohibitRoutine_ = null;
			}
			initialized_ = false;
		}
		
		/// <summary>
		/// Loads the saved default on first use and caches it.
		/// </summary>
		private int default_degree_index
		{
			get
			{
				if (default_degree_index_ == -1)
				{
					default_degree_index_ = LoadDefaultDegreeIndex();
				}
				return default_degree_index_;
			}
		}

		/// <summary>デフォルトの難易度が記録されているファイルのパス</summary>
		private string default_degree_index_save_path
		{
			get
			{
				return "/party/quest_degree.dat";
			}
		}

		/// <summary>デフォルトの難易度を記録場所から読み込み</summary>
		/// <returns>見つからなかった場合は0</returns>
		private int LoadDefaultDegreeIndex()
		{
			string str;
			int degreeIndex;
			if (dmCrypt.LoadFromFile(default_degree_index_save_path, out str) && int.TryParse(str, out degreeIndex))
			{
				// A negative stored value becomes 0; a value that is too large is left for Setup
				// to clamp.
				if(degreeIndex < 0){
					degreeIndex = 0;
				}
				return degreeIndex;
			}
			return 0;
		}

		/// <summary>デフォルトの難易度を記録する</summary>
		/// <param name="degree_index"></param>
		private void SaveDefaultDegreeIndex(int degree_index)
		{
			// A negative index is not stored, so the file keeps its previous value.
			if (degree_index < 0)
			{
				return;
			}

			dmCrypt.WriteToFile(default_degree_index_save_path, degree_index.ToString());
		}

		public void SetOnCall(Action<dmQuestData, int> call)
		{
			call_ = call;
		}

		public void SetOnAnimEndCall(Action call)
		{
			animEndCall_ = call;
		}

		public void OnAnimationEnd()
		{
			// Forces pending layout rebuilds so the callback sees up-to-date UI sizes once the
			// animation is over.
			Canvas.ForceUpdateCanvases();
			if (animEndCall_ != null)
			{
				animEndCall_();
			}
		}

		void Start()
		{
			DifficultLeftButton.onClick.AddListener(OnClickLeft);
			DifficultRightButton.onClick.AddListener(OnClickRight);
			if(DifficultChangeButton != null)
			{
				DifficultChangeButton.onClick.AddListener(OnClickRight);// 現在の難易度表記に連動して切り替えをするためOnClickLeftは登録しない
			}
			QuestStartButton.onClick.AddListener(OnClickQuestStart);
		}

		void Update()
		{
			// Runs Initialize once per Setup; the achievement API is requested only when
			// spec_.achievementFlag is false.
			if (!initialized_ && spec_ != null)
			{
				Initialize(!spec_.achievementFlag);
			}
		}

		/// <summary>
		/// Rotates the warning line endlessly at two seconds per message: each degree note, then a
		/// no-continue warning when spec_.canContinue is false, then each prohibit. It is started
		/// only when hasNotes reports something for this degree.
		/// </summary>
		IEnumerator ChangeProhibitRoutine()
		{
			while(true)
			{
				if(degree_.notes != null)
				{
					foreach (var note in degree_.notes)
					{
						ProhibitText.text = "！"+note+"！";
						yield return new WaitForSeconds(2.0f);
					}
				}
				if (!spec_.canContinue)
				{
					ProhibitText.text = "！コンティニュー不可！";
					yield return new WaitForSeconds(2.0f);
				}
				if(degree_.prohibits != null)
				{
					foreach (dmQuestData.Prohibit prohibit in degree_.prohibits)
					{
						ProhibitText.text = dmQuestData.ProhibitToString(prohibit);
						yield return new WaitForSeconds(2.0f);
					}
				}
			}
		}
		
		void Initialize(bool callapi)
		{
			dmSe.Instance.PlayView();

			TitleText.text = spec_.name;
			CaptionText.text = spec_.caption;
			StaminaText.text = spec_.stamina.ToString();
			SuccessText.text = degree_.successExplain;
			FailureText.text = degree_.failureExplain;
			RecommandLevelText.text = degree_.recommandLevel.ToString();
			
			if (spec_.hasNotes(degree_))
			{
				// Restart the rotation so it reflects the current degree.
				if (prohibitRoutine_ != null)
				{
					StopCoroutine(prohibitRoutine_);
				}
				prohibitRoutine_ = StartCoroutine(ChangeProhibitRoutine());
			}
			else
			{
				ProhibitText.text = string.Empty;
			}
			
			// Destroys children from the last one down to index 1 and keeps the first; the loop
			// below adds a clone of EnemyTypeImage for each division after the first.
			for (int i = EnemyTypeContents.childCount - 1; i > 0; --i)
			{
				GameObject.Destroy(EnemyTypeContents.GetChild(i).gameObject);
			}
			if (degree_.enemyDivisionList.Count == 0)
			{
				EnemyTypeImage.gameObject.SetActive(false);
			}
			else if (degree_.enemyDivisionList.Count == 1)
			{
				EnemyTypeImage.sprite = dmDivisionData.GetIconSprite(degree_.enemyDivisionList[0]);
			}
			else
			{
				EnemyTypeImage.sprite = dmDivisionData.GetIconSprite(degree_.enemyDivisionList[0]);
				// With three divisions, the first icon goes to EnemyTypeImage and two clones are
				// added for the others.
				for (int i = 1; i < degree_.enemyDivisionList.Count; ++i)
				{
					var item = Instantiate<Image>(EnemyTypeImage, EnemyTypeContents);
					item.sprite = dmDivisionData.GetIconSprite(degree_.enemyDivisionList[i]);
				}
			}

			// Up to three challenge rows are shown; each row uses only the first fee of its
			// challenge and passes the clear flag to the fee view.
			if (degree_.challenges.Count > 0)
			{
				Challenge1Text.gameObject.SetActive(true);
				Challenge1Text.text = degree_.challenges[0].formattedExplain;
				ChallengeClear1Image.gameObject.SetActive(true);
				ChallengeClear1Image.sprite = degree_.challenges[0].clearFlag ? ChallengeClearSprite : ChallengeNotClearSprite;
				ChallengeFee1.gameObject.SetActive(true);
				ChallengeFee1.Setup(degree_.challenges[0].fees[0], frameResource_, false, degree_.challenges[0].clearFlag);
			}
			else
			{
				Challenge1Text.gameObject.SetActive(false);
				ChallengeClear1Image.gameObject.SetActive(false);
				ChallengeFee1.gameObject.SetActive(false);
			}

			if (degree_.challenges.Count > 1)
			{
				Challenge2Text.gameObject.SetActive(true);
				Challenge2Text.text = degree_.challenges[1].formattedExplain;
				ChallengeClear2Image.gameObject.SetActive(true);
				ChallengeClear2Image.sprite = degree_.challenges[1].clearFlag ? ChallengeClearSprite : ChallengeNotClearSprite;
				ChallengeFee2.gameObject.SetActive(true);
				ChallengeFee2.Setup(degree_.challenges[1].fees[0], frameResource_, false, degree_.challenges[1].clearFlag);
			}
			else
			{
				Challenge2Text.gameObject.SetActive(false);
				ChallengeClear2Image.gameObject.SetActive(false);
				ChallengeFee2.gameObject.SetActive(false);
			}

			if (degree_.challenges.Count > 2)
			{
				Challenge3Text.gameObject.SetActive(true);
				Challenge3Text.text = degree_.challenges[2].formattedExplain;
				ChallengeClear3Image.gameObject.SetActive(true);
				ChallengeClear3Image.sprite = degree_.challenges[2].clearFlag ? ChallengeClearSprite : ChallengeNotClearSprite;
				ChallengeFee3.gameObject.SetActive(true);
				ChallengeFee3.Setup(degree_.challenges[2].fees[0], frameResource_, false, degree_.challenges[2].clearFlag);
			}
			else
			{
				Challenge3Text.gameObject.SetActive(false);
				ChallengeClear3Image.gameObject.SetActive(false);
				ChallengeFee3.gameObject.SetActive(false);
			}

			FirstClearFee.Setup(degree_.firstClearFees, frameResource_);

			// ドロップアイテム
			for (int i = DropItemContents.childCount - 1; i >= 0; --i)
			{
				// Unlike the enemy icons, all drop-list children are removed, because each entry
				// is instantiated from ItemPrefab.
				GameObject.Destroy(DropItemContents.GetChild(i).gameObject);
			}

			// 表示できるアイテムがないときダミー
			var dummy = new dmRewardData(dmRewardData.Genre.Item, 380, 1);
			// レア度順でソート
			degree_.dropFees.Sort(dropItemComparer);

			// The Sort above reorders degree_.dropFees in place. Null entries show the dummy
			// reward flagged as a dummy, and the others are wrapped so that no count is shown.
			foreach (var reward in degree_.dropFees)
			{
				bool isDummy = true; // ダミーアイテムかどうか.
				dmRewardData displayReward = dummy;
				if (reward != null)
				{
					displayReward = new DropFeeReward(reward);
					isDummy = false;
				}

				// アイテム表示
				var item = Instantiate(ItemPrefab, DropItemContents);
				item.Setup(displayReward, frameResource_, isDummy);
			}

			// With one selectable degree the selector is hidden; otherwise index 0 shows the
			// normal sprite and any other index shows the hard sprite.
			if(maxDegreeIndex_ == 1)
			{
				DifficultSelect.SetActive(false);
			}
			else
			{
				DifficultSelect.SetActive(true);
				DifficultImage.sprite = degreeIndex_ == 0 ? NormalSprite : HardSprite;
			}

			if (callapi)
			{
				// On success, Initialize(false) rebuilds the view without requesting the API
				// again.
				Api.CallApi.Call(this, new Api.Quest.Achieve(spec_.no), (cb_api, status) =>
				{
					if(status == Api.Status.Success)
					{
						Initialize(false);// 難易度選択状態が初期値に戻ることがあるため、最新の状態を用いて再構築を行う
					}
				});
			}

			initialized_ = true;
		}
		
		// 次の難易度
		void OnClickRight()
		{
			// Wraps forward: with two degrees, index 1 becomes 0.
			degreeIndex_ = (degreeIndex_ + 1) >= maxDegreeIndex_ ? 0 : degreeIndex_ + 1;
			// Setup clears initialized_, so the panel rebuilds on the next Update.
			Setup(spec_, degreeIndex_, frameResource_);
		}

		// 前の難易度
		void OnClickLeft()
		{
			// Wraps backward: index 0 becomes maxDegreeIndex_ - 1.
			degreeIndex_ = (degreeIndex_ == 0 ? maxDegreeIndex_ : degreeIndex_) - 1;
			Setup(spec_, degreeIndex_, frameResource_);
		}

		// 実行ボタン
		void OnClickQuestStart()
		{
			// The chosen index becomes the default for the next window opened with a negative
			// index.
			SaveDefaultDegreeIndex(degreeIndex_);

			if (call_ != null)
			{
				call_(spec_, degreeIndex_);
			}
		}
	}
}
