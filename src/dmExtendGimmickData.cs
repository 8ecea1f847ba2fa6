/*
 * Describes a summoned gimmick: how it disintegrates, a level-based disintegrate limit, a work
 * count, whether it can reaffect, and its summon limit. Parse resets every field to its default
 * before reading each optional key, so absent keys keep the defaults. Write emits every field.
 */
using UnityEngine;
using System.Text;

public class dmExtendGimmickData : JsonTool.IJsonConvetable
{
	public enum DisintegrateType
	{
		Eternal,
		Apoptosis,
		AttackCount,
		AttackTime,
		Special,
	};

	
	public DisintegrateType disintegrate;
	public float disintegrateFixed;
	public float disintegrateCoef;
    public int workCount;
	public bool canReaffect;
	//=== ギミック召喚関連 ======
	public float summonLimit;		//召喚リミットレベル

	public dmExtendGimmickData() {}

	/// <summary>
	/// Grows linearly from level 1. With fixed 10 and coef 2, level 4 gives 10 + 2×3 = 16, and
	/// level 1 gives exactly the fixed value.
	/// </summary>
	public float disintegrateLimit(int level)
	{
		return disintegrateFixed + disintegrateCoef*(level-1);
	}
	
	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}
	
	public void Dump(StringBuilder sb, string tab = "")
	{
		string tab2 = tab + "  ";
		sb.Append(tab);
		sb.Append("dmExtendGimmickData:\n");
		sb.Append(tab2);
		sb.Append("canReaffect:");
		sb.Append(canReaffect.ToString());
		sb.Append("\n");
		sb.Append(tab2);
		sb.Append("workCount:");
        sb.Append(workCount.ToString());
        sb.Append("\n");
        sb.Append(tab2);
		sb.Append("disintegrate:");
		sb.Append(disintegrate.ToString());
		sb.Append("/Limit:");
		sb.Append( disintegrateFixed );
		sb.Append("+ (level x ");
		sb.Append( disintegrateCoef);
		sb.Append(")");
		sb.Append("\n");
	}

	public bool Parse(JSONObject json)
	{
		
		if(!json.IsObject)
			return false;

		// The defaults are Eternal, zero for the numbers, and canReaffect true. A key that is
		// present but unreadable returns false, with fields read before it already set.
		disintegrate = DisintegrateType.Eternal;
		disintegrateFixed = 0.0f;
		disintegrateCoef = 0.0f;
        workCount = 0;
        canReaffect = true;
		summonLimit = 0.0f;
		if(json.HasField("disintegrate"))
		{
			// The value goes through JsonTool.TryParse, while Write stores the enum's name string.
			if(!JsonTool.TryParse(json["disintegrate"], ref disintegrate))
				return false;
		}
		if(json.HasField("disintegrateFixed"))
		{
			if(!json.GetField(ref disintegrateFixed, "disintegrateFixed"))
				return false;
		}
		if(json.HasField("disintegrateCoef"))
		{
			if(!json.GetField(ref disintegrateCoef, "disintegrateCoef"))
				return false;		
		}
		if(json.HasField("canReaffect"))
		{
			if(!json.GetField(ref canReaffect, "canReaffect"))
				return false;
		}
        if (json.HasField("workCount"))
        {
            if (!json.GetField(ref workCount, "workCount"))
                return false;
        }
        if (json.HasField("summonLimit"))
		{
			if(!json.GetField(ref summonLimit, "summonLimit"))
				return false;
		}
		
		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("disintegrate", disintegrate.ToString());
		writer.Write("disintegrateFixed",disintegrateFixed);
		writer.Write("disintegrateCoef",disintegrateCoef);
		writer.Write("canReaffect", canReaffect);
        writer.Write("workCount", workCount);
        writer.Write("summonLimit", summonLimit);
		writer.EndObject();
	}


}
