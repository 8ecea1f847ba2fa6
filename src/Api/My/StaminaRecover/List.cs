/*
 * Fetches the available stamina recovery items with a GET and keeps them sorted by their no value.
 * Each failure path logs the endpoint together with the reply text through JsonTool.Log.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Api.My.StaminaRecover {
    public class List : ApiBase {
		/// <summary>
		/// Orders items by ascending no; e.g. nos 3, 1, 2 become 1, 2, 3.
		/// </summary>
		static Comparison<Item> comp = (i1,i2)=>{ return i1.no - i2.no; };

		public List<Item> recoverItems = new List<Item>();

        public List() : base() {}
        public override string endPoint { get { return "/my/stamina/recover"; } }
        public override Method method { get { return Method.Get; } }
        public override void Write(JsonTool.Writer writer) { }
        public override bool Parse( JSONObject json )
		{
			if( !json.IsObject ) {
				return JsonTool.Log( endPoint + ":" + json.ToString(), false );
			}
			if( !json.HasField( "recoverItems" ) ) {
				return JsonTool.Log( endPoint + ":" + json.ToString(), false );
			}
			if( !JsonTool.ParseList( json["recoverItems"], ref recoverItems ) ) {
				return JsonTool.Log( endPoint + ":" + json.ToString(), false );
			}
			recoverItems.Sort( comp );
			return true;
		}
    }
}
