/*
 * Drives a single-choice list for picking a limit-break character. Tab buttons switch the list
 * between daemons, monsters and gimmicks by resetting its limitter and reinitializing it. Awake
 * reads the currently selected character from the scene setting so that item setup can put it
 * first with a removal notice. On commit, if the previous scene was the limit-break screen, its
 * setting is updated and reloaded; otherwise a new limit-break setting or the organization top is
 * loaded.
 */
using Api;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Party;

namespace Training {
	public class dmChoseLimitBreakChara : MonoBehaviour {
		public Button TabDaemonButton;
		public Button TabMonsterButton;
		public Button TabGimmickButton;

		dmCharaListView listview = null;
		dmCharacter selected = null;

		void Awake(){
			dmChoseLimitBreakCharaSetting setting = dmSceneController.Instance.sceneSettting as dmChoseLimitBreakCharaSetting;
			if(setting != null){
				selected = setting.selected;
			}
		}

		void Start(){
			dmBGM.Get();
			dmSe.Get();
			TabDaemonButton.onClick.AddListener(OnClickDaemonTabButton);
			TabMonsterButton.onClick.AddListener(OnClickMonsterTabButton);
			TabGimmickButton.onClick.AddListener(OnClickGimmickTabButton);
		}

		public void OnListViewStart(dmCharaListView listview){
			this.listview = listview;
			// One choice closes the list at once, starting on the daemon tab, and save paths
			// ignore the limitter.
			listview.choiceLimit = 1;
			listview.choiseNumberDisplay = false;
			listview.closeOnSelected = true;
			listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			listview.summaryType = dmCharaListItem.SummaryType.Rarity;
			listview.filter = listviewFilter;
			listview.setupcall = listviewSetup;
			listview.useSavePathWithLimitter = false;
		}

		public void OnCommit(dmCharaListResult res){
			dmSceneController.ISceneSetting ss = dmSceneController.Instance.PreviousSceneSetting();
			dmLimitBreakCharaSetting previous_setting = ss as dmLimitBreakCharaSetting;
			if(previous_setting != null){
				// Cancelling or getting anything but exactly one result clears the previous screen's
				// character.
				if(res.cancel || res.select.Count != 1){
					previous_setting.chara = null;
				}else{
					// Choosing the character that was already selected removes it, which matches
					// the notice listviewSetup shows for it.
					if(selected != null && selected.characterNo == res.select[0].characterNo){
						previous_setting.chara = null;
					}else{
						previous_setting.chara = res.select[0];
					}
				}				

				dmSceneController.Instance.LoadScene(previous_setting);
			}else{
				// With no limit-break screen to return to, exactly one pick opens a new one for
				// it, and anything else goes to the organization top.
				if(!res.cancel && res.select.Count == 1){
					dmSceneController.Instance.LoadScene(new dmLimitBreakCharaSetting(res.select[0]));
				}else{
					dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
				}
			}
		}

		public void OnClickDaemonTabButton(){
			listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			listview.Initialize();
		}

		public void OnClickMonsterTabButton(){
			listview.limitter = dmCharaListFilter.Limitter.MonsterOnly;
			listview.Initialize();
		}

		public void OnClickGimmickTabButton(){
			listview.limitter = dmCharaListFilter.Limitter.GimmickOnly;
			listview.Initialize();
		}
		
		void listviewSetup(dmCharaListItem item){
			// The first match wins, so the current selection is flagged for removal even when it
			// is at the level cap.
			if(selected != null && selected.characterNo == item.chara.characterNo){
				item.SetNotice("外す");
				item.SetPosition(dmCharaListPosition.First);
			}else if(item.chara.maxLevel == dmParams.MaxLevel){
				item.SetGrayout("限界突破\n上限");
			}else if(item.chara.canLimitBreak){
				item.SetNotice("限界突破\n可能");
			}
		}

		bool listviewFilter(dmCharacter c){
			if(c.elem.isBoostMaterial){
				return false;
			}
			return true;
		}
	}
}
