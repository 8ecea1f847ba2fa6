/*
 * Posts the use of an item in a given quantity and applies the resulting changes to the player in
 * two stages. The constructor saves the player's stamina and point as beforeStamina and
 * beforePoint. Parse only fills this object's own fields, and Commit, called from Done, copies
 * them to dmPlayer.Instance. Write serializes the parsed result in the reply's own shape.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
public class UseItem : ApiBase {
	/// <summary>
	/// Both stay null unless the reply has a non-null value, and Commit skips a null field.
	/// </summary>
	public dmStamina stamina;
	public dmGamePoint point;
	public Dictionary<int,dmItemSet>	items = new Dictionary<int, dmItemSet>();
	public dmStamina	beforeStamina	= new dmStamina();
	public dmGamePoint	beforePoint		= new dmGamePoint();

	public UseItem( int no, int number )
	{
		SetPostData( new PostData( no, number ) );
		beforeStamina.CopyFrom( dmPlayer.Instance.stamina );
		beforePoint.CopyFrom( dmPlayer.Instance.point );
	}
	public override string endPoint { get { return "/my/useitem"; } }
	public override Method method { get { return Method.Post; } }
	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }

		// "items" is required even though point and stamina are optional.
		if( !json.HasField( "items" ) ) {
			return false;
		}

		if( json.HasField( "point" ) && !json["point"].IsNull ) {
			point = new dmGamePoint();
			if( !point.Parse( json["point"] ) ) {
				return false;
			}
		}
		if( json.HasField( "stamina" ) && !json["stamina"].IsNull ) {
			stamina = new dmStamina();
			if( !stamina.Parse( json["stamina"] ) ) {
				return false;
			}
		}
		JSONObject	itemsRoot = json["items"];
		if( !itemsRoot.IsArray ) {
			return JsonTool.Log( "items", false );
		}

		items.Clear();
		foreach( var item in itemsRoot.list ) {
			dmItemSet	set			= new dmItemSet();
			if( !set.Parse( item ) ) {
				return JsonTool.Log( "item:" + item.ToString(), false );
			}
			// Two entries with the same item number fail the parse rather than one replacing the
			// other.
			if( items.ContainsKey( set.no ) ) {
				return JsonTool.Log( "duplicate item:" + set.ToString(), false );
			}
			items.Add( set.no, set );
		}
		return true;
	}
	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "items" );
		writer.BeginArray();
		foreach( var item in items ) {
			writer.Write( item.Value );
		}
		writer.EndArray();
		if( point != null ) {
			writer.Write( "point", point );
		}
		if( stamina != null ) {
			writer.Write( "stamina", stamina );
		}
		writer.EndObject();
	}

	public override void Done( Status status )
	{
		Commit();
	}

	/// <summary>
	/// Each returned count with a number above 0 updates or adds that item, and 0 or less removes
	/// it; e.g. holding item 5 with 3, a reply of item 5 with 0 removes item 5, while an unheld
	/// item with 0 is not added.
	/// </summary>
	public void Commit()
	{
		dmPlayer	player		= dmPlayer.Instance;
		if( stamina != null ) {
			player.stamina = stamina;
		}
		if( point != null ) {
			player.point = point;
		}
		foreach(var item in items ) {
			dmItemSet	set;
			if( player.items.TryGetValue( item.Key, out set ) ) {
				if( item.Value.number > 0 ) {
					set.number = item.Value.number;
				} else {
					player.items.Remove( item.Key );
				}
			} else {
				if( item.Value.number > 0 ) {
					player.items.Add( item.Key, item.Value );
				}
			}
		}
	}

	/// <summary>
	/// Request body of the form {"no":no,"number":number}.
	/// </summary>
	protected class PostData : JsonTool.IJsonConvetable {
		int			no;
		int			number;

		public PostData( int no, int number )
		{
			this.no = no;
			this.number = number;
		}

		public bool Parse( JSONObject json )
		{
			if( !json.IsObject )	{ return false; }

			if( !json.GetField( ref no,		"no" ) ) 			{ return false; }
			if( !json.GetField( ref number,	"number" ) ) 		{ return false; }

			return true;
		}
		public void Write( JsonTool.Writer writer )
		{
			writer.BeginObject();
			writer.Write( "no", no );
			writer.Write( "number", number );
			writer.EndObject();
		}
	}
}
}
