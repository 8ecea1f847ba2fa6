/*
 * A friend or helper entry for quest preparation that adds a friend kind, number and point value
 * to the base friend data. It is built from explicit values, from a quest's sub-character data, or
 * from JSON. Each path marks the character with its friend kind. Write produces the kind, player,
 * daemon and point fields.
 */
using UnityEngine;
using System;


namespace Ready
{
	public class dmReadyFriendData : dmFriendData, JsonTool.IJsonConvetable
	{
		private dmFriendKind kind_;

		private int friend_no_;

		private int friend_point_;

		public dmFriendKind kind { get { return kind_; } }

		public int friend_no { get { return friend_no_; } }

		public int friend_point { get { return friend_point_; } }

		public dmReadyFriendData()
		{ }

		public dmReadyFriendData(dmFriendKind kind, string friend_id, int friend_no, string friend_name, int level, DateTime lastlogin, dmCharacter chara, int friend_point)
			: base(friend_id, friend_name, level, lastlogin, chara)
		{
			kind_ = kind;
			friend_no_ = friend_no;
			friend_point_ = friend_point;
			chara.SetFriendCharacter(kind);
		}

		/// <summary>
		/// A sub-character uses its number as text for the friend id and the current time as its
		/// last login. Its level is passed for both level arguments of dmCharacter.Create.
		/// </summary>
		public dmReadyFriendData(dmQuestData.dmSubCharacterData subchara)
			: base(
				  subchara.no.ToString(),
				  subchara.name,
				  subchara.level,
				  System.DateTime.Now,
				  dmCharacter.Create(subchara.no, subchara.elementNo, 0, subchara.level, subchara.level, subchara.hpCoef, subchara.atkCoef, subchara.maten))
		{
			kind_ = dmFriendKind.Sub;
			friend_no_ = subchara.no;
			chara.SetName(subchara.name);
			chara.SetupSkillLevel(subchara.activeSkillLevel, subchara.passiveSkillLevel);
			chara.SetFriendCharacter(kind);
			friend_point_ = subchara.friendPoint;
		}

		public override bool Parse(JSONObject json)
		{
			if (!base.Parse(json)) return false;

			if (!json.HasField("kind")) return JsonTool.Log("not found: kind");
			if (!JsonTool.TryParse(json["kind"], ref kind_)) return JsonTool.Log("broken: kind");

			// A missing point field means 0; a malformed one is only logged, and parsing still
			// succeeds.
			if (json.HasField("point"))
			{
				if (!json.GetField(ref friend_point_, "point")) JsonTool.Log("broken: point");
			}
			else
			{
				friend_point_ = 0;
			}

			chara.SetFriendCharacter(kind);

			return true;
		}

		public override void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();

			writer.Write("kind", kind);
			writer.Write("player");
			WritePlayer(writer);
			writer.Write("daemon", chara);
			writer.Write("point", friend_point);

			writer.EndObject();
		}

		/// <summary>
		/// キャラのフレンド種別からフレンド問い合わせ用のIDを取得する
		/// </summary>
		/// <returns></returns>
		public string GetApiFriendId()
		{
			// Sub entries answer with friend_no, Friend and Guest entries with friend_id, and None
			// or any other kind with "0".
			switch (kind)
			{
				case dmFriendKind.None: return "0";
				case dmFriendKind.Sub: return friend_no.ToString();
				case dmFriendKind.Friend:
				case dmFriendKind.Guest: return friend_id;
				default: return "0";
			}
		}
	}

}
