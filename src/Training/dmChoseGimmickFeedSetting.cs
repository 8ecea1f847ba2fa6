/*
 * Carries the base gimmick and its preselected feed materials into the scene named by sceneName,
 * where dmChoseGimmickFeed reads them back.
 */
using System.Collections.Generic;

namespace Training {
	public class dmChoseGimmickFeedSetting : dmSceneController.ISceneSetting{
		public string sceneName {
			get{return "04320_gimmick_powerupfeeds";} 
		}

		public dmCharacter target;
		public List<dmCharacter> materials;

		public dmChoseGimmickFeedSetting(dmCharacter target, List<dmCharacter> materials){
			this.target = target;
			this.materials = materials;
		}
	}
}
