/*
 * Sends the numbers of the given characters to the corelize endpoint by POST, then applies the
 * reply to the shared dmPlayer instance. Parse removes each returned character number from the
 * player's characters and keeps the removed objects in materials. It also writes each returned
 * item count onto the player's items. Both lists are filled only by Parse, so they stay empty
 * until a reply has been parsed.
 */
using System.Collections.Generic;

namespace Api.Alchemy {
	public class Corelize : ApiBase {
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

		/// <summary>
		/// The character numbers are serialized into the post body here, so later changes to the
		/// passed sequence are not sent.
		/// </summary>
		public Corelize( IEnumerable<dmCharacter> characters ) {
			SetPostData(new PostData(characters));
		}

		public override string endPoint {
			get { return "/alchemy/corelize"; }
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

		public override bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}
			var characters = new List<long>();
			if (!JsonTool.ParseList(json["characters"], ref characters)) {
				return false;
			}
			if (!JsonTool.ParseList(json["items"], ref items_)) {
				return false;
			}

			dmPlayer player = dmPlayer.Instance;
			foreach (long cn in characters) {
				dmCharacter chr = null;
				if (player.characters.TryGetValue(cn, out chr)) {
					player.characters.Remove(cn);
					materials_.Add(chr);
				}
			}

			// An existing entry takes the reply's count as it is, even zero. An unknown item is
			// added only when its count is above zero.
			foreach (dmItemSet itemset in items) {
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
