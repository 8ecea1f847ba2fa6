/*
 * Ability that knocks targets back. Setup stores the Awake arguments on this instance, derives the
 * knockback distance and picks the per-target callback, so every Awake starts by resetting that
 * state. Awake then calls the callback on option.target, or lets the floor at pos.y enumerate
 * targets. Both callbacks roll the ratio, call SetKnockback and notify events, setting r so Awake
 * returns whether anything was knocked back. The version with a caster also shows the hit effect
 * and passes the caster to SetKnockback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    // ノックバック
    public class dmKnockbackAbility : dmBaseAbility
    {
        private dmQuest quest = null;
        private dmAbilityData ability = null;
        private int level = 0;
        private int maxlevel = 0;
        private dmResourceData hiteffect = null;
        private HashSet<dmAbilityData> alreadyAbilities = null;
        private dmQuestChara chara = null;
        private List<AwakeAbilityCharaEvent> events = null;
        private dmFloor.AttackTargetCall call = null;
        private int distance = 0;
        private bool r = false;


        public new bool Awake(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmChipPos pos, float angle, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events, dmAwakeAbilityOption option)
        {
            Setup(quest, ability, level, maxlevel, hiteffect, alreadyAbilities, chara, events);
            // The direct target is used only when the ability range does not override targeting,
            // and it must still pass IsTarget with the option's tag flag. Otherwise the floor
            // enumerates targets.
            if (option != null && option.target != null && !dmAbilityData.IsOverrideTargetRange(ability.range))
            {
                if (dmQuestChara.IsTarget(ability, option.target, option.checkContainTags))
                {
                    call(option.target);
                }
            }
            else
            {
                var floor = quest.map.floors[pos.y];
                floor.ListupAttackTarget(quest, chara, pos, angle, ability, dmAwakeAbilityOption.CheckContainTags(option), call);
            }
            return r;
        }

        private void Setup(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events) {
            this.quest = quest;
            this.ability = ability;
            this.level = level;
            this.maxlevel = maxlevel;
            this.hiteffect = hiteffect;
            this.alreadyAbilities = alreadyAbilities;
            this.chara = chara;
            this.events = events;
            // Example: an ability value of 2.7 gives a distance of 2; the caster's atk is passed
            // to CalcValue, or 0 when there is no caster.
            distance = Mathf.FloorToInt(ability.CalcValue(level, maxlevel, chara == null ? 0 : chara.chara.atk, 0.0f, 0.0f));

            // ターゲットリストアップ
            call = AwakeAbilityWithChara;
            // Without a caster the variant whose SetKnockback call names no source character is
            // used.
            if (chara == null)
            {
                call = AwakeAbilityWithoutChara;
            }
            // r is reset so an earlier Awake's result does not carry over.
            r = false;
        }

        /// <summary>
        /// 吹き飛ばし付き
        /// 覚醒効果
        /// </summary>
        /// <param name="c">ノックバック先</param>
        /// <returns>
        ///    false = 処理終了
        ///    true = 継続
        /// </returns>
        private bool AwakeAbilityWithChara(dmQuestChara c)
        {
            // 割合チェック
            var ratio = ability.CalcRatio(level, maxlevel);
            // Example: with a ratio of 0.4 the target is missed when the roll exceeds 0.4. A ratio
            // of 0 or less always misses, and 1 or more always hits.
            if (ratio <= 0.0f || (ratio< 1.0f && UnityEngine.Random.Range(0.0f, 1.0f) > ratio))
            {
                return true; // 今回外れ
            }

            // 敵にエフェクト
            if (hiteffect != null)
            {
                quest.MakeHitMark(c, hiteffect, ability.division);
            }

            // 敵に効果
            c.SetKnockback(chara, distance, ability.knockbackCall);

            // イベント通知
            if (events != null)
            {
                foreach (var e in events)
                {
                    e.Invoke(chara, c, ability);
                }
            }

            r = true;
            return true;
        }

        /// <summary>
        /// ターゲットリストアップ用コールバック
        /// 吹き飛ばし付き
        /// トリガー用
        /// </summary>
        /// <param name="c">ノックバック先</param>
        /// <returns>
        ///    false = 処理終了
        ///    true = 継続
        /// </returns>
        private bool AwakeAbilityWithoutChara(dmQuestChara c)
        {
            // 割合チェック
            var ratio = ability.CalcRatio(level, maxlevel);
            // Same roll as the caster variant; this path shows no hit effect.
            if (ratio <= 0.0f || (ratio < 1.0f && UnityEngine.Random.Range(0.0f, 1.0f) > ratio))
            {
                return true; // 今回外れ
            }

            // 敵に効果
            c.SetKnockback(distance, ability.knockbackCall);

            // イベント通知
            if (events != null)
            {
                foreach (var e in events)
                {
                    // chara is null on this path, so listeners receive a null source character.
                    e.Invoke(chara, c, ability);
                }
            }

            r = true;
            return true;
        }
    }
}
