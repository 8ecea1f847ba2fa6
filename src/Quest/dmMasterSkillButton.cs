/*
 * UI button for one master skill; the skill's behaviour lives in a dmMasterSkillBase proxy chosen
 * by skill id. CanClickable and CanReselect gate input, and Select, Display, Commit and Cancel go
 * to the proxy. Exec runs repeatedly to refresh the cost label and the ready effect. Display marks
 * the possible targets: floor targets use the quest's shared summon-OK plates, and other targets
 * use a plate pool owned by this button, which Commit or Cancel removes.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest {
	public class dmMasterSkillButton : MonoBehaviour, dmButton {
		public TextMeshProUGUI cost;
		public Image illust;
		public Image divicon;
		public GameObject canEffect;

		/// <summary>
		/// Cursor into plates during one Display pass; plates past it at the end are destroyed.
		/// </summary>
		private int plateindex;
		private List<GameObject> plates;

		protected dmMasterSkillBase proxy_;

		/// <summary>
		/// Last cost written to the label. It changes only when a cost label is assigned, and
		/// summonCost reports it.
		/// </summary>
		private int displayCost;

		private int index_;
		private int selected_;

		private bool grayout_;

		/// <summary>
		/// Set by ExecFinish; from then on Exec no longer turns on the ready effect.
		/// </summary>
		private bool finished_;

		public dmQuest.SummonType summonType {
			get { return dmQuest.SummonType.Master; }
		}

		public int summonCost {
			get { return displayCost; }
		}

		public int index {
			get { return index_; }
		}

		public dmMasterSkillData spec {
			get { return proxy_.spec; }
		}

		public int level { get { return proxy_.level; } }

		public int count { get { return proxy_.count; } }

		public GameObject prefab { get { return proxy_.prefab; } }

		/// <summary>
		/// The proxy gets index_, which Init sets, so Init must run before Setup for the proxy to
		/// see this button's index. A missing "QuestBtn_" sprite leaves the current illustration.
		/// </summary>
		public void Setup(dmQuest quest, dmMasterSkillData spec, int level) {
			proxy_ = CreateMasterSkill(spec, level);
			proxy_.Init(quest, index);

			if (illust != null) {
				var assetBundle = dmBundleManager.Get().GetBundle("masterskill/", spec.bundle);
				var sprite = assetBundle.LoadAsset<Sprite>("QuestBtn_" + spec.id);
				if (sprite != null) {
					illust.sprite = sprite;
				}
			}
			if (divicon != null) {
				// A skill with no abilities shows the Void division icon; otherwise its first
				// ability's division is shown.
				divicon.sprite = dmDivisionData.GetIconSprite(spec.abilities.Count <= 0 ? dmElementData.DivisionType.Void : spec.abilities[0].division);
			}
		}

		public virtual void Instantiate() {
		}

		public virtual void Init(dmQuest quest, dmQuest.SummonType summonType, int index) {
			index_ = index;
			var btn = GetComponent<Button>();
			btn.onClick.AddListener(() => {
				quest.OnClickButton(this.gameObject);
			});
		}

		public virtual void ClearObject(dmQuest quest) {
			proxy_.ClearObject(quest);
			spec.ClearObject();
		}

		/// <summary>
		/// Checked in order: master skills enabled, this slot clickable, and the quest in master
		/// summon mode. Only then does the proxy's Click decide.
		/// </summary>
		public virtual bool CanReselect(dmQuest quest) {
			if (!quest.setting.canSummonMasterSkill) {
				return false;
			}
			if (!quest.setting.canClickSummonMasterSkill[index]) {
				return false;
			}
			if (quest.summonType != dmQuest.SummonType.Master) {
				return false;
			}
			return proxy_.Click(quest);
		}

		/// <summary>
		/// Adds the quest-wide conditions, not suspended and input interactive, on top of
		/// CanReselect.
		/// </summary>
		public virtual bool CanClickable(dmQuest quest) {
			if (quest.suspended || !quest.inputController.interactive) {
				return false;
			}
			return CanReselect(quest);
		}

		public virtual void SetGrayoutMode(dmQuest quest, bool grayout) {
			// Skips the colour write when the mode has not changed.
			if (grayout_ == grayout) {
				return;
			}
			illust.color = (!grayout) ? dmButtonColor.NotGrayout : dmButtonColor.Grayout;
			grayout_ = grayout;
		}

		public virtual void Select(dmQuest quest, dmFloor floor, dmChipPos pos, int index) {
			proxy_.Select(quest, floor, pos, index);
		}

		/// <summary>
		/// After committing, removes the target markers, records the use and adds 1 to the
		/// friend-side MasterSkillCount trigger condition.
		/// </summary>
		public virtual void Commit(dmQuest quest) {
			proxy_.Commit(quest);
			if (spec.targetArea == dmMasterSkillData.TargetArea.Floor) {
				ClearObjectFloor(quest);
			}
			else {
				ClearObjectOther(quest);
			}
			quest.SetUseMasterSkill();
			quest.ChangeAddTriggerCond(dmTrigger.MasterSkillCount, dmQuestChara.FRIEND_SIDE, 0, null, 0, 0, null, 1);
		}

		public virtual void Cancel(dmQuest quest) {
			proxy_.Cancel(quest);
			if (spec.targetArea == dmMasterSkillData.TargetArea.Floor) {
				ClearObjectFloor(quest);
			}
			else {
				ClearObjectOther(quest);
			}
		}

		public virtual bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index) {
			return proxy_.CanSelectable(quest, floor, pos, index);
		}

		public virtual int ChipPosSelectCount() {
			return proxy_.ChipPosSelectCount();
		}

		public virtual void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index) {
			proxy_.Exec(quest, floor, pos, selected, index);
			// The cost depends on the use count, so it is recomputed on each call. The label text
			// changes only when the value does, and it turns green when mana covers the cost and
			// red otherwise.
			int newcost = spec.cost(count);
			if (cost != null) {
				if (newcost != displayCost) {
					cost.text = newcost.ToString();
					displayCost = newcost;
				}
				var color = (quest.mana >= newcost) ? dmButtonColor.Green : dmButtonColor.Red;
				if (cost.color != color) {
					cost.color = color;
				}
			}
			if(canEffect != null && !finished_){
				// The ready effect shows only when the skill is affordable and both setting flags
				// allow it.
				canEffect.SetActive(quest.mana >= newcost && quest.setting.canSummonMasterSkill && quest.setting.canClickSummonMasterSkill[this.index]);
			}
		}

		public virtual void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index) {
			selected_ = index;
			proxy_.Display(quest, floor, pos, index);
			switch (spec.targetArea) {
			case dmMasterSkillData.TargetArea.Floor:
				DisplayFloor(quest);
				break;
			case dmMasterSkillData.TargetArea.Chara:
				DisplayChara(quest);
				break;
			case dmMasterSkillData.TargetArea.Enemy:
				DisplayEnemy(quest);
				break;
			case dmMasterSkillData.TargetArea.Friend:
				DisplayFriend(quest);
				break;
			case dmMasterSkillData.TargetArea.Daemon:
				DisplayDaemon(quest);
				break;
			case dmMasterSkillData.TargetArea.Gimmick:
				DisplayGimmick(quest);
				break;
			case dmMasterSkillData.TargetArea.Circle:
				DisplayCircle(quest);
				break;
			case dmMasterSkillData.TargetArea.Monster:
				DisplayMonster(quest);
				break;
			case dmMasterSkillData.TargetArea.Obstacle:
				DisplayObstacle(quest);
				break;
			case dmMasterSkillData.TargetArea.Space:
				DisplaySpace(quest);
				break;
			}
		}

		public virtual void ExecContinue(dmQuest quest) {
			proxy_.ExecContinue(quest);
		}

		public void ExecFinish(dmQuest quest){
			if(canEffect != null){
				canEffect.SetActive(false);
			}
			finished_ = true;
		}

		private void DisplayFloor(dmQuest quest) {
			quest.SetSummonOkPlate(dmQuest.SummonOkFlag.All);
		}

		/// <summary>
		/// Plate pool pass: Begin resets the cursor, each DisplayPlateOne reuses or creates one
		/// plate, and End destroys the surplus. With 5 plates left over and 3 targets now, plates
		/// 0–2 move and plates 4 and 3 are destroyed.
		/// </summary>
		private void DisplayPlateBegin(dmQuest quest) {
			if (plates == null) {
				plates = new List<GameObject>();
			}
			plateindex = 0;
		}
		private void DisplayPlateOne(dmQuest quest, dmChipPos pos) {
			var worldpos = quest.map.ChipPos2World(pos);
			// Plates are lifted slightly, by 0.05, above the height of the chip's floor.
			worldpos.y += 0.05f;
			if (plateindex >= plates.Count) {
				plates.Add(MakePlate(quest, worldpos));
			}
			else {
				plates[plateindex].transform.position = worldpos;
			}
			plateindex++;
		}
		private void DisplayPlateOne(dmQuest quest, int x, int y, int z) {
			DisplayPlateOne(quest, new dmChipPos(x, y, z));
		}
		private void DisplayPlateEnd(dmQuest quest) {
			for (int i = plates.Count - 1; i >= plateindex; i--) {
				GameObject.Destroy(plates[i]);
				plates.RemoveAt(i);
			}
		}

		/// <summary>
		/// One plate per character at its chip position, whatever its type.
		/// </summary>
		private void DisplayChara(dmQuest quest) {
			DisplayPlateBegin(quest);
			foreach (var character in quest.floor.charas) {
				DisplayPlateOne(quest, character.chipPos);
			}
			DisplayPlateEnd(quest);
		}

		/// <summary>
		/// Covers every chip that a character of the given type occupies, with ChipSizeList calling
		/// back once per chip.
		/// </summary>
		private void DisplayChara(dmQuest quest, dmElementData.ElementType type) {
			DisplayPlateBegin(quest);
			foreach (var character in quest.floor.charas) {
				if (character.spec.type == type) {
					System.Action<int, int, int> a = (x, y, z) => {
						DisplayPlateOne(quest, x, y, z);
					};
					character.ChipSizeList(a);
				}
			}
			DisplayPlateEnd(quest);
		}

		private void DisplayEnemy(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Enemy);
		}

		/// <summary>
		/// Marks every character except enemies and obstacles, over all the chips each one
		/// occupies.
		/// </summary>
		private void DisplayFriend(dmQuest quest) {
			DisplayPlateBegin(quest);
			foreach (var character in quest.floor.charas) {
				if (character.spec.type == dmElementData.ElementType.Enemy || character.spec.type == dmElementData.ElementType.Obstacle) {
					continue;
				}
				System.Action<int, int, int> a = (x, y, z) => {
					DisplayPlateOne(quest, x, y, z);
				};
				character.ChipSizeList(a);
			}
			DisplayPlateEnd(quest);
		}
		private void DisplayDaemon(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Daemon);
		}
		private void DisplayGimmick(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Gimmick);
		}
		private void DisplayCircle(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Circle);
		}
		private void DisplayMonster(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Monster);
		}
		private void DisplayObstacle(dmQuest quest) {
			DisplayChara(quest, dmElementData.ElementType.Obstacle);
		}
		/// <summary>
		/// Marks every chip on the current floor that has no character in the character map and is
		/// not a no-invasion position.
		/// </summary>
		private void DisplaySpace(dmQuest quest) {
			DisplayPlateBegin(quest);
			for (int x = 0; x < quest.floor.spec.size.x; x++) {
				for (int z = 0; z < quest.floor.spec.size.z; z++) {
					dmChipPos pos = new dmChipPos(x, quest.currFloor, z);
					if (quest.floor.charamap(x, z) != null) {
						continue;
					}
					if (quest.floor.spec.noInvasionPos.IndexOf(pos) >= 0) {
						continue;
					}
					DisplayPlateOne(quest, pos);
				}
			}
			DisplayPlateEnd(quest);
		}

		private void ClearObjectFloor(dmQuest quest) {
			quest.ResetSummonOkPlate();
		}

		/// <summary>
		/// Destroys all pooled plates but keeps the list for the next pass.
		/// </summary>
		private void ClearObjectOther(dmQuest quest) {
			if (plates == null) {
				return;
			}
			foreach (GameObject plate in plates) {
				GameObject.Destroy(plate);
			}
			plates.Clear();
		}

		private GameObject MakePlate(dmQuest quest, Vector3 pos) {
			return GameObject.Instantiate(quest.summonOkPlanePrefab, pos, Quaternion.identity);
		}

		/// <summary>
		/// Three skill ids get their own proxy class; any other id uses the generic base.
		/// </summary>
		private static dmMasterSkillBase CreateMasterSkill(dmMasterSkillData spec, int level) {
			switch (spec.id) {
			case "S0005_IllusionWall":
				return new dmMsIllusionWall(spec, level);
			case "S0008_WarpHole":
				return new dmMsWarpHole(spec, level);
			case "S0010_BreakWall":
				return new dmMsBreakWall(spec,level);
			}
			return new dmMasterSkillBase(spec, level);
		}

		/// <summary>
		/// Registers the skill's own trigger and its abilities' triggers with the quest.
		/// </summary>
		public void SetMeasureTrigger(dmQuest quest) {
			quest.SetMeasureTrigger(spec.trigger);
			quest.SetMeasureTrigger(spec.abilities);
		}
	}
}
