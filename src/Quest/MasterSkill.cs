/*
 * Master skills that the player triggers by spending mana. Click checks whether the current cost
 * is affordable and Select stores the chosen chip. Commit pays the cost, plays a sound and an
 * effect prefab, and runs AwakeAbility either at once or after the effect's duration, with the
 * quest suspended in the meantime. Cancel removes the cursor. Subclasses restrict which chips can
 * be selected and replace AwakeAbility to break walls or create illusion walls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace Quest
{
	// 支援
	public class dmArtsSupport : dmMasterSkillBase
	{
		public dmArtsSupport(dmMasterSkillData spec, int level) : base(spec, level)
		{
			// Sets the given spec's target area to Daemon.
			spec.targetArea = dmMasterSkillData.TargetArea.Daemon;
		}
		public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			if(!floor.InGameField(pos))
			{
				return false;
			}
			// Walks the stack of characters on the chip using Unity's object truth test. The chip
			// is selectable if any of them is a Daemon.
			for(dmQuestChara chara = floor.charamap(pos); chara; chara = chara.nextchara(pos))
			{
				if(chara.spec.type == dmElementData.ElementType.Daemon)
				{
					return true;
				}
			}
			return false;
		}
		public override int ChipPosSelectCount()
		{
			return 1;
		}
	}

	public class dmMasterSkillBase
	{
		protected dmMasterSkillData spec_;
		protected int count_;
		protected GameObject prefab_;
		protected dmCursor cursor_;
		protected Text text_;
		protected dmChipPos select_;
		int index_;
		protected int level_ = 1;
		public dmMasterSkillBase(dmMasterSkillData spec, int level)
		{
			spec_ = spec;
			level_ = level;
			count_ = 0;
			prefab_ = null;
			if(spec.bundle != null && spec.prefab != null)
			{
				prefab_ = dmBundleManager.Get().GetPrefab("masterskill/", spec.bundle, spec.prefab);
			}
		}
		public int index
		{
			get
			{
				return index_;
			}
		}
		public dmMasterSkillData spec
		{
			get
			{
				return spec_;
			}
		}
		public int level
		{
			get
			{
				return level_;
			}
		}
		public int count
		{
			get
			{
				return count_;
			}
		}
		public GameObject prefab
		{
			get
			{
				return prefab_;
			}
		}
		public virtual void Init(dmQuest quest, int index)
		{
			index_ = index;
		}
		public virtual void ClearObject(dmQuest quest)
		{
			if(cursor_)
			{
				Object.DestroyImmediate(cursor_.gameObject);
				cursor_ = null;
			}
		}
		public virtual bool Click(dmQuest quest)
		{
			// The cost depends on how many times the skill has been used, so each successful
			// Commit can raise the next price.
			int cost = spec.cost(count);
			if(quest.mana < cost)
			{
				return false;
			}
			return true;
		}
		public virtual void Select(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			select_ = pos;
		}

		public virtual void Commit(dmQuest quest)
		{
			// Mana is checked again here. If it is short, the cursor is removed and nothing is
			// spent.
			int cost = spec.cost(count);
			if(quest.mana < cost)
			{
				ClearObject(quest);
				return;
			}
			quest.UseMana(cost);
			++count_;
			if(spec.se != null && spec.se.clip != null)
			{
				dmSe.Instance.Play(spec.se.clip);
			}
			if(prefab_ != null && prefab_ != null)
			{
				var pos = Vector3.zero;
				// Cursor places the effect at the selected chip. Screen sets only x, from the
				// camera. Any other value leaves it at the origin.
				switch(spec.effectPos)
				{
				case dmMasterSkillData.EffectPos.Cursor:
					pos = quest.map.ChipPos2World(this.select_);
					break;
				case dmMasterSkillData.EffectPos.Screen:
					pos.x = quest.gameCamera.transform.position.x;
					break;
				}

				var effect = GameObject.Instantiate(prefab_, pos, Quaternion.identity) as GameObject;
				float duration = 0f;
				// The wait is the timeline's duration, or else the longest particle system
				// duration. With 0 the abilities fire at once and the effect is destroyed
				// immediately.
				var playableDirector = effect.GetComponent<PlayableDirector>();
				if(playableDirector != null)
				{
					quest.DebugLog(spec.name + " Playable after:" + playableDirector.duration);
					playableDirector.Play(playableDirector.playableAsset, DirectorWrapMode.Hold);
					duration = (float)playableDirector.duration;
				}
				else
				{
					var effects = effect.GetComponentsInChildren<ParticleSystem>();
					if(effects != null && effects.Length > 0)
					{
						foreach(var item in effects)
						{
							item.Play(true);
							if(item.main.duration > duration)
							{
								duration = (float)item.main.duration;
							}
						}
					}
				}
				if(duration > 0f)
				{
					quest.StartCoroutine(this.WaitForAwake(quest, effect, duration));
				}
				else
				{
					this.AwakeAbility(quest);
					Object.DestroyImmediate(effect);
				}
			}
			else
			{
				this.AwakeAbility(quest);
			}
		}
		/// <summary>
		/// Blocks quest progress and input for the effect's length, then resumes, fires the
		/// abilities and destroys the effect.
		/// </summary>
		IEnumerator WaitForAwake(dmQuest quest, GameObject obj, float duration)
		{
			quest.SetSuspended();
			quest.SetInteractive(false);
			yield return new WaitForSeconds(duration);
			quest.SetResume();
			quest.SetInteractive(true);
			quest.DebugLog(spec.name + " Awake");
			this.AwakeAbility(quest);
			Object.DestroyImmediate(obj);
		}

		public virtual void Cancel(dmQuest quest)
		{
			ClearObject(quest);
		}
		public virtual bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			if(!floor.InGameField(pos))
			{
				return false;
			}
			// Starting true means a skill with no abilities is selectable on any in-field chip.
			bool others = true;
			foreach(var ability in spec.abilities)
			{
				// The first ability that targets allies, or has a Floor, Map or None range, makes
				// the chip selectable at once. Otherwise the chip qualifies only if some character
				// in that ability's range around it passes both the tag check and the side check.
				if(ability.side == dmAbilityData.Side.Allies)
				{
					return true;
				}
				switch(ability.range)
				{
				case dmAbilityData.Range.Floor:
				case dmAbilityData.Range.Map:
				case dmAbilityData.Range.None:
					return true;
				}
				others = false;
				var range = ability.ListupRange(90f);
				range.Sort(dmAbilityData.SortOrder(pos, 90f));
				foreach(var ap in range)
				{
					var effectPos = pos + ap;
					for(dmQuestChara chara = floor.charamap(effectPos); chara != null; chara = chara.nextchara(effectPos))
					{
						if(ability.isContainTags(chara.baseElementNo, chara.spec.division, chara.spec.tags))
						{
							if(ability.isTargetSide(chara))
							{
								return true;
							}
						}
					}
				}
			}
			return others;
		}
		/// <summary>
		/// Returns 1 if any ability needs a position to aim at, and 0 if no chip has to be picked.
		/// </summary>
		public virtual int ChipPosSelectCount()
		{
			foreach(var ability in spec.abilities)
			{
				switch(ability.range)
				{
				case dmAbilityData.Range.Floor:
				case dmAbilityData.Range.Map:
				case dmAbilityData.Range.None:
					break;
				default:
					return 1;
				}
			}
			return 0;
		}
		public virtual void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index)
		{
		}
		public virtual void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
		}
		public virtual void ExecContinue(dmQuest quest)
		{
		}
		protected virtual void AwakeAbility(dmQuest quest)
		{
			foreach(var ability in spec.abilities)
			{
				// Each ability fires at the selected chip with power 100 and direction 270.
				quest.AwakeAbility(ability, level, 100, select_, 270f, spec.hiteffect, null, null, null, null);
			}
			ClearObject(quest);
		}
	}

	public class dmMsBreakWall : dmMasterSkillBase
	{
		public dmMsBreakWall(dmMasterSkillData spec, int level) : base(spec, level)
		{
		}
		public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			if(!floor.InGameField(pos))
			{
				return false;
			}
			for(dmQuestChara chara = floor.charamap(pos); chara; chara = chara.nextchara(pos))
			{
				if(chara.spec.type == dmElementData.ElementType.Obstacle)
				{
					return true;
				}
			}
			return false;
		}
		public override int ChipPosSelectCount()
		{
			return 1;
		}

		protected override void AwakeAbility(dmQuest quest)
		{
			// Every obstacle on the selected chip is removed by setting its HP to 0, whatever else
			// shares the chip.
			var chara = quest.floor.charamap(select_);
			while(chara != null)
			{
				if(chara.spec.type == dmElementData.ElementType.Obstacle)
				{
					chara.SetHP(0);
				}
				chara = chara.nextchara(select_);
			}
			ClearObject(quest);
		}
	}

	public class dmMsIllusionWall : dmMasterSkillBase
	{
		public dmMsIllusionWall(dmMasterSkillData spec, int level) : base(spec, level)
		{
		}
		public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			if(!floor.InGameField(pos))
			{
				return false;
			}
			// Only in-field chips with no character on them are selectable.
			var chara = floor.charamap(pos);
			return chara == null;
		}
		protected override void AwakeAbility(dmQuest quest)
		{
			dmAwakeAbilityOption option = dmAwakeAbilityOption.AwakeAbilityOption();
			foreach(var ability in spec.abilities)
			{
				// The single option object is reused, so createResult is cleared before each
				// ability to avoid picking up the previous ability's character.
				option.createResult = null;
				quest.AwakeAbility(ability, level, 100, select_, 270f, spec.hiteffect, null, null, null, option);
				if(option.createResult != null)
				{
					var chara = option.createResult;
					// Lifetime uses the skill's level_.
					float counter = ability.CalcLifeCounter(level, 100);
					chara.SetApotosis(counter);

					// イベントカウンタ0で消えるまでの表現
					var effectTypes = chara.GetComponentsInChildren<ParticleSystem>(true);
					foreach(var effectType in effectTypes)
					{
						effectType.Play(true);
					}
				}
			}
			ClearObject(quest);
		}
	}
}
