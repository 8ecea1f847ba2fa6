/*
 * Manages a summon button for gimmick units. The mana cost is halved while the quest is in Ready
 * or ReadyPause. The button can't be used while the unit it last summoned is still alive or while
 * a recast timer is running. Placement is allowed only on tiles that are empty, or that allow
 * stacking and hold no obstacle, gate, gimmick or other-side unit. Commit starts the timer from
 * the gimmick's summonLimit, Exec counts it down only while the quest runs, UpdateButtonEffect
 * turns it into the gauge fill, and ExecContinue resets it.
 */
namespace Quest
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using TMPro;

    public class dmGimmickButton : dmCharacterButton
    {
		public Image recastGauge;
		private float recastTime_;

        public dmGimmickButton()
		{
        }

		public override int summonCost {
			get {
				var q = dmQuest.Instance;
				if ((q.state == dmQuest.QuestState.Ready) || (q.state == dmQuest.QuestState.ReadyPause)) {
					// The half is rounded up: a base cost of 5 gives (5+1)/2 = 3, a cost of 4
					// gives 2, and 0 stays 0.
					return (base.summonCost+1)/2;
				} else {
					return base.summonCost;
				}
			}
		}

		public override bool CanClickable(dmQuest quest)
		{
			// Only one unit from this button may exist at a time, so the button stays unusable
			// while the object from the last summon is still found in the quest.
			if (quest.charaByObjNo(lastSummonObjectNo) != null) return false;
			if (recastTime_ > 0.0f) return false;

			return base.CanClickable(quest);
		}

		public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
		{
			if (quest.charaByObjNo(lastSummonObjectNo) != null) return false;
			// Mana is compared with summonCost, so during Ready or ReadyPause the halved cost is
			// the one checked.
			if (quest.mana < summonCost) return false;

			if (!floor.InGameField(pos)) return false;
			if (!floor.CanInvasion(pos)) return false;
			if (!floor.CanSummon(pos)) return false;

			dmQuestChara chara = floor.charamap(pos);

			// An empty tile is accepted once the three floor checks have passed.
			if (chara == null) return true;

			if (!chara_.elem.canStack) return false;

			// Walks every unit stacked on the tile, and any single blocking unit rejects the whole
			// tile.
			for (; chara != null; chara = chara.nextchara(pos)) {
				var type = chara.spec.type;
				if ((type == dmElementData.ElementType.Obstacle) ||
					(type == dmElementData.ElementType.Gate) ||
					(type == dmElementData.ElementType.Gimmick)) {
					return false;
				}

				//　キャラが布陣しようとしているユニット陣営とは敵なので
				if (chara.abilitySide != dmQuestChara.GetAbilitySide(chara_.elem.type)) {
					return false;
				}
			}

			return true;
		}

        public override void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index)
        {
			// The label is refreshed only on frames that report a state change, because summonCost
			// depends on the quest state.
			if (quest.stateChange && (cost != null)) {
				cost.text = summonCost.ToString();
            }

            if (quest.state == dmQuest.QuestState.Run) {
                if (recastTime_ > 0.0f) {
                    recastTime_ -= quest.deltaTime;
                    // Clamped so the later checks on recastTime_ > 0 see an exact end.
                    if (recastTime_ < 0.0f) recastTime_ = 0.0f;
                }
            }

            base.Exec(quest, floor, pos, selected, index);
        }

        public override void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
			quest.SetSummonOkPlate(dmQuest.SummonOkFlag.ExceptZero);
        }
		
		public override void Commit(dmQuest quest)
		{
			// With no gimmick data the timer stays at zero, so the button can be used again at
			// once.
			recastTime_ = (chara.elem.gimmick == null) ? 0.0f : chara.elem.gimmick.summonLimit;
			base.Commit(quest);
		}

        public override void UpdateButtonEffect(dmQuest quest)
        {
            base.UpdateButtonEffect(quest);

            if (recastTime_ > 0.0f) {
                // The fill grows from 0 to 1 as the timer drains: with summonLimit 10 and 4
                // seconds left, it is 1 - 0.4 = 0.6.
                recastGauge.fillAmount = 1.0f - (recastTime_ / chara_.elem.gimmick.summonLimit);
				ClearRecastEffect();
			} else {
                recastGauge.fillAmount = 1.0f;
				CreateRecastEffect(quest);
            }
        }

		public override void ExecContinue(dmQuest quest)
		{
			base.ExecContinue(quest);

			// Continuing clears any pending recast, so an old timer does not block the button.
			recastTime_ = 0.0f;
		}
    }
}
