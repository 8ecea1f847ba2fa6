using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
/// <summary>
/// Reads every character the player holds and replaces the player's characters with them, as
/// MainMenu.All does. null empties them.
/// </summary>
public class Characters : ApiBase {
	public Characters() : base() {}
	public override string endPoint { get { return "/my/characters"; } }
	public override Method method { get { return Method.Get; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( !json.HasField( "characters" ) ) { return JsonTool.Log( "characters", false ); }

		// The whole list is parsed before the player's table is touched.
		List<dmCharacter> list = new List<dmCharacter>();
		if( !JsonTool.ParseList( json["characters"], ref list ) ) {
			return JsonTool.Log( "characters", false );
		}
		var player = dmPlayer.Instance;
		player.characters.Clear();
		foreach( dmCharacter c in list ) {
			if( c == null ) { continue; }
			player.characters[c.characterNo] = c;
		}
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
	}
}
}
