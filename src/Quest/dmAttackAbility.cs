/*
 * Resolves one activation of a damaging or healing ability. Awake makes a new instance for the
 * activation's state, fires the source's attack event, and sends either the option's single target
 * or every target the floor lists to AwakeAbility. For each target, passive skills and buffs
 * produce combined hit data, and a chance roll plus air and ground filters decide whether the hit
 * lands. The value is then applied as healing, as damage to an obstacle for wall-breaking heals,
 * or as damage with kill triggers and drain. Cancel, knockback and the supplied events follow, and
 * Awake returns whether any target was hit.
 */
namespace Quest
{
    using UnityEngine;
    using System.Collections.Generic;
    using Party;

    public class dmAttackAbility : dmBaseAbility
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
        /// True once AwakeAbility completes for any target in this activation.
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
            dmAwakeAbilityOption    option
		)
        {
            var attackability = new dmAttackAbility();
            attackability.Setup( quest, ability, level, maxlevel, hiteffect, alreadyAbilities, chara, events );

            // The attack event fires once per activation, before targets are chosen, even if no
            // target is hit.
            if( chara != null )
            {
                chara.onAttackEvent.Invoke( chara, ability );
            }

            // The option's target is used only if the range does not override targeting and
            // IsTarget accepts it. Otherwise the floor on pos.y searches for targets.
            if( option != null && option.target != null && !dmAbilityData.IsOverrideTargetRange( ability.range ) )
            {
                if( dmQuestChara.IsTarget( ability, option.target, option.checkContainTags ) )
                {
                    attackability.AwakeAbility( option.target );
                }
            }
            else
            {
                dmFloor floor = quest.map.floors[ pos.y ];
                floor.ListupAttackTarget( quest, chara, pos, angle, ability, dmAwakeAbilityOption.CheckContainTags( option ), attackability.AwakeAbility );
            }
            return attackability.r;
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
            // A copy is made per target, so abilities marked as triggered by passive skills for
            // one target do not carry into the caller's set or the next target.
            HashSet<dmAbilityData> tempset = new HashSet<dmAbilityData>( this.alreadyAbilities );

            if( this.chara != null ) this.chara.AwakePassiveSkillHit( this.ability, target, tempset );
            // The target's defensive passives start the hit data, and the buff effects for this
            // source, target and ability are merged into it. stop ends processing for this target
            // with no damage and no events.
            dmBuff.HitData hitdata = target.AwakePassiveSkillDefence( chara, tempset );
            hitdata += dmBuffSet.AffectAction( quest, chara, target, ability );
            if( hitdata.stop ) return true;

            // A negative ratio skips the target, and a ratio of 1 or more always hits. Between
            // them, a roll below the ratio hits, e.g. 0.6 hits on 0.25 and misses on 0.7. A ratio
            // of exactly 0 also misses, since the roll is at least 0.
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

            // Buff effects may change the ability's attack attributes before the anti-air and
            // anti-ground filters read them.
            var attackAttr = hitdata.AffectAttackAttr( this.ability.attr );
            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiAir ) && !target.move.isFlight ) return true;

            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiGround ) && target.move.isFlight ) return true;
            
            // Healing abilities take the heal modifiers instead of the attack ones. The base is
            // the source's atk, or 0 when there is no source.
            float ratioatk = hitdata.atkRatio;
            float fixedatk = hitdata.atkFixed;
            if( this.ability.isHealing )
            {
                ratioatk = hitdata.healRatio;
                fixedatk = hitdata.healFixed;
            }

            float value = this.ability.CalcValue( this.level, this.maxlevel, this.chara == null ? 0 : this.chara.chara.atk, fixedatk, ratioatk );

            // The Healing attribute always shows a heal mark. Combined with WallBroken, it damages
            // an Obstacle target instead of healing it.
            if( attackAttr != null && attackAttr.Contains( dmAbilityData.AttackAttr.Healing ) )
            {
                quest.MakeHealMark( target );
                if( attackAttr != null && attackAttr.Contains( dmAbilityData.AttackAttr.WallBroken ) && ( target.chara.elemtype == dmElementData.ElementType.Obstacle ) )
                {
                    bool kill = target.SetDamage( this.ability.division, value, null, chara );
                    target.onDamageEvent.Invoke( this.chara, this.ability, target, (int) value );
                    quest.MakeHitMark( target, this.hiteffect, this.ability.division, 1f, 1f );

                    // On a kill, a source that is present gets its kill event, its kill passives
                    // and 10 skill gauge.
                    if( kill )
                    {
                        if( this.chara != null )
                        {
                            this.chara.onKillEvent.Invoke( this.chara, target );
                            this.chara.AwakePassiveSkillKill( target );
                            this.chara.skillGauge += 10;
                        }
                        // Without a source, the kill triggers are reported with side, element and
                        // object 0 and no tags.
                        int cside = 0, cele = 0;
                        HashSet<string> ctag = null;
                        int cobj = 0;

                        if( this.chara != null )
                        {
                            cside = this.chara.side;
                            cele = this.chara.baseElementNo;
                            ctag = this.chara.spec.tags;
                            cobj = this.chara.objectNo;
                        }

                        // The Kill trigger counts one kill. The KillTime trigger is given the
                        // quest's total play lap time as a candidate for its minimum.
                        quest.ChangeAddTriggerCond( dmTrigger.Kill, cside, cele, ctag, cobj, target.baseElementNo, target.spec.tags, 1 );
                        quest.ChangeMinTriggerCond( dmTrigger.KillTime, 0, target.baseElementNo, target.spec.tags, 0, 0, null, quest.totalPlayLapTime );
                    }
                }
                else
                {
                    target.SetHeal( this.ability.division, value, this.chara );
                }
               
            }
            else
            {
                // invalidDamage sets the value to 0, and the rest of this branch still runs with
                // 0.
                if( hitdata.invalidDamage ) value = 0;

                // Scaled by the division matchup, e.g. 120 damage with a coefficient of 1.5
                // becomes 180. The events receive it truncated to int.
                value *= dmDivisionData.CalcCoef( this.ability.division, target.spec.division );
                
                if( this.chara != null )
                    this.chara.onHitEvent.Invoke( this.chara, this.ability, target, (int)value );

                quest.DebugLog( string.Format( "Damage:{0}(*{1}+{2}) {3} by {4}", (int) value, ratioatk, fixedatk, target.charaName, this.chara == null ? "NULL" : this.chara.charaName ) );
                bool kill = target.SetDamage( this.ability.division, value, null, chara );
                target.onDamageEvent.Invoke( this.chara, this.ability, target, (int)value );
                quest.MakeHitMark( target, this.hiteffect, this.ability.division, 1f, 1f );

                if( kill )
                {
                    if( this.chara != null )
                    {
                        this.chara.onKillEvent.Invoke( this.chara, target );
                        this.chara.AwakePassiveSkillKill( target );
                        this.chara.skillGauge += 10;
                    }
                    int cside = 0, cele = 0;
                    HashSet<string> ctag = null;
                    int cobj = 0;

                    if( this.chara != null )
                    {
                        cside = this.chara.side;
                        cele = this.chara.baseElementNo;
                        ctag = this.chara.spec.tags;
                        cobj = this.chara.objectNo;
                    }

                    quest.ChangeAddTriggerCond( dmTrigger.Kill, cside, cele, ctag, cobj, target.baseElementNo, target.spec.tags, 1 );
                    quest.ChangeMinTriggerCond( dmTrigger.KillTime, 0, target.baseElementNo, target.spec.tags, 0, 0, null, quest.totalPlayLapTime );
                }

                // Each Drain buff on the source heals it after the hit. Fixed heals the smaller of
                // the damage and the buff value, e.g. 80 damage and a value of 50 heal 50.
                // Multiple heals the buff value times the damage, e.g. 0.1 times 80 heals 8. Each
                // drain counts the buff up, and other buff types are ignored.
                if( this.chara != null )
                {
                    foreach( var buff in chara.buffs )
                    {
                        float heal = 0f;
                        switch( buff.spec.type )
                        {
                            case dmBuffData.Type.Drain:
                                switch( buff.spec.calc )
                                {
                                    case dmBuffData.Calc.Fixed:
                                        heal = ( value < buff.value ) ? value : buff.value;
                                        break;
                                    case dmBuffData.Calc.Multiple:
                                        heal = buff.value * value;
                                        break;
                                }
                                this.chara.SetHeal( dmElementData.DivisionType.Void, heal, this.chara );
                                quest.MakeHealMark( this.chara );
                                buff.SetCountUp();
                                break;
                            default: break;
                        }
                    }
                }
            }

            // Applied after either branch, using the attributes as buffs may have modified them.
            if( attackAttr != null && attackAttr.Contains( dmAbilityData.AttackAttr.AttackCancel ) ) target.CancelAttack();
            
            // Knockback happens only for a positive distance. The overload that takes the source
            // is used when there is one.
            int d = dmAbilityData.CalcKnockbackDistance( attackAttr );
            if( d > 0 )
            {
                if( this.chara != null )
                    target.SetKnockback( this.chara, d, this.ability.knockbackCall );
                else
                    target.SetKnockback( d, this.ability.knockbackCall );
            }

            if( this.events != null )
            {
                // Events fire once for each target that got this far, then the activation is
                // marked as a hit.
                foreach( var ev in this.events ) ev.Invoke( this.chara, target, this.ability );
            }

            this.r = true;

            return true;
        }
    }
}
