/*
 * Shows a paged detail view of the characters reached through nextchara from one chip position,
 * and suspends the quest while it is open. Setup records the first character and counts the pages.
 * Update then runs Initialize once per page, which rebuilds the model, the stat texts, the
 * transformation gauge, the background panel, the skill and flavor rows and the buff rows. The
 * arrow buttons change the page and clear the flag, so the next Update rebuilds. The first
 * Initialize saves the quest's suspend, effect and input states for OnClose to restore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaDetailDialog : MonoBehaviour
	{
		public static Vector3 CREATE_POSITION = new Vector3(0,20000,0);
		public TextMeshProUGUI NowPageText;
		public TextMeshProUGUI MaxPageText;
		public Image DivisionImage;
		public Image FriendIconImage;
		public TextMeshProUGUI NameText;
		public Image NameBackImage;
		public TextMeshProUGUI LevelText;
		public Image LevelBackImage;
		public GameObject ModelObject;
		public GameObject RealtimeEvolveObject;
		public TextMeshProUGUI RealtimeEvolveText;
		public Image RealtimeEvolveGaugeImage;
		public TextMeshProUGUI MaxHpText;
		public TextMeshProUGUI HpText;
		public TextMeshProUGUI AtkText;
		public dmCharaPersonalities PersonalitiesPrefab;
		public dmCharaActiveSkill ActiveSkillPrefab;
		public dmCharaPassiveSkill PassiveSkillPrefab;
		public dmCharaFlavorText FlavorTextPrefab;
		public GameObject FlavorLinePrefab;
		public RectTransform LeftBottomContents;
		public Image AttackRangeTitleImage;
		public Image AttackRangeImage;
		public Button AttackRangeSwapButton;
		public TextMeshProUGUI AttackRangeText;
		public Sprite AttackTitleSprite;
		public Sprite SkillTitleSprite;
		public Sprite AllRangeAttackSprite;
		public Sprite AllRangeHealSprite;

		public RectTransform BuffContents;
		public GameObject BuffItemPrefab;
		[System.Serializable]
		public struct BackImageData{
			public Sprite EnemySprite;
			public Sprite FriendSprite;
			public Sprite NeutralSprite;
		}

		public BackImageData NameBackImages;
		public BackImageData BackImages;
		public dmCharaBackGround BackGroundPrefab;
		public GameObject LeftArrowButton;
		public GameObject RightArrowButton;

		public Button CloseButton;
		/// <summary>
		/// First character of the chain; paging always counts from here, while chara_ is the
		/// character on the current page.
		/// </summary>
		dmQuestChara top_;
		dmQuestChara chara_;
		dmChipPos pos_;
		dmCharaBackGround background_;
		GameObject model_;
		dmElementData load_model_;
		int page_;
		int max_page_;
		/// <summary>
		/// The results of the quest calls made on the first Initialize; OnClose re-enables each
		/// state that is true here.
		/// </summary>
		bool suspended_ = false;
		bool visible_ = false;
		/// <summary>
		/// Makes sure the quest state is changed and recorded only once, not again on every page
		/// change.
		/// </summary>
		bool first_ = true;
		bool initialize_ = false;
		bool intaractive_ = false;
		/// <summary>
		/// Time the current range panel was drawn; 0 turns the three-second attack and skill swap
		/// off.
		/// </summary>
		float range_swap_time_ = 0;
		const float range_swap_second = 3;
		bool range_attack_ = false;
		Texture2D attack_range_texture = null;
		Sprite attack_range_sprite = null;
		/// <summary>
		/// The page count is fixed here. Initialize runs on the next Update, not inside Setup.
		/// </summary>
		public void Setup(dmQuestChara chara, dmChipPos pos){
			this.top_ = chara;
			this.chara_ = chara;
			this.pos_ = pos;
			this.page_ = 0;
			this.max_page_ = GetMaxPage(chara,pos);
			this.initialize_ = false;
		}
		/// <summary>
		/// Walks the chain from top_ and counts only characters with isDisplayDatail, returning the
		/// one whose zero-based count equals page. With flags [true, false, true], page 1 returns
		/// the third character. A page past the end returns null.
		/// </summary>
		dmQuestChara GetCharaByPage(int page){
			dmQuestChara c = top_;
			int n = 0;
			while(c!=null){
				if(c.isDisplayDatail){
					if(n == page){
						return c;
					}
					++n;
				}
				c = c.nextchara(pos_);
			}
			return c;
		}
		/// <summary>
		/// Counts the given character, if displayable, plus every displayable character after it in
		/// the chain; with flags [true, false, true] the result is 2.
		/// </summary>
		int GetMaxPage(dmQuestChara chara, dmChipPos pos){
			int max_page = chara.isDisplayDatail ? 1 : 0;
			while((chara = chara.nextchara(pos))!=null){
				if(chara.isDisplayDatail){
					++max_page;
				}
			}
			return max_page;
		}
		void Start(){
			LeftArrowButton.GetComponentInChildren<Button>().onClick.AddListener(this.OnLeftArrow);
			RightArrowButton.GetComponentInChildren<Button>().onClick.AddListener(this.OnRightArrow);
			LeftArrowButton.SetActive(false);
			RightArrowButton.SetActive(false);
			this.CloseButton.onClick.AddListener(this.OnClose);
			// Creates the sprite and texture that both range views draw into and reuse.
			dmAbilityRangeDrawer.InitRange(out attack_range_sprite, out attack_range_texture);
		}
		void Update(){
			if(!this.initialize_ && this.chara_!=null){
				Initialize();
			}
			if(this.intaractive_){
				// Example: the attack range is drawn at t=10, the skill range at t>=13, then the
				// attack range again at t>=16. This only runs when intaractive_ is true.
				if(this.range_swap_time_!=0 && Time.time>=range_swap_time_+range_swap_second){
					if(this.range_attack_){
						SetupActiveSkillRange();
					}else{
						SetupAttackRange();
					}
				}
			}
		}
		/// <summary>
		/// Steps back one page, wrapping around. With 3 pages, going left from page 0 gives -1 and
		/// then 2.
		/// </summary>
		void OnLeftArrow(){
			if(this.max_page_==1){
				return;
			}
			this.page_--;
			if(this.page_<0){
				this.page_=this.max_page_-1;
			}
			this.chara_ = GetCharaByPage(this.page_);
			this.initialize_ = false;
		}
		/// <summary>
		/// Steps forward one page, wrapping to 0 after the last page.
		/// </summary>
		void OnRightArrow(){
			if(this.max_page_==1){
				return;
			}
			this.page_++;
			if(this.page_>=this.max_page_){
				this.page_=0;
			}
			this.chara_ = GetCharaByPage(this.page_);
			this.initialize_ = false;
		}
		void OnClose(){
			// Quest state is restored only if Initialize ran, because otherwise nothing was
			// recorded.
			if(this.initialize_){
				if(!this.suspended_){
					this.chara_.quest.SetResume();
				}
				if(this.visible_){
					this.chara_.quest.SetSpriteStudioEffect(true);
				}
				if(this.intaractive_){
					this.chara_.quest.inputController.SetInteractive(true);
				}
			}
			if(this.model_!=null){
				Destroy(this.model_);
			}
			// The background lives under the quest UI canvas, not under this dialog, so it is
			// destroyed separately.
			Destroy(this.background_.gameObject);
			Destroy(gameObject);
			// Destroy is deferred to the end of the frame, so chara_ and its quest can still be
			// read here.
			if(this.chara_.quest.tutorial!=null){
				this.chara_.quest.tutorial.OnCloseCharaDetail();
			}
		}
		/// <summary>
		/// Rebuilds the whole view for chara_. Old rows and the old model are removed first so page
		/// changes do not pile up content.
		/// </summary>
		void Initialize(){
			DestroyChildren(this.LeftBottomContents);
			if(this.model_!=null){
				Destroy(this.model_);
				this.model_ = null;
			}
			if(first_){
				first_ = false;
				this.suspended_ = this.chara_.quest.SetSuspended();
				this.visible_ = this.chara_.quest.SetSpriteStudioEffect(false);
				this.intaractive_ = this.chara_.quest.inputController.SetInteractive(false);
			}
			// The model is loaded from the character's bundle and placed under ModelObject.
			this.model_ = Instantiate(dmBundleManager.Get().GetPrefab("model/",this.chara_.spec.bundle,this.chara_.spec.prefab),this.ModelObject.transform);
			// Side 1 faces +45 degrees; every other side faces -45.
			this.model_.transform.localRotation = Quaternion.Euler(0, this.chara_.side == 1 ? 45 : -45, 0);
			this.model_.transform.localScale = GetModelScale();
			SetModelTranslate(this.model_.transform);
			DivisionImage.sprite = dmDivisionData.GetIconSprite(this.chara_.spec.division);
			FriendIconImage.gameObject.SetActive(this.chara_.chara.friendFlag);
			NameText.text = this.chara_.charaName;
			LevelText.text = "Lv "+this.chara_.chara.level;
			MaxHpText.text = ""+this.chara_.maxHp;
			HpText.text = ""+this.chara_.hp;
			AtkText.text = ""+this.chara_.chara.atk;
			//変身ゲージ関連
			dmRealtimeEvolveData eo = this.chara_.GetRealtimeEvolveData();
			// The gauge is shown only when the character has transformation data with a nonzero
			// element number.
			if(eo!=null && eo.elementNo!=0){
				float percent = 0;
				if(this.chara_.quest.CheckTriggerAchievement(this.chara_, eo.trigger, ref percent)){
					// 587.28 is the full gauge width; at percent 0.5 the bar is 293.64 wide.
					float width = 587.28f*percent;
					this.RealtimeEvolveGaugeImage.gameObject.SetActive(true);
					this.RealtimeEvolveGaugeImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
				}else{
					this.RealtimeEvolveGaugeImage.gameObject.SetActive(false);
				}
				// The explanation appears once the transformation was acquired or the trigger
				// reached 100%; before that a fixed placeholder string is shown.
				if(eo.alreadyAcquireFlag || percent>=1.0f){
					this.RealtimeEvolveText.text = eo.formattedExplain;
				}else{
					this.RealtimeEvolveText.text = "不明";
				}
				this.RealtimeEvolveObject.SetActive(true);
			}else{
				this.RealtimeEvolveObject.SetActive(false);
			}
			{
				// Created once and reused for every page, then refilled below.
				if(this.background_==null){
					this.background_ = Instantiate(this.BackGroundPrefab,this.chara_.quest.uiCanvas.GetComponent<RectTransform>());
				}
				Sprite nameimage = null;
				Sprite backimage = null;
				// Side 1 uses the friend sprites and side 2 the enemy sprites. Any other side uses
				// the neutral sprites, falling back to the friend sprites when neutral ones are
				// not assigned.
				if(this.chara_.side == 1){
					nameimage = NameBackImages.FriendSprite;
					backimage = BackImages.FriendSprite;
				}else if(this.chara_.side == 2){
					nameimage = NameBackImages.EnemySprite;
					backimage = BackImages.EnemySprite;
				}else{
					nameimage = NameBackImages.NeutralSprite!=null ? NameBackImages.NeutralSprite : NameBackImages.FriendSprite;
					backimage = BackImages.NeutralSprite!=null ? BackImages.NeutralSprite : BackImages.FriendSprite;
				}
				NameBackImage.sprite = nameimage;
				LevelBackImage.sprite = nameimage;
				this.background_.Setup(this.chara_.name, this.chara_.chara.level, this.chara_.spec.division, this.chara_.chara.friendFlag, nameimage, backimage);
			}
			dmCharaPersonalities personalities = null;
			personalities = Instantiate(this.PersonalitiesPrefab, LeftBottomContents);
			personalities.Setup(this.chara_.spec.personalities);
			// Rows are added in this order: personalities, displayed passive skills, drop bonus
			// descriptions, active skill, then the flavor block.
			if(this.chara_.passiveSkills!=null && this.chara_.passiveSkills.Count>0){
				foreach(dmPassiveSkillData spec in this.chara_.passiveSkills){
					if(!spec.display){
						continue;
					}
					dmCharaPassiveSkill passive_skill = Instantiate(this.PassiveSkillPrefab, LeftBottomContents);
					passive_skill.Setup(spec);
				}
			}
			{
				// SetupSkillDescriptionDropBonus fills this list, and each entry gets a passive
				// skill row.
				List<dmPassiveSkillDescriptionInterface> list = new List<dmPassiveSkillDescriptionInterface>();
				dmPlayer.Instance.SetupSkillDescriptionDropBonus(
					this.chara_.quest.spec.specialModel,
					this.chara_.spec,
					list
				);
				foreach(dmPassiveSkillDescriptionInterface spec in list){
					dmCharaPassiveSkill passive_skill = Instantiate(this.PassiveSkillPrefab, LeftBottomContents);
					passive_skill.Setup(spec);
				}
			}
			if(this.chara_.activeSkill!=null){
				dmCharaActiveSkill active_skill = Instantiate(this.ActiveSkillPrefab, LeftBottomContents);
				active_skill.Setup(this.chara_.activeSkill);
			}
			// A single separator line is inserted before the first flavor entry, whichever source
			// supplies it.
			bool has_flavor_line = false;
			if(this.chara_.spec!=null && this.chara_.spec.cv!=null){
				if(!has_flavor_line){
					has_flavor_line = true;
					var gameObject = Instantiate(FlavorLinePrefab, LeftBottomContents);
				}
				dmCharaFlavorText flavor_text = Instantiate(this.FlavorTextPrefab, LeftBottomContents);
				flavor_text.Setup("CV:"+this.chara_.spec.cv,false);
			}
			if(!string.IsNullOrEmpty(this.chara_.spec.explain)){
				if(!has_flavor_line){
					has_flavor_line = true;
					var gameObject = Instantiate(FlavorLinePrefab, LeftBottomContents);
				}
				dmCharaFlavorText flavor_text = Instantiate(this.FlavorTextPrefab, LeftBottomContents);
				string comment = this.chara_.spec.explain;
				// For Gimmick characters the explanation is formatted with the attack abilities at
				// the character's level, passing 100 as the last argument.
				if(this.chara_.chara.elemtype == dmElementData.ElementType.Gimmick){
					if(this.chara_.attackData!=null){
						comment = dmAbilityData.FormatString( comment,this.chara_.attackData.abilities,this.chara_.chara.level,100);
					}
				}
				flavor_text.Setup(comment,false);
			}
			if(this.chara_.spec!=null && this.chara_.spec.flavorText != null && this.chara_.spec.flavorText.Count>0){
				if(!has_flavor_line){
					has_flavor_line = true;
					var gameObject = Instantiate(FlavorLinePrefab, LeftBottomContents);
				}
				foreach(string text in this.chara_.spec.flavorText){
					dmCharaFlavorText flavor_text = Instantiate(this.FlavorTextPrefab, LeftBottomContents);
					flavor_text.Setup(text,false);
				}
			}
			if(this.chara_.spec!=null && this.chara_.spec.daemon!=null && this.chara_.spec.daemon.maten!=null){
				// Shows flavors only for the first maten entries the character has; with
				// chara.maten 2 and 5 entries, entries 0 and 1 are used.
				int len = Mathf.Min(this.chara_.chara.maten,this.chara_.spec.daemon.maten.matens.Count);
				for(int i=0;i<len;++i){
					var mmrd = this.chara_.spec.daemon.maten.matens[i];
					if(mmrd.flavor!=null){
						if(!has_flavor_line){
							has_flavor_line = true;
							var gameObject = Instantiate(FlavorLinePrefab, LeftBottomContents);
						}
						dmCharaFlavorText flavor_text = Instantiate(this.FlavorTextPrefab, LeftBottomContents);
						flavor_text.Setup(mmrd.flavor,false);
					}
				}
			}
			// Player powerup bonuses add flavor lines only when they match the base element number
			// and have the AddFlavorText genre.
			int baseElementNo = this.chara_.baseElementNo;
			foreach(dmPowerupBonusData bonus in dmPlayer.Instance.powerupbonus){
				if(bonus.elementNo != baseElementNo){
					continue;
				}
				if(bonus.genre != dmPowerupBonusData.Genre.AddFlavorText){
					continue;
				}
				if(!has_flavor_line){
					has_flavor_line = true;
					var gameObject = Instantiate(FlavorLinePrefab, LeftBottomContents);
				}
				dmCharaFlavorText flavor_text = Instantiate(this.FlavorTextPrefab, LeftBottomContents);
				flavor_text.Setup(bonus.flavorText,false);
			}
			// Each rebuild starts with the attack range and restarts the swap timer.
			SetupAttackRange();
			{
				RectTransform root = this.BuffContents.GetComponent<RectTransform>();
				DestroyChildren(this.BuffContents);
				// Only buffs whose spec has display set get a row.
				foreach(dmBuff buff in chara_.buffs){
					if(!buff.spec.display){
						continue;
					}
					var buff_item_obj = Instantiate(this.BuffItemPrefab, root);
					var buff_item = buff_item_obj.GetComponent<dmCharaDetailBuffItem>();
					buff_item.Setup(this.chara_, buff);
				}
			}

			// The page is stored from zero, so page_ 0 is shown as "1".
			this.NowPageText.text = (this.page_+1).ToString();
			this.MaxPageText.text = this.max_page_.ToString();

			// The arrows are shown even for a single page; the handlers ignore clicks when
			// max_page_ is 1.
			this.LeftArrowButton.SetActive(true);
			this.RightArrowButton.SetActive(true);
			this.initialize_ = true;
		}
		private void SetupAttackRange()
		{
			var ability = dmAbilityRangeDrawer.MaxAbilityRange(this.chara_.attackData);

			AttackRangeTitleImage.sprite = this.AttackTitleSprite;
			dmAbilityRangeDrawer.SetRange(ability, this.chara_.spec.chipMax, this.chara_.spec.chipSize, AttackRangeImage, this.attack_range_sprite, this.attack_range_texture, this.chara_.side != 2, AllRangeAttackSprite, AllRangeHealSprite);
			dmAbilityRangeDrawer.SetRangeText(this.chara_.chara, ability, AttackRangeText);

			// Without an active skill there is nothing to swap to, so the timer is set to 0 and
			// the swap stays off.
			this.range_swap_time_ = this.chara_.activeSkill == null ? 0 : Time.time;
			this.range_attack_ = true;
		}
		private void SetupActiveSkillRange()
		{
			var ability = dmAbilityRangeDrawer.MaxAbilityRange(this.chara_.activeSkill);
			
			AttackRangeTitleImage.sprite = this.SkillTitleSprite;
			dmAbilityRangeDrawer.SetRange(ability, this.chara_.spec.chipMax, this.chara_.spec.chipSize, AttackRangeImage, this.attack_range_sprite, this.attack_range_texture, this.chara_.side != 2, AllRangeAttackSprite, AllRangeHealSprite);
			dmAbilityRangeDrawer.SetRangeText(this.chara_.chara, ability, AttackRangeText);

			// The timer is always restarted, so Update swaps back to the attack range after three
			// seconds.
			this.range_swap_time_ = Time.time;
			this.range_attack_ = false;
		}

		/// <summary>
		/// 子を破壊、子の管理から外す
		/// </summary>
		/// <param name="target"></param>
		private void DestroyChildren(RectTransform target)
		{
			Transform target_transform = target.transform;
			// Goes from the last child down to the first; Destroy only marks the children, and the
			// actual removal happens later.
			for(int i = target_transform.childCount-1; i >= 0 ; --i)
			{
				Destroy(target_transform.GetChild(i).gameObject);
			}
			// Detaching unparents the marked children at once, so childCount and layout stop
			// counting them this frame.
			target_transform.DetachChildren();
		}

		//モデルのスケールを返す
		Vector3 GetModelScale(){
			if(this.chara_==null){
				return Vector3.zero;
			}
			// A one-chip character gets 1.7 and a two-chip character gets 1.35.
			float Scale = 1.0f+0.7f/this.chara_.spec.chipMax;
			float w = Screen.width;
			float h = Screen.height;
			// Screens narrower than 16:9 shrink the model by the ratio; at 4:3 a one-chip scale of
			// 1.7 becomes 1.7 × 0.75 = 1.275.
			if(w/h < 16.0f/9.0f)
				Scale *=  (w/h)/(16.0f/9.0f);
			return new Vector3(Scale, Scale, Scale);
		}

		//モデルを補正する
		void SetModelTranslate(Transform transform){
			if(this.chara_==null){
				return;
			}
			// One-chip models keep the prefab position.
			if(this.chara_.spec.chipMax==1)
				return;
			Vector3 pos = transform.localPosition;
			// Example: chipMax 2 and damageEffectPos.y 0.8 give y − 1.0 + 0.2, a net move of −0.8.
			pos.y -= this.chara_.spec.chipMax*(0.5f);
			pos.y += (1-this.chara_.spec.damageEffectPos.y)*1.0f;
			transform.localPosition = pos;

		}
	}
}
