/*
 * Drives one character tile in a list: it holds display state, loads the portrait asynchronously
 * and forwards clicks and long touches to callbacks. Data comes from an ICharaListItemProperty,
 * either the shared default that reads the tile's own character or one passed in. Setup stores
 * state and clears the initialized flag. The next Update then calls Initialize, which starts the
 * portrait load, reads the property and replays all stored state onto the UI. Before that, setters
 * only record values; afterwards they also redraw, each through a hook delegate that can take over
 * by returning true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Party {

	/// <summary>
	/// Start also fetches a Button from the same GameObject, and this attribute does not add one.
	/// </summary>
	[RequireComponent(typeof(LongTouchHandler))]
	public class dmCharaListItem : MonoBehaviour {
		/// <summary>
		/// Selects what UpdateSummaryType shows: nothing, the mana cost, a small rarity icon, or
		/// skill levels written into ManaText.
		/// </summary>
		public enum SummaryType {
			None,
			Mana,
			Rarity,
			Skill,
		}

		public Image CharaImage;
		public Image FrameImage;
		public Image DivisionImage;
		public Image SpecialImage;
		public TextMeshProUGUI LevelLabel;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI ManaLabel;
		public TextMeshProUGUI ManaText;
		public Image RarityImage;
		public GameObject NewEffect;
		public GameObject Choice;
		public Image ChoiceImage;
		public Image ChoiceCircleImage;
		public TextMeshProUGUI ChoiceText;
		public TextMeshProUGUI GrayoutText;
		public GameObject Grayout;
		public GameObject Favorite;

		/// <summary>
		/// One shared instance without fields serves every tile set up with a character, because it
		/// reads everything from the tile passed to each call.
		/// </summary>
		private static dmCharaListItemProperty defaultCharaProperty = new dmCharaListItemProperty();

		/// <summary>
		/// Update initializes the tile once this is non-null, and it starts as the shared default.
		/// </summary>
		private ICharaListItemProperty property_ = defaultCharaProperty;
		private SummaryType summaryType_;

		private dmCharacter chara_;
		private dmRarityIconResource rarityResource_;
		/// <summary>
		/// 0 means no choice; isChoice and SetChoice both rely on that.
		/// </summary>
		private int choice_;
		/// <summary>
		/// Null means no grayout. isGrayout tests only for null, so an empty string still counts as
		/// grayed out.
		/// </summary>
		private string grayout_;
		/// <summary>
		/// Null means no notice; a non-null notice takes over the Choice object.
		/// </summary>
		private string notice_;
		/// <summary>
		/// True only when the grayout came from SetLimitGrayout; SetGrayout and ResetGrayout clear
		/// it.
		/// </summary>
		private bool limitgrayout_;
		private bool neweffect_;
		private bool islevel_;
		private bool favrite_;
		private bool initialized_;
		private bool loaded_;
		// Counts Setup calls, so a portrait load begun before the last Setup can tell it is stale.
		private int setupCount_;
		private dmCharaListPosition position_;

		private Action<dmCharaListItem> onloaded_;
		private Action<dmCharaListItem> onclick_;
		private Action<dmCharaListItem> onlongtouch_;

		/// <summary>
		/// Returning true tells the calling Update method that the hook handled the change, so the
		/// default UI update is skipped.
		/// </summary>
		public delegate bool CallOnUpdate(dmCharaListItem item);
		private CallOnUpdate onUpdateSummaryType;
		private CallOnUpdate onUpdateChoice;
		private CallOnUpdate onUpdateGrayout;
		private CallOnUpdate onUpdateNotice;
		private CallOnUpdate onUpdateNewEffect;
		private CallOnUpdate onUpdateLevelDisplay;
		private CallOnUpdate onUpdateFavorite;

		public SummaryType summaryType {
			get { return summaryType_; }
			set { SetSummaryType(value); }
		}

		public bool isLevelDisplay {
			get { return islevel_; }
			set { SetLevelDisplay(value); }
		}

		public int choice {
			get { return choice_; }
		}

		public bool isChoice {
			get { return choice_ != 0; }
		}

		public bool isGrayout {
			get { return grayout_ != null; }
		}

		public bool isNotice {
			get { return notice_ != null; }
		}

		public bool isLimitGrayout {
			get { return limitgrayout_; }
		}

		public string grayout {
			get { return grayout_; }
			set { SetGrayout(value); }
		}

		public string notice {
			get { return notice_; }
		}

		public bool isFavorite {
			get { return favrite_; }
			set { SetFavorite(value); }
		}

		public bool neweffect {
			get { return neweffect_; }
			set { SetNewEffect(value); }
		}

		public bool isLoaded {
			get { return loaded_; }
		}

		public dmCharaListPosition position {
			get { return position_; }
		}

		public ICharaListItemProperty property {
			get { return property_; }
		}

		/// <summary>
		/// Character-based setup: it uses the shared default property and leaves position_ as it
		/// was. Choice, grayout and notice are not cleared here, so a reused tile replays them in
		/// Initialize unless the caller resets them.
		/// </summary>
		public void Setup(SummaryType summaryType, dmCharacter chara, bool isLevelDisplay, dmRarityIconResource rarityResource,
			Action<dmCharaListItem> onLoaded, Action<dmCharaListItem> onClick, Action<dmCharaListItem> onLongTouch
		) {
			summaryType_ = summaryType;
			chara_ = chara;
			property_ = defaultCharaProperty;
			rarityResource_ = rarityResource;
			SetLevelDisplay(isLevelDisplay);
			SetOnLoaded(onLoaded);
			SetOnClick(onClick);
			SetOnLongTouch(onLongTouch);
			++setupCount_;
			gameObject.SetActive(true);
			initialized_ = false;
		}

		/// <summary>
		/// Property-based setup: chara becomes null, so UpdateSummaryType draws nothing past its
		/// hook. All data, including the portrait path, comes from the given property.
		/// </summary>
		public void Setup(SummaryType summaryType, ICharaListItemProperty property, dmCharaListPosition position, bool isLevelDisplay, dmRarityIconResource rarityResource,
			Action<dmCharaListItem> onLoaded, Action<dmCharaListItem> onClick, Action<dmCharaListItem> onLongTouch
		) {
			summaryType_ = summaryType;
			chara_ = null;
			position_ = position;
			property_ = property;
			rarityResource_ = rarityResource;
			SetLevelDisplay(isLevelDisplay);
			SetOnLoaded(onLoaded);
			SetOnClick(onClick);
			SetOnLongTouch(onLongTouch);
			++setupCount_;
			gameObject.SetActive(true);
			initialized_ = false;
		}

		public void SetPosition(dmCharaListPosition position) {
			position_ = position;
		}

		public void SetOnLoaded(Action<dmCharaListItem> call) {
			onloaded_ = call;
		}

		public void SetOnClick(Action<dmCharaListItem> call) {
			onclick_ = call;
		}

		public void SetOnLongTouch(Action<dmCharaListItem> call) {
			onlongtouch_ = call;
		}

		public void SetOnUpdateSummaryType(CallOnUpdate call) {
			onUpdateSummaryType = call;
		}

		public void SetOnUpdateChoice(CallOnUpdate call) {
			onUpdateChoice = call;
		}

		public void SetOnUpdateGrayout(CallOnUpdate call) {
			onUpdateGrayout = call;
		}

		public void SetOnUpdateNotice(CallOnUpdate call) {
			onUpdateNotice = call;
		}

		public void SetOnUpdateNewEffect(CallOnUpdate call) {
			onUpdateNewEffect = call;
		}

		public void SetOnUpdateLevelDisplay(CallOnUpdate call) {
			onUpdateLevelDisplay = call;
		}

		public void SetOnUpdateFavorite(CallOnUpdate call) {
			onUpdateFavorite = call;
		}

		/// <summary>
		/// Setters share one pattern: store the value and touch the UI only when initialized_ is
		/// set, since Initialize replays the stored value later.
		/// </summary>
		public void SetSummaryType(SummaryType summaryType) {
			summaryType_ = summaryType;
			if (initialized_) {
				UpdateSummaryType();
			}
		}

		/// <summary>
		/// 0 is treated as a reset rather than stored as a choice number.
		/// </summary>
		public void SetChoice(int number) {
			if (number == 0) {
				ResetChoice();
			}
			else {
				choice_ = number;
				if (initialized_) {
					UpdateSetChoice();
				}
			}
		}

		public void ResetChoice() {
			choice_ = 0;
			if (initialized_) {
				UpdateResetChoice();
			}
		}

		public dmCharacter chara {
			get { return chara_; }
		}

		/// <summary>
		/// NewEffect starts hidden; Initialize shows it later if the property reports the new flag.
		/// </summary>
		private void Start() {
			GetComponent<LongTouchHandler>().OnLongTouch.AddListener(OnLongTouch);
			GetComponent<Button>().onClick.AddListener(OnClick);
			NewEffect.gameObject.SetActive(false);
		}

		/// <summary>
		/// Runs Initialize on the first frame after each Setup, because Setup clears initialized_.
		/// </summary>
		private void Update() {
			if (!initialized_ && property_ != null) {
				Initialize();
			}
		}

		private void Initialize() {
			// Set first so the setters called below push their values to the UI instead of only
			// storing them.
			initialized_ = true;
			// The portrait is loaded only when prefix, bundle and asset are all non-null.
			// Otherwise CharaImage keeps its current sprite and onLoaded never fires.
			if (property.prefix(this) != null && property.bundle(this) != null && property.asset(this) != null) {
				StartCoroutine(LoadCharaImage());
			}

			Sprite div = property_.divisionSprite(this);
			if (div != null) {
				DivisionImage.gameObject.SetActive(true);
				DivisionImage.sprite = div;
			} else {
				DivisionImage.gameObject.SetActive(false);
			}

			if (property_.isSpecialBonus(this)) {
				SpecialImage.gameObject.SetActive(true);
			} else {
				SpecialImage.gameObject.SetActive(false);
			}
			
			// The Lv label and value are both blanked when the level text is null or empty.
			string lvstr = property_.levelText(this);
			if (!String.IsNullOrEmpty(lvstr)) {
				LevelLabel.text = "Lv";
				LevelText.text = lvstr;
			}
			else {
				LevelLabel.text = string.Empty;
				LevelText.text = string.Empty;

			}
		

			// Favorite and the new badge come fresh from the property and overwrite earlier
			// values. The remaining calls replay state recorded before initialization.
			SetFavorite(property_.favorite(this));
			SetNewEffect(property_.newFlag(this));
			SetLevelDisplay(islevel_);
			SetSummaryType(summaryType_);
			SetNotice(notice_);
			SetChoice(choice_);
			// SetLimitGrayout keeps the limit flag, while SetGrayout would clear it, or reset the
			// grayout when grayout_ is null.
			if (limitgrayout_) {
				SetLimitGrayout(grayout_);
			}
			else {
				SetGrayout(grayout_);
			}
		}

		private IEnumerator LoadCharaImage() {
			// A load that finishes after a newer Setup is ignored: it neither sets the portrait nor
			// calls the loaded callback. Otherwise the callback runs whatever the result flag and
			// message are.
			int setup = setupCount_;
			yield return dmBundleManager.Get().LoadSprite(property_.prefix(this), property_.bundle(this), property_.asset(this), (Sprite sprite, bool r, string m) => {
				if (setup != setupCount_) {
					return;
				}
				// A null sprite leaves the previous portrait in place, but onLoaded still runs.
				if (sprite != null) {
					CharaImage.sprite = sprite;
				}
				if (onloaded_ != null) {
					onloaded_(this);
				}
			});
		}

		/// <summary>
		/// Stores the message and marks the grayout as a limit grayout; the default message applies
		/// when none is given.
		/// </summary>
		public void SetLimitGrayout(string msg = "選択数上限") {
			grayout_ = msg;
			limitgrayout_ = true;
			if (initialized_) {
				UpdateSetGrayout();
			}
		}

		/// <summary>
		/// Null clears the grayout. Any other value, including an empty one, shows it and clears
		/// the limit flag.
		/// </summary>
		public void SetGrayout(string value) {
			if (value == null) {
				ResetGrayout();
			}
			else {
				grayout_ = value;
				limitgrayout_ = false;
				if (initialized_) {
					UpdateSetGrayout();
				}
			}
		}

		public void ResetGrayout() {
			grayout_ = null;
			limitgrayout_ = false;
			if (initialized_) {
				UpdateResetGrayout();
			}
		}

		/// <summary>
		/// Null clears the notice; any other value replaces the choice display with the notice
		/// text.
		/// </summary>
		public void SetNotice(string notice) {
			if (notice == null) {
				ResetNotice();
			}
			else {
				notice_ = notice;
				if (initialized_) {
					UpdateSetNotice();
				}
			}
		}

		public void ResetNotice() {
			notice_ = null;
			if (initialized_) {
				UpdateResetNotice();
			}
		}

		private void SetNewEffect(bool value) {
			neweffect_ = value;
			if (initialized_) {
				UpdateNewEffect();
			}
		}

		private void SetFavorite(bool value) {
			favrite_ = value;
			if (initialized_) {
				UpdateFavorite();
			}
		}

		private void SetLevelDisplay(bool value) {
			islevel_ = value;
			if (initialized_) {
				UpdateLevelDisplay();
			}
		}

		public void OnClick() {
			if (onclick_ != null) {
				onclick_(this);
			}
		}

		public void OnLongTouch() {
			if (onlongtouch_ != null) {
				onlongtouch_(this);
			}
		}

		/// <summary>
		/// Mana, rarity and skill widgets are hidden before the hook runs, so a hook returning true
		/// starts from a cleared state. Example: Mana with cost 0 shows the label with empty text,
		/// and Skill writes into ManaText without showing the label.
		/// </summary>
		protected virtual void UpdateSummaryType() {
			ManaLabel.gameObject.SetActive(false);
			ManaText.gameObject.SetActive(false);
			RarityImage.gameObject.SetActive(false);
			
			if (onUpdateSummaryType != null) {
				if (onUpdateSummaryType(this)) {
					return;
				}
			}

			// Tiles set up from a property have no character, so the default display stops here.
			if (chara == null) {
				return;
			}

			switch (summaryType) {
			case SummaryType.None:
				break;
			case SummaryType.Mana:
				int mana = property.cost(this);
				ManaLabel.gameObject.SetActive(true);
				ManaText.text = (mana <= 0) ? string.Empty : mana.ToString();
				ManaText.gameObject.SetActive(true);
				break;
			case SummaryType.Rarity:
				RarityImage.sprite = rarityResource_.small(property_.rarity(this));
				RarityImage.gameObject.SetActive(true);
				break;
			case SummaryType.Skill:
				ManaText.text = property_.skillText(this);
				ManaText.gameObject.SetActive(true);
				break;
			}
		}

		protected virtual void UpdateSetChoice() {
			if (onUpdateChoice != null) {
				if (onUpdateChoice(this)) {
					return;
				}
			}

			// A notice shares the Choice object. While a notice is set, the number stays stored
			// but is not drawn; UpdateResetNotice draws it later.
			if (!isNotice) {
				if (ChoiceText != null) {
					ChoiceText.text = choice.ToString();
				}
				ChoiceImage.gameObject.SetActive(true);
				ChoiceCircleImage.gameObject.SetActive(true);
				Choice.SetActive(true);
			}
		}

		protected virtual void UpdateResetChoice() {
			if (onUpdateChoice != null) {
				if (onUpdateChoice(this)) {
					return;
				}
			}

			// While a notice is showing, Choice stays visible to carry the notice text.
			if (!isNotice) {
				Choice.SetActive(false);
			}
		}

		protected virtual void UpdateSetGrayout() {
			if (onUpdateGrayout != null) {
				if (onUpdateGrayout(this)) {
					return;
				}
			}

			GrayoutText.text = grayout_;
			GrayoutText.gameObject.SetActive(true);
			Grayout.SetActive(true);
		}

		protected virtual void UpdateResetGrayout() {
			if (onUpdateGrayout != null) {
				if (onUpdateGrayout(this)) {
					return;
				}
			}

			GrayoutText.gameObject.SetActive(false);
			Grayout.SetActive(false);
		}

		protected virtual void UpdateSetNotice() {
			if (onUpdateNotice != null) {
				if (onUpdateNotice(this)) {
					return;
				}
			}

			// The notice reuses ChoiceText but hides the choice image and circle, so only text is
			// shown.
			if (ChoiceText != null) {
				ChoiceText.text = notice;
			}
			ChoiceImage.gameObject.SetActive(false);
			ChoiceCircleImage.gameObject.SetActive(false);
			Choice.SetActive(true);
		}

		protected virtual void UpdateResetNotice() {
			if (onUpdateNotice != null) {
				if (onUpdateNotice(this)) {
					return;
				}
			}
			
			// Restores a pending choice number through SetChoice, which redraws it now that no
			// notice blocks it.
			if (isChoice) {
				SetChoice(choice);
			}
			else {
				Choice.SetActive(false);
			}
		}

		protected virtual void UpdateNewEffect() {
			if (onUpdateNewEffect != null) {
				if (onUpdateNewEffect(this)) {
					return;
				}
			}

			NewEffect.SetActive(neweffect);
		}

		protected virtual void UpdateLevelDisplay() {
			if (onUpdateLevelDisplay != null) {
				if (onUpdateLevelDisplay(this)) {
					return;
				}
			}

			LevelText.gameObject.SetActive(islevel_);
			LevelLabel.gameObject.SetActive(islevel_);
		}

		protected virtual void UpdateFavorite() {
			if (onUpdateFavorite != null) {
				if (onUpdateFavorite(this)) {
					return;
				}
			}

			Favorite.SetActive(favrite_);
		}
	}
}
