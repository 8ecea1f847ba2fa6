/*
 * Sends a player profile update (name, gender, favorite, daemonForFriend) as a POST and reads the
 * reply. The constructor hands a PostData object to SetPostData. Parse first records any numeric
 * "result" code, then passes the whole reply to dmPlayer.Instance.Parse, so the shared player
 * state is refreshed whatever the code was.
 */
using UnityEngine;

namespace Api.My {
public class PlayerUpdate : ApiBase {
	public PlayerUpdate( string name, dmPlayer.Gender gender, long favorite, long daemonForFriend )
	{
		SetPostData( new PostData( name, gender, favorite, daemonForFriend ) );
	}
	public override string endPoint { get { return "/my/player"; } }
	public override Method method { get { return Method.Post; } }
	/// <summary>
	/// Reply code that isNameValidateFailure tests against; result is compared to it after Parse.
	/// </summary>
	public const int NameValidateFailure = 403;
	public bool isNameValidateFailure {  get { return result == NameValidateFailure; } }
	/// <summary>
	/// Stays 0 unless the reply carries an integer "result" field.
	/// </summary>
	public int result { get; private set; }
	public override bool Parse( JSONObject json )
	{
		if( json.IsObject && json.HasField( "result" ) ) {
			int r = 0;
			if( json.GetField( ref r, "result" ) ) {
				result = r;
			}
		}
		// Runs even when result equals NameValidateFailure, so the success value comes only from
		// the player parse.
		return dmPlayer.Instance.Parse( json );
	}

	public override void Write(JsonTool.Writer writer)
	{
	}

	/// <summary>
	/// Request body; its Write nests the four values under a "player" key, e.g.
	/// {"player":{"name":…,"gender":…,"favorite":…,"daemonForFriend":…}}.
	/// </summary>
	private class PostData : JsonTool.IJsonConvetable {

		public string				name;
		public dmPlayer.Gender		gender;
		public long					favorite;
		public long					daemonForFriend;

		public PostData( string name, dmPlayer.Gender gender, long favorite, long daemonForFriend )
		{
			this.name				= name;
			this.gender				= gender;
			this.favorite			= favorite;
			this.daemonForFriend	= daemonForFriend;
		}

		/// <summary>
		/// A missing field is filled from the current dmPlayer.Instance value, but a field that is
		/// present yet unreadable fails the whole parse.
		/// </summary>
		public bool Parse( JSONObject json )
		{
			if( !json.IsObject )	{ return false; }

			if( json.HasField( "name" ) ) {
				if( !json.GetField( ref name, "name" ) ) {
					return false;
				}
			} else {
				name = dmPlayer.Instance.name;
			}
			if( json.HasField( "gender" ) ) {
				if( !JsonTool.TryParse( json["gender"], ref gender ) ){
					return false;
				}
			} else {
				gender = dmPlayer.Instance.gender;
			}
			if( json.HasField( "favorite" ) ) {
				if( !json.GetField( ref favorite, "favorite" ) ) {
					return false;
				}
			} else {
				favorite = dmPlayer.Instance.favorite;
			}
			if( json.HasField( "daemonForFriend" ) ) {
				if( !json.GetField( ref daemonForFriend, "daemonForFriend" ) ){
					return false;
				}
			} else {
				daemonForFriend = dmPlayer.Instance.daemonForFriend;
			}
			return true;
		}
		public void Write( JsonTool.Writer writer )
		{
			writer.BeginObject();
			writer.Write( "player" );
			writer.BeginObject();
			writer.Write( "name",				name );
			writer.Write( "gender",				gender );
			writer.Write( "favorite",			favorite );
			writer.Write( "daemonForFriend",	daemonForFriend );
			writer.EndObject();
			writer.EndObject();
		}
	}
}
}
