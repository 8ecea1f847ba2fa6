/*
 * Ability that ends curable debuffs on its targets. Awake builds a fresh instance, copies its
 * arguments in with Setup, and then either runs AwakeAbility on option.target or lets the floor at
 * pos.y enumerate targets and call it for each one. For each target, AwakeAbility applies the buff
 * hit data and skips targets excluded by anti-air or anti-ground attributes. It then rolls the
 * removal ratio, shows the hit effect, finishes matching debuffs and notifies events. The
 * instance's r flag records whether any target got that far and becomes the return value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    //DebuffMaxがデバフ全解除
    public class dmDelBuffAbility : dmBaseAbility
    {
        private dmQuest quest = null;
        private dmAbilityData ability = null;
        private int level = 0;
        private int maxlevel = 0;
        private dmResourceData hiteffect = null;
        private HashSet<dmAbilityData> alreadyAbilities = null;
        private dmQuestChara chara = null;
        private List<AwakeAbilityCharaEvent> events = null;
        private bool allclear = false;
        private bool r = false;

        public new bool Awake(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmChipPos pos, float angle, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events, dmAwakeAbilityOption option)
        {
            // A new instance per call keeps this activation's state, including r, apart from the
            // fields of the object Awake was called on.
            dmDelBuffAbility ss = new dmDelBuffAbility();
            ss.Setup(quest, ability, level, maxlevel, hiteffect, alreadyAbilities, chara, events);
            // A direct target skips floor enumeration, so the tag check flag is not used on that
            // path.
            if (option != null && option.target != null)
            {
                ss.AwakeAbility(option.target);
            }
            else
            {
                var floor = quest.map.floors[pos.y];
                floor.ListupAttackTarget(quest, chara, pos, angle, ability, dmAwakeAbilityOption.CheckContainTags(option), ss.AwakeAbility);
            }
            return ss.r;
        }

        private void Setup(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events)
        {
            this.quest = quest;
            this.ability = ability;
            this.level = level;
            this.maxlevel = maxlevel;
            this.hiteffect = hiteffect;
            this.alreadyAbilities = alreadyAbilities;
            this.chara = chara;
            this.events = events;
            // Example: option1 "DebuffMax" clears every curable debuff, whatever delbuffset holds.
            allclear = ability.option1 == "DebuffMax";
            r = false;
        }


        private bool AwakeAbility(dmQuestChara c)
        {
            // バフ状態変化
            dmBuff.HitData hiti = dmBuffSet.AffectAction(quest, chara, c, ability);

            { // 攻撃属性チェック
                // Anti-air affects only flying targets and anti-ground only non-flying ones; a
                // mismatch returns true so enumeration goes on, with r unchanged.
                var ret = hiti.AffectAttackAttr(ability.attr);
                if (ret != null && ret.Contains(dmAbilityData.AttackAttr.AntiAir) && !c.move.isFlight)
                {
                    return true; // 無効化
                }
                if (ret != null && ret.Contains(dmAbilityData.AttackAttr.AntiGround) && c.move.isFlight)
                {
                    return true; // 無効化
                }
            }


            // 対象のバフを消す割合
            var ratio = ability.CalcRatio(level, maxlevel, hiti.buffratioFixed, hiti.buffratioRatio);
            // A ratio of 0 or less leaves the target untouched.
            if (ratio <= 0.0f)
            {
                return true; // 変化無し
            }

            // 確率発動
            if (ratio < 1.0f)
            {
                // Example: with a ratio of 0.3 the removal happens only when the roll is below
                // 0.3; a ratio of 1 or more skips the roll.
                var r = UnityEngine.Random.Range(0.0f, 1.0f);
                if (r >= ratio)
                {
                    return true; // 外れ
                }
            }

            // 発生エフェクト
            if (hiteffect != null)
            {
                quest.MakeHitMark(c, hiteffect, ability.division);
            }

            // 効果
            int id = chara == null ? 0 : chara.objectNo;

            // デバフリストアップして解除してやる
            foreach (dmBuff buff in c.buffs) {
                // A buff qualifies only if its spec is both debuff and cure; it is then marked
                // with SetFinished and the set with SetDarty.
                if (buff.spec.debuff && buff.spec.cure) {
                    // Without allclear, only buff types listed in ability.delbuffset are removed.
                    if (allclear || ability.delbuffset.Contains(buff.spec.type)) {
                        buff.SetFinished();
                        c.buffs.SetDarty();
                    }
                }
            }

            // イベント通知
            if (events != null)
            {
                foreach (var e in events)
                {
                    e.Invoke(chara, c, ability);
                }
            }

            // r turns true only after a target has passed every check, so Awake returns false when
            // no target got this far.
            r = true;
            return true;
        }
    }
}
