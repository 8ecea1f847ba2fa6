using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
/// <summary>
/// Reads the player's items and replaces the player's item table with them, as MainMenu.All does.
/// null empties it.
/// </summary>
public class Items : ApiBase {
	public Items() : base() {}
	public override string endPoint { get { return "/my/items"; } }
	public override Method method { get { return Method.Get; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( !json.HasField( "items" ) ) { return JsonTool.Log( "items", false ); }

		List<dmItemSet> list = new List<dmItemSet>();
		if( !JsonTool.ParseList( json["items"], ref list ) ) {
			return JsonTool.Log( "items", false );
		}
		var player = dmPlayer.Instance;
		player.items.Clear();
		foreach( dmItemSet item in list ) {
			if( item == null ) { continue; }
			player.items[item.no] = item;
		}
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
	}
}
}
