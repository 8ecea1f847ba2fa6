/*
 * Scene setting for the limit-break character choice; selected is the current choice, or null from
 * the parameterless constructor.
 */
namespace Training {
	/// <summary>
	/// 限界突破 キャラ選択
	/// </summary>
	public class dmChoseLimitBreakCharaSetting : dmSceneController.ISceneSetting {
		public string sceneName {
			get{return "04500_rebirth_choice";} 
		}

		public dmCharacter selected;

		public dmChoseLimitBreakCharaSetting(){
		}

		public dmChoseLimitBreakCharaSetting(dmCharacter chara) {
			this.selected = chara;
		}
	}
}
