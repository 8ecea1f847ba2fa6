/*
 * Posts an itemlize request for a number of units of one itemlize entry. It applies the reply to
 * the shared dmPlayer: item counts, new characters, a master skill and a power-up bonus. Parse
 * records which returned items went up and subtracts the material locally when the reply does not
 * list it. It also notes when a point item may have changed. That flag makes afterApi chain a
 * My.Point request, so afterApi reflects the reply only after Parse has run.
 */
using System;
using System.Collections.Generic;

namespace Api.Alchemy {
	public class Itemlize : ApiBase {
		/// <summary>
		/// Parse casts the reply's "result" integer into this type without checking it against the
		/// named values.
		/// </summary>
		public enum Result {
			Success  = 0,
			TimeOver = 301,
		}

		private Result result_;
		/// <summary>
		/// Holds the items whose count rose or that are new to the player; only Parse fills it.
		/// </summary>
		private List<dmItemSet> items_ = new List<dmItemSet>();
		private List<dmCharacter> characters_;
		private dmMasterSkillData masterskill_;
		private dmPowerupBonusData powerupbonus_;
		/// <summary>
		/// Kept from the constructor so Parse can find the material id and the per-unit material
		/// count.
		/// </summary>
		private dmItemlizeData data_;
		private int number_;
		// ポイント変更有無;
		private bool change_point_;

		class PostData : JsonTool.IJsonConvetable {
			public string itemlizeID;
			public int number;
			public PostData(string itemlizeID, int number) {
				this.itemlizeID = itemlizeID;
				this.number = number;
			}
			public bool Parse(JSONObject json) {
				if (!json.IsObject) {
					return false;
				}
				if (!json.GetField(ref itemlizeID, "itemlizeID")) {
					return false;
				}
				if (!json.GetField(ref number, "number")) {
					return false;
				}
				return true;
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("itemlizeID", itemlizeID);
				writer.Write<int>("number", number);
				writer.EndObject();
			}
		}

		public Itemlize( dmItemlizeData data, int number ) {
			data_ = data;
			number_ = number;
			SetPostData(new PostData(data.id, number));
		}

		public override string endPoint {
			get { return "/alchemy/itemlize"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		public Result result {
			get { return result_; }
		}

		public List<dmItemSet> items {
			get { return items_; }
		}

		public List<dmCharacter> characters {
			get { return characters_; }
		}

		public dmMasterSkillData masterskill {
			get { return masterskill_; }
		}
		
		public dmPowerupBonusData powerupbonus {
			get { return powerupbonus_; }
		}

		public override bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}
			int result = 0;
			if (!json.GetField(ref result, "result")) {
				return false;
			}
			result_ = (Result)result;

			bool itemExists = false;

			dmPlayer player = dmPlayer.Instance;

			var items = new List<dmItemSet>();
			if (!JsonTool.ParseList(json["items"], ref items)) {
				return false;
			}
			foreach (dmItemSet itemset in items) {
				dmItemSet target = null;
				if (player.items.TryGetValue(itemset.no, out target)) {
					// This comparison runs before the count is overwritten, so only increases are
					// reported in items. A zero count removes the player's entry.
					if (target.number < itemset.number) {
						items_.Add(itemset);
					}
					if (itemset.number > 0) {
						target.number = itemset.number;
					} else {
						player.items.Remove(itemset.no);
					}
				} else if (itemset.number > 0) {
					player.items.Add(itemset.no, itemset);
					items_.Add(itemset);
				}

				if (data_.material == itemset.no) {
					itemExists = true;
				}

				// ポイントが変更された可能性がある場合、チェックを行う;
				if( isPointItem( itemset.no )) {
					change_point_ = true;
				}
			}

			// レスポンスの結果、アイテム配布テーブルに素材アイテムが在庫してない場合はここで減らす;
			if (!itemExists) {
				dmItemSet materialItem = null;

				if (player.items.TryGetValue(data_.material, out materialItem)) {
					materialItem.number -= data_.materialNumber * number_;
					if (materialItem.number <= 0) {
						player.items.Remove(data_.material);
					}
				}
				// ポイントが変更された可能性がある場合、チェックを行う;
				if( isPointItem( data_.material )) {
					change_point_ = true;
				}
			}

			if (json.HasField("characters")) {
				characters_ = new List<dmCharacter>();
				if (!JsonTool.ParseList(json["characters"], ref characters_)) {
					return false;
				}

				// An empty list is reported as null, the same as a missing field. A returned
				// characterNo that is already held replaces the old entry.
				if (characters_.Count == 0) {
					characters_ = null;
				} else {
					foreach (var chr in characters_) {
						player.characters[chr.characterNo] = chr;
					}
				}
			} else {
				characters_ = null;
			}

			// A known skill number is updated in place from the reply's options, so masterskill
			// may be a different object from the one the player holds.
			if (json.HasField("masterskill")) {
				masterskill_ = new dmMasterSkillData();
				if (!masterskill_.Parse(json["masterskill"])) {
					return false;
				}
				if (player.masterskills.ContainsKey(masterskill_.no)) {
					player.masterskills[masterskill_.no].ParseOption(
						json["masterskill"]
					);
				} else {
					player.masterskills.Add(masterskill_.no, masterskill_);
				}
			} else {
				masterskill_ = null;
			}

			// パワーアップブーストを精製で手に入れた;
			if (json.HasField("powerupbonus")) {
				int pb = 0;
				if (!json.GetField(ref pb, "powerupbonus")) {
					return false;
				}

				// The bonus number is resolved against the master data set. An unknown number
				// fails the parse after the item and character changes have already been applied
				// to the player.
				powerupbonus_ = dmPowerupBonusDataSet.Get().Find( pb );
				
				if (powerupbonus_ == null) {
					return false;
				}

				// プレイヤーの所有リストに追加;
				if (player.powerupbonus.FindIndex( d => d.no == pb) < 0 ) {
					player.powerupbonus.Add(powerupbonus_);
				}
			}

			return true;
		}

		public override void Write(JsonTool.Writer writer) {
			throw new System.NotSupportedException();
		}

		/*
		追加API対応
		 */
		public override ApiInterface afterApi {
			get {
				// 追加API不要;
				if( change_point_ == false ) {
					return base.afterApi;
				}
				
				// ポイントコール;
				return new Api.My.Point();
			}
		}

		/*
		対象アイテムIDがポイントアイテムか？
		 */
		private bool isPointItem( int no ) {
			// Only these three ids count as point items.
			if( no == dmItemDataSet.MASO ||
				no == dmItemDataSet.JEWEL ||
			    no == dmItemDataSet.FRIEND_POINT 	) {
				return true;
			}

			return false;
		}
	}
}
