/*
 * Buff that grows with the number of characters on the map sharing the buffed character's spec.no.
 * CalcValue counts them across every floor, multiplies the spec value by that count and caps it at
 * limitValue when that limit is positive. The constructor calls SetBuffDarty on every such
 * character.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Quest
{
    public class dmSlimeBuff : dmBuff
    {
        public dmSlimeBuff
(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest,spec, chara, owner, level, maxlevel)
{
	if (chara == null)
	{
		return;
	}

	// 同一キャラクターを再更新させる
	foreach (var floor in quest.map.floors)
	{
		foreach (var e in floor.charas)
		{
			if (e.spec.no == chara.spec.no)
			{
				e.SetBuffDarty();
			}
		}
	}
}

protected override float CalcValue(dmQuest quest, dmQuestChara chara)
{
	int n = 0;
	foreach (var floor in quest.map.floors)
	{
		foreach (var e in floor.charas)
		{
			// The buffed character matches itself, so it is counted when it is on a floor.
			if (e.spec.no == chara.spec.no)
			{
				++n;
			}
		}
	}

	// Example: 3 matching characters with a spec value of 0.1 give 0.3.
	var v = spec.value(level, maxlevel) * n;

	if (spec.limitValue > 0.0f)
	{
		if (v > spec.limitValue)
		{
			v = spec.limitValue;
		}
	}

	return v;
}
	}
}
