using UnityEngine;

namespace Api.My {
/// <summary>
/// Sets the lock and new flags of one character:
/// {"characters":[{"characterNo":n,"lock":bool,"new":bool}]}. The reply's "characters" are read
/// into the player's own objects, so a window holding the character sees the new flags.
/// </summary>
public class CharactersUpdate : ApiBase {
	dmCharacter chara_;
	bool lock_;
	bool new_;

	public CharactersUpdate( dmCharacter chara, bool lockFlag, bool newFlag ) : base()
	{
		chara_ = chara;
		lock_ = lockFlag;
		new_ = newFlag;
		SetPostData( this );
	}
	public override string endPoint { get { return "/my/characters"; } }
	public override Method method { get { return Method.Post; } }

	/// <summary>
	/// A character the player holds is updated in place; one not held is added. A reply without
	/// characters changes nothing.
	/// </summary>
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( !json.HasField( "characters" ) ) { return true; }
		JSONObject list = json["characters"];
		if( list.IsNull ) { return true; }
		if( !list.IsArray ) { return JsonTool.Log( "characters", false ); }

		var player = dmPlayer.Instance;
		foreach( JSONObject child in list.list ) {
			long no = 0;
			if( !child.GetField( ref no, "characterNo" ) ) { return JsonTool.Log( "characterNo", false ); }
			dmCharacter held = null;
			if( player.characters.TryGetValue( no, out held ) ) {
				if( !held.Parse( child ) ) { return JsonTool.Log( "character", false ); }
			} else {
				var c = new dmCharacter();
				if( !c.Parse( child ) ) { return JsonTool.Log( "character", false ); }
				player.characters.Add( c.characterNo, c );
			}
			// The character the request was made for may be a copy (a dialog's own); it gets the
			// reply too.
			if( no == chara_.characterNo && chara_ != held && !chara_.Parse( child ) ) {
				return JsonTool.Log( "character", false );
			}
		}
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "characters" );
		writer.BeginArray();
		writer.BeginObject();
		writer.Write( "characterNo", chara_.characterNo );
		writer.Write( "lock", lock_ );
		writer.Write( "new", new_ );
		writer.EndObject();
		writer.EndArray();
		writer.EndObject();
	}
}
}
