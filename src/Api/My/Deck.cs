using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
/// <summary>
/// Reads the player's decks ({name, index, daemon, monster, gimmick, masterskill} each) and
/// replaces the player's deck list with them. MainMenu.All asks for it after the main data.
/// </summary>
public class Deck : ApiBase {
	public Deck() : base() {}
	public override string endPoint { get { return "/my/deck"; } }
	public override Method method { get { return Method.Get; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( !json.HasField( "deck" ) ) { return JsonTool.Log( "deck", false ); }
		return ParseDeck( json["deck"] );
	}

	/// <summary>
	/// The list is parsed whole before it replaces the player's decks, so a bad entry changes
	/// nothing.
	/// </summary>
	public static bool ParseDeck( JSONObject json )
	{
		List<dmDeck> list = new List<dmDeck>();
		if( !JsonTool.ParseList( json, ref list ) ) {
			return JsonTool.Log( "deck", false );
		}
		list.RemoveAll( deck => deck == null );
		dmPlayer.Instance.deck = list;
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
	}
}
}
