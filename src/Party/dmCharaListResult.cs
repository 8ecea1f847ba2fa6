/*
 * Result handed back when the character list scene ends. It starts as a cancel, and it copies
 * change flag, option index, deck, card type and previous scene from the current setting when that
 * is a dmCharaListSetting.
 */
using System.Collections.Generic;

namespace Party {
	public class dmCharaListResult : dmSceneController.ISceneResult {
		private string sceneName_;
		public string sceneName { get { return sceneName_; } }
		public bool cancel;
		public bool changed;
		public int optionIndex;
		public dmDeck optionDeck;
		public CardType optionCardType = CardType.Empty;
		public dmSceneController.ISceneSetting previousScene;

		public List<dmCharacter> select = new List<dmCharacter>();

		public dmCharaListResult() {
			if (dmSceneController.Instance.sceneSettting is dmCharaListSetting) {
				var setting = dmSceneController.Instance.sceneSettting as dmCharaListSetting;
				changed = setting.changed;
				optionIndex = setting.optionIndex;
				optionDeck = setting.optionDeck;
				optionCardType = setting.optionCardType;
				previousScene = setting.previousScene;
			}
			sceneName_ = dmSceneController.Instance.sceneName;
			// Defaults to cancel, so code confirming a selection must clear it.
			cancel = true;
		}
	}
}
