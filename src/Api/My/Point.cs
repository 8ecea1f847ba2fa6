/*
 * Fetches the player's point balances with a GET and stores them on the shared player. Parse
 * accepts the values either wrapped in a "point" object or at the top level. On success the parsed
 * dmGamePoint object itself is assigned to dmPlayer.Instance.point.
 */
using UnityEngine;
namespace Api.My {
public class Point : ApiBase {
	public Point() : base() {}
	public override string endPoint { get { return "/my/point"; } }
	public override Method method { get { return Method.Get; } }

	private dmGamePoint point_ = new dmGamePoint();
	public dmGamePoint point { get { return point_; } }
	/// <summary>
	/// Shortcuts that read from point_, which Parse fills.
	/// </summary>
	public int maso { get { return point.maso; } }
	public int stone { get { return point.stone; } }
	public int pay { get { return point.pay; } }
	public int free { get { return point.free; } }
	public int friend { get { return point.friend; } }
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( json.HasField( "point" ) ) {
			json = json["point"];
			if( !json.IsObject ) {
				return false;
			}
		}
		if( point_.Parse( json ) ) {
			// Assigns the reference rather than a copy, so point_ and the player's point are the
			// same object afterwards.
			dmPlayer.Instance.point = point;
			return true;
		}
		return false;
	}
	public override void Write( JsonTool.Writer writer )
	{
		writer.Write( point );
	}
}
}
