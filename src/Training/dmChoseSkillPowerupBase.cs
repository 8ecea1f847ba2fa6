/*
 * Configures a single-choice list for picking a character whose skills to power up, with daemon
 * and monster tabs that reset the limitter and reinitialize the list. Boost materials and
 * characters with neither an active skill nor any passive skill are hidden. Commit with one pick
 * opens the skill powerup scene. Otherwise it returns to the previous skill powerup screen when
 * that was the previous scene, or else to the organization top.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Party;

namespace Training {
	public class dmChoseSkillPowerupBase : MonoBehaviour {
		public Button TabDaemonButton;
		public Button TabMonsterButton;

		dmCharaListView listview = null;
		dmSkillPowerupSetting previous_setting = null;

		// Use this for initialization
		void Start () {
			TabDaemonButton.onClick.AddListener(OnClickDaemonTabButton);
			TabMonsterButton.onClick.AddListener(OnClickMonsterTabButton);
			// This is kept only when the previous scene was the skill powerup screen, so
			// cancelling can reload that screen with its own setting.
			previous_setting = dmSceneController.Instance.PreviousSceneSetting() as dmSkillPowerupSetting;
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
			listview.summaryType = dmCharaListItem.SummaryType.Skill;
			listview.setupcall = ItemSetup;
			listview.filter = ItemFilter;
			listview.useSavePathWithLimitter = false;
		}

		bool ItemFilter(dmCharacter c){
			if(c.elem.isBoostMaterial){
				return false;
			}
			if(c.activeSkill == null && c.passiveSkillCount == 0){
				return false;
			}
			return true;
		}

		void ItemSetup(dmCharaListItem item){
			bool isInDeck = false;
			foreach(dmDeck deck in dmPlayer.Instance.deck){
				if(deck.ContainsCharacter(item.chara)){
					isInDeck = true;
					break;
				}
			}

			// Max skill level takes precedence over deck membership, and an affordable powerup
			// shows a notice that also mentions the deck when the character is in one.
			if(item.chara.isMaxSkillLevel){
				item.SetGrayout("最大レベル");
			}else if(item.chara.CanSkillPowerup(dmPlayer.Instance.items, dmPlayer.Instance.point.maso)){
				item.SetNotice(isInDeck ? "編成中\n強化OK" : "強化OK");
			}else if(isInDeck){
				item.SetNotice("編成中");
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

			dmSkillPowerupSetting setting = new dmSkillPowerupSetting(res.select[0]);
			dmSceneController.Instance.LoadScene(setting.sceneName, setting);
		}

		void OnClickDaemonTabButton(){
			listview.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			listview.Initialize();
		}

		void OnClickMonsterTabButton(){
			listview.limitter = dmCharaListFilter.Limitter.MonsterOnly;
			listview.Initialize();
		}
	}
}
