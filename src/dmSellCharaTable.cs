/*
 * Fills the inherited rarity table from cached "sell_chara" text, unwrapping a field of the same
 * name when present. With no cache entry, nothing is parsed.
 */
using UnityEngine;

public class dmSellCharaTable : dmTrainingExpTable.RarityTable, JsonTool.IJsonConvetable
{
	public dmSellCharaTable()
	{
        string str;
        if (dmParams.LoadFromCache("sell_chara", out str))
        {
            var json = new JSONObject(str);
            if (json.IsObject && json.HasField("sell_chara"))
            {
                json = json["sell_chara"];
            }
            this.Parse(json);
        }
	}
}
