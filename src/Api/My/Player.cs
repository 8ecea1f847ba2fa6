using UnityEngine;

namespace Api.My {
/// <summary>
/// Reads the player's profile (GET /my/player) and hands it to the player record through
/// dmPlayer.Setup. Quest.Win and Quest.Stat parse their replies with it as well. The fields may be
/// wrapped in a "player" key or sit at the top level.
/// </summary>
public class Player : ApiBase {
	public Player() : base() {}
	public override string endPoint { get { return "/my/player"; } }
	public override Method method { get { return Method.Get; } }

	public string			id;
	public string			name;
	public dmPlayer.Gender	gender;
	public int				level;
	public int				exp;
	public int				mana;
	public int				maxmana;
	public long				favorite;
	public long				daemonForFriend;

	/// <summary>
	/// id, name, level, exp, mana and maxmana are required. An unknown gender keeps the current
	/// one, and a missing favorite or daemonForFriend reads as 0, as in dmPlayer.Parse. The player
	/// record is only changed once every field has been read.
	/// </summary>
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return JsonTool.Log( "must be object", false ); }
		JSONObject obj = json;
		if( obj.HasField( "player" ) ) {
			obj = obj["player"];
			if( !obj.IsObject ) { return JsonTool.Log( "player must be object", false ); }
		}

		if( !obj.GetField( ref id,		"id" ) )		{ return JsonTool.Log( "id", false ); }
		if( !obj.GetField( ref name,	"name" ) )		{ return JsonTool.Log( "name", false ); }
		if( !obj.GetField( ref level,	"level" ) )		{ return JsonTool.Log( "level", false ); }
		if( !obj.GetField( ref exp,		"exp" ) )		{ return JsonTool.Log( "exp", false ); }
		if( !obj.GetField( ref mana,	"mana" ) )		{ return JsonTool.Log( "mana", false ); }
		if( !obj.GetField( ref maxmana,	"maxmana" ) )	{ return JsonTool.Log( "maxmana", false ); }

		gender = dmPlayer.Instance.gender;
		JsonTool.TryParse( obj["gender"], ref gender );

		favorite = 0;
		if( obj.HasField( "favorite" ) && !obj.GetField( ref favorite, "favorite" ) ) {
			return JsonTool.Log( "favorite", false );
		}
		daemonForFriend = 0;
		if( obj.HasField( "daemonForFriend" ) && !obj.GetField( ref daemonForFriend, "daemonForFriend" ) ) {
			return JsonTool.Log( "daemonForFriend", false );
		}

		dmPlayer player = dmPlayer.Instance;
		player.Setup( this );
		// The level window reads these two; they come with the profile when the server sends them.
		obj.GetField( ref player.currLevelExp, "currLevelExp" );
		obj.GetField( ref player.nextLevelExp, "nextLevelExp" );
		// The tutorial step may come along (the tutorial reads it after refreshing the player).
		int tutorial = 0;
		if( json.GetField( ref tutorial, "tutorial" ) ) {
			player.tutorial = (dmPlayer.Tutorial)tutorial;
		}
		return true;
	}

	/// <summary>
	/// Writes the profile as Parse reads it (Quest.Win writes it under "player").
	/// </summary>
	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "id",					id );
		writer.Write( "name",				name );
		writer.Write( "gender",				gender );
		writer.Write( "level",				level );
		writer.Write( "exp",				exp );
		writer.Write( "mana",				mana );
		writer.Write( "maxmana",			maxmana );
		writer.Write( "favorite",			favorite );
		writer.Write( "daemonForFriend",	daemonForFriend );
		writer.EndObject();
	}

	public override string ToString()
	{
		return "Player:" + id + " " + name + " lv:" + level.ToString() + " exp:" + exp.ToString();
	}
}
}
