/*
 * Drives the list for picking the gimmick to power up. Boost materials are filtered out,
 * characters at max level are grayed out, and characters in any deck get a notice. Commit loads
 * the gimmick powerup scene with the pick, and rollback returns to the previous scene.
 */
using Api;

using Party;

namespace Training {
	public class dmChoseGimmickBase : UnityEngine.MonoBehaviour {
		dmCharacter target = null;

		public void OnListViewStart(dmCharaListView listview) {
			listview.filter = OnListViewFilter;
			listview.setupcall = OnListViewSetup;
		}

		public bool OnListViewFilter(dmCharacter c){
			if(c.elem.isBoostMaterial){
				return false;
			}
			return (true);
		}

		public void OnListViewSetup(dmCharaListItem item){
			if(item.chara.level == item.chara.maxLevel){
				item.SetGrayout("最大レベル");
				return;
			}

			foreach(dmDeck deck in dmPlayer.Instance.deck){
				if(deck.ContainsCharacter(item.chara)){
					item.SetNotice("編成中");
					return;
				}
			}
		}

		public void OnListViewCommit(dmCharaListResult result){
			// An empty selection loads nothing. Picking the character held in target passes null
			// instead, which clears the choice.
			if(result.select.Count > 0){
				if(target == null || target.characterNo != result.select[0].characterNo){
					dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(result.select[0], null));
				}else{
					dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(null, null));
				}
			}
		}

		public void OnListViewRollback(dmCharaListResult result){
			dmSceneController.Instance.LoadPreviousScene();
		}
	}
}
