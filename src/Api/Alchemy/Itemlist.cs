/*
 * Fetches the itemlize list by GET and attaches per-entry counters from the optional "counter"
 * object by matching its keys against entry ids. It then reorders the list so entries whose
 * isLimit is false come first. Within each group, the reply's order is kept through the index set
 * before sorting.
 */
using System;
using System.Collections.Generic;

namespace Api.Alchemy {
	public class Itemlist : ApiBase {
		private List<dmItemlizeData> itemlizeList_ = new List<dmItemlizeData>();

		public Itemlist() {
		}

		public override string endPoint {
			get { return "/alchemy/itemlist"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

		public IEnumerable<dmItemlizeData> itemlizeList {
			get { return itemlizeList_; }
		}

		public override bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}
			if (!JsonTool.ParseList(json["itemlist"], ref itemlizeList_)) {
				return false;
			}
			JSONObject counter = json["counter"];
			if (counter != null && !counter.IsNull) {
				if (!counter.IsObject) {
					return false;
				}

				// A counter value that is not a number ends the parse through JsonTool.Log, passed
				// false. An unknown key is only logged and skipped.
				for (int i = 0; i < counter.list.Count; ++i) {
					JSONObject count = counter.list[i];
					if (!count.IsNumber) {
						return JsonTool.Log ("counter[" + i + ":" + counter.keys [i] + "] value must be number:" + count.ToString (), false);
					}

					// この処理の場合、登録した@keyにミスがあってもスルー;
					var find = Find(counter.keys[i]);
					if (find != null) {
						find.SetCounter((int)count.i);
					} else {
						JsonTool.Log ("counter[" + i + ":" + counter.keys [i] + "] value not found:" + count.ToString (), false);
					}
				}
			}

			for (int i = 0; i < itemlizeList_.Count; ++i) {
				itemlizeList_ [i].SetIndex (i);
			}

			// List.Sort is not stable, so the recorded index decides the order within a group. For
			// example, reply order L0, N1, L2 becomes N1, L0, L2.
			itemlizeList_.Sort( ( a, b ) => {
				// 物凄く無理やりっぽい処理;
				// Limit/NonLimitを前後関係等に入れ込む;
				if( a.isLimit && b.isLimit ||
					!a.isLimit && !b.isLimit    ) {
					return a.index - b.index;
				}
				return a.isLimit ? 1 : -1;
			});
			return true;
		}

		private dmItemlizeData Find(string id) {
			foreach (var data in itemlizeList_) {
				if (data.id == id) {
					return data;
				}
			}
			return null;
		}

		public override void Write(JsonTool.Writer writer) {
			throw new System.NotSupportedException();
		}
	}
}
