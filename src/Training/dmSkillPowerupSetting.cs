/*
 * Carries the character, skill kind and skill index into the skill power-up screen. The
 * single-argument constructor selects the active skill, and dmSkillPowerup.Initialize falls back
 * to another skill when the requested one does not exist.
 */
namespace Training
{
    public class dmSkillPowerupSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara; // 元になるキャラ
        public dmSkillPowerup.Target target;
        public int index;

        public dmSkillPowerupSetting(dmCharacter chara)
        {
            this.chara = chara;
            target = dmSkillPowerup.Target.ActiveSkill;
            index = 0;
        }

        public dmSkillPowerupSetting(dmCharacter chara, dmSkillPowerup.Target target, int index)
        {
            this.chara = chara;
            this.target = target;
            this.index = index;
        }

        public string sceneName { get { return "04610_SkillPowerUP"; } }
    }
}
