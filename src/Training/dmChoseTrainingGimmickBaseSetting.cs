/*
 * Scene setting naming the gimmick powerup list scene; selected is an optional character that
 * defaults to null.
 */
namespace Training {
	public class dmChoseTrainingGimmickBaseSetting : dmSceneController.ISceneSetting{
		public string sceneName {
			get{return "04300_gimmick_poweruplist";} 
		}

		public dmCharacter selected;

		public dmChoseTrainingGimmickBaseSetting(dmCharacter selected = null){
			this.selected = selected;
		}
	}
}
