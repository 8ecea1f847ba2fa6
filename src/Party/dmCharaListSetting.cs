/*
 * Holds the options used to open a character list scene: scene name, selection limiter, summary
 * and dialog types, choice limit, display and close flags, the option deck, index and card type,
 * the previous scene's setting, and a save-path flag. The four constructors store these fields
 * identically and differ only in how the greyed-out character list is seeded. After construction,
 * the Set methods each change one part and return the same instance, so callers can chain them to
 * add selected or notice characters, a filter or a setup callback, or to swap the dialog type. The
 * properties return the stored fields directly, so the list properties hand out the live lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Party
{
	/// <summary>
	/// キャラクター一覧の設定
	/// </summary>
	public class dmCharaListSetting : dmSceneController.ISceneSetting
	{
		string sceneName_;
		dmCharaListFilter.Limitter limitter_;
		dmCharaListItem.SummaryType summaryType_;
		dmCharaListView.CharaDialogType charaDialogType_;
		/// <summary>
		/// Starts as an empty list, so the first constructor leaves it empty rather than null. The
		/// second and third constructors add one entry to it, and the fourth replaces it with a new
		/// list.
		/// </summary>
		List<dmCharaListView.dmGrayoutChara> grayoutCharas_ = new List<dmCharaListView.dmGrayoutChara> ();
		/// <summary>
		/// Stays null until the first SetChoise call, so the choiseCharas property returns null
		/// before then.
		/// </summary>
		List<int> choiseCharas_;
		/// <summary>
		/// Stays null until the first SetNotice call, so the noticeCharas property returns null
		/// before then.
		/// </summary>
		List<dmCharaListView.dmNoticeChara> noticeCharas_;
		int choiceLimit_;
		bool choiseNumberDisplay_;
		bool closeOnSelected_;
		dmCharaListView.dmFilter filter_;
		dmCharaListView.dmItemSetupCall setupcall_;
		bool changed_;
		dmDeck optionDeck_;
		int optionIndex_;
		CardType optionCardType_;
		// キャラクター一覧シーンを開く前のシーンの情報
		dmSceneController.ISceneSetting previousScene_;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="limitter">選択制限</param>
		/// <param name="summaryType">カードサマリータイプ</param>
		/// <param name="changed">変更を保存するかしないか</param>
		public dmCharaListSetting ( string sceneName, dmCharaListFilter.Limitter limitter, dmCharaListItem.SummaryType summaryType, dmCharaListView.CharaDialogType charaDialogType, int choiceLimit, bool choiseNumberDisplay, bool closeOnSelected,bool changed, int optionIndex, dmDeck optionDeck, CardType optionCardType, dmSceneController.ISceneSetting previous_scene, bool useSavePathWithLimitter)
		{
			// This constructor takes no greyed-out characters, so grayoutCharas_ keeps its initial
			// empty list.
			this.sceneName_ = sceneName;
			this.limitter_ = limitter;
			this.summaryType_ = summaryType;
			this.charaDialogType_ = charaDialogType;
			this.choiceLimit_ = choiceLimit;
			this.choiseNumberDisplay_ = choiseNumberDisplay;
			this.closeOnSelected_ = closeOnSelected;
			this.changed_ = changed;
			this.optionIndex_ = optionIndex;
			this.optionDeck_ = optionDeck;
			this.optionCardType_ = optionCardType;
			this.previousScene_ = previous_scene;

            // The backing field is declared further down, beside its property. Each constructor
            // assigns it last.
            useSavePathWithLimitter_ = useSavePathWithLimitter;
        }

		public dmCharaListSetting ( string sceneName,
                                    dmCharaListFilter.Limitter limitter,
                                    dmCharaListItem.SummaryType summaryType,
                                    dmCharaListView.CharaDialogType charaDialogType,
                                    int choiceLimit,
                                    bool choiseNumberDisplay,
                                    bool closeOnSelected,
                                    int grayoutCharacterNo,
                                    string grayoutReason,
                                    bool changed,
                                    int optionIndex,
                                    dmDeck optionDeck,
                                    CardType optionCardType,
                                    dmSceneController.ISceneSetting previous_scene,
                                    bool useSavePathWithLimitter )
		{
			this.sceneName_ = sceneName;
			this.limitter_ = limitter;
			this.summaryType_ = summaryType;
			this.charaDialogType_ = charaDialogType;
			this.choiceLimit_ = choiceLimit;
			this.choiseNumberDisplay_ = choiseNumberDisplay;
			this.closeOnSelected_ = closeOnSelected;
			// The int character number is widened to long, giving one entry for one character. For
			// example, 12 with reason r yields a list holding a single entry (12, r).
			this.grayoutCharas_.Add ( new dmCharaListView.dmGrayoutChara ( (long)grayoutCharacterNo, grayoutReason ) );
			this.changed_ = changed;
			this.optionIndex_ = optionIndex;
			this.optionDeck_ = optionDeck;
			this.optionCardType_ = optionCardType;
			this.previousScene_ = previous_scene;

            useSavePathWithLimitter_ = useSavePathWithLimitter;
        }

		public dmCharaListSetting ( string sceneName,
				dmCharaListFilter.Limitter limitter, 
				dmCharaListItem.SummaryType summaryType, 
				dmCharaListView.CharaDialogType charaDialogType, 
				int choiceLimit, 
				bool choiseNumberDisplay, 
				bool closeOnSelected, 
				IEnumerable<long> grayoutCharacters, 
				string grayoutReason,
                bool changed,
                int optionIndex,
                dmDeck optionDeck,
				CardType optionCardType,
                dmSceneController.ISceneSetting previous_scene,
                bool useSavePathWithLimitter )
		{
			this.sceneName_ = sceneName;
			this.limitter_ = limitter;
			this.summaryType_ = summaryType;
			this.charaDialogType_ = charaDialogType;
			this.choiceLimit_ = choiceLimit;
			this.choiseNumberDisplay_ = choiseNumberDisplay;
			this.closeOnSelected_ = closeOnSelected;
			// The whole sequence goes into one entry that shares a single reason. It does not
			// become one entry per character.
			this.grayoutCharas_.Add ( new dmCharaListView.dmGrayoutChara ( grayoutCharacters, grayoutReason ) );
			this.changed_ = changed;
			this.optionIndex_ = optionIndex;
			this.optionDeck_ = optionDeck;
			this.optionCardType_ = optionCardType;
			this.previousScene_ = previous_scene;

            useSavePathWithLimitter_ = useSavePathWithLimitter;
        }

		public dmCharaListSetting ( string sceneName,
									dmCharaListFilter.Limitter limitter, 
									dmCharaListItem.SummaryType summaryType, 
									dmCharaListView.CharaDialogType charaDialogType, 
									int choiceLimit, 
									bool choiseNumberDisplay, 
									bool closeOnSelected, 
									IEnumerable<dmCharaListView.dmGrayoutChara> grayoutCharacters,
									bool changed,
                                    int optionIndex,
                                    dmDeck optionDeck,
				                    CardType optionCardType,
                                    dmSceneController.ISceneSetting previous_scene,
                                    bool useSavePathWithLimitter )
		{
			this.sceneName_ = sceneName;
			this.limitter_ = limitter;
			this.summaryType_ = summaryType;
			this.charaDialogType_ = charaDialogType;
			this.choiceLimit_ = choiceLimit;
			this.choiseNumberDisplay_ = choiseNumberDisplay;
			this.closeOnSelected_ = closeOnSelected;
			// Copies the given entries into a new list. Adding to or removing from the caller's
			// collection afterwards does not change this list, but the entry objects are the same
			// ones. A null argument makes the List constructor throw ArgumentNullException.
			this.grayoutCharas_ = new List<dmCharaListView.dmGrayoutChara> ( grayoutCharacters );
			this.changed_ = changed;
			this.optionIndex_ = optionIndex;
			this.optionDeck_ = optionDeck;
			this.optionCardType_ = optionCardType;
			this.previousScene_ = previous_scene;

            useSavePathWithLimitter_ = useSavePathWithLimitter;
        }

		public string sceneName{ get { return sceneName_; } }
		public dmCharaListFilter.Limitter limitter{ get{ return limitter_; } }
		public dmCharaListItem.SummaryType summaryType{ get { return summaryType_; } }
		public dmCharaListView.CharaDialogType charaDialogType { get { return charaDialogType_; } }
		/// <summary>
		/// Exposes the internal list typed as IEnumerable rather than a copy. It is null when
		/// nothing was chosen.
		/// </summary>
		public IEnumerable<int> choiseCharas { get { return choiseCharas_; } }
		public int choiceLimit{ get { return choiceLimit_; } }
		public bool closeOnSelected { get { return closeOnSelected_; } }
		public bool choiseNumberDisplay{ get { return choiseNumberDisplay_; } }
		public bool changed{ get { return changed_; } }
		public dmDeck optionDeck{ get { return optionDeck_; } }
		public int optionIndex{ get { return optionIndex_; } }
		public CardType optionCardType{ get { return optionCardType_; } }
		// 一覧を開いた前のシーン設定
		public dmSceneController.ISceneSetting previousScene{ get { return previousScene_; } }

		/// <summary>
		/// Returns the internal list itself, so a caller can still add or remove greyed-out entries
		/// after construction.
		/// </summary>
		public List<dmCharaListView.dmGrayoutChara> grayoutCharas { get { return grayoutCharas_; } }
		public List<dmCharaListView.dmNoticeChara> noticeCharas { get { return noticeCharas_; } }
		public dmCharaListView.dmFilter filter { get { return filter_; } }
		public dmCharaListView.dmItemSetupCall setupcall { get { return setupcall_; } }

        bool useSavePathWithLimitter_;
        public bool useSavePathWithLimitter { get { return useSavePathWithLimitter_; } }

        /// <summary>
        /// 選択中のキャラクターの追加
        /// </summary>
        public dmCharaListSetting SetChoise(int characterNo)
		{ 
			// The list is created on first use. Duplicates are not checked, so calling
			// SetChoise(5) twice stores [5, 5].
			if( choiseCharas_ == null )

				choiseCharas_ = new List<int> ();
			choiseCharas_.Add ( characterNo );

			return this;
		}


		public dmCharaListSetting SetChoise(IEnumerable<int> range)
		{
			// On first use the range is copied into a new list; later calls append to it. For
			// example, SetChoise(1) followed by SetChoise(new[] { 2, 3 }) leaves [1, 2, 3].
			if( choiseCharas_ == null )
				choiseCharas_ = new List<int> ( range );
			else
				choiseCharas_.AddRange ( range );

			return this;
		}

		/// <summary>
		/// お知らせキャラクターの追加
		/// </summary>
		public dmCharaListSetting SetNotice(int characterNo, string reason)
		{ 
			// The list is created on first use. Each call then appends exactly one entry.
			if( noticeCharas_ == null )
				noticeCharas_ = new List<dmCharaListView.dmNoticeChara> ();

			// The int number is widened to long, the same conversion the grayout constructor uses.
			noticeCharas_.Add ( new dmCharaListView.dmNoticeChara ( (long)characterNo, reason ) );

			return this;
		}

		/// <summary>
		/// お知らせキャラクターの追加
		/// </summary>
		public dmCharaListSetting SetNotice(IEnumerable<long> charas, string reason)
		{ 
			if( noticeCharas_ == null )
				noticeCharas_ = new List<dmCharaListView.dmNoticeChara> ();

			// All characters in the sequence share one entry and one reason.
			noticeCharas_.Add ( new dmCharaListView.dmNoticeChara ( charas, reason ) );

			return this;
		}

		public dmCharaListSetting SetNotice(IEnumerable<dmCharacter> charas, string reason)
		{
			// Select is deferred, so nothing is read here. Each character's characterNo is read
			// whenever the resulting sequence is enumerated.
			var noticeCharas = charas.Select(x => x.characterNo);

			if( noticeCharas_ == null )
				noticeCharas_ = new List<dmCharaListView.dmNoticeChara> ();

			// The projected numbers form one entry with a shared reason, matching the
			// long-sequence overload.
			noticeCharas_.Add ( new dmCharaListView.dmNoticeChara ( noticeCharas, reason ) );

			return this;
		}

		/// <summary>
		/// フィルター条件の追加
		/// </summary>
		public dmCharaListSetting SetFilter(dmCharaListView.dmFilter filter)
		{ 
			// Only one filter is kept, so a later call replaces the earlier one, and passing null
			// clears it.
			this.filter_ = filter;

			return this;
		}

		/// <summary>
		/// アイテム設定用コールバックの変更
		/// </summary>
		public dmCharaListSetting SetSetupCall(dmCharaListView.dmItemSetupCall call)
		{
			// Only one callback is kept, so each call overwrites the previous one.
			this.setupcall_ = call;

			return this;
		}

		/// <summary>
		/// キャラのダイアログの種類を変更
		/// </summary>
		/// <returns>The chara dialog type.</returns>
		public dmCharaListSetting SetCharaDialogType (dmCharaListView.CharaDialogType charaDialogType)
		{
			// Overrides the dialog type passed to the constructor. The last call wins.
			charaDialogType_ = charaDialogType;

			return this;
		}
	}
}
