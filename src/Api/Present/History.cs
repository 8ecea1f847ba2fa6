/*
 * Fetches the history of received presents. Each history entry is a RecieveData holding a date and
 * the rewards received then. Parse requires a "histories" list and fills the entries through
 * JsonTool.ParseList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Api.Present {
public class History : ApiBase {
	public class RecieveData : JsonTool.IJsonConvetable {
		public DateTime				date;
		public List<dmRewardData>	receives = new List<dmRewardData>();

		/// <summary>
		/// Joins the rewards' ToString values with the separator between them and none at either
		/// end; e.g. three rewards with ", " give "a, b, c", and an empty list gives an empty
		/// string.
		/// </summary>
		public string receivesToString( string seperator = "\n" )
		{
			var	s			= string.Empty;
			bool	first	= true;
			foreach( var reward in receives ) {
				if( first ) {
					first = false;
				} else {
					s += seperator;
				}
				s += reward.ToString();
			}
			return s;
		}
		/// <summary>
		/// "date" and "receives" are both required, and the date string must pass
		/// TimeFormatter.TryParse.
		/// </summary>
		public bool Parse( JSONObject json )
		{
			if( !json.IsObject ) {
				return false;
			}
			if( !json.HasField( "date" ) ) {
				return false;
			}
			if( !json.HasField( "receives" ) ) {

				return false;
			}
			string	str = null;
			if( !json.GetField( ref str, "date" ) ) {
				return false;
			}
			if( !TimeFormatter.TryParse( str, out date ) ) {
				return false;
			}
			if( !JsonTool.ParseList( json["receives"], ref receives ) ) {
				return false;
			}
			return true;
		}
		public void Write( JsonTool.Writer writer )
		{
			writer.BeginObject();
			// Writes the date with DateTime.ToString.
			writer.Write( "date", date.ToString() );
			writer.Write( "receives", receives );
			writer.EndObject();
		}
	}

	public History() : base() { }
	public override string endPoint => "/present/history";
	public override Method method => Method.Get;
	public override void Write(JsonTool.Writer writer) { }

	List<RecieveData> histories_ = new List<RecieveData>();
	public IEnumerable<RecieveData> histories => histories_;

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject ) {
			return false;
		}
		if( !json.HasField( "histories" ) ) {
			return false;
		}

		return JsonTool.ParseList( json["histories"], ref histories_ );
	}
}
}
