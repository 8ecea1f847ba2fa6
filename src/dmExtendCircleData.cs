/*
 * Holds the creature number and pop period of a circle element, read from and written to JSON
 * under the same two keys, with text dumps for inspection.
 */
using UnityEngine;
using System.Text;

public class dmExtendCircleData : JsonTool.IJsonConvetable
{

	public int creatureNo;
	public float popPeriod;

    public dmExtendCircleData() {}

	/// <summary>
	/// Gives a compact form; creatureNo 120 and popPeriod 1.5 give "dmExtendCircleData:120/1.5".
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("dmExtendCircleData:");
		sb.Append(creatureNo);
		sb.Append('/');
		sb.Append(popPeriod);
		return sb.ToString();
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
		sb.Append("dmExtendCircleData:\n");
		sb.Append(tab2);
		sb.Append("creatureNo:");
		sb.Append(creatureNo);
		sb.Append("\n");
		sb.Append(tab2);
		sb.Append("popPeriod:");
		sb.Append(popPeriod);
		sb.Append("\n");
	}
		
	public bool Parse(JSONObject json)
	{
		
		if(!json.IsObject)
			return false;
		
		
		// Both keys are required. A missing one returns false before either field changes.
		if(!json.HasField("creatureNo"))
			return false;
		if(!json.HasField("popPeriod"))
			return false;
		
		// The JSON integer value is cast to int.
		creatureNo=(int)json["creatureNo"].i;
		popPeriod=json["popPeriod"].f;

		return true;
	}
	
	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("creatureNo", creatureNo);
		writer.Write("popPeriod", popPeriod);
		writer.EndObject();
	}

}
