/*
 * Buff that grows with the character's kill count, read from the quest's Kill condition for its
 * objectNo. The value is capped at limitValue when that limit is positive. The constructor
 * subscribes the static KillCall to onKillEvent, and KillCall calls SetBuffDarty on the killer.
 * Erase removes the listener. SetMeasureTrigger asks the quest to measure Kill per character.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmKillUpBuff : dmBuff
    {
        public dmKillUpBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
        {
            if (chara != null)
            {
                chara.onKillEvent.AddListener(KillCall);
            }
        }

        protected override float CalcValue(dmQuest quest, dmQuestChara chara)
        {
            var c = quest.GetCondValue(dmTrigger.Kill, dmTriggerData.Genre.Character, objNo: chara.objectNo);
            // A missing condition counts as zero kills.
            var cnt = c == null ? 0 : c.value;

            // Example: a spec value of 0.05 after 6 kills gives 0.3.
            var v = spec.value(level, maxlevel) * cnt;

            if (spec.limitValue > 0.0f)
            {
                if (v > spec.limitValue)
                {
                    v = spec.limitValue;
                }
            }

            return v;
        }

        public override void SetMeasureTrigger(dmQuest quest)
        {
            base.SetMeasureTrigger(quest);
            quest.SetMeasureTrigger(dmTrigger.Kill, dmTriggerData.Genre.Character);
        }
        public override void Erase(dmQuestChara chara)
        {
            base.Erase(chara);
            if (chara != null)
            {
                chara.onKillEvent.RemoveListener(KillCall);
            }
        }
        /// <summary>
        /// Being static, each method-group conversion gives an equal delegate, so RemoveListener in
        /// Erase matches the one added.
        /// </summary>
        static void KillCall (dmQuestChara who, dmQuestChara target) {
            who.SetBuffDarty();
        }
    }
}
