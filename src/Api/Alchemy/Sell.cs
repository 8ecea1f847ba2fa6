/*
 * Posts the numbers of the characters to sell and applies the reply to the shared dmPlayer. The
 * point totals are replaced, sold characters are removed and kept in materials, and item counts
 * are written over the player's items. The constructor first takes a snapshot of the player's
 * points. That way beforePoint holds the values from before the sale, and callers can compare them
 * with the new ones.
 */
using System;
using System.Collections.Generic;

namespace Api.Alchemy {
	public class Sell : ApiBase {
		private dmGamePoint beforePoint_ = new dmGamePoint();
		private List<dmCharacter> materials_ = new List<dmCharacter>();
		private List<dmItemSet> items_ = new List<dmItemSet>();

		class PostData : JsonTool.IJsonConvetable {
			private List<long> characters = new List<long>();
			public PostData( IEnumerable<dmCharacter> characters ) {
				foreach( var c in characters ) {
					this.characters.Add(c.characterNo);
				}
			}
			public bool Parse(JSONObject json) {
				if (!json.IsObject) {
					return false;
				}
				if (!JsonTool.ParseList(json["characters"], ref characters)) {
					return false;
				}
				return true;
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<List<long>>("characters", characters);
				writer.EndObject();
			}
		}

		public Sell( IEnumerable<dmCharacter> characters ) {
			SetPostData(new PostData(characters));
			// This must run when the request is built. After Parse, dmPlayer.Instance.point is a
			// new object holding the reply's values.
			beforePoint.CopyFrom(dmPlayer.Instance.point);
		}

		public override string endPoint {
			get { return "/alchemy/sell"; }
		}
		public override Method method {
			get { return Method.Post; }
		}
		public IEnumerable<dmCharacter> materials {
			get { return materials_; }
		}
		public IEnumerable<dmItemSet> items {
			get { return items_; }
		}

		public dmGamePoint beforePoint {
			get { return beforePoint_; }
		}

		public override bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}

			var point = new dmGamePoint();
			var characters = new List<long>();
			if (!JsonTool.ParseList(json["characters"], ref characters)) {
				return false;
			}
			if (!JsonTool.ParseList(json["items"], ref items_)) {
				return false;
			}
			// All three fields are parsed before the player is changed, so a failure here leaves
			// dmPlayer as it was.
			if (!point.Parse(json["point"])) {
				return false;
			}

			dmPlayer player = dmPlayer.Instance;
			player.point = point;

			// A character number the player does not hold is skipped and does not appear in
			// materials.
			foreach( long cn in characters ) {
				dmCharacter chr = null;
				if (player.characters.TryGetValue(cn, out chr)) {
					player.characters.Remove(cn);
					materials_.Add(chr);
				}
			}

			foreach( dmItemSet itemset in items ) {
				dmItemSet target = null;
				if (player.items.TryGetValue(itemset.no, out target)) {
					target.number = itemset.number;
				} else if (itemset.number > 0) {
					player.items.Add(itemset.no, itemset);
				}
			}
			return true;
		}

		public override void Write(JsonTool.Writer writer) {
			throw new System.NotSupportedException();
		}
	}
}
