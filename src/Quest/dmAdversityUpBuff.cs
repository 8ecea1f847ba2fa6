/*
 * Buff that grows with the furthest advance recorded in quest.enemyMostInvasion. CalcValue turns
 * that position into a distance along the whole map. It adds the x sizes of every floor before the
 * position's floor to its x. Each step beyond 9 adds one spec value, capped at limitValue when
 * that limit is positive. Every Affect* override calls UpdateValue just before delegating to the
 * base, so the value matches the current advance. Hooks that receive no character use chara_,
 * stored at construction. SetMeasureTrigger also asks the quest to measure LiveCount per side.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    // 敵の侵攻度に応じてUP
    public class dmAdversityUpBuff : dmBuff
    {
        dmQuestChara chara_ = null;
        int side_ = 0;

        public dmAdversityUpBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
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
                // Without a character the base class computation is used instead of the distance
                // formula.
                return base.CalcValue(quest, chara);
            }

            // 侵攻距離を求め、基準値を超えた分に対して反映していく
            var emi = quest.enemyMostInvasion;
            var x = emi.x;
            // Example: a position at x 3 on floor 2, with floors 0 and 1 each 10 wide, gives x =
            // 23, which is 14 steps past 9.
            for (int y=0; y < emi.y; ++y) {
                x += quest.map.floors[y].spec.size.x;
            }

            // ベース値は9
            if (x > 9)
            {
                var v = spec.value(level, maxlevel);
                
                // A distance of 9 or less skips this block and returns 0.
                v *= (x - 9);

                if (spec.limitValue > 0.0f)
                {
                    if (v > spec.limitValue)
                    {
                        v = spec.limitValue;
                    }
                }
                
                return v;
            }

            return 0.0f;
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

        public override void SetMeasureTrigger(dmQuest quest)
        {
            base.SetMeasureTrigger(quest);
            // 敵陣数は敵の生存数に依存
            quest.SetMeasureTrigger(dmTrigger.LiveCount, dmTriggerData.Genre.Side);
        }
    }
}
