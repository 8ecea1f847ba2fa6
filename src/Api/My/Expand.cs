using UnityEngine;

namespace Api.My {
/// <summary>
/// Reads the storage limits ({"expand":{daemon, monster, gimmick}}, or the three at the top level)
/// and gives them to the player record; callers wait for dmPlayer.Instance.expand to be set.
/// </summary>
public class Expand : ApiBase {
	dmPlayerExpandData expand_;

	public Expand() : base() {}
	public override string endPoint { get { return "/my/expand"; } }
	public override Method method { get { return Method.Get; } }

	public dmPlayerExpandData expand { get { return expand_; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( json.HasField( "expand" ) ) {
			json = json["expand"];
		}
		var expand = new dmPlayerExpandData();
		if( !expand.Parse( json ) ) {
			return JsonTool.Log( "expand", false );
		}
		expand_ = expand;
		dmPlayer.Instance.SetExpandData( expand );
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
	}
}
}
