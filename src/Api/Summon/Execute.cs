/*
 * Runs a summon and applies its outcome to dmPlayer. The constructor posts the summon number and
 * charge. Parse reads the drawn characters, the resulting point balance, optional items and the
 * set of first-time characters, then calls CommitPlayer only when the result code is Success.
 * Parse returns true for any well-formed response, so callers read result to tell Success from
 * OutOfService or Fatal.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Api.Summon
{
	public class Execute : ApiBase
	{
		public const int Success = 0;
		public const int OutOfService = 303; // 提供時間外
		public const int Fatal = 9;

		private List<dmCharacter> characters_ = new List<dmCharacter>();
		private dmGamePoint point_ = new dmGamePoint();
		private List<dmItemSet> items_ = null;
		private HashSet<long> firstCharacters_ = null;
		private int? tutorial_ = null;
		private int result_ = 0;

		public Execute (int no, int charge)
		{
			SetPostData (new PostData (no, charge));
		}
        
		public override string endPoint { get { return "/summon/execute"; } }
		public override Method method { get { return Method.Post; } }

		public IEnumerable<dmCharacter> characters { get { return this.characters_; } }
		public dmCharacter chara(int i) { return this.characters_[i]; }
		public int charaCount { get { return this.characters_.Count; } }
        public dmGamePoint point { get { return this.point_; } }
		public IEnumerable<dmItemSet> items { get { return this.items_; } }
		public IEnumerable<long> firstCharacters { get { return this.firstCharacters_; } }
		public int? tutorial { get { return this.tutorial_; } }
		public int result { get { return this.result_; } }

		// 今回引いたキャラが、初めて引いたキャラかどうか調べる
		// この処理が呼ばれるタイミングは、CommitPlayerを呼んで、プレイヤーデータを実行結果に更新した後
		public bool isFirstCharacter (dmCharacter chara)
		{
			// Null before any Parse, and then every character counts as not new.
			if (firstCharacters_ == null) {
				return false;
			}
			return firstCharacters_.Contains(chara.characterNo);
		}
		public bool isFirstCharacter (long characterNo)
		{
			if (firstCharacters_ == null) {
				return false;
			}
			return firstCharacters_.Contains(characterNo);
		}

		public override bool Parse (JSONObject json)
		{
			if (!json.IsObject) {
				return false;
			}

			// The characters field is required; if it cannot be parsed, the whole response fails.
			if (!JsonTool.ParseList (json["characters"], ref this.characters_)) {
				return false;
			}

			if (json.HasField ("point") && !json ["point"].IsNull) {
				if (!point_.Parse (json ["point"])) {
					return false;
				}
			} else {
				// Without a point field the player's current balance is copied, so CommitPlayer
				// leaves the balance unchanged.
				point_ = new dmGamePoint (dmPlayer.Instance.point);
			}

			// アイテムはなくて通る
			items_ = new List<dmItemSet>();
			if (json.HasField("items") && !JsonTool.ParseList(json["items"], ref this.items_)) {
				return false;
			}
            
			// 初めて引いたキャラがあればそれ
			firstCharacters_ = new HashSet<long>();
			if (json.HasField ("firstCharacters")) {
				JSONObject temp = json ["firstCharacters"];
				if (!temp.IsArray) {
					return false;
				}
				// Every element must be a number; one bad element fails the whole parse.
				foreach (var t in temp.list) {
					if (!t.IsNumber) {
						return false;
					}
					firstCharacters_.Add(t.i);
				}
			}

			// チュートリアルは守る
			this.tutorial_ = null;

			// A missing result is treated as Fatal, which skips CommitPlayer while Parse still
			// succeeds.
			if (!json.GetField (ref result_, "result", null)) {
				result_ = Execute.Fatal;
			}

			if (result == Execute.Success) {            
				// プレイヤーデータ更新
				this.CommitPlayer();
			}

			return true;
		}
        
		/// <summary>
		/// Requires a prior Parse, since items_ starts as null. Characters the player already holds
		/// keep their existing entry, while item counts are overwritten with the server's totals
		/// and unknown items are added.
		/// </summary>
		public void CommitPlayer ()
		{
			dmPlayer player = dmPlayer.Instance;

			// 手持ちキャラに加える
			foreach (var character in characters_) {
				if (player.characters.ContainsKey (character.characterNo)) {
					continue;
				}
				player.characters.Add (character.characterNo, character);
			}

            // コイン更新
            player.point = point_;

			// 更新
			if (tutorial.HasValue) {
				player.tutorial = (dmPlayer.Tutorial)this.tutorial;
			}

			// アイテムリスト更新
			var curItemList = player.items;
			foreach( var item in items_ )
			{
				// 手持ちアイテムリスト更新
				if( curItemList.ContainsKey( item.no ) )
				{
					curItemList[ item.no ].number = item.number;
				}
				else
				{
					curItemList.Add( item.no , item );
				}
			}
		}

		public override void Write (JsonTool.Writer writer)
		{
		}
		private class PostData : JsonTool.IJsonConvetable
		{
			public int no;
			public int charge;

			public PostData(int no, int charge)
			{
				this.no = no;
				this.charge = charge;
			}

			public bool Parse( JSONObject json )
			{
				if (!json.IsObject) {
					return false;
				}
				if (!json.GetField (ref no, "no", null)) {
					return false;
				}
				if (!json.GetField (ref charge, "charge", null)) {
					return false;
				}
				return true;
			}

			public void Write( JsonTool.Writer writer )
			{
				writer.BeginObject();
				writer.Write("no", this.no);
				writer.Write("charge", this.charge);
				writer.EndObject();
			}
		}
	}
}
