/*
 * Trains a target character by consuming other characters, then updates dmPlayer. The constructor
 * snapshots the player's point and a clone of the target before the request, so callers can
 * compare before and after. Parse swaps the target for the returned version and removes the
 * consumed characters. The result code also selects a voice type and a script situation.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api.Training
{
	public class Character : ApiBase
	{
		public enum Result{
			NormalSuccess 	= 0,	// 通常成功
			GreatSuccess	= 1,	// 大成功
			Success			= NormalSuccess,
		}

		public Character (dmCharacter target, IEnumerable<long> characters)
		{
			beforePoint_.CopyFrom (dmPlayer.Instance.point);
			beforeChara_ = target.Clone ();
			this.SetPostData (new PostData (target.characterNo, characters));
		}

		public override string endPoint { get { return "/training/character"; } }
		public override Method method { get { return Method.Post; } }

		public Result result { get { return (Result)this.result_; } }
		/// <summary>
		/// Only NormalSuccess maps to PowerUp; any other result code, not just GreatSuccess, gives
		/// GreatPowerUp.
		/// </summary>
		public dmVoiceData.Type voicetype { get { return result_ == (int)Result.NormalSuccess ? dmVoiceData.Type.PowerUp : dmVoiceData.Type.GreatPowerUp; } }
		public string situation { get{ return GetSituation ();}}
		/// <summary>
		/// Each read recomputes situation, which may pick a new random index, so two reads can
		/// return different scripts.
		/// </summary>
		public dmVoiceScriptData voicescript { 
			get {
				return dmVoiceScriptDataSet.Get().Find (beforeChara.baseElementId, this.situation);
			}
		}

		private int result_;
		private dmCharacter afterChara_;
		public dmCharacter afterChara { get { return this.afterChara_; } }
		private dmCharacter beforeChara_;
		public dmCharacter beforeChara { get { return this.beforeChara_; } }
		private dmGamePoint beforePoint_ = new dmGamePoint();
		public dmGamePoint beforePoint { get { return this.beforePoint_; } }

		private string GetSituation() {
			int count = dmVoiceData.GetMaxVoiceCount (this.voicetype, beforeChara.elem.type, beforeChara.maten);
			if (count > 1) {
				// Script situations are the type name plus a 1-based index, e.g. count 3 gives suffix 1, 2 or 3.
				int r = UnityEngine.Random.Range (1, count + 1);
				return this.voicetype.ToString() + r.ToString();
			}
			// With one or no voice variants the suffix is always 1.
			return this.voicetype.ToString() + "1";
		}

		public override bool Parse (JSONObject json)
		{
			if (!json.IsObject) {
				return false;
			}

			if (!json.GetField (ref result_, "result", null)) {
				return false;
			}

			// Everything is parsed before the player is touched, so a malformed response leaves
			// the player data unchanged.
			dmGamePoint point = new dmGamePoint ();
			if (!point.Parse (json ["point"])) {
				return false;
			}
			afterChara_ = new dmCharacter ();
			if (!afterChara_.Parse (json ["target"])) {
				return false;
			}
			List<long> characters = new List<long>();
			if (!JsonTool.ParseList(json["characters"], ref characters)) {
				return false;
			}

			dmPlayer player = dmPlayer.Instance;
			player.point = point;
			// Removing the old entry first lets the Add succeed when the trained character keeps
			// its number, since Dictionary.Add throws on an existing key.
			player.characters.Remove (beforeChara.characterNo);
			player.characters.Add (afterChara_.characterNo, afterChara_);
			foreach (var no in characters) {
				player.characters.Remove (no);
			}

			return true;
		}

		public override void Write (JsonTool.Writer writer)
		{
		}

		private class PostData : JsonTool.IJsonConvetable
		{
			public long target;
			public IEnumerable<long> characters; // eachにはIList<long>がいい

			public PostData(long target, IEnumerable<long> characters)
			{
				this.target = target;
				this.characters = characters;
			}

			public bool Parse( JSONObject json )
			{
				var characterList = new List<long>();
				if (!json.IsObject) {
					return false;
				}
				if (!json.GetField<long> (ref target, "target", null)) {
					return false;
				}
				if (!JsonTool.ParseList (json ["characters"], ref characterList)) {
					return false;
				}

				characters = characterList;
				return true;
			}

			public void Write( JsonTool.Writer writer )
			{
				writer.BeginObject();
				writer.Write("target", this.target);
				writer.Write("characters", this.characters);
				writer.EndObject();
			}
		}
	}
}
