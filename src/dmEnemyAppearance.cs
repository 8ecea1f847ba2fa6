/*
 * Records one enemy appearance: its appearance number, enemy number, optional reward list and an
 * attached enemy group spec. Parse accepts both lowercase and camel-case keys for the two numbers.
 * Write emits camel-case keys, so written output parses back through the fallback names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class dmEnemyAppearance : JsonTool.IJsonConvetable
{
	const string EnemyAppearNoParam = "appearno";
	const string EnemyNoParam = "enemyno";
	const string RewardsParam = "rewards";

	int appearno_;
	int enemyno_;
	List<dmRewardData> rewards_;

	/// <summary>
	/// Neither parsed nor written. It is set only by the constructor or SetSpec.
	/// </summary>
	dmQuestData.dmEnemyGroupData spec_;

	// テスト用
	public dmEnemyAppearance() {}

	public dmEnemyAppearance(int appearno, int enemyno, List<dmRewardData> rewards, dmQuestData.dmEnemyGroupData spec)
	{
		appearno_ = appearno;
		enemyno_ = enemyno;
		rewards_ = rewards;
		spec_ = spec;
	}

	#region Properties

	public int appearno{ get { return appearno_; } }
	
	public int enemyno{ get { return enemyno_; } }
	
	public IEnumerable<dmRewardData> rewards{ get { return rewards_; } }
	
	public dmQuestData.dmEnemyGroupData spec{ get { return spec_; } }

    #endregion
    #region Public Methods
    /// <summary>
    /// Returns this so the call can be chained after construction or parsing.
    /// </summary>
    public dmEnemyAppearance SetSpec(dmQuestData.dmEnemyGroupData spec)
    {
        spec_ = spec;
        return this;
    }
    #endregion
    #region JsonTool.IJsonConvetable Methods

    public bool Parse(JSONObject json)
	{
		// Each required number is read from the lowercase key and then from the camel-case key. A
		// number missing under both makes Parse return false, keeping any field already read.
		if(!json.IsObject)
			return JsonTool.Log("must be object", false);


        // dev環境でappearNo:xxが記述されているAPIサーバがある。　DeployGateでは動作確認環境を戻して暫定対応
        if( !json.GetField(ref appearno_, EnemyAppearNoParam) && !json.GetField(ref appearno_, "appearNo")  )
			return JsonTool.Log("appearno", false);

        // noも同様
        if ( !json.GetField(ref enemyno_, EnemyNoParam) && !json.GetField(ref enemyno_, "enemyNo")  )
			return JsonTool.Log("enemyno", false);
		
        // 今のところ必須ではない
		if(json.HasField(RewardsParam))
		{
			// Both an empty list and an absent field leave rewards_ null, so callers never see an
			// empty list and Write omits the field.
			rewards_ = new List<dmRewardData>();
        	if(!JsonTool.ParseList(json[RewardsParam], ref rewards_))
				return JsonTool.Log(RewardsParam, false);
			if(rewards_.Count == 0)
				rewards_ = null;
		}
		else
			rewards_ = null;

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
        // Written under the camel-case names that Parse accepts through its second lookup.
        writer.Write("appearNo", appearno);
        writer.Write("enemyNo", enemyno);
		if(rewards != null)
		{
			writer.Write(RewardsParam, rewards);
		}
		writer.EndObject();
	}

	#endregion
}
