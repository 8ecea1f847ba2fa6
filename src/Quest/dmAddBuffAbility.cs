/*
 * Applies the buffs listed by an ability to the characters it reaches. Awake builds a fresh
 * instance to hold the activation's state. It then either checks the one target given by the
 * option or lets the floor at the activation position list targets, calling AwakeAddBuff for each.
 * AwakeAddBuff filters by air and ground attributes, rolls each buff's chance against modifiers
 * from the buffs in play, adds the buffs that pass, shows a hit mark and fires the supplied
 * events. Awake returns whether any buff was added to any target.
 */
using System.Collections.Generic;

namespace Quest
{
    using UnityEngine;
    using Party;

    public class dmAddBuffAbility : dmBaseAbility
    {
        private dmQuest quest;
        private dmQuestChara chara;
        private dmAbilityData ability;
        private int level;
        private int maxlevel;
        private dmResourceData hiteffect;
        private List<AwakeAbilityCharaEvent> events;
        private List<dmBuffData> buffspec;
        private HashSet<dmAbilityData> alreadyAbilities;
        /// <summary>
        /// Set to true once any buff is added during this activation, and never cleared between
        /// targets.
        /// </summary>
        private bool r;

        public bool Awake
        (
            dmQuest                        quest,
            dmAbilityData                  ability,
            int                            level,
            int                            maxlevel,
            dmChipPos                      pos,
            float                          angle,
            dmResourceData                 hiteffect, 
            HashSet<dmAbilityData>         alreadyAbilities,
            dmQuestChara                   chara,
            List< AwakeAbilityCharaEvent > events,
            dmAwakeAbilityOption           option
        )
        {
            // Per-activation state lives on a new instance rather than on this one, so the lazily
            // built buff list and the result flag start fresh each time.
            var addbuffability = new dmAddBuffAbility();
            addbuffability.Setup( quest, ability, level, maxlevel, hiteffect, alreadyAbilities, chara, events );
            // A target given in the option is used only when the ability's range does not override
            // targeting. It must still pass IsTarget; otherwise nothing is applied and Awake
            // returns false.
            if( option != null && option.target != null && !dmAbilityData.IsOverrideTargetRange( ability.range ) )
            {
                if( dmQuestChara.IsTarget( ability, option.target, option.checkContainTags ) )
                {
                    addbuffability.AwakeAddBuff( option.target );
                }
            }
            else
            {
                // pos.y indexes the floor list, so the position's y picks the floor that searches
                // for targets.
                dmFloor floor = quest.map.floors[ pos.y ];
                floor.ListupAttackTarget( quest, chara, pos, angle, ability, dmAwakeAbilityOption.CheckContainTags( option ), addbuffability.AwakeAddBuff );
            }
            return addbuffability.r;
        }


        void Setup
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

            this.buffspec = null;
            this.r = false;
        }


        private bool AwakeAddBuff( dmQuestChara c )
        {
            // Modifiers from the buffs in play for this source, target and ability. They can
            // change the attack attributes, block buffs or debuffs, and scale the chances.
            var hitdata = dmBuffSet.AffectAction( this.quest, this.chara, c, this.ability );

            
            // Anti-air abilities skip targets that are not flying, and anti-ground abilities skip
            // flying ones. A skipped target gets no buffs, no mark and no events.
            var attackAttr = hitdata.AffectAttackAttr( ability.attr );
            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiAir ) && !c.move.isFlight )
                    return true;

            if( attackAttr != null )
                if( attackAttr.Contains( dmAbilityData.AttackAttr.AntiGround ) && c.move.isFlight )
                    return true;

            // Built on the first target that passes the filters and reused for the rest of the
            // activation.
            if( this.buffspec == null ) this.MakeBuffSpec();

            foreach( var buffspec in this.buffspec )
            {
                // A spec flagged as a buff is skipped while the target blocks buffs, and a debuff
                // is skipped while it blocks debuffs.
                if( buffspec.buff && hitdata.invalidBuff ) continue;

                if( buffspec.debuff && hitdata.invalidDebuff ) continue;

                // The buff chance modifiers are used by default and are replaced by the debuff
                // ones for debuff specs.
                float fixedbuffratio = hitdata.buffratioFixed;
                float ratiobuffratio = hitdata.buffratioRatio;

                if( buffspec.debuff )
                {
                    fixedbuffratio = hitdata.debuffratioFixed;
                    ratiobuffratio = hitdata.debuffratioRatio;
                }

                // The ratio acts as a probability. At 0 or below the buff is skipped, at 1 or
                // above it always applies, and in between a roll decides; e.g. ratio 0.3 applies
                // on a roll of 0.2 and skips on 0.45.
                float ratio = ability.CalcRatio( level, maxlevel, fixedbuffratio, ratiobuffratio );
                if( ratio <= 0 ) continue;
                if( ratio < 1f )
                {
                    float randomratio = Random.Range( 0f, 1f );
                    if( randomratio >= ratio ) continue;
                }

                // Logs only timed buffs with a known source, only when the target does not already
                // carry that buff number, and only once per ability data, because logged is set on
                // the shared ability object.
                if( buffspec.periodUnit != dmBuffData.PeriodUnit.OneShot && chara != null && !ability.logged && !c.buffs.Contains( buffspec.no ) )
                {
                    ability.logged = true;
                    dmDebug.Log( "AddBuff From " + chara.spec.name + " To " + c.spec.name + " by " + buffspec.ToString() );
                    quest.DebugLog( "BUFF " + c.spec.name + "に" + buffspec.ToString() );
                }
                c.buffs.Add( quest, buffspec, c, this.chara, this.level, this.maxlevel );
                this.r = true;
            }

            // Because r is not reset per target, once any target has received a buff, every later
            // target in the same activation also gets a hit mark.
            if( this.r && this.hiteffect != null )
            {
                quest.MakeHitMark( c, this.hiteffect, this.ability.division, 1f, 1f );
            }

            // Events fire for each target that passed the air and ground filters, whether or not a
            // buff landed.
            if( this.events != null )
            {
                foreach( var ev in this.events ) ev.Invoke( this.chara, c, this.ability );
            }

            return true;
        }

        private void MakeBuffSpec()
        {
            this.buffspec = new List<dmBuffData>();
            foreach( var buffno in this.ability.addbuffset )
            {
                // Looks up each buff number in the global buff data set, in the order the ability
                // lists them.
                var buff = dmBuffDataSet.Get().Find( buffno );
                if( buff == null )
                    Debug.Log( "HOGE" );

                this.buffspec.Add( buff );
            }
        }
    }
}
