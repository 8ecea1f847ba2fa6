using UnityEngine;

namespace Api.My {
/// <summary>
/// Saves one deck: {"deck":{name, index, daemon, monster, gimmick, masterskill}}. The caller has
/// already put it in the player's list; a reply that carries "deck" replaces the list as My.Deck
/// does.
/// </summary>
public class DeckUpdate : ApiBase {
	dmDeck deck_;

	public DeckUpdate( dmDeck deck ) : base()
	{
		deck_ = deck;
		SetPostData( this );
	}
	public override string endPoint { get { return "/my/deck"; } }
	public override Method method { get { return Method.Post; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( json.HasField( "deck" ) ) {
			return Deck.ParseDeck( json["deck"] );
		}
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "deck", deck_ );
		writer.EndObject();
	}
}
}
