/*
 * Configures a single-choice list for picking a character to train, with daemon and monster tabs
 * and a character dialog on long touch. Characters at or above max level are grayed out, and other
 * characters in any deck get a notice. Commit with one pick opens the training scene for it.
 * Cancel returns to the previous training screen if that was the previous scene, otherwise to the
 * organization top.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Party;

namespace Training {
	public class dmChoseTrainingBase : MonoBehaviour {
		public Button TabDaemonButton;
		public Button TabMonsterButton;

		dmCharaListView listview = null;
		dmTrainingCharaSetting previous_setting = null;

		// Use this for initialization
		void Start () {
			TabDaemonButton.onClick.AddListener(OnClickDaemonTabButton);
			TabMonsterButton.onClick.AddListener(OnClickMonsterTabButton);
			// This is null unless the previous scene was the training screen.
			previous_setting = dmSceneController.Instance.PreviousSceneSetting() as dmTrainingCharaSetting;
		}
		
		// Update is called once per frame
		void Update () {
		}

		public void OnListViewStart(dmCharaListView listview) {
			this.listview = listview;
			listview.choiceLimit = 1;
			listview.choiseNumberDisplay = false;
			listview.closeOnSelected = true;
			listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			listview.summaryType = dmCharaListItem.SummaryType.Rarity;
			listview.charaWindowType = dmCharaListView.CharaDialogType.LongTouch;
			listview.filter = dmCharaListView.FilterWithoutBoostMaterial;
			listview.useSavePathWithLimitter = false;
			listview.setupcall = OnListViewSetupChara;
		}

		void OnListViewSetupChara(dmCharaListItem item){
			// Uses >= so that a level above maxLevel is also grayed out.
			if(item.chara.level >= item.chara.maxLevel){
				item.SetGrayout("最大レベル");
			}else{
				foreach(dmDeck deck in dmPlayer.Instance.deck){
					if(deck.ContainsCharacter(item.chara)){
						item.SetNotice("編成中");
						return;
					}
				}
			}
		}

		public void OnCommit(dmCharaListResult res) {
			if(res.cancel || res.select.Count != 1){
				if(previous_setting != null){
					dmSceneController.Instance.LoadScene(previous_setting.sceneName, previous_setting);
				}else{
					dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
				}
				return;
			}

			dmTrainingCharaSetting setting = new dmTrainingCharaSetting();
			setting.baseChara = res.select[0];
			dmSceneController.Instance.LoadScene(setting.sceneName, setting);
		}

		void OnClickDaemonTabButton(){
			// Tabs do nothing until the list view has called OnListViewStart.
			if(listview == null){
				return;
			}
			listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			listview.Initialize();
		}

		void OnClickMonsterTabButton(){
			if(listview == null){
				return;
			}
			listview.limitter = dmCharaListFilter.Limitter.MonsterOnly;
			listview.Initialize();
		}
	}
}
