/*
 * Daemon button: a single summon that stays on the field, then lets its active skill be triggered
 * by pressing the button again. After a summon, Commit starts a recast timer from the element's
 * summonLimit, and Exec counts it down with quest.deltaTime only while the quest is running,
 * setting canSummon back to true at zero. UpdateButtonEffect picks the summon, skill, can,
 * knockdown and recast effects from whether the last summoned object still exists. Init has to run
 * first because ChipPosSelectCount reads quest_.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmDaemonButton : dmCharacterButton
	{
        private dmQuest quest_ = null;
        private float lastSummon = 0;
        private float recastTime_ = 0;
		/// <summary>
		/// knockdownCloseTime is a quest.stateLap value. summoned_ records that a summon happened,
		/// so that its disappearance can be detected once.
		/// </summary>
		private float knockdownCloseTime = 0;
		private bool summoned_ = false;
		
		private bool canSummon = true;

		public Image recastGauge;

        public override void Init(dmQuest quest, dmQuest.SummonType summonType, int index)
        {
            if (quest_ != null)
            {
                dmDebug.Log("DUPLICATE INIT");
            }
            quest_ = quest;
            lastSummon = 0;
            recastTime_ = 0;
            // canSummon starts false, but recastTime_ is 0, so the first Exec turns it on.
            canSummon = false;
			knockdownCloseTime = 0;
			summoned_ = false;
			ClearAllEffect();
            base.Init(quest, summonType, index);
        }
		public override void ClearObject(dmQuest quest)
		{
			base.ClearObject(quest);
			ClearAllEffect();
		}

        // 対象に召喚可能か
        public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            //そのモンスターが召喚済なら、場所の判定はしない
            dmQuestChara chara = quest.charaByObjNo(lastSummonObjectNo);
            if (chara != null)
            {
                // While the daemon is on the field, a press triggers its skill instead of a
                // placement, so any position is accepted.
                return true;
            }
            return base.CanSelectable(quest, floor, pos, index);
        }
        public override bool CanClickable(dmQuest quest)
        {
			if(quest.summonType != dmQuest.SummonType.Daemon)
			{
				return false;
			}
            //そのモンスターが召喚済ならスキルが使える時にクリック可能
            dmQuestChara chara = quest.charaByObjNo(lastSummonObjectNo);
            // A summoned daemon with a skill is clickable only when it is not sealed and its gauge
            // has reached maxSkillGauge. For example, 80 of 100 is not clickable.
            if(chara != null && chara.activeSkill != null)
            {
                return (chara.seal == false && chara.skillGauge >= chara.activeSkill.maxSkillGauge);
            }
            //そのモンスターが召喚済なら召喚できない
            if (chara != null)
            {
                return false;
            }

            if (canSummon == false)
            {
                return false;
            }

            return (base.CanClickable(quest));

        }

		public override void Commit(dmQuest quest)
		{
			// A second press while the daemon exists triggers its skill, if it has one, and spends
			// no mana.
			dmQuestChara c = quest.charaByObjNo(lastSummonObjectNo);
            //召喚済なら、召喚しない
			if (c != null)
			{
                //スキル発動
                if(c.activeSkill != null)
                {
                    c.AwakeActiveSkill();
                }
				return;
			}
			quest.UseMana(summonCost);
			c = CreateCharacter(quest);
			c.SetupDaemon();
            //クエストの召喚キャラ情報を更新
			quest.SetSummonChara(chara_.elem, chara_.friendFlag);

			quest.ChangeSummonCountCond(chara_.baseElementNo, dmQuestChara.GetSide(chara_.elem.type), chara_.elem.type, chara_.elem.division, chara_.elem.tags);
			quest.ChangeMaxTriggerCond(dmTrigger.MaxRarity, 0, 0, null,	0, 0, null,	chara_.elem.rarity);
			quest.ChangeMinTriggerCond(dmTrigger.MinRarity, 0, 0, null, 0, 0, null, chara_.elem.rarity);
			lastSummon = quest.lap;
			// The recast timer starts at the full summonLimit; for example, 30 means 30 units of
			// quest.deltaTime while running.
			recastTime_ = chara_.elem.daemon.summonLimit;
			canSummon = false;
			summoned_ = true;

			quest.ResetSummonOkPlate();
		}

		public override int ChipPosSelectCount()
		{
			//すでに召喚済なら場所指定なし
			if (quest_.charaByObjNo(lastSummonObjectNo) != null)
			{
				return 0;
			}
			return base.ChipPosSelectCount();
		}
        //ゲームが延長された
		public override void ExecContinue(dmQuest quest)
		{
            //キャラがいない場合一切処理なし
			if (chara_ == null)
			{
				return;
			}
            //最後の召喚日を最初の召喚可能状態にする
			lastSummon = quest.lap - chara_.elem.daemon.summonLimit;
            //待ち時間をすべて消化したことにする
            recastTime_ = 0;
        }
		public override void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index)
		{
			base.Exec(quest, floor, pos, selected, index);

			if (quest == null || chara_ == null)
			{
				return;
			}

			//リキャストの残り時間
			if (recastTime_ > 0)
			{
				// The timer only counts down while the quest state is Run, so it pauses in any
				// other state.
				if (quest.state == dmQuest.QuestState.Run)
				{
					recastTime_ -= quest.deltaTime;
					if (recastTime_ <= 0)
					{
						recastTime_ = 0;
						//召喚許可
						canSummon = true;
					}
				}
			}
			else
			{
				// Keeps canSummon true whenever no recast is pending, which includes the state
				// right after Init.
				canSummon = true;
			}
		}
		public override void UpdateButtonEffect(dmQuest quest)
		{
			dmQuestChara c = quest.charaByObjNo(lastSummonObjectNo);
            //召喚済なら
			if(c != null)
			{
				ClearCanEffect();
				ClearKnockdownEffect();

				if(c.activeSkill != null && c.skillGauge >= c.activeSkill.maxSkillGauge && !c.isActiveSkillRunning)
				{
					ClearSummonEffect();
					CreateSkillEffect(quest);
				}
				else
				{
					CreateSummonEffect(quest);
					ClearSkillEffect();
				}
			}
			else if(canSummon && quest.mana >= summonCost && quest.setting.canSummonDaemon && quest.setting.canClickSummonDaemon[index])
			{
				ClearSummonEffect();
				CreateCanEffect(quest);
				ClearSkillEffect();
				ClearKnockdownEffect();
			}
			else
			{
				ClearSummonEffect();
				ClearCanEffect();
				ClearSkillEffect();
			}

			// Fires once when the summoned object disappears. The knockdown effect then stays on
			// for 5 units of stateLap before the next check clears it.
			if(summoned_ && c == null)
			{
				summoned_ = false;
				CreateKnockdownEffect(quest);
				knockdownCloseTime = quest.stateLap + 5;
			}

			if(knockdownEffect != null && quest.stateLap >= knockdownCloseTime)
			{
				ClearKnockdownEffect();
			}

			//リキャスト時間
			if(canSummon)
			{
				CreateRecastEffect(quest);
				recastGauge.fillAmount = 1.0f;
			}
			else
			{
				if(chara_ != null)
				{
					ClearRecastEffect();
					// The gauge fills as the recast runs out: with summonLimit 30 and 12 left,
					// fillAmount = 1 − 12/30 = 0.6. It reads 1 whenever canSummon is true.
					recastGauge.fillAmount = 1.0f - recastTime_ / chara_.elem.daemon.summonLimit;
				}
				else
				{
					ClearRecastEffect();
					recastGauge.fillAmount = 0;
				}
			}
		}
	}
}
