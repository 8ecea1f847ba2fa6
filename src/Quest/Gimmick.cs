/*
 * Chooses and runs the per-character behaviour of gimmick units. MakeGimmick maps a character's
 * base element id to a subclass, using a string table that SetupGimmickMap loads from a bundle, or
 * matching the id directly if the table never loaded. Start registers attack-end and ability
 * callbacks on the character. Update accumulates live time from quest.stateLap and sets HP to 0
 * when the configured disintegration rule is met. Subclasses add a time-up attack buff, a
 * move-mode reset after attacks, a tie to the last defender hit, and knockback damage against
 * walls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Quest
{
	public class dmGimmickBase
	{
		protected dmQuest.QuestState	lastState = dmQuest.QuestState.Init;
		/// <summary>
		/// Object numbers hit during the current attack by a gimmick that cannot re-affect. At
		/// attack end they move into the character's exceptTargets.
		/// </summary>
		protected HashSet<int>			exceptTarget = new HashSet<int>();
		protected float					actionCount = 0f;
		/// <summary>
		/// liveTime adds up only quest time. lastTime holds the stateLap reading from the previous
		/// Update.
		/// </summary>
		protected float					liveTime = 0f;
		protected float					attackTime = 0f;
		protected float					limitTime = 0f;
		protected float					lastTime = 0f;
		protected bool					attacked = false;
		static dmGimmickBase()
		{
			gimmickMap = null;
		}

		static Dictionary<string, string> gimmickMap;		// キャラクタIDとギミック名のマップ
		/// <summary>
		/// A single delegate shared by all gimmicks. It is created on first use, so every Start
		/// registers the same instance.
		/// </summary>
		static AwakeAbilityCharaEvent exceptTargetEvent;

		/// <summary>
		/// Coroutine that loads the table only while it is still null. Until it loads, MakeGimmick
		/// matches ids directly.
		/// </summary>
		public static System.Collections.IEnumerator SetupGimmickMap()
		{
			if(gimmickMap == null)
			{
				string bundle = "scene/";
				yield return dmBundleManager.Get().LoadAsset<Serialize.StringTableObject>(bundle, "gimmick_map", "gimmick_map",
					delegate(Serialize.StringTableObject obj, bool r, string m) {
						if(obj != null && obj.data != null) 
						{
							gimmickMap = obj.data.GetTable();
						}
				});
			}
		}
		public static dmGimmickBase MakeGimmick(dmQuest quest, dmQuestChara chara)
		{
			// With a loaded table, an id that is absent or maps to an unlisted name gives the
			// plain base gimmick; the id itself is not matched against the names.
			if(gimmickMap != null)
			{
				string typeName = null;
				if(gimmickMap.TryGetValue(chara.chara.baseElementId, out typeName))
				{
					if(typeName != null)
					{
						switch(typeName)
						{
						case "G0017_DrainCage":
							return new dmGimmickDrainCage();
						case "G0013_SlipFloor":
							return new dmGimmickSlipFloor();
						case "G0012_Decoy":
							return new dmGimmickDecoy();
						case "G0036_ChronoBomb":
							return new dmGimmickChronoBomb();
						}
					}
				}
				return new dmGimmickBase();
			}
			switch(chara.chara.baseElementId)
			{
			case "G0017_DrainCage":
				return new dmGimmickDrainCage();
			case "G0013_SlipFloor":
				return new dmGimmickSlipFloor();
			case "G0012_Decoy":
				return new dmGimmickDecoy();
			case "G0036_ChronoBomb":
				return new dmGimmickChronoBomb();
			}
			return new dmGimmickBase();
		}

		/// <summary>
		/// Records the live time of the first attack only; later attacks keep that attackTime.
		/// </summary>
		void UpdateAttackTime()
		{
			if(!attacked)
			{
				attacked = true;
				this.attackTime = this.liveTime;
			}
		}

		float UpdateAttackCount()
		{
			return ++actionCount;
		}

		public virtual void Start(dmQuest quest, dmQuestChara gimmick)
		{
			// limitTime is fixed here from the level. The AttackCount rule instead re-reads
			// disintegrateLimit on each Update.
			this.limitTime = gimmick.spec.gimmick.disintegrateLimit(gimmick.chara.level);
			this.lastTime = quest.stateLap;
			this.lastState = quest.state;
			switch(gimmick.spec.gimmick.disintegrate)
			{
			case dmExtendGimmickData.DisintegrateType.AttackTime:
				gimmick.AddAttackEndEvent(delegate(dmQuestChara attacker, dmAttackData attackData) { this.UpdateAttackTime(); });
				break;
			}
			// Runs after every attack. For example, with workCount 3 the gimmick stops attacking
			// after its third attack; a workCount of 0 never disables it. Targets collected during
			// the attack then move into exceptTargets.
			gimmick.AddAttackEndEvent(delegate(dmQuestChara attaker, dmAttackData attackData) {
				float count = this.UpdateAttackCount();
				if(attaker.spec.gimmick.workCount > 0 && count >= attaker.spec.gimmick.workCount)
				{
					attaker.SetDisableAttack();
				}
				if(attaker.gimmickData != null)
				{
					attaker.exceptTargets.UnionWith(attaker.gimmickData.exceptTarget);
					attaker.gimmickData.exceptTarget.Clear();
				}
			});
			// Gimmicks that cannot re-affect record each defender their ability hits, so later
			// attacks exclude that defender.
			if(!gimmick.spec.gimmick.canReaffect)
			{
				gimmick.AddAwakeAbilityCharaEvent(exceptTargetEvent ?? (exceptTargetEvent = delegate(dmQuestChara attacker, dmQuestChara defender, dmAbilityData ability) {
					if(attacker.gimmickData != null)
					{
						attacker.gimmickData.exceptTarget.Add(defender.objectNo);
					}
				}));
			}
		}

		public virtual void Update(dmQuest quest, dmQuestChara gimmick)
		{
			// When the state changes, the delta is measured from the new state's lap reading, so
			// the step across the change adds nothing to liveTime.
			if(this.lastState != quest.state)
			{
				this.lastState = quest.state;
				this.lastTime = quest.stateLap;
			}
			this.liveTime += quest.stateLap - this.lastTime;
			this.lastTime = quest.stateLap;
			switch(gimmick.spec.gimmick.disintegrate)
			{
			case dmExtendGimmickData.DisintegrateType.Apoptosis:
				if(this.liveTime >= this.limitTime)
				{
					gimmick.SetHP(0);
				}
				break;
			// Time is counted from the first attack. With limitTime 10 and attackTime 4, HP drops
			// to 0 once liveTime reaches 14.
			case dmExtendGimmickData.DisintegrateType.AttackTime:
				if(attacked && (this.liveTime - this.attackTime) >= this.limitTime)
				{
					gimmick.SetHP(0);
				}
				break;
			case dmExtendGimmickData.DisintegrateType.AttackCount:
				// HP is set to 0 only after the current action has finished playing.
				if(this.actionCount >= gimmick.spec.gimmick.disintegrateLimit(gimmick.chara.level))
				{
					if(!gimmick.isActionPlaying)
					{
						gimmick.SetHP(0);
					}
				}
				break;
			}
		}

		public virtual void ExecContinue(dmQuest quest, dmQuestChara gimmick)
		{
			// With lastTime at 0, the next Update adds the whole current stateLap to liveTime.
			this.lastTime = 0;
		}
	}

	// 時限爆弾
	public class dmGimmickChronoBomb : dmGimmickBase
	{
		public dmGimmickChronoBomb()
		{
		}
		public override void Start(dmQuest quest, dmQuestChara gimmick)
		{
			// The buff is added only when there is exactly one ability with both options set.
			// Options that fail to parse fall back to 0.10 and 1.00. Parsing uses the invariant
			// culture, so "1.5" reads the same in any locale.
			if(gimmick.attackData.abilities != null && gimmick.attackData.abilities.Count == 1)
			{
				if(gimmick.attackData.abilities[0].option1 != null && gimmick.attackData.abilities[0].option2 != null)
				{
					// バフを追加
					float	coef;
					float	limit;
					if(!float.TryParse(gimmick.attackData.abilities[0].option1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out coef))
					{
						coef = 0.10f;
					}
					if(!float.TryParse(gimmick.attackData.abilities[0].option2, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out limit))
					{
						limit = 1.00f;
					}
					dmChronoBombBuffData data = new dmChronoBombBuffData(coef, limit);
					dmTimeUpBuff buff = new dmTimeUpBuff(quest, data, gimmick, gimmick.objectNo, gimmick.chara.level, gimmick.chara.maxLevel);
					gimmick.buffs.Add(quest, buff, gimmick, gimmick, gimmick.chara.level, gimmick.chara.maxLevel);
				}
			}
			// base.Start runs after the buff is added.
			base.Start(quest, gimmick);
		}
	}

	/// <summary>
	/// Eternal multiplicative AddAtk buff. Its fixed value is the coefficient, its cap is the
	/// limit, and it is hidden from the HUD.
	/// </summary>
	public class dmChronoBombBuffData : dmBuffData
	{
		public dmChronoBombBuffData(float coefValue, float limitValue)
		{
			this.no_ = 0;
			this.id_ = null;
			this.name_ = string.Empty;
			this.explain_ = null;
			this.icon_ = string.Empty;
			this.type_ = dmBuffData.Type.AddAtk;
			this.calc_ = Calc.Multiple;
			this.fixedValue_ = coefValue;
			this.coefValue_ = 0f;
			this.bonusValue_ = 0f;
			this.limitValue_ = limitValue;
			this.cure_ = false;
			this.periodUnit_ = dmBuffData.PeriodUnit.Eternal;
			this.fixedPeriod_ = 0f;
			this.coefPeriod_ = 0f;
			this.bonusPeriod_ = 0f;
			this.span_ = 0f;
			this.dependence_ = true;
			this.option_ = null;
			this.option2_ = null;
			this.optnum1_ = 0f;
			this.optnum2_ = 0f;
			this.display_ = false;
			this.tags_ = null;
			this.divtags_ = null;
			this.multiple_ = null;
		}
		public override bool isHudDisplay
		{
			get
			{
				return false;
			}
		}
	}

	// 釣竿プレゾン娘
	public class dmGimmickDecoy : dmGimmickBase
	{
		public dmGimmickDecoy()
		{
		}
		public override void Start(dmQuest quest, dmQuestChara gimmick)
		{
			base.Start(quest, gimmick);
			// Registered after the base handlers, so the move-mode reset runs after them at each
			// attack end.
			gimmick.AddAttackEndEvent(delegate(dmQuestChara attacker, dmAttackData attackData) { attacker.SetMoveMode(0); });
		}
	}

	public class dmGimmickDivisionMine : dmGimmickBase
	{
		public dmGimmickDivisionMine()
		{
		}
	}

	// 不死檻
	public class dmGimmickDrainCage : dmGimmickBase
	{
		public dmGimmickDrainCage()
		{
		}
		public override void Start(dmQuest quest, dmQuestChara gimmick)
		{
			base.Start(quest, gimmick);
			gimmick.AddAwakeAbilityCharaEvent(AwakeAbility);
		}

		public override void Update(dmQuest quest, dmQuestChara gimmick)
		{
			base.Update(quest, gimmick);
			// target is overwritten on every ability hit, so the cage dies once the most recent
			// defender reaches Dead or a later state.
			if(target != null && target.state >= dmQuestChara.State.Dead)
			{
				gimmick.SetHP(0);
			}
		}
		void AwakeAbility(dmQuestChara attacker, dmQuestChara defender, dmAbilityData ability)
		{
			target = defender;
		}
		dmQuestChara	target;
	}

	// 氷人形
	public class dmGimmickSlipFloor : dmGimmickBase
	{
		public dmGimmickSlipFloor()
		{
		}
		public override void Start(dmQuest quest, dmQuestChara gimmick)
		{
			level = gimmick.chara.level;
			if(gimmick.attackData != null)
			{
				foreach(var ability in gimmick.attackData.abilities)
				{
					// Hooks knockback abilities here; level is set before this loop, so the
					// callback can read it.
					if(ability.isKnockback || ability.type == dmAbilityData.Type.Knockback)
					{
						ability.knockbackCall = KnockbackCall;
					}
				}
			}
			base.Start(quest, gimmick);
		}

		void KnockbackCall(dmQuestChara chara, dmChipPos vec, int distance)
		{
			// Damage applies only when the next chip is blocked. For example, with level 4 and
			// distance 2 the hit is (50 + 20) * 2 = 140 Void damage.
			if(chara.floor.CanMove(chara, chara.chipPos + vec, false) == false)
			{
				chara.SetDamage(dmElementData.DivisionType.Void, (50 + level * 5) * distance, null, null);
			}
		}

		int				level;
	}
}
