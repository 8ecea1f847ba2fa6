/*
 * Ability that spawns a new object. The ability value, floored to an int, is passed twice to
 * dmCharacter.Create along with ability.createElementNo. The result is placed at pos and angle
 * through quest.CreateObject and stored in option.createResult when an option is given. Awake
 * returns whether an object was produced.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmCreateAbility : dmBaseAbility
    {
        /// <summary>
        /// The new modifier hides the base Awake, so this version runs only when called through a
        /// dmCreateAbility reference.
        /// </summary>
        public new bool Awake(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmChipPos pos, float angle, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events, dmAwakeAbilityOption option)
        {
            // Example: an ability value of 3.9 becomes 3.
            var ratio = Mathf.FloorToInt(ability.CalcValue(level, maxlevel));
            var chr = dmCharacter.Create(
                0,
                ability.createElementNo,
                0,
                ratio,
                ratio,
                0,
                0,
                0,
                false,
                false,
                false
                );

            var obj = quest.CreateObject(chr, pos, angle);
            if (option != null)
            {
                option.createResult = obj;
            }

            return obj != null;
        }
    }
}
