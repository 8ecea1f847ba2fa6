/*
 * Adds an ability's value to the skill gauge of each character it reaches. Awake stores the
 * activation's parameters on this instance through Setup. It then either checks the option's
 * single target or lets the floor at the position list targets, calling AwakeAbility on each.
 * Awake returns true when at least one target's gauge was raised.
 */
namespace Quest
{
    using UnityEngine;
    using System.Collections.Generic;
    using Party;

    public class dmAddSkillGaugeAbility : dmBaseAbility
    {
        private dmQuest quest;
        private dmAbilityData ability;
        private int level;
        private int maxlevel;
        private dmResourceData hiteffect;
        private HashSet<dmAbilityData> alreadyAbilities;
        private dmQuestChara chara;
        private List<AwakeAbilityCharaEvent> events;

        /// <summary>
        /// Reset to false by Setup at the start of each Awake, and set by AwakeAbility on any hit.
        /// </summary>
        private bool r;


        public bool Awake
		(
            dmQuest                 quest,
			dmAbilityData           ability,
            int                     level,
			int                     maxlevel,
			dmChipPos               pos,
            float                   angle,
            dmResourceData          hiteffect, 
            HashSet<dmAbilityData>  alreadyAbilities,
            dmQuestChara            chara,
            List< AwakeAbilityCharaEvent > events,
            dmAwakeAbilityOption option
		)
        {
            // Unlike the attack and buff abilities, the state is kept on this same instance, so
            // Setup has to run before any target is processed.
            this.Setup( quest, ability, level, maxlevel, hiteffect, alreadyAbilities, chara, events );

            // The option's target is used only if the ability's range does not override targeting
            // and the target passes IsTarget.
            if( option != null && option.target != null && !dmAbilityData.IsOverrideTargetRange( ability.range ) )
            {
                if( dmQuestChara.IsTarget( ability, option.target, option.checkContainTags ) )
                {
                    this.AwakeAbility( option.target );
                }
            }
            else
            {
                dmFloor floor = quest.map.floors[ pos.y ];
                floor.ListupAttackTarget( quest, chara, pos, angle, ability, dmAwakeAbilityOption.CheckContainTags( option ), this.AwakeAbility );
            }
            return r;
        }


		private void Setup
		(
            dmQuest                     quest, 
            dmAbilityData               ability, 
            int                         level, 
            int                         maxlevel, 
            dmResourceData              hiteffect,
            HashSet<dmAbilityData>      alreadyAbilities,
            dmQuestChara                chara,
            List<AwakeAbilityCharaEvent> events
		)
        {
            this.quest = quest;
            this.ability = ability;
            this.level = level;
            this.maxlevel = maxlevel;
            this.hiteffect = hiteffect;
            this.alreadyAbilities = alreadyAbilities;
            this.chara = chara;
            this.events = events;

            this.r = false;
        }

        private bool AwakeAbility( dmQuestChara target )
        {
            
            // The chance is rolled separately per target, with no buff modifiers. A negative ratio
            // skips the target, and a ratio of 0 also skips it, since any roll is at least 0.
            float ratio = this.ability.CalcRatio( this.level, this.maxlevel, 0f, 0f );

            if( ratio < 0f ) return true;
            if( ratio < 1f )
            {
                float rndratio = Random.Range( 0f, 1f );
                if( rndratio >= ratio )
                {
                    dmDebug.Log( "attack ability not awake by ratio:" + ratio.ToString() + ", random:" + rndratio.ToString() );
                    return true;
                }
            }


            // The ability's raw attributes are used, so buffs cannot change the anti-air or
            // anti-ground filtering here.
            var attackAttr = ability.attr;
            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiAir ) && !target.move.isFlight ) return true;

            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiGround ) && target.move.isFlight ) return true;
            
            // Computed with no attack base and no modifiers, then floored before being added, e.g.
            // 2.7 adds 2 and -1.5 adds -2.
            float value = this.ability.CalcValue( this.level, this.maxlevel, 0, 0, 0 );

            target.skillGauge += Mathf.FloorToInt( value );
            this.r = true;
            return true;
        }
    }
}
