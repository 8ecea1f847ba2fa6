/*
 * Describes one way to recover stamina: which genre it uses, how many the player holds, and how
 * much it restores. Parse reads each value into a local first and copies the locals to the
 * properties only after every check passes, so a failed parse leaves earlier values untouched.
 * Write emits the same fields, using -1 for rest when the item is unlimited.
 */
using UnityEngine;
using System;

namespace Api.My.StaminaRecover {
public class Item : JsonTool.IJsonConvetable {
	public enum Genre {
		Item			= 0,
		PaidStone		= 1,
		Twitter			= 2,
	};

	public Item() {}
	public Item(	int no, Item.Genre genre, int item, dmItemData spec, int number, int unit,
					float ratio, int fix, int rest, bool unlimited )
	{
		this.no			= no;
		this.genre			= genre;
		this.item			= item;
		this.spec			= spec;
		this.number			= number;
		this.unit			= unit;
		this.ratio			= ratio;
		this.fix			= fix;
		this.rest			= rest;
		this.isUnlimited	= unlimited;
	}

	public int no { get; private set; }
	public Item.Genre genre { get; private set; }
	public int item { get; private set; }
	public dmItemData spec { get; private set; }
	public int number { get; private set; }
	public int unit { get; private set; }
	public float ratio { get; private set; }
	public int fix { get; private set; }
	public int rest { get; private set; }
	public bool isUnlimited{ get; private set; }	// 無制限ならtrue

	public bool isUseStone {
		get {
			if( genre == Genre.PaidStone ) { return true; }
			// True for the PaidStone genre, or for the Item genre when item is 10.
			if( genre == Genre.Item && item == 10 ) { return true; }
			return false;
		}
	}

	/// <summary>
	/// Restores floor(max*ratio)+fix; e.g. max 45, ratio 0.5, fix 10 gives floor(22.5)+10 = 32.
	/// </summary>
	public int CalcRecover( int max ) { return ((int)Math.Floor(max*ratio) + fix); }

	public bool Parse( JSONObject json )
	{
		int					no_			= 0;
		Item.Genre			genre_		= Item.Genre.Item;
		int					item_		= 0;
		dmItemData			spec_		= null;
		// Defaults to 1 for an item the player does not hold.
		int					number_		= 1;
		int					unit_		= 1;
		float				ratio_		= 0.0f;
		int					fix_		= 0;
		int					rest_		= 0;
		// An entry without "rest" counts as unlimited.
		bool				unlimited	= true;

		if( !json.IsObject )								{ return JsonTool.Log( "object:" + json.ToString(), false ); }
		if( !json.GetField( ref no_, "no" ) )				{ return JsonTool.Log( "no:" + json.ToString(), false ); }
		if( !JsonTool.TryParse( json["genre"], ref genre_ ) )	{ return JsonTool.Log( "genre:" + json.ToString(), false ); }
		// Sets the default count per genre: the player's held count of the item, the player's paid
		// points, or 1 for Twitter; a "number" field in the JSON overrides any of these.
		switch( genre_ ) {
			case Item.Genre.Item:
				if( !json.GetField( ref item_, "item" ) )	{ return JsonTool.Log( "item:" + json.ToString(), false ); }
				// An item number with no entry in dmItemDataSet fails the parse.
				if( (spec_ = dmItemDataSet.Get().Find( item_ )) == null ) { return JsonTool.Log( "item spec not found:" + json.ToString(), false ); }
				dmItemSet					itemSet;
				if( dmPlayer.Instance.items.TryGetValue( item_, out itemSet ) ) {
					number_				= itemSet.number;
				}
				break;
			case Item.Genre.PaidStone:	number_ = dmPlayer.Instance.point.pay; break;
			case Item.Genre.Twitter:	number_ = 1; break;
		}
		if( json.HasField( "number" ) && !json.GetField( ref number_, "number" ) )	{ return JsonTool.Log( "number:" + json.ToString(), false ); }
		if( json.HasField( "unit" )   && !json.GetField( ref unit_,   "unit" ) )	{ return JsonTool.Log( "unit:" + json.ToString(), false ); }
		if( json.HasField( "ratio" )  && !json.GetField( ref ratio_,  "ratio" ) )	{ return JsonTool.Log( "ratio:" + json.ToString(), false ); }
		if( json.HasField( "fix" )    && !json.GetField( ref fix_,    "fix" ) )		{ return JsonTool.Log( "fix:" + json.ToString(), false ); }
		if( json.HasField( "rest" ) ) {
			if( !json.GetField( ref rest_, "rest" ) )	{ return JsonTool.Log( "rest:" + json.ToString(), false ); }
			// Any negative rest marks the item unlimited, which matches the -1 that Write emits.
			unlimited		= rest_ < 0;
		}

		no					= no_;
		genre				= genre_;
		item				= item_;
		spec				= spec_;
		number				= number_;
		unit				= unit_;
		ratio				= ratio_;
		fix					= fix_;
		if( !unlimited ) {
			rest			= rest_;
			isUnlimited		= false;
		} else {
			// An unlimited item reports rest as 1, not the parsed value.
			rest			= 1;
			isUnlimited		= true;
		}

		return true;
	}

	public void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "no", no );
		writer.Write( "genre", genre );
		writer.Write( "item", item );
		writer.Write( "number", number );
		writer.Write( "unit", unit );
		writer.Write( "ratio", ratio );
		writer.Write( "fix", fix );
		writer.Write( "rest", isUnlimited ? -1 : rest );
		writer.EndObject();
	}
}
}
