/*
 * Reads five login and quest-clear counters with a GET and exposes them read-only. Parse unwraps
 * an optional "profile" object and then requires every counter in order. ToString formats the
 * values as one aligned line each.
 */
using UnityEngine;

namespace Api.My {
public class Profile : ApiBase {
	public Profile() : base() { }
	public override string endPoint { get { return "/my/profile"; } }
	public override Method method { get { return Method.Get; } }
	public override void Write(JsonTool.Writer writer) { }
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }

		// Accepts both {"profile":{…}} and the counters at the top level; a "profile" value that
		// is not an object fails.
		if( json.HasField( "profile" ) ) {
			json = json["profile"];
			if( !json.IsObject ) {
				return false;
			}
		}
		// Each counter is required; the first missing one returns false, and the counters read
		// before it keep their new values.
		if( !json.GetField( ref totalLoginDays_,			"totalLoginDays" ) ) {
			return false;
		}
		if( !json.GetField( ref chainLoginDays_,			"chainLoginDays" ) ) {
			return false;
		}
		if( !json.GetField( ref totalMissionClear_,			"totalMissionClear" ) ) {
			return false;
		}
		if( !json.GetField( ref totalStoryQuestClear_,		"totalStoryQuestClear" ) ) {
			return false;
		}
		if( !json.GetField( ref totalSideStoryQuestClear_,	"totalSideStoryQuestClear" ) ) {
			return false;
		}

		return true;
	}

	[SerializeField] int		totalLoginDays_;
	[SerializeField] int		chainLoginDays_;
	[SerializeField] int		totalMissionClear_;
	[SerializeField] int		totalStoryQuestClear_;
	[SerializeField] int		totalSideStoryQuestClear_;

	public int totalLoginDays { get { return totalLoginDays_; } }
	public int chainLoginDays { get { return chainLoginDays_; } }
	public int totalMissionClear { get { return totalMissionClear_; } }
	public int totalStoryQuestClear { get { return totalStoryQuestClear_; } }
	public int totalSideStoryQuestClear { get { return totalSideStoryQuestClear_; } }

	/// <summary>
	/// Output looks like "Profile:\n  totalLoginDays          :12\n…", with each name padded so the
	/// colons line up.
	/// </summary>
	public override string ToString()
	{
		string s = "Profile:\n";
		s += "  totalLoginDays          :" + totalLoginDays.ToString() + "\n";
		s += "  chainLoginDays          :" + chainLoginDays.ToString() + "\n";
		s += "  totalMissionClear       :" + totalMissionClear.ToString() + "\n";
		s += "  totalStoryQuestClear    :" + totalStoryQuestClear.ToString() + "\n";
		s += "  totalSideStoryQuestClear:" + totalSideStoryQuestClear.ToString() + "\n";
		return s;
	}
}
}
