/*
 * Summon-circle button: it places the circle element tied to a monster, keeps that monster as the
 * circle's source, and blocks a new circle while the object from its last summon is still present.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCircleButton : dmCharacterButton
	{
		dmCharacter monster;
		
		public override void Setup(dmCharacter chara)
		{
			// Copies the monster's stats into a new character that carries the circle's element
			// number. Cost and illustration therefore come from the circle, and the original
			// monster is kept for CreateCharacter and SetMeasureTrigger.
			var e = dmElementDataSet.Get().FindCircle(chara.elementNo);

			var n = dmCharacter.Create(chara.characterNo, e.no, chara.exp, chara.level, chara.maxLevel, chara.hpCoef, chara.atkCoef, chara.maten, chara.favFlag, chara.lockFlag, chara.newFlag);
			monster = chara;

			base.Setup(n);
		}
        public override bool CanClickable(dmQuest quest)
		{
            //そのモンスターが召喚済なら、その召喚陣は召喚できない
			if(quest.charaByObjNo(lastSummonObjectNo) != null)
			{
				return false;
			}
			return base.CanClickable(quest);
        }
        // 対象に召喚可能か
        public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            //そのモンスターが召喚済なら、その召喚陣は召喚できない
            if (quest.charaByObjNo(lastSummonObjectNo) != null)
            {
                return false;
            }
            // Walks the whole stack in the cell through nextchara, so a circle anywhere in the
            // stack blocks placement, and not just one at the top.
            for (dmQuestChara c = floor.charamap(pos); c != null; c = c.nextchara(pos))
            {
                if (c.spec.type == dmElementData.ElementType.Circle)
                {
                    return false;
                }
            }
            return base.CanSelectable(quest, floor, pos, index);
        }
        public override dmQuestChara CreateCharacter(dmQuest quest)
        {
            Debug.Log("CircleCreate:" + monster.ToString());
			// The monster is passed as the last argument. The base class's sub-character setup is
			// not applied here.
			return quest.CreateObject(chara_, pos_, 0, monster);
        }
		public override void SetMeasureTrigger(dmQuest quest)
		{
			base.SetMeasureTrigger(quest);

			//サークル元のモンスターのtrigger判定も取得する
			quest.SetMeasureTrigger(monster);
		}
    }
}
