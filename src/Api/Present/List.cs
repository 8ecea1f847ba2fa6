/*
 * Fetches the present list. It first runs an Api.My.Expand call through beforeApi and keeps that
 * call's expand data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Api.Present {
public class List : ApiBase {
	public List() : base() { }
	public override string endPoint { get { return "/present/list"; } }
	public override Method method { get { return Method.Get; } }
	public override void Write(JsonTool.Writer writer) { }
	List<dmPresentData>		presents_ = new List<dmPresentData>();
	dmPlayerExpandData		expand_ = new dmPlayerExpandData();

	/// <summary>
	/// Returns a new Expand call on each access.
	/// </summary>
	public override ApiInterface beforeApi { get { return new Api.My.Expand(); } }
	public override void beforeApiDone( ApiInterface api, Status status )
	{
		// If the finished call is not an Expand, expand_ keeps its previous value, which at first
		// is a freshly constructed dmPlayerExpandData.
		var apiExpand = api as Api.My.Expand;
		if( apiExpand != null ) {
			expand_ = apiExpand.expand;
		}
	}

	public List<dmPresentData> presents => presents_;
	public dmPlayerExpandData expand => expand_;

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		// A reply without "presents" fails, and a present list that does not parse also returns
		// false.
		if( !json.HasField( "presents" ) ) { return false; }

		if( !JsonTool.ParseList( json["presents"], ref presents_ ) ) {
			return false;
		}

		return true;
	}
}
}
