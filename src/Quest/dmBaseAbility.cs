using System.Collections.Generic;

namespace Quest
{
    /// <summary>
    /// アビリティ処理の基底. Each ability type has a subclass that hides Awake with its own effect
    /// (dmAttackAbility, dmAddBuffAbility, ...); dmQuest.AwakeAbility calls the one for the
    /// ability's type. The base holds no effect of its own: an ability type without a subclass
    /// reaches no target and reports that it did not take effect.
    /// </summary>
    public class dmBaseAbility
    {
        /// <summary>
        /// 効果を発動する. Returns true when the ability took effect on at least one target.
        /// </summary>
        public bool Awake(dmQuest quest, dmAbilityData ability, int level, int maxlevel, dmChipPos pos, float angle, dmResourceData hiteffect, HashSet<dmAbilityData> alreadyAbilities, dmQuestChara chara, List<AwakeAbilityCharaEvent> events, dmAwakeAbilityOption option)
        {
            return false;
        }
    }
}
