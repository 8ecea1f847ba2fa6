/*
 * Buff that grows with how long the character has existed. CalcValue multiplies the spec value by
 * chara.lifeTime floored to whole seconds and caps it at limitValue when that limit is positive.
 * Every Affect* override calls UpdateValue before delegating to the base, so the value follows
 * elapsed time. Hooks without a character argument use chara_, stored at construction. Neither
 * Erase nor SetMeasureTrigger is overridden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmTimeUpBuff : dmBuff
    {
        dmQuestChara chara_ = null;

        public dmTimeUpBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
        {
            chara_ = chara;
        }

        protected override float CalcValue(dmQuest quest, dmQuestChara chara)
        {
            // 秒単位整数で計算する
            var v = spec.value(level, maxlevel) * Mathf.FloorToInt(chara.lifeTime);

            if (spec.limitValue > 0.0f)
            {
                if (v > spec.limitValue)
                {
                    v = spec.limitValue;
                }
            }

            return v;
        }

        public override void AffectWork(dmQuest quest, dmQuestChara chara)
        {
            // This hook gets the character as an argument; the hooks below have none, so they use
            // chara_.
            UpdateValue(quest, chara);
            base.AffectWork(quest, chara);
        }
        public override void AffectAttackConstancy(ref dmBuff.AtkData data)
        {
            UpdateValue(chara_.quest, chara_);
            base.AffectAttackConstancy(ref data);
        }
        public override void AffectAttacker(ref dmBuff.HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
        {
            UpdateValue(chara_.quest, chara_);
            base.AffectAttacker(ref data, ability, division, tags);
        }

        public override void AffectDefender(ref dmBuff.HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
        {
            UpdateValue(chara_.quest, chara_);
            base.AffectDefender(ref data, ability, division, tags);
        }
        public override void AffectMove(ref dmBuff.MoveData data)
        {
            UpdateValue(chara_.quest, chara_);
            base.AffectMove(ref data);
        }
    }
}
