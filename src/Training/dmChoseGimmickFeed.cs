/*
 * Lets the player pick feed materials for a base gimmick and previews the result. Initialize reads
 * the target and any preselected materials from the scene setting. CalcSpec then sums the
 * selection's training exp to derive levels gained, exp to the next level and maso cost, and
 * UpdateUI shows these and marks list items once max level is reached. Each selection change
 * reruns CalcSpec and UpdateUI. Commit or rollback returns to the gimmick powerup scene with the
 * new or the original material list.
 */
using System.Collections;
using System.Collections.Generic;
using Api;

using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Party;

namespace Training {
	public class dmChoseGimmickFeed : MonoBehaviour {
		public Color NormalTextColor = new Color(1,1,1,1);
		public Color LevelupTextColor = new Color(85.0f/255.0f, 1,0,1);
		public Color CautionTextColor = new Color(1, 85.0f/255.0f ,0,1);

 		public TextMeshProUGUI LevelUpText;
		public TextMeshProUGUI NeedExpText;
		public GameObject NeedExp;
		public TextMeshProUGUI NeedMaso;
		public TextMeshProUGUI ExpandText;

		dmCharacter target = null;
		List<dmCharacter> basefeeds = null;
		/// <summary>
		/// Maps characterNo to the 1-based position of each preselected material; a duplicate
		/// characterNo in the setting makes Add throw.
		/// </summary>
		Dictionary<long, int> feeds = new Dictionary<long, int>();
		dmLevelupExpDataSet<dmLevelupExpData> exptable = null;
		dmCharaListView listview = null;

		/// <summary>
		/// These hold the results of the last CalcSpec and are read by UpdateUI; they stay zero or
		/// false until a calculation runs.
		/// </summary>
		int getexp = 0;
		int needexp = 0;
		int levelup = 0;
		bool levelmax = false;
		int maso = 0;
		
		bool initialized_ = false;

		// Use this for initialization
		void Start () {
			Initialize();
			UpdateUI();
		}

		void Initialize(){
			if(initialized_){
				return;
			}
			exptable = dmParams.CharaExpTable(dmElementData.ElementType.Gimmick);
			initialized_ = true;

			// 呼び出し元シーンの取得
			dmChoseGimmickFeedSetting setting = dmSceneController.Instance.sceneSettting as dmChoseGimmickFeedSetting;
			if(setting != null){
				target = setting.target;
				basefeeds = setting.materials;

				// 一応。普通はこんな状態で呼び出されることないはず。。。
				if(setting.materials != null){
					for(int i = 0; i < setting.materials.Count; i++){
						feeds.Add(setting.materials[i].characterNo, i+1);
					}
					CalcSpec(setting.materials, setting.materials.Count);
				}
			}
			
			// Expansion limits are fetched only when missing, and the callback refreshes the UI so
			// the count text appears once they arrive.
			if(dmPlayer.Instance.expand == null){
				CallApi.Call<Api.My.Expand>(this,new Api.My.Expand(),(api,status) => {
					UpdateUI();
				});
			}

			// Without a base gimmick there is nothing to feed, so control returns to the powerup
			// scene with nothing chosen.
			if(target == null){
				dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(null, null));
			}
		}

		public void OnListViewStart(dmCharaListView listview){
			// 呼び出し元シーンの取得
			dmChoseGimmickFeedSetting setting = dmSceneController.Instance.sceneSettting as dmChoseGimmickFeedSetting;
			if(setting != null){
				listview.selectedCharas = setting.materials;
			}

			listview.setupcall = OnListViewSetup;
			listview.choiseNumberDisplay = true;
			listview.closeOnSelected = false;
			this.listview = listview;
		}

		/// <summary>
		/// リスト表示セットアップ時のコールバック
		/// </summary>
		/// <param name="item">Item.</param>
		public void OnListViewSetup(dmCharaListItem item){
			// The list can set up items before Start has run, so target is loaded here on demand.
			if(target == null){
				Initialize();
			}

			// The first matching case wins, and each blocking case also deselects the item so a
			// blocked character cannot stay among the chosen materials.
			if(target.characterNo == item.chara.characterNo){
				if(item.isChoice){
					listview.SetChangeItemChoice(item, false);
				}
				item.SetGrayout("ベースキャラ");
				return;
			}

			if(item.chara.favFlag){
				if(item.isChoice){
					listview.SetChangeItemChoice(item, false);
				}
				item.SetGrayout("お気に入り");
				return;
			}

			if(item.chara.lockFlag){
				if(item.isChoice){
					listview.SetChangeItemChoice(item, false);
				}
				item.SetGrayout("ロック中");
				return;
			}

			foreach(dmDeck deck in dmPlayer.Instance.deck){
				if(deck.ContainsCharacter(item.chara)){
					if(item.isChoice){
						listview.SetChangeItemChoice(item, false);
					}
					item.SetGrayout("編成中");
					return;
				}
			}

			if(!item.isLimitGrayout){
				item.ResetGrayout();
			}
		}

		public void OnListViewChange(dmCharaListView listview, dmCharaListItem item){
			CalcSpec();
			UpdateUI();
		}

		/// <summary>
		/// 決定コールバック
		/// </summary>
		/// <param name="result">Result.</param>
		public void OnListViewCommit(dmCharaListResult result){
			dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(target, new List<dmCharacter>(result.select)));
		}

		public void OnListViewRollback(dmCharaListResult result){
			dmSceneController.Instance.LoadScene(new dmGimmickPowerupSetting(target, basefeeds));
		}

		void CalcSpec(){
			CalcSpec(listview.selectedCharas, listview.selectedCharaCount);
		}

		/// <summary>
		/// Example: target.exp 100 and feeds worth 30 and 20 give totalexp 150. If FindLevel(150)
		/// is 5, target.level is 3 and maxLevel is 10, then levelup is 2, levelmax is false, and
		/// needexp is level 6's totalexp minus 150.
		/// </summary>
		void CalcSpec(IEnumerable<dmCharacter> charas, int count){
			getexp = 0;
			foreach(dmCharacter feed in charas){
				getexp += feed.CalcTrainingExp(target.division);
			}
			int totalexp = target.exp + getexp;

			int level = exptable.FindLevel(totalexp);
			if(level > target.maxLevel){
				level = target.maxLevel;
			}

			// Cost is the maso of the target's current level times the material count; for
			// example, 300 per material with 3 materials costs 900.
			maso = exptable.level(target.level).maso * count;
			levelup = level - target.level;
			levelmax = level == target.maxLevel;

			needexp = 0;
			if(levelmax == false){
				needexp = exptable.level(level+1).totalexp - totalexp;
			}
		}

		void UpdateUI(){
			if(levelup > 0){
				LevelUpText.text = "+" + levelup.ToString();
				LevelUpText.color = LevelupTextColor;
			}else{
				LevelUpText.text = string.Empty;
				LevelUpText.color = NormalTextColor;
			}
			
			// At max level, every unselected, ungrayed item gets the level-max limit grayout and
			// the exp-needed panel is hidden.
			if(levelmax && listview != null){
				foreach(dmCharaListItem item in listview.items){
					if(item.isChoice || item.isGrayout || item.isLimitGrayout){
						continue;
					}
					item.SetLimitGrayout("レベルMAX");
				}
				NeedExp.SetActive(false);
			}else if(listview != null){
				foreach(dmCharaListItem item in listview.items){
					// Only limit grayouts with that exact label are cleared, so limits set for
					// other reasons stay.
					if(item.isLimitGrayout && item.grayout == "レベルMAX"){
						item.ResetGrayout();
					}
				}
				NeedExpText.text = needexp.ToString();
				NeedExp.SetActive(true);
			}
			
			NeedMaso.text = maso.ToString();
			if(dmPlayer.Instance.point.maso < maso){
				NeedMaso.color = CautionTextColor;
			}else{
				NeedMaso.color = NormalTextColor;
			}

			if(dmPlayer.Instance.expand != null && ExpandText != null){
				ExpandText.text = GetExpandMessageString(dmElementData.ElementType.Gimmick, dmPlayer.Instance.expand.gimmick);
			}
		}

		string GetExpandMessageString(dmElementData.ElementType elemtype, int expand){
			// 所持数取得
			int count = 0;
			foreach(KeyValuePair<long, dmCharacter> pair in dmPlayer.Instance.characters){
				if(pair.Value.elemtype == elemtype){
					count++;
				}
			}
			string format_color;
			string format_close;
			// Above the limit, the count is wrapped in TextMeshPro red color tags; for example, 12
			// owned with expand 10 shows 12 in red before /10.
			if(count > expand){
				format_color = "<color=red>";
				format_close = "</color>";
			}else{
				format_color = string.Empty;
				format_close = string.Empty;
			}
			return dmElementData.ElemTypeToJapanease(elemtype) + "所持数:"+format_color+count.ToString()+format_close+"/"+expand;
		}
	}
}
