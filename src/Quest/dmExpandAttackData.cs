/*
 * Buff that rewrites the range, target, wide and min/max distance of each of the character's
 * attack abilities while it is active, and restores them in Erase. A constructor argument left
 * null means that property is kept. AffectWork snapshots each ability into baseAbilities before
 * overwriting it, then sets the attack cutscene to "attack2". Erase restores the snapshots by
 * index and sets the cutscene to null. Snapshots are matched to abilities only by position, so the
 * abilities list must keep its order between the two calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    // 範囲攻撃
    public class dmExpandAttackData : dmBuff
    {
        /// <summary>
        /// Copy of the five fields this buff may overwrite, so Restore puts back exactly what
        /// AffectWork changed.
        /// </summary>
        struct BaseAbility
        {
            public dmAbilityData.Range range;
            public dmAbilityData.Target target;
            public dmAbilityData.Wide wide;
            public int minDist;
            public int maxDist;

            public BaseAbility(dmAbilityData ability)
            {
                range = ability.range;
                target = ability.target;
                wide = ability.wide;
                minDist = ability.rangeMinDist;
                maxDist = ability.rangeMaxDist;
            }

            public void Restore(dmAbilityData ability)
            {
                ability.range = range;
                ability.target = target;
                ability.wide = wide;
                ability.rangeMinDist = minDist;
                ability.rangeMaxDist = maxDist;
            }
        }

        /// <summary>
        /// Snapshots in the order of chara.attackData.abilities; Erase relies on index i naming the
        /// same ability.
        /// </summary>
        List<BaseAbility> baseAbilities = new List<BaseAbility>();

        System.Nullable<dmAbilityData.Range> changeRange = null;
        System.Nullable<dmAbilityData.Target> changeTarget = null;
        System.Nullable<dmAbilityData.Wide> changeWide = null;
        System.Nullable<int> changeMinDist = null;
        System.Nullable<int> changeMaxDist = null;

        public dmExpandAttackData(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel,
            System.Nullable<dmAbilityData.Range> range,
            System.Nullable<dmAbilityData.Target> target,
            System.Nullable<dmAbilityData.Wide> wide,
            System.Nullable<int> minDist,
            System.Nullable<int> maxDist
        ) : base(quest,spec, chara, owner, level, maxlevel)
        {
            changeRange = range;
            changeTarget = target;
            changeWide = wide;
            changeMinDist = minDist;
            changeMaxDist = maxDist;
        }

        public override string summary
        {
            get
            {
                return "攻撃範囲変更";
            }
        }

        public override void AffectWork(dmQuest quest, dmQuestChara chara)
        {
            // Each run appends one snapshot per ability and the list is never cleared. If
            // AffectWork runs again, Erase still restores from the first snapshots, since it
            // applies them from index 0.
            foreach (var a in chara.attackData.abilities)
            {
                baseAbilities.Add(new BaseAbility(a));

                // Null means leave the property as it is; .Value is read only when a value was
                // given.
                if (changeRange != null)
                {
                    a.range = changeRange.Value;
                }
                if (changeTarget != null)
                {
                    a.target = changeTarget.Value;
                }
                if (changeWide != null)
                {
                    a.wide = changeWide.Value;
                }
                if (changeMinDist != null)
                {
                    a.rangeMinDist = changeMinDist.Value;
                }
                if (changeMaxDist != null)
                {
                    a.rangeMaxDist = changeMaxDist.Value;
                }
            }
            chara.SetupAttackCutscene("attack2");
        }
        // 装備解除で技範囲を戻す
        public override void Erase(dmQuestChara chara)
        {
            for (int i=0; i < baseAbilities.Count; ++i)
            {
                // Snapshots past the current ability count are skipped, so a shorter list does not
                // throw.
                if (i < chara.attackData.abilities.Count)
                {
                    baseAbilities[i].Restore(chara.attackData.abilities[i]);
                }
            }
            
            // Passing null replaces the "attack2" cutscene set in AffectWork.
            chara.SetupAttackCutscene(null);
        }
    }
}
