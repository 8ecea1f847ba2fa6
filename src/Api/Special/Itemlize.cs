/*
 * Sends one item-exchange request for a special event and mirrors the server's answer into the
 * shared dmPlayer data. The constructor posts the special id, the exchange entry's id and a count.
 * Parse reads the result code, then reconciles held items, the spent material, characters, a
 * master skill and a power-up bonus in that order. Items whose count rose are collected in items,
 * and touching a point item makes afterApi chain a point refresh.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections.Generic;

namespace Api.Special
{
	public class Itemlize : ApiBase
	{
		public enum Result{
			Success		= 0,
			TimeOver 	= 301
		}

		private string specialId_;
		private dmItemlizeData data_;
		private int number_;
		public string specialId { get { return this.specialId_; } }
		public dmItemlizeData data { get { return this.data_; } }
		public int number { get { return this.number_; } }

		private Result result_;
		public Result result { get { return this.result_; } }

		private List<dmItemSet> items_ = new List<dmItemSet>();
		private List<dmCharacter> characters_ = null;
		private dmMasterSkillData masterskill_ = null;
		private dmPowerupBonusData powerupbonus_ = null;
		private bool change_point_;

		public List<dmItemSet> items 
		{
			get { return this.items_; }
		}

		public List<dmCharacter> characters 
		{
			get { return this.characters_; }
		}

		public dmMasterSkillData masterskill 
		{
			get { return this.masterskill_; }
		}
		public dmPowerupBonusData powerupbonus 
		{
			get { return this.powerupbonus_; }
		}

		public Itemlize(string specialId, dmItemlizeData data, int number )
		{
			specialId_ = specialId;
			data_ = data;
			number_ = number;
			// 送信データ設定
			this.SetPostData(new PostData(specialId, data.id, number));
		}

		public override string endPoint { get { return "/special/itemlize"; } }
		public override Method method { get { return Method.Post; } }

		public override bool Parse( JSONObject json )
		{
			if (!json.IsObject) {
				return false;
			}
			int result = 0;
			if (!json.GetField (ref result, "result", null)) {
				return false;
			}
			// The result code is stored but does not stop parsing; the player data below is
			// updated whatever its value.
			result_ = (Result)result;

			// アイテムを減らす
			bool usedMaterial = false;
			dmPlayer player = dmPlayer.Instance;
			{
				List<dmItemSet> items = new List<dmItemSet> ();
				if (!JsonTool.ParseList<dmItemSet> (json ["items"], ref items)) {
					return false;
				}
				// Each entry carries the server's new count. A held item whose count went up is
				// recorded as gained, a count of zero or less removes it, and an unheld item is
				// added only when its count is positive.
				foreach (var item in items) {
					dmItemSet already = null;
					if (player.items.TryGetValue (item.no, out already)) {
						if (already.number < item.number) {
							// 増えたアイテムとしてリストに入れる
							items_.Add (item);
						}
						if (item.number > 0) {
							already.number = item.number;
						} else {
							player.items.Remove (item.no);
						}
					} else if (item.number > 0) {
						// プレイヤーデータ更新
						player.items.Add (item.no, item);
						// 増えたアイテムとしてリストに入れる
						items_.Add(item);
					}

					// 確認状態変化
					if(data_.material == item.no){
						usedMaterial = true;
					}

					// ポイントアイテムかどうか
					if(isPointItem(item.no)){
						change_point_ = true;
					}
				}
			}
			// When the server's item list did not mention the material, its cost is deducted
			// locally: with materialNumber 3 and number 2, a stock of 10 drops to 4, and a stock
			// of 6 reaches 0 and is removed.
			if (!usedMaterial) {
				dmItemSet already = null;
				if (player.items.TryGetValue (data_.material, out already)) {
					already.number -= data_.materialNumber * number_;
					if (already.number <= 0) {
						player.items.Remove (data_.material);
					}
				}

				// ポイントアイテムかどうか
				if(isPointItem(data_.material)){
					change_point_ = true;
				}
			}

			if (json.HasField("characters")) {
				characters_ = new List<dmCharacter> ();
				if (!JsonTool.ParseList<dmCharacter> (json ["characters"], ref characters_)) {
					return false;
				}
				// An empty list is stored as null, the same as a missing field, so callers only
				// need a null check.
				if (characters_.Count == 0) {
					characters_ = null;
				} else {
					foreach (var character in characters_) {
						// A characterNo the player already holds replaces the old entry.
						player.characters [character.characterNo] = character;
					}
				}
			} else {
				characters_ = null;
			}
			if (json.HasField ("masterskill")) {
				masterskill_ = new dmMasterSkillData();
				if (!masterskill_.Parse (json ["masterskill"])) {
					return false;
				}

				// An already held master skill keeps its object and takes the new values through
				// ParseOption; otherwise the parsed one is added.
				if (player.masterskills.ContainsKey (masterskill_.no)) {
					player.masterskills [masterskill_.no].ParseOption (json ["masterskill"]);
				} else {
					player.masterskills.Add (masterskill_.no, masterskill_);
				}
			} else {
				masterskill_ = null;
			}

            // パワーアップボーナス
            if (json.HasField ("powerupbonus")) {
                int pb = 0;
                if (!json.GetField(ref pb, "powerupbonus", null)) {
                    return false;
                }

                // The bonus number is looked up in the master data. An unknown number fails the
                // parse after the item and character changes above have already reached the
                // player.
                powerupbonus_ = dmPowerupBonusDataSet.Get().Find(pb);
                if (powerupbonus_ == null) {
                    return false;
                }

                // Added only if no bonus with that number is present, so repeats leave a single
                // entry.
                if (player.powerupbonus.FindIndex((d) => { return d.no == pb; }) < 0) {
                    player.powerupbonus.Add(powerupbonus_);
                }
            }

			return true;
		}

		public override void Write (JsonTool.Writer writer)
		{
		}

		/// <summary>
		/// Chains a point refresh request when Parse saw a point item change; otherwise defers to
		/// the base class.
		/// </summary>
		public override ApiInterface afterApi {
			get {
				if (!change_point_) {
					return base.afterApi;
                }
                return new Api.My.Point();
			}
		}

		// ポイントアイテムかどうか
		private bool isPointItem(int no) {
			if (no == dmItemDataSet.MASO || no == dmItemDataSet.JEWEL || no == dmItemDataSet.FRIEND_POINT) {
				return true;
			}
			return false;
		}

		private class PostData : JsonTool.IJsonConvetable
		{
			public string specialId;
			public string itemlizeID;
			public int number;

			public PostData(string specialId, string itemlizeID, int number)
			{
				this.specialId = specialId;
				this.itemlizeID = itemlizeID;
				this.number = number;
			}

			public bool Parse( JSONObject json )
			{
				if (!json.IsObject) {
					return false;
				}

				if (!json.GetField (ref itemlizeID, "itemlizeID", null)) {
					return false;
				}
				if (!json.GetField (ref number, "number", null)) {
					return false;
				}

				return true;
			}

			public void Write( JsonTool.Writer writer )
			{
				writer.BeginObject();
				writer.Write("specialId", this.specialId);
				writer.Write("itemlizeID", this.itemlizeID);
				writer.Write("number", this.number);
				writer.EndObject();
			}
		}
	}
}
