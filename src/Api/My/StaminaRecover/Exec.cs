/*
 * Posts a stamina recovery that uses a chosen recovery item a given number of times, then applies
 * the reply. The constructor copies the player's current point and stamina into private objects
 * and keeps a second stamina copy as beforeStamina for comparison after the call. Parse maps the
 * reply status to Result, merges returned item counts into the player's item dictionary, and
 * replaces the player's point and stamina with the parsed copies. Replies reporting NotFound or
 * End still parse any other fields that are present.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Api.My.StaminaRecover {
    public class Exec : ApiBase {
		public enum Result {
			Success			=	0,
			Error			=	1,
			NotFound		= 400,
			End				= 401,
		};

		public Item recoverItem { get; private set; }
		public Result result { get; private set; }
		public dmGamePoint point { get; private set; }
		public dmStamina stamina { get; private set; }
		public dmStamina beforeStamina { get; private set; }
		public List<dmItemSet> items { get; private set; }

		public Exec( Item recover, long number )
		{
			recoverItem		= recover;
			// Stays Error until Parse reads a known status.
			result			= Result.Error;
			point			= new dmGamePoint();
			stamina			= new dmStamina();
			beforeStamina	= new dmStamina();
			items			= new List<dmItemSet>();

			// Copies are taken here so a reply that omits point or stamina still leaves these
			// properties holding the values from before the request.
			point.CopyFrom( dmPlayer.Instance.point );
			stamina.CopyFrom( dmPlayer.Instance.stamina );
			beforeStamina.CopyFrom( dmPlayer.Instance.stamina );

			SetPostData( new PostData( recover.no, number ) );
		}
        public override string endPoint { get { return "/my/stamina/recover"; } }
        public override Method method { get { return Method.Post; } }
		public override bool fatalApi { get { return false; } }
        public override bool Parse( JSONObject json )
		{
			if( !json.IsObject ) {
				return false;
			}

			int status = 0;
			if( !json.HasField( "status" ) ) {
				return false;
			}
			if( !json.GetField( ref status, "status" ) ) {
				return false;
			}
			// Only 0, 400 and 401 are accepted; any other status sets Error and fails the parse.
			switch( status ) {
				case 401:	result = Result.End; break;
				case 400:	result = Result.NotFound; break;
				case 0:		result = Result.Success; break;
				default:
					result = Result.Error;
					return false;
			}

			if( json.HasField( "items" ) ) {
				List<dmItemSet>	items = new List<dmItemSet>();
				if( !JsonTool.ParseList( json["items"], ref items ) ) {
					return false;
				}
				// Item counts are written to the player before point and stamina are parsed, so a
				// later failure leaves the new counts in place.
				this.items = items;
				foreach( dmItemSet item in items ) {
					dmItemSet set = null;
					// An owned item only gets its count overwritten; an unknown one is added using
					// the parsed object itself.
					if( dmPlayer.Instance.items.TryGetValue( item.no, out set ) ) {
						set.number = item.number;
					} else {
						dmPlayer.Instance.items.Add( item.no, item );
					}
				}
			}
			if( json.HasField( "point" ) ) {
				if( !point.Parse( json["point"] ) ) {
					return false;
				}
				dmPlayer.Instance.point = point;
			}
			if( json.HasField( "stamina" ) ) {
				if( !stamina.Parse( json["stamina"] ) ) {
					return false;
				}
				dmPlayer.Instance.stamina = stamina;
			}

			return true;
		}

		public override void Write(JsonTool.Writer writer)
		{
		}

		/// <summary>
		/// Request body of the form {"no":recoverItem.no,"number":number}.
		/// </summary>
		private class PostData : JsonTool.IJsonConvetable {
			public int no;
			public long number;

			public PostData( int no, long number )
			{
				this.no = no;
				this.number = number;
			}

			public bool Parse( JSONObject json )
			{
				if( !json.IsObject )	{ return false; }

				if( !json.HasField( "no" ) )	{ return false; }
				if( !json.HasField( "number" ) ) { return false; }

				if( !json.GetField( ref no,		"no" ) ) { return false; }
				if( !json.GetField( ref number, "number" ) ) { return false; }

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
