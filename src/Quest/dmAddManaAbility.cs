/*
 * Adds mana to the quest when a mana ability fires, without picking any targets.
 */
namespace Quest
{
    using UnityEngine;
    using System.Collections.Generic;
    using Party;

    public class dmAddManaAbility : dmBaseAbility
    {
        public dmAddManaAbility()
        {
        }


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
            // One chance roll covers the whole activation. Below a ratio of 1, it fails when the
            // roll exceeds the ratio; then nothing is added and false is returned.
            var ratio = ability.CalcRatio( level, maxlevel, 0f, 0f );
            if( ratio < 1f )
            {
                float randomratio = Random.Range( 0f, 1f );
                if( randomratio > ratio ) return false;
            }

            // Fix and Add use the computed value as mana directly. Mul treats it as a fraction of
            // the quest's maximum, e.g. 0.2 with a maximum of 100 adds 20. Any other calc type
            // adds 0 but still returns true.
            float mana = 0f;
            if( ability.calc == dmAbilityData.Calc.Fix || ability.calc == dmAbilityData.Calc.Add )
            {
                mana = ability.CalcValue( level, maxlevel, 0, 0f, 0f );
            }
            else if( ability.calc == dmAbilityData.Calc.Mul )
            {
                mana = ability.CalcValue( level, maxlevel, 0, 0f, 0f ) * quest.maxMana;
            }
            quest.AddMana( mana );

            return true;
        }
    }
}
