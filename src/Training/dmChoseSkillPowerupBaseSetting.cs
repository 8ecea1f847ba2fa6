/*
 * Scene setting that only names the skill powerup base selection scene.
 */
namespace Training {
	public class dmChoseSkillPowerupBaseSetting  : dmSceneController.ISceneSetting {
		public string sceneName {
			get{return "04600_chose_skill_powerup";} 
		}
	}
}
