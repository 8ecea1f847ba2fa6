/*
 * Drives one summon button in the quest UI and holds the summon rules that subclasses refine.
 * Setup stores the character, Instantiate fills in the cost text, illustration and division icon,
 * and Init records the summon type and slot index and sends clicks to quest.OnClickButton. The
 * quest then calls CanClickable, CanSelectable and Select while a target is being chosen, and
 * Commit to spend mana, create the object through CreateCharacter and update the quest's trigger
 * conditions. Exec refreshes the cost colour and the effect objects. ExecFinish sets finished_,
 * after which the Create*Effect methods no longer turn anything on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public abstract class dmCharacterButton : MonoBehaviour, dmButton
	{
		public TextMeshProUGUI cost;
		public Image illust;
		public Image divicon;
		public GameObject skillEffect;
		public GameObject skillFrame;
		public GameObject canEffect;
		public GameObject summonEffect;
		public GameObject recastEffect;
		public GameObject knockdownEffect;

		/// <summary>
		/// chara_ is assigned by Setup, and pos_ by Select. CreateCharacter places the object at
		/// whatever pos_ was last selected.
		/// </summary>
		protected dmCharacter chara_;
        protected dmChipPos pos_;
        
		dmQuest.SummonType summonType_;
        public dmQuest.SummonType summonType { get { return summonType_; } }

		int index_;

		public dmCharacter chara { get { return chara_; } }
		public virtual int summonCost { get { return chara == null ? 0 : chara.elem.summonCost; } }
		public int index { get { return index_; } }
		/// <summary>
		/// Holds the objectNo of the last object this button created, and stays 0 until a create
		/// succeeds. Subclasses pass it to quest.charaByObjNo to tell whether their summon is still
		/// on the field.
		/// </summary>
		int lastSummonObjectNo_ = 0;
		public int lastSummonObjectNo { get { return lastSummonObjectNo_; } }

		bool grayout_;
		/// <summary>
		/// Once ExecFinish sets this flag it is never cleared in this class, so the effects stay
		/// off for the rest of the button's life.
		/// </summary>
		bool finished_;

		public virtual void Setup(dmCharacter chara)
		{
			chara_ = chara;
		}

		public virtual void Instantiate()
		{
			if(cost != null)
			{
				cost.text = summonCost.ToString();
			}

			if (illust != null)
			{
				//資料からスプライトを取りだす
				dmElementData elem = chara.elem;
				// Elements of type Circle have no illustration of their own, so the element is
				// swapped for the creature the circle refers to before the bundle and asset path
				// are read.
				if (elem.type == dmElementData.ElementType.Circle)
				{
					//召喚陣の場合は、召喚陣の大元のcreatureNoを使用
					elem = dmElementDataSet.Get().Find(elem.circle.creatureNo);
				}
				Sprite spr = dmBundleManager.Get().GetAsset<Sprite>("model/", elem.bundle, elem.questbtn_asset_path());
				if(spr != null)
				{
					illust.sprite = spr;
				}

                // When the sprite cannot be loaded, the illustration keeps its old sprite, and
                // every asset name in the bundle is logged so the expected path can be compared
                // against them.
                if (spr == null)
                {
                    dmDebug.LogError("CharaBtn Load Failed:" + elem.bundle + "/" + elem.questbtn_asset_path());
                    var bundle = dmBundleManager.Get().GetBundle("model/", elem.bundle);
                    if (bundle != null)
                    {
                        foreach (var assetPath in bundle.GetAllAssetNames())
                        {
                            dmDebug.LogError(assetPath);
                        }
                        dmDebug.LogError("ASSET LIST DONE");
                    }
                }
			}
			if (divicon != null)
			{
				//部族のアイコン
				divicon.sprite = dmDivisionData.GetIconSprite(chara.elem.division);
			}
		}


		// ボタンの初期化
		public virtual void Init(dmQuest quest, dmQuest.SummonType summonType, int index)
		{
			summonType_ = summonType;
			index_ = index;
			//ボタンが押された時に
			var button = GetComponent<Button>();
			// The lambda captures quest and sends this button's GameObject to it. The quest finds
			// out which button was pressed from that object, not from the index.
			button.onClick.AddListener(() =>
			{
				quest.OnClickButton(gameObject);
			});
		}
		public virtual void ClearObject(dmQuest quest)
		{
		}
        // 対象に召喚可能か
        public virtual bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            // The checks run in order and the first failure returns false: no character, too
            // little mana, outside the field, invasion blocked, summoning blocked, or x left of
            // the quest's minimum for this floor. An empty cell then passes.
            if(chara == null)
            {
                return false;
            }
			if (quest.mana < summonCost)
			{
				return false;
			}
            if(!floor.InGameField(pos))
            {
                return false;
            }
            if(!floor.CanInvasion(pos))
            {
                return false;
            }
			if (!floor.CanSummon(pos))
			{
				return false;
			}
			if(pos.x < quest.MinimamPlacementPosition(floor.index))
            {
                return false;
            }
            // Only the first character returned by charamap for the cell is checked here.
            dmQuestChara objexist = floor.charamap(pos);
            if (objexist == null)
            {
                return true;
            }

            //仕掛けとゲートには置けない
            if (objexist.spec.type == dmElementData.ElementType.Obstacle || objexist.spec.type == dmElementData.ElementType.Gate)
            {
                return false;
            }
            if(objexist.abilitySide != dmQuestChara.GetAbilitySide(chara_.elem.type))
            {
                return false;
            }
            // An occupied cell accepts the summon only when it holds neither an obstacle nor a
            // gate, has the same ability side as the new character, and both sides allow stacking.
            return (objexist.spec.canStack && chara_.elem.canStack);
        }
		// 場所が移動可能か
		public virtual bool CanReselect(dmQuest quest)
		{
			return false;
		}
		// 場所を指差す数 1以上
		public virtual int ChipPosSelectCount()
		{
			return 1;
		}
        // クリック可能か、可能
		public virtual bool CanClickable(dmQuest quest)
		{
			// Each summon type has a global enable flag and a per-slot array read at index, so
			// index has to be a valid slot for that array. Any other summon type skips straight to
			// the character and mana checks.
			switch(summonType)
			{
			case dmQuest.SummonType.Daemon:
				if (!quest.setting.canSummonDaemon) return false;
				if (!quest.setting.canClickSummonDaemon[index]) return false;
				break;

			case dmQuest.SummonType.Gimmick:
				if (!quest.setting.canSummonGimmick) return false;
				if (!quest.setting.canClickSummonGimmick[index]) return false;
				break;

			case dmQuest.SummonType.Master:
				if (!quest.setting.canSummonMasterSkill) return false;
				if (!quest.setting.canClickSummonMasterSkill[index]) return false;
				break;

			case dmQuest.SummonType.Monster:
				if (!quest.setting.canSummonMonster) return false;
				if (!quest.setting.canClickSummonMonster[index]) return false;
				break;
			}
			if(chara == null)
			{
				return false;
			}
			return (quest.mana >= summonCost);
        }

		// グレーアウトモードの切り替え
		public virtual void SetGrayoutMode(dmQuest quest, bool grayout)
		{
			// Returns early when the state is unchanged, so the colour is not reassigned every
			// call. grayout_ starts false, so a first call with false does nothing.
			if(grayout_ == grayout)
			{
				return;
			}
			illust.color = grayout ? dmButtonColor.Grayout : dmButtonColor.NotGrayout;
			grayout_ = grayout;
		}
		// 召喚対象を指ざす
		public virtual void Select(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			this.pos_ = pos;
		}
		public virtual dmQuestChara CreateCharacter(dmQuest quest)
		{
			// The result may be null. The sub-character branch below skips its setup when the
			// create failed.
			var chara = quest.CreateObject(chara_, pos_, 0, null);
			if(chara != null)
			{
				lastSummonObjectNo_ = chara.objectNo;
			}
			//サブキャラなら
			if (chara_.friendKind == dmFriendKind.Sub)
			{
				dmQuestData.dmSubCharacterData d = null;
				// The loop does not break, so when several sub-character entries share the number,
				// the last one wins.
				foreach (var v in quest.degree.subCharas)
				{
					if (v.no == chara_.characterNo)
					{
						d = v;
					}
				}
				if (d != null && chara != null)
				{
					if (d.immortal)
					{
						chara.SetupImmortal(null);
					}
					chara.skillGauge = d.skillGauge;
				}
			}
			return chara;
		}

		public virtual void Commit(dmQuest quest)
		{
			// Nothing happens when mana is short. Otherwise the object is created, mana is spent,
			// and the rarity and summon-count conditions are updated before the OK plate is reset.
			if(quest.mana < summonCost)
			{
				return;
			}
			var chara = CreateCharacter(quest);
			if(chara != null)
			{
				lastSummonObjectNo_ = chara.objectNo;
			}
			quest.UseMana(summonCost);
			quest.SetSummonChara(chara_.elem, chara_.friendFlag);
			quest.ChangeMaxTriggerCond(dmTrigger.MaxRarity,	0, 0, null,	0, 0, null,	chara_.elem.rarity);
			quest.ChangeMinTriggerCond(dmTrigger.MinRarity, 0, 0, null, 0, 0, null, chara_.elem.rarity);
			quest.ChangeSummonCountCond(chara_.baseElementNo, dmQuestChara.GetSide(chara_.elem.type), chara_.elem.type, chara_.elem.division, chara_.elem.tags);
			quest.ResetSummonOkPlate();
        }
		// 指差をキャンセルした時
		public virtual void Cancel(dmQuest quest)
		{
			quest.ResetSummonOkPlate();
		}

		public virtual void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index)
		{
			if (cost != null)
			{
				// The cost turns green when mana ≥ cost and red otherwise. For example, 5 mana
				// against a cost of 6 gives red. The colour is assigned only when it actually
				// changes.
				Color cost_color = quest.mana >= summonCost ? dmButtonColor.Green : dmButtonColor.Red;
				if (cost.color != cost_color)
				{
					cost.color = cost_color;
				}
			}

			// Effects are refreshed only while the quest's current summon type is this button's
			// type; for any other type they are all turned off.
			if (quest.summonType == summonType)
			{
				UpdateButtonEffect(quest);
			}
			else
			{
				ClearAllEffect();
			}
		}
		public virtual void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			quest.SetSummonOkPlate(dmQuest.SummonOkFlag.ByFront);
		}
		public virtual void ExecContinue(dmQuest quest)
		{
		}
		public void ExecFinish(dmQuest quest)
		{
			ClearAllEffect();

			// Set after the effects are cleared, so nothing can switch them back on afterwards.
			finished_ = true;
		}

		public virtual void UpdateButtonEffect(dmQuest quest)
		{
			if (CanClickable(quest))
			{
				CreateCanEffect(quest);
			}
			else
			{
				ClearCanEffect();
			}
		}

		protected void ClearAllEffect()
		{
			ClearSkillEffect();
			ClearCanEffect();
			ClearSummonEffect();
			ClearRecastEffect();
			ClearKnockdownEffect();
		}

		protected void CreateKnockdownEffect(dmQuest quest)
		{
			if (finished_)
				return;
			if (knockdownEffect == null)
				return;
			knockdownEffect.SetActive(true);
		}
		protected void ClearKnockdownEffect()
		{
			if (knockdownEffect == null)
				return;
			knockdownEffect.SetActive(false);
		}

		protected void CreateRecastEffect(dmQuest quest)
		{
			if (finished_)
				return;
			if (recastEffect == null)
				return;
			recastEffect.SetActive(true);
		}
		protected void ClearRecastEffect()
		{
			if (recastEffect == null)
				return;
			recastEffect.SetActive(false);
		}
		protected void CreateSkillEffect(dmQuest quest)
		{
			if (finished_)
				return;
			// The frame is shown even when no skillEffect object is assigned.
			if (skillFrame != null)
			{
				skillFrame.SetActive(true);
			}
			if (skillEffect == null)
				return;
			skillEffect.SetActive(true);
		}
		protected void ClearSkillEffect()
		{
			if (skillFrame != null)
			{
				skillFrame.SetActive(false);
			}
			if (skillEffect == null)
				return;
			skillEffect.SetActive(false);
		}
		protected void CreateCanEffect(dmQuest quest)
		{
			if (finished_)
				return;
			if (canEffect == null)
				return;
			canEffect.SetActive(true);
		}
		protected void ClearCanEffect()
		{
			if (canEffect == null)
				return;
			canEffect.SetActive(false);
		}
		protected void CreateSummonEffect(dmQuest quest)
		{
			if (finished_)
				return;
			if (summonEffect == null)
				return;
			summonEffect.SetActive(true);
		}
		protected void ClearSummonEffect()
		{
			if (summonEffect == null)
				return;
			summonEffect.SetActive(false);
		}

		public virtual void SetMeasureTrigger(dmQuest quest)
		{
			quest.SetMeasureTrigger(chara);
		}
	}
}
