/*
 * Option bag passed into ability Awake calls. The private constructor forces creation through the
 * static factories, and each factory sets only the fields its case needs. Awake implementations
 * read target, attackData, checkContainTags or useDefenceBuff from it. An Awake may also write the
 * spawned object back into createResult.
 */
namespace Quest
{
    public class dmAwakeAbilityOption
    {
        /// <summary>
        /// 固有アビリティを指定する
        /// </summary>
        public dmAbilityData ability;
        /// <summary>
        /// idとタグのチェック判定を行う
        /// </summary>
        public bool checkContainTags = true;
        /// <summary>
        /// ターゲットを直接指定
        /// </summary>
        public dmQuestChara target;
        /// <summary>
        /// 発動元の攻撃データ
        /// </summary>
        public dmAttackData attackData;
        /// <summary>
        /// 防御バフで使用する
        /// </summary>
        public dmBuff.HitData defenceBuff;
        /// <summary>
        /// 防御バフで使用する
        /// </summary>
        public bool useDefenceBuff;
        /// <summary>
        /// 生成されたキャラクター
        /// </summary>
        public dmQuestChara createResult;

        /// <summary>
        /// A null option counts as the default, so tag checking stays on unless an option turns it
        /// off, as AwakePassiveSkillKill does.
        /// </summary>
        public static bool CheckContainTags(dmAwakeAbilityOption option)
        {
            return option == null || option.checkContainTags;
        }

        //生成
        private dmAwakeAbilityOption() { }

        public static dmAwakeAbilityOption AwakePassiveSkillHit(dmAbilityData ability, dmQuestChara target)
        {
            var option = new dmAwakeAbilityOption();
            option.ability = ability;
            option.target = target;
            return option;
        }

        public static dmAwakeAbilityOption AwakePassiveSkillAttack(dmAttackData attackData)
        {
            var option = new dmAwakeAbilityOption();
            option.attackData = attackData;
            return option;
        }

        /// <summary>
        /// The attacker is stored in target, so abilities that honour option.target act on the
        /// attacker; defenceBuff itself is left at its default here.
        /// </summary>
        public static dmAwakeAbilityOption AwakePassiveSkillDefence(dmQuestChara attacker)
        {
            var option = new dmAwakeAbilityOption();
            option.target = attacker;
            option.useDefenceBuff = true;
            return option;
        }

        public static dmAwakeAbilityOption AwakePassiveSkillKill()
        {
            var option = new dmAwakeAbilityOption();
            option.checkContainTags = false;
            return option;
        }

        /// <summary>
        /// Plain defaults: tag checking on, and no ability, target or attack data set.
        /// </summary>
        public static dmAwakeAbilityOption AwakeAbilityOption()
        {
            return new dmAwakeAbilityOption();
        }
    }
}
