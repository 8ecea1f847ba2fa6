/*
 * Reads the player's tutorial progress as an integer, clamps it to the range 0 to 6, and stores it
 * on the shared player.
 */
using UnityEngine;

namespace Api.My {
public class Tutorial : ApiBase {
	public Tutorial():base() {}
	public override string endPoint { get { return "/my/tutorial"; } }
	public override Method method { get { return Method.Get; } }
	public override void Write(JsonTool.Writer writer) { }

	private dmPlayer.Tutorial tutorial_;
	public dmPlayer.Tutorial tutorial { get { return tutorial_; } }

	public override bool Parse( JSONObject json )
	{
		int		tutorialNo = 0;
		if( !json.IsObject ) {
			return false;
		}

		// The "scene" field is tried first, and "tutorial" is read only if that fails.
		if( !json.GetField( ref tutorialNo, "scene" ) ) {
			if( !json.GetField( ref tutorialNo, "tutorial" ) ) {
				return false;
			}
		}

		// Out-of-range values are forced to 6; e.g. -1 and 9 both become 6.
		if( tutorialNo < 0 ) { tutorialNo = 6; }
		if( tutorialNo > 6 ) { tutorialNo = 6; }

		tutorial_ = (dmPlayer.Tutorial)tutorialNo;
		dmPlayer.Instance.tutorial = tutorial_;
		return true;
	}
}
}
