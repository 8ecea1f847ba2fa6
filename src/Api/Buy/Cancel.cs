/*
 * Posts a store id to the purchase-cancel endpoint. Any reply is accepted, since Parse returns
 * true without reading it, and Write is not supported.
 */
using System;
using UnityEngine;

namespace Api.Buy {
	public class Cancel : ApiBase {
		class PostData : JsonTool.IJsonConvetable {
			public string storeId;
			public PostData(string storeId) {
				this.storeId = storeId;
			}
			public bool Parse(JSONObject json) {
				if (!json.IsObject) {
					return false;
				}
				if (!json.GetField(ref storeId, "storeId")) {
					return false;
				}

				return true;
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("storeId", storeId);
				writer.EndObject();
			}
		}

		/// <summary>
		/// The store id is serialized into the post body right away, under the key "storeId".
		/// </summary>
		public Cancel( string storeId ) {
			SetPostData(new PostData(storeId));
		}

		public override string endPoint {
            get { return "/buy/googleplay/cancel"; }
		}
		public override Method method {
			get { return Method.Post; }
		}
		
		public override bool Parse( JSONObject json ) {
			return true;
		}

		public override void Write( JsonTool.Writer writer ) {
			throw new NotSupportedException();
		}
	}
}
