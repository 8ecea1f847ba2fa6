/*
 * Fetches the item-exchange list for one special event and prepares it for display. The
 * constructor queues the special id as the GET payload. Parse fills the list from "itemlist",
 * applies counts from the optional "counter" object by id, stamps each entry with its server
 * position, then moves entries with isLimit set behind the rest.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api.Special
{
	public class ItemList : ApiBase
	{
		private List<dmItemlizeData> itemlizeList_ = new List<dmItemlizeData>();

		public ItemList (string specialId)
		{
			// 送信データ設定
			this.SetPostData(new PostData(specialId));
		}

		public override string endPoint { get { return "/special/itemlist"; } }
		public override Method method { get { return Method.Get; } }

		public List<dmItemlizeData> itemlizeList 
		{
			get { return this.itemlizeList_; }
		}

		public override bool Parse (JSONObject json)
		{
			if (!json.IsObject) {
				return false;
			}

			if (!JsonTool.ParseList(json["itemlist"], ref this.itemlizeList_)) {
				return false;
			}
			{
				// Counters are matched by id against the list parsed just above. A missing or null
				// "counter" is skipped, every value must be a number, and an id with no matching
				// entry is only logged, not a failure.
				JSONObject num =json["counter"];
				if (num != null && !num.IsNull) {
					if (!num.IsObject) {
						return false;
					}

					for (int i = 0; i < num.list.Count; i++) {
						if (!num.list [i].IsNumber) {
							return JsonTool.Log ("counter[" + i + ":" + num.keys[i] + "] value must be number:" + num.list [i]);
						}

						dmItemlizeData ival = Find (num.keys[i]);
						if (ival != null) {
							ival.SetCounter((int)num.list[i].i);
						} else {
							JsonTool.Log ("counter[" + i + ":" + num.keys[i] + "] value not found:" + num.list [i]);
						}
					}
				}
			}

			// インデックス書き込み
			for(int i=0; i<this.itemlizeList_.Count; i++)
			{
				// The index must be stamped before sorting, because the comparer uses it to keep
				// server order within each group.
				this.itemlizeList_[i].SetIndex(i);
			}
			// 売り切れは最後に
			this.itemlizeList_.Sort((a,b)=>{
				// Example: entries A(limit), B, C(limit), D get indices 0 to 3 and end up ordered
				// B, D, A, C.
				if(a.isLimit && b.isLimit || !a.isLimit && !b.isLimit) {
					return a.index - b.index;
				}
				else {
					return a.isLimit ? 1 : -1;
				}
			});

			return true;
		}

		/// <summary>
		/// Linear search returning the first entry whose id matches, or null when none does.
		/// </summary>
		private dmItemlizeData Find(string id) {
			foreach (var itemlize in itemlizeList_) {
				if (itemlize.id == id) {
					return itemlize;
				}
			}
			return null;
		}

		public override void Write (JsonTool.Writer writer)
		{
		}


		private class PostData : JsonTool.IJsonConvetable
		{
			public string specialId;

			public PostData(string specialId)
			{
				this.specialId = specialId;
			}

			public bool Parse( JSONObject json )
			{
				if (!json.IsObject) {
					return false;
				}

				if (!json.GetField (ref specialId, "specialId", null)) {
					return false;
				}

				return true;
			}

			public void Write( JsonTool.Writer writer )
			{
				writer.BeginObject();
				writer.Write("specialId", this.specialId);
				writer.EndObject();
			}
		}
	}
}
