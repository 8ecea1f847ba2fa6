using Api;
using System.Collections.Generic;

namespace Api.Mission {
/// <summary>
/// Claims the reward of one cleared mission ({"id":group id,"no":mission number}). The reply is
/// that of a present claim: "rewards" (required) and optionally items, characters, masterskills,
/// powerupbonus and point, merged into the player the same way (Present.Obtain.Parse).
/// </summary>
public class Obtain : ApiBase {
	string id_;
	int no_;
	List<dmRewardData> rewards_ = new List<dmRewardData>();

	public Obtain( string id, int no ) {
		id_ = id;
		no_ = no;
		SetPostData( this );
	}

	/// <summary>
	/// For ObtainAll, which sends no body.
	/// </summary>
	protected Obtain() {
	}

	public override string endPoint {
		get { return "/mission/obtain"; }
	}

	public override Method method {
		get { return Method.Post; }
	}

	public IEnumerable<dmRewardData> rewards { get { return rewards_; } }

	public override bool Parse( JSONObject json ) {
		if( !json.IsObject ) return false;
		// Present.Obtain holds the merge of a reward reply into the player; its request list is
		// not used here.
		var merge = new Present.Obtain( new List<string>() );
		if( !merge.Parse( json ) ) return false;
		rewards_ = new List<dmRewardData>( merge.rewards );
		return true;
	}

	public override void Write( JsonTool.Writer writer ) {
		writer.BeginObject();
		writer.Write( "id", id_ );
		writer.Write( "no", no_ );
		writer.EndObject();
	}
}

}
