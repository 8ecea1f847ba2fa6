/*
 * Buff that grows with the number of attacks the character has made. The constructor seeds
 * atkCount_ from the quest's recorded AtkCount condition for this character's objectNo. It then
 * subscribes to onAttackEvent, which increments the count and calls SetBuffDarty. CalcValue
 * multiplies the spec value by the count and caps it at limitValue when that limit is positive.
 * Erase unsubscribes the delegate held in call_.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmAttackUpBuff : dmBuff
    {
        UnityAction<dmQuestChara, dmAbilityData> call_ = null;
        int atkCount_ = 0;

        public dmAttackUpBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest, spec, chara, owner, level, maxlevel)
        {
            if (quest != null && chara != null)
            {
                // Seeding from the recorded condition means attacks made before this buff was
                // created are already counted.
                var cond = quest.GetCondValue(dmTrigger.AtkCount, dmTriggerData.Genre.Character, objNo: chara.objectNo);
				atkCount_ = dmQuest.CondValue.GetIntValue(quest, dmTrigger.AtkCount, cond);
            }
            if (chara != null)
            {
	            call_ = delegate(dmQuestChara c, dmAbilityData a) {
	                atkCount_++;
	                c.SetBuffDarty();
	            };
                chara.onAttackEvent.AddListener(call_);
            }
        }

        protected override float CalcValue(dmQuest quest, dmQuestChara chara)
        {
            // Example: a spec value of 0.02 after 10 attacks gives 0.2, lowered to limitValue if
            // that limit is positive and smaller.
            var v = spec.value(level, maxlevel) * atkCount_;

            if (spec.limitValue > 0.0f)
            {
                if (v > spec.limitValue)
                {
                    v = spec.limitValue;
                }
            }

            return v;
        }
        public override void Erase(dmQuestChara chara)
        {
            base.Erase(chara);
            if (chara != null)
            {
                chara.onAttackEvent.RemoveListener(call_);
            }
        }

        public override void SetMeasureTrigger(dmQuest quest)
        {
            base.SetMeasureTrigger(quest);
        }
    }
}
