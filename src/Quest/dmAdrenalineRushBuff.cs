/*
 * Buff whose value grows as the character loses hit points. CalcValue scales the spec value by the
 * fraction of maxHp that is missing, and caps it at limitValue when that limit is positive. The
 * constructor adds a listener to onHpChangeEvent that calls SetBuffDarty on the character whose HP
 * changed. The same delegate is kept in call_ so that Erase can remove exactly the listener that
 * was added.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmAdrenalineRushBuff : dmBuff
    {
        UnityAction<dmQuestChara> call_ = null;

        public dmAdrenalineRushBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
        {
            if (chara != null)
            {
	            call_ = delegate(dmQuestChara c) { c.SetBuffDarty(); };
                chara.onHpChangeEvent.AddListener(call_);
            }
        }

        protected override float CalcValue(dmQuest quest, dmQuestChara chara)
        {
            if (chara == null)
            {
                // With no character there is no HP ratio to use, so the buff contributes nothing.
                return 0.0f;
            }
            // Example: hp 30 of maxHp 120 gives r = 0.75, and full HP gives r = 0.
            var r = 1.0f - ((float) chara.hp /(float) chara.maxHp);

            // 割合増減なので割った後で係数掛けないと変になる
            var v = spec.value(level, maxlevel) * r;

            // A limit of zero or less means the value is left uncapped.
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
            if (chara != null) {
                // RemoveListener matches the stored call_, so the listener is removed only if it
                // was added in the constructor.
                chara.onHpChangeEvent.RemoveListener(call_);
            }
        }
    }
}
