/*
 * Buff that grows with the live count of the character's own side. The constructor stores the
 * character and its side in chara_ and side_. CalcValue multiplies the spec value by the quest's
 * LiveCount condition for that side and caps it at limitValue when that limit is positive. Every
 * Affect* override calls UpdateValue before delegating to the base, so the value follows the
 * current count. Hooks without a character argument use chara_. SetMeasureTrigger asks the quest
 * to measure LiveCount per side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmFriendCountUpBuff : dmBuff
    {
        dmQuestChara chara_ = null;
        int side_ = 0;

        public dmFriendCountUpBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
        {
            chara_ = chara;
            if (chara_ != null)
            {
                side_ = chara.side;
            }
        }

        protected override float CalcValue(dmQuest quest, dmQuestChara chara)
        {
            if (chara == null)
            {
                return 0.0f;
            }

            var c = quest.GetCondValue(dmTrigger.LiveCount, dmTriggerData.Genre.Side, side: side_);
            // When no condition is recorded for the side, the count is 0 and so is the value.
            var cnt = c == null ? 0 : c.value;

            // Example: a spec value of 0.1 with 3 allies alive gives 0.3, lowered to limitValue if
            // that limit is positive and smaller.
            var v = spec.value(level, maxlevel) * cnt;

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
            UpdateValue(quest, chara);
            base.AffectWork(quest, chara);
        }
        public override void AffectAttackConstancy(ref dmBuff.AtkData data)
        {
            // These hooks receive no character, so they recompute with the character stored at
            // construction.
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

        public override void SetMeasureTrigger(dmQuest quest)
        {
            base.SetMeasureTrigger(quest);
            // 味方の生存数に依存
            quest.SetMeasureTrigger(dmTrigger.LiveCount, dmTriggerData.Genre.Side);
        }
    }
}
