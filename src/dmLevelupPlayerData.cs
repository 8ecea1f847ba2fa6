/*
 * Reads and writes a level-up record for the player that adds four required integers and an
 * optional masterskill string to the fields handled by dmLevelupExpData. Parse checks and reads
 * its own fields first and then hands the same JSON to the base parser, while WriteBody writes the
 * base fields first and then these.
 */
using UnityEngine;

public class dmLevelupPlayerData : dmLevelupExpData {
	private int	stamina_;
	private int	friend_;
	private int	mana_;
	private int	maxmana_;
	private string masterskill_;

	public int stamina { get { return stamina_; } }
	public int friend { get { return friend_; } }
	public int mana { get { return mana_; } }
	public int maxmana { get { return maxmana_; } }
	public string masterskill { get { return masterskill_; } }

	public override bool Parse(JSONObject json)
	{
		if (!json.HasField("stamina")) return false;
		if (!json.HasField("friend")) return false;
		if (!json.HasField("mana")) return false;
		if (!json.HasField("maxmana")) return false;
		if (!json.GetField(ref stamina_, "stamina", (JSONObject.FieldNotFound)null)) return false;
		if (!json.GetField(ref friend_, "friend", (JSONObject.FieldNotFound)null)) return false;
		if (!json.GetField(ref mana_, "mana", (JSONObject.FieldNotFound)null)) return false;
		if (!json.GetField(ref maxmana_, "maxmana", (JSONObject.FieldNotFound)null)) return false;
		if (json.HasField("masterskill"))
		{
			if (!json.GetField(ref masterskill_, "masterskill", (JSONObject.FieldNotFound)null)) return false;
		}
		else
		{
			// Clearing here keeps a reused instance from carrying an earlier masterskill;
			// WriteBody then skips the key, so an absent value round-trips as absent.
			masterskill_ = null;
		}
		return base.Parse(json);
	}

	public override void WriteBody(JsonTool.Writer writer)
	{
		base.WriteBody(writer);
		writer.Write("stamina", stamina);
		writer.Write("friend", friend);
		writer.Write("mana", mana);
		writer.Write("maxmana", maxmana);
		if (masterskill != null)
		{
			writer.Write("masterskill", masterskill);
		}
	}
}
