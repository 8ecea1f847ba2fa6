/*
 * Scene setting that only names the maten base selection scene.
 */
namespace Training {
	public class dmChoseMatenBaseSetting : dmSceneController.ISceneSetting {
		public string sceneName {
			get{return "04400_chosematerial";} 
		}
	}
}
