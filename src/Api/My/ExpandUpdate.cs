using UnityEngine;

namespace Api.My {
/// <summary>
/// Buys storage: each exchange costs 10 stones and adds 5 slots to the target. The body is
/// {"target":"Daemon"|"Monster"|"Gimmick","exchange":n}. The reply's "result" says whether it
/// went through; on success it carries the new limits ("expand") and usually the points, on
/// failure a "message".
/// </summary>
public class ExpandUpdate : ApiBase {
	public enum Target {
		Daemon,
		Monster,
		Gimmick,
	}

	Target target_;
	int exchange_;
	Result result_ = Result.Failure;
	dmPlayerExpandData expand_;
	string resultMessage_;

	public ExpandUpdate( Target target, int exchange ) : base()
	{
		target_ = target;
		exchange_ = exchange;
		SetPostData( this );
	}
	public override string endPoint { get { return "/my/expand"; } }
	public override Method method { get { return Method.Post; } }

	/// <summary>
	/// Failure until a reply is parsed.
	/// </summary>
	public Result result { get { return result_; } }
	public dmPlayerExpandData expand { get { return expand_; } }
	public string resultMessage { get { return resultMessage_; } }

	/// <summary>
	/// The limit of the target after the purchase (0 before a successful reply).
	/// </summary>
	public int targetExpandCount {
		get {
			if( expand_ == null ) { return 0; }
			switch( target_ ) {
			case Target.Daemon:		return expand_.daemon;
			case Target.Monster:	return expand_.monster;
			case Target.Gimmick:	return expand_.gimmick;
			}
			return 0;
		}
	}

	/// <summary>
	/// A missing result reads as Success. On success "expand" is required and replaces the
	/// player's limits; "point" is applied when present.
	/// </summary>
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		int result = (int)Result.Success;
		if( json.HasField( "result" ) && !json.GetField( ref result, "result" ) ) {
			return JsonTool.Log( "result", false );
		}
		if( !json.GetField( ref resultMessage_, "message" ) ) {
			resultMessage_ = result == (int)Result.Success ? null : "拡張できませんでした。";
		}
		if( result != (int)Result.Success ) {
			result_ = (Result)result;
			return true;
		}

		var expand = new dmPlayerExpandData();
		if( !json.HasField( "expand" ) || !expand.Parse( json["expand"] ) ) {
			return JsonTool.Log( "expand", false );
		}
		if( json.HasField( "point" ) && !dmPlayer.Instance.ParsePoint( json["point"] ) ) {
			return JsonTool.Log( "point", false );
		}
		expand_ = expand;
		dmPlayer.Instance.SetExpandData( expand );
		result_ = Result.Success;
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "target", target_ );
		writer.Write( "exchange", exchange_ );
		writer.EndObject();
	}
}
}
