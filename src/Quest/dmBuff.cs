using System.Collections.Generic;
using UnityEngine;

namespace Quest
{
	//---------------------------------------------------------------
	/// <summary>
	/// バフ（デバフ）1件. A buff applies its spec (dmBuffData) to the unit that holds it: the hit
	/// values of attacks it makes or takes (AffectAttacker/AffectDefender), its attack speed and
	/// seal state (AffectAttackConstancy), its movement (AffectMove) and work over time such as
	/// healing or poison (AffectWork). The value comes from CalcValue, which the special buffs
	/// (dmAttackUpBuff, dmSlimeBuff, ...) override; the effect of the type stays here.
	/// Multiple-calc values are ratios (0.2 = +20%), Fixed-calc values are points.
	/// </summary>
	public class dmBuff
	{
		//---------------------------------------------------------------
		/// <summary>
		/// 攻撃1回分の補正. The defender's buffs and the attacker's buffs are summed with +.
		/// atk/heal: ratio added to the ability coefficient and fixed points added to the result.
		/// buffratio/debuffratio: ratio and fixed added to the chance of a buff/debuff landing.
		/// </summary>
		public struct HitData
		{
			public float atkRatio;
			public float atkFixed;
			public float healRatio;
			public float healFixed;
			public float buffratioFixed;
			public float buffratioRatio;
			public float debuffratioFixed;
			public float debuffratioRatio;
			public bool invalidDamage;
			public bool invalidBuff;
			public bool invalidDebuff;
			public bool stop;
			public HashSet<dmAbilityData.AttackAttr> addAttackAttr;
			public HashSet<dmAbilityData.AttackAttr> delAttackAttr;

			public static void Initialize(out HitData data)
			{
				data = new HitData();
			}

			/// <summary>
			/// The ability's attack attributes with the added ones and without the removed ones.
			/// The set passed in is not changed; with no change it is returned as it is.
			/// </summary>
			public HashSet<dmAbilityData.AttackAttr> AffectAttackAttr(HashSet<dmAbilityData.AttackAttr> attrs)
			{
				bool add = addAttackAttr != null && addAttackAttr.Count > 0;
				bool del = delAttackAttr != null && delAttackAttr.Count > 0;
				if (!add && !del)
					return attrs;

				var ret = (attrs == null) ? new HashSet<dmAbilityData.AttackAttr>() : new HashSet<dmAbilityData.AttackAttr>(attrs);
				if (add)
					ret.UnionWith(addAttackAttr);
				if (del)
					ret.ExceptWith(delAttackAttr);
				return ret;
			}

			public static HitData operator +(HitData a, HitData b)
			{
				HitData r;
				r.atkRatio = a.atkRatio + b.atkRatio;
				r.atkFixed = a.atkFixed + b.atkFixed;
				r.healRatio = a.healRatio + b.healRatio;
				r.healFixed = a.healFixed + b.healFixed;
				r.buffratioFixed = a.buffratioFixed + b.buffratioFixed;
				r.buffratioRatio = a.buffratioRatio + b.buffratioRatio;
				r.debuffratioFixed = a.debuffratioFixed + b.debuffratioFixed;
				r.debuffratioRatio = a.debuffratioRatio + b.debuffratioRatio;
				r.invalidDamage = a.invalidDamage || b.invalidDamage;
				r.invalidBuff = a.invalidBuff || b.invalidBuff;
				r.invalidDebuff = a.invalidDebuff || b.invalidDebuff;
				r.stop = a.stop || b.stop;
				r.addAttackAttr = Union(a.addAttackAttr, b.addAttackAttr);
				r.delAttackAttr = Union(a.delAttackAttr, b.delAttackAttr);
				return r;
			}

			static HashSet<dmAbilityData.AttackAttr> Union(HashSet<dmAbilityData.AttackAttr> a, HashSet<dmAbilityData.AttackAttr> b)
			{
				if (a == null) return b;
				if (b == null) return a;
				var r = new HashSet<dmAbilityData.AttackAttr>(a);
				r.UnionWith(b);
				return r;
			}
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 持続する攻撃補正: attack/action speed ratio, seal (no skills) and stop (no attack).
		/// </summary>
		public struct AtkData
		{
			public float speedRatio;
			public bool seal;
			public bool stop;

			public static void Initialize(out AtkData data)
			{
				data = new AtkData();
			}

			/// <summary>
			/// Rebuilds the timing of the unit's attack from its base attack: a faster unit waits a
			/// shorter period and plays a shorter motion. A stopped unit never reaches its period.
			/// The abilities are left alone, since range buffs change them in place.
			/// </summary>
			public void SetupAttackData(ref dmAttackData data, dmAttackData baseData)
			{
				if (data == null)
					data = (dmAttackData)baseData.Clone();

				float coef = Mathf.Max(MIN_SPEED_COEF, 1f + speedRatio);
				data.period = stop ? float.MaxValue : baseData.period / coef;
				data.speed = baseData.speed / coef;
				data.ratio = baseData.ratio;
			}
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 移動補正: speed ratio and fixed speed, stop, move tags added and removed, confusion,
		/// hate (target lock) and summon frequency.
		/// </summary>
		public struct MoveData
		{
			public float speedRatio;
			public float speedFixed;
			public bool stop;
			public HashSet<dmMoveAttr.Tag> addattrs;
			public HashSet<dmMoveAttr.Tag> delattrs;
			public bool confuse;
			public float hate;
			public float popFrequency;

			public float SpeedSetup(float speed)
			{
				if (stop)
					return 0f;
				return Mathf.Max(0f, speed * Mathf.Max(MIN_SPEED_COEF, 1f + speedRatio) + speedFixed);
			}

			public HashSet<dmMoveAttr.Tag> TagSetup(HashSet<dmMoveAttr.Tag> tags)
			{
				bool add = addattrs != null && addattrs.Count > 0;
				bool del = delattrs != null && delattrs.Count > 0;
				if (!add && !del)
					return (tags == null) ? null : new HashSet<dmMoveAttr.Tag>(tags);

				var ret = (tags == null) ? new HashSet<dmMoveAttr.Tag>() : new HashSet<dmMoveAttr.Tag>(tags);
				if (add)
					ret.UnionWith(addattrs);
				if (del)
					ret.ExceptWith(delattrs);
				return ret;
			}
		}

		//! 速度倍率の下限（0や負で止まったり逆走しないように）
		const float MIN_SPEED_COEF = 0.1f;

		private dmBuffData spec_;
		private int owner_;
		private int level_;
		private int maxlevel_;
		private float value_;
		private bool finished_;

		// 終了条件
		private float endTime_;
		private int count_;
		private bool oneShotDone_;

		// 継続効果（回復・毒など）の次回実行時刻, <0 は未実行
		private float nextWorkTime_ = -1f;
		private bool erased_;

		public dmBuffData spec { get { return spec_; } }
		public int level { get { return level_; } }
		public int maxlevel { get { return maxlevel_; } }
		public float value { get { return value_; } }
		public bool isFinished { get { return finished_; } }

		public virtual string summary { get { return spec.summary; } }

		public dmBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel)
		{
			spec_ = spec;
			owner_ = owner;
			// The subclass fields are not set yet here, so the first value is the plain spec value;
			// dmBuffSet.Update works out the real one before the buff first acts.
			value_ = spec.value(level, maxlevel);
			SetupEndTiming(quest, chara, level, maxlevel);
		}

		//---------------------------------------------------------------
		/// <summary>
		/// (Re)starts the buff's lifetime at the given level: a time limit from now, a fresh count,
		/// or nothing for Eternal and the HP-bound units.
		/// </summary>
		public void SetupEndTiming(dmQuest quest, dmQuestChara chara, int level, int maxlevel)
		{
			level_ = level;
			maxlevel_ = maxlevel;
			count_ = 0;
			oneShotDone_ = false;
			finished_ = false;
			float now = (quest != null) ? quest.time : 0f;
			endTime_ = now + spec.period(level, maxlevel);
		}

		/// <summary>
		/// 生存チェック. False once the buff was finished or its period ran out; it then stays
		/// finished.
		/// </summary>
		public bool CheckAlive(dmQuest quest, dmQuestChara chara)
		{
			if (finished_)
				return false;

			float period = spec.period(level, maxlevel);
			bool alive = true;
			switch (spec.periodUnit)
			{
			case dmBuffData.PeriodUnit.Time:
				alive = quest.time < endTime_;
				break;
			case dmBuffData.PeriodUnit.Count:
			case dmBuffData.PeriodUnit.Attack:
			case dmBuffData.PeriodUnit.Defence:
			case dmBuffData.PeriodUnit.Skill:
				alive = count_ < period;
				break;
			case dmBuffData.PeriodUnit.HpUpper:
				// period is in tenths of max HP (割)
				alive = chara.maxHp > 0 && chara.hp * 10f >= chara.maxHp * period;
				break;
			case dmBuffData.PeriodUnit.HpLower:
				alive = chara.maxHp > 0 && chara.hp * 10f <= chara.maxHp * period;
				break;
			case dmBuffData.PeriodUnit.OneShot:
				alive = !oneShotDone_;
				break;
			case dmBuffData.PeriodUnit.Eternal:
				alive = true;
				break;
			}
			if (!alive)
				finished_ = true;
			return alive;
		}

		public void SetCountUp()
		{
			count_++;
		}

		public void SetFinished()
		{
			finished_ = true;
		}

		/// <summary>
		/// A buff that depends on its giver ends when the giver's object is removed.
		/// </summary>
		public void SetClearOnDependency(int objectNo)
		{
			if (spec.dependence && owner_ != 0 && owner_ == objectNo)
				finished_ = true;
		}

		/// <summary>
		/// コンティニュー時. A time-limited buff keeps its remaining time, and work over time
		/// restarts its span from now.
		/// </summary>
		public void ExecContinue(dmQuest quest, dmQuestChara chara)
		{
			if (nextWorkTime_ >= 0f)
				nextWorkTime_ = quest.time + spec.span;
			UpdateValue(quest, chara);
		}

		/// <summary>
		/// 毎フレームの作用. Work over time runs at once and then every span seconds (once when span
		/// is 0); resurrection is re-armed each frame. Returns true while the buff's effect should
		/// be shown on the unit.
		/// </summary>
		public bool Affect(dmQuest quest, dmQuestChara chara)
		{
			if (spec.type == dmBuffData.Type.Resurrect)
				chara.SetResurrectBuff(Mathf.FloorToInt(Amount(chara.maxHp)));

			if (nextWorkTime_ < 0f)
			{
				AffectWork(quest, chara);
				nextWorkTime_ = (spec.span > 0f) ? quest.time + spec.span : float.MaxValue;
			}
			else if (quest.time >= nextWorkTime_)
			{
				AffectWork(quest, chara);
				nextWorkTime_ += spec.span;
			}

			if (spec.periodUnit == dmBuffData.PeriodUnit.OneShot)
				oneShotDone_ = true;

			return spec.effect != null;
		}

		/// <summary>
		/// バフ効果の持続を終了させる.
		/// </summary>
		public void ClearObject(dmQuestChara chara)
		{
			finished_ = true;
			if (!erased_)
			{
				erased_ = true;
				Erase(chara);
			}
		}

		public bool isAffectAttacker()
		{
			if (spec.periodUnit == dmBuffData.PeriodUnit.Attack)
				return true;
			switch (spec.type)
			{
			case dmBuffData.Type.AddAtk:
			case dmBuffData.Type.DelAtk:
			case dmBuffData.Type.AddHeal:
			case dmBuffData.Type.DelHeal:
			case dmBuffData.Type.AddAtkAttr:
			case dmBuffData.Type.DelAtkAttr:
			case dmBuffData.Type.AddBuffRatio:
			case dmBuffData.Type.AntiAttack:
				return true;
			}
			return false;
		}

		public bool isAffectDefender()
		{
			if (spec.periodUnit == dmBuffData.PeriodUnit.Defence)
				return true;
			switch (spec.type)
			{
			case dmBuffData.Type.AddDef:
			case dmBuffData.Type.DelDef:
			case dmBuffData.Type.InvalidDamage:
			case dmBuffData.Type.InvalidDebuff:
			case dmBuffData.Type.InvalidBuff:
			case dmBuffData.Type.DelDebuffRatio:
			case dmBuffData.Type.DelBuffRatio:
			case dmBuffData.Type.AddDebuffRatio:
				return true;
			}
			return false;
		}

		public bool isAffectMove()
		{
			switch (spec.type)
			{
			case dmBuffData.Type.AddMoveSpeed:
			case dmBuffData.Type.DelMoveSpeed:
			case dmBuffData.Type.AddMoveAttr:
			case dmBuffData.Type.DelMoveAttr:
			case dmBuffData.Type.AntiMove:
				return true;
			}
			return false;
		}

		/// <summary>
		/// 残り表示. Seconds or counts left, the HP bound, or "永続".
		/// </summary>
		public string remainText(dmQuest quest, dmQuestChara chara)
		{
			float period = spec.period(level, maxlevel);
			switch (spec.periodUnit)
			{
			case dmBuffData.PeriodUnit.Time:
				return "残り" + Mathf.Max(0, Mathf.CeilToInt(endTime_ - quest.time)).ToString() + dmBuffData.PeriodUnit2String(spec.periodUnit);
			case dmBuffData.PeriodUnit.Count:
				return "残り" + Mathf.Max(0, Mathf.CeilToInt(period - count_)).ToString() + "回";
			case dmBuffData.PeriodUnit.Attack:
			case dmBuffData.PeriodUnit.Defence:
			case dmBuffData.PeriodUnit.Skill:
				return "残り" + Mathf.Max(0, Mathf.CeilToInt(period - count_)).ToString() + dmBuffData.PeriodUnit2String(spec.periodUnit);
			case dmBuffData.PeriodUnit.HpUpper:
			case dmBuffData.PeriodUnit.HpLower:
				return period.ToString() + dmBuffData.PeriodUnit2String(spec.periodUnit);
			}
			return dmBuffData.PeriodUnit2String(spec.periodUnit);
		}

		//---------------------------------------------------------------
		// 効果値

		/// <summary>
		/// 効果値を求める. The plain spec value at the buff's level; special buffs scale it.
		/// </summary>
		protected virtual float CalcValue(dmQuest quest, dmQuestChara chara)
		{
			return spec.value(level, maxlevel);
		}

		public virtual void UpdateValue(dmQuest quest, dmQuestChara chara)
		{
			value_ = CalcValue(quest, chara);
		}

		/// <summary>
		/// The effect in points against a base: value * base for Multiple, value for Fixed.
		/// </summary>
		private float Amount(float baseValue)
		{
			return (spec.calc == dmBuffData.Calc.Multiple) ? value * baseValue : value;
		}

		private void AddRatioOrFixed(ref float ratio, ref float fix, float sign)
		{
			if (spec.calc == dmBuffData.Calc.Multiple)
				ratio += value * sign;
			else
				fix += value * sign;
		}

		//---------------------------------------------------------------
		// 作用

		/// <summary>
		/// 継続効果: healing and damage over time, instant death.
		/// </summary>
		public virtual void AffectWork(dmQuest quest, dmQuestChara chara)
		{
			if (chara == null)
				return;

			var source = (owner_ != 0) ? quest.charaByObjNo(owner_) : null;
			switch (spec.type)
			{
			case dmBuffData.Type.AddHp:
				if (chara.hp < chara.maxHp)
				{
					chara.SetHeal(dmElementData.DivisionType.Void, Amount(chara.maxHp), source);
					quest.MakeHealMark(chara);
				}
				break;
			case dmBuffData.Type.DelHp:
			case dmBuffData.Type.Poison:
				chara.SetDamage(dmElementData.DivisionType.Void, Amount(chara.maxHp), spec.id, source);
				break;
			case dmBuffData.Type.Flame:
				chara.SetDamage(dmElementData.DivisionType.Fire, Amount(chara.maxHp), spec.id, source);
				break;
			case dmBuffData.Type.Freeze:
				chara.SetDamage(dmElementData.DivisionType.Water, Amount(chara.maxHp), spec.id, source);
				break;
			case dmBuffData.Type.Death:
				chara.SetDamage(dmElementData.DivisionType.Void, chara.hp, spec.id, source);
				break;
			case dmBuffData.Type.Paralyze:
			case dmBuffData.Type.AntiAttack:
				chara.CancelAttack();
				break;
			}
		}

		/// <summary>
		/// 効果の解除. The base effects are recomputed from the live buffs every time the set
		/// changes, so nothing of them outlasts the buff; only the work schedule is dropped.
		/// </summary>
		public virtual void Erase(dmQuestChara chara)
		{
			nextWorkTime_ = -1f;
		}

		/// <summary>
		/// 攻撃側補正: applied to attacks the holder makes against a target of that division/tags.
		/// </summary>
		public virtual void AffectAttacker(ref HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
		{
			if (finished_ || !spec.ContainTag(division, tags))
				return;

			switch (spec.type)
			{
			case dmBuffData.Type.AddAtk:		AddRatioOrFixed(ref data.atkRatio, ref data.atkFixed, 1f); break;
			case dmBuffData.Type.DelAtk:		AddRatioOrFixed(ref data.atkRatio, ref data.atkFixed, -1f); break;
			case dmBuffData.Type.AddHeal:		AddRatioOrFixed(ref data.healRatio, ref data.healFixed, 1f); break;
			case dmBuffData.Type.DelHeal:		AddRatioOrFixed(ref data.healRatio, ref data.healFixed, -1f); break;
			case dmBuffData.Type.AddBuffRatio:	AddRatioOrFixed(ref data.buffratioRatio, ref data.buffratioFixed, 1f); break;
			case dmBuffData.Type.AddAtkAttr:
				if (spec.attackAttrs != null)
				{
					if (data.addAttackAttr == null) data.addAttackAttr = new HashSet<dmAbilityData.AttackAttr>();
					data.addAttackAttr.UnionWith(spec.attackAttrs);
				}
				break;
			case dmBuffData.Type.DelAtkAttr:
				if (spec.attackAttrs != null)
				{
					if (data.delAttackAttr == null) data.delAttackAttr = new HashSet<dmAbilityData.AttackAttr>();
					data.delAttackAttr.UnionWith(spec.attackAttrs);
				}
				break;
			case dmBuffData.Type.Paralyze:
			case dmBuffData.Type.AntiAttack:
				data.stop = true;
				break;
			}
		}

		/// <summary>
		/// 防御側補正: applied to attacks the holder takes from an attacker of that division/tags.
		/// Defence lowers the attack ratio it is summed with.
		/// </summary>
		public virtual void AffectDefender(ref HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
		{
			if (finished_ || !spec.ContainTag(division, tags))
				return;

			switch (spec.type)
			{
			case dmBuffData.Type.AddDef:			AddRatioOrFixed(ref data.atkRatio, ref data.atkFixed, -1f); break;
			case dmBuffData.Type.DelDef:			AddRatioOrFixed(ref data.atkRatio, ref data.atkFixed, 1f); break;
			case dmBuffData.Type.DelBuffRatio:		AddRatioOrFixed(ref data.buffratioRatio, ref data.buffratioFixed, -1f); break;
			case dmBuffData.Type.DelDebuffRatio:	AddRatioOrFixed(ref data.debuffratioRatio, ref data.debuffratioFixed, -1f); break;
			case dmBuffData.Type.AddDebuffRatio:	AddRatioOrFixed(ref data.debuffratioRatio, ref data.debuffratioFixed, 1f); break;
			case dmBuffData.Type.InvalidDamage:		data.invalidDamage = true; break;
			case dmBuffData.Type.InvalidDebuff:		data.invalidDebuff = true; break;
			case dmBuffData.Type.InvalidBuff:		data.invalidBuff = true; break;
			}
		}

		/// <summary>
		/// 攻撃の持続補正: attack/action speed, seal, and the states that forbid attacking.
		/// </summary>
		public virtual void AffectAttackConstancy(ref AtkData data)
		{
			if (finished_)
				return;

			switch (spec.type)
			{
			case dmBuffData.Type.AddAtkSpeed:
			case dmBuffData.Type.AddActSpeed:	data.speedRatio += value; break;
			case dmBuffData.Type.DelAtkSpeed:
			case dmBuffData.Type.DelActSpeed:
			case dmBuffData.Type.Slow:			data.speedRatio -= value; break;
			case dmBuffData.Type.Seal:			data.seal = true; break;
			// 麻痺はアクティブスキルも使えない (dmBuffData の説明文)
			case dmBuffData.Type.Paralyze:		data.stop = true; data.seal = true; break;
			// 行動不能(AntiAction)は移動だけを止め、攻撃はできる
			case dmBuffData.Type.AntiAttack:	data.stop = true; break;
			}
		}

		/// <summary>
		/// 移動補正: move/action speed, move tags, stop, confusion, target lock and summon rate.
		/// </summary>
		public virtual void AffectMove(ref MoveData data)
		{
			if (finished_)
				return;

			switch (spec.type)
			{
			case dmBuffData.Type.AddMoveSpeed:
			case dmBuffData.Type.AddActSpeed:	AddRatioOrFixed(ref data.speedRatio, ref data.speedFixed, 1f); break;
			case dmBuffData.Type.DelMoveSpeed:
			case dmBuffData.Type.DelActSpeed:
			case dmBuffData.Type.Slow:			AddRatioOrFixed(ref data.speedRatio, ref data.speedFixed, -1f); break;
			case dmBuffData.Type.Paralyze:
			case dmBuffData.Type.AntiAction:
			case dmBuffData.Type.AntiMove:		data.stop = true; break;
			case dmBuffData.Type.AddMoveAttr:
				if (spec.moveAttrs != null)
				{
					if (data.addattrs == null) data.addattrs = new HashSet<dmMoveAttr.Tag>();
					data.addattrs.UnionWith(spec.moveAttrs);
				}
				break;
			case dmBuffData.Type.DelMoveAttr:
				if (spec.moveAttrs != null)
				{
					if (data.delattrs == null) data.delattrs = new HashSet<dmMoveAttr.Tag>();
					data.delattrs.UnionWith(spec.moveAttrs);
				}
				break;
			case dmBuffData.Type.Confuse:			data.confuse = true; break;
			case dmBuffData.Type.TargetLock:		data.hate += value; break;
			case dmBuffData.Type.AddPopFrequency:	data.popFrequency += value; break;
			case dmBuffData.Type.DelPopFrequency:	data.popFrequency -= value; break;
			}
		}

		//---------------------------------------------------------------
		// トリガー・エフェクト

		/// <summary>
		/// 付与された回数のトリガーを数える (BuffCountXxx, or PoisonCount etc. for ailments).
		/// </summary>
		public virtual void ChangeAwakeTriggerCond(dmQuest quest, dmQuestChara chara, dmQuestChara owner)
		{
			dmTrigger trigger;
			if (!CountTrigger(spec.type, out trigger))
				return;

			quest.ChangeAddTriggerCond(trigger, chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,
				(owner != null) ? owner.baseElementNo : 0, (owner != null) ? owner.spec.tags : null, 1);
		}

		public virtual void MergeEffect(HashSet<dmResourceData> bufflist)
		{
			if (spec.effect != null)
				bufflist.Add(spec.effect);
		}

		/// <summary>
		/// Asks the quest to keep the per-unit count this buff raises.
		/// </summary>
		public virtual void SetMeasureTrigger(dmQuest quest)
		{
			dmTrigger trigger;
			if (CountTrigger(spec.type, out trigger))
				quest.SetMeasureTrigger(trigger, dmTriggerData.Genre.Character);
		}

		static bool CountTrigger(dmBuffData.Type type, out dmTrigger trigger)
		{
			switch (type)
			{
			case dmBuffData.Type.TargetLock:	trigger = dmTrigger.BuffCountAddTargetLock; return true;
			case dmBuffData.Type.Flame:			trigger = dmTrigger.FrameCount; return true;
			}
			if (System.Enum.TryParse("BuffCount" + type.ToString(), out trigger))
				return true;
			return System.Enum.TryParse(type.ToString() + "Count", out trigger);
		}

		public override string ToString()
		{
			return "dmBuff:" + spec.ToString() + ":Lv" + level.ToString() + ":" + value.ToString() + (finished_ ? ":finished" : string.Empty);
		}
	}
}
