/*
 * Fetches the summons currently offered, the player's expansion state and per-genre paid run
 * counts. Parse clears all previous state first, so a failed parse leaves empty or partly filled
 * data. Summon numbers from the response are resolved against the special specs sent alongside,
 * then against the global summon data, and UpdateSummons numbers them and marks one as top.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api.Summon
{
	public class List : ApiBase
	{
		// 実行回数
		private Dictionary<string, int> numberOfRun_ = new Dictionary<string, int>();

		// スペシャル用サモンリストデータ
		private List<dmSummonData> specs_ = new List<dmSummonData>();
		// 現在提供されているサモンリストデータ
		private List<dmSummonData> summons_ = new List<dmSummonData>();
		public IEnumerable<dmSummonData> summons { get { return this.summons_; } }
		// トレインゲート開放状態
		private dmPlayerExpandData expand_ = new dmPlayerExpandData();
		public dmPlayerExpandData expand { get { return this.expand_; } }

		// スペシャルらしきものを探す
		private dmSummonData FindSpec(int no) {
			// Specs from this response win over the global summon data set for the same number.
			foreach (var spec in specs_) {
				if (spec.no == no) {
					return spec;
				}
			}
			return dmSummonDataSet.Instance.Find (no);
		}
		  
		public List() {
            
		}

		public override string endPoint { get { return "/summon/list"; } }
		public override Method method { get { return Method.Get; } }

		// サモン有料回数を取得
		public int GetNumberOfRun (string genrecode)
		{
			int ds;
			if (numberOfRun_.TryGetValue (genrecode, out ds)) {
				return ds;
			} 
			return 0;
		}
		// サモン有料回数をコピー取得
		public void CopyNumberOfRun (out Dictionary<string,int> numberOfRun)
		{
			// Hands out the live dictionary rather than a copy, so the next Parse, which clears
			// it, also changes what the caller holds.
			numberOfRun = numberOfRun_;
		}

		public override bool Parse (JSONObject json)
		{
			summons_.Clear ();
			expand_.Reset ();
			numberOfRun_.Clear ();
			specs_.Clear ();

			if (!json.IsObject) {
				return false;
			}
			// All three fields must be present, even if summons holds null.
			if (!json.HasField ("summons")) {
				return false;
			}
			if (!json.HasField ("expand")) {
				return false;
			}
			if (!json.HasField ("numberOfRun")) {
				return false;
			}

			// スペシャルサモンリストあれば取り込む
			if (json.HasField ("specs") && !JsonTool.ParseList<dmSummonData> (json ["specs"], ref specs_)) {
				return JsonTool.Log ("specs:" + json.ToString ());
			}

			// 出てきたナンバーだけをリストにし、順番は変える
			dmSummonData spec = null;
			JSONObject summons = json ["summons"];
			if (summons.IsArray) {
				foreach (var num in summons.list) {
					if (!num.IsNumber) {
						return false;
					}
					// まだチュートリアルが残っている時に出た場合は無視
					if ((int)num.i == 1 && dmPlayer.Instance.tutorial != dmPlayer.Tutorial.TutorialSummon) {
						continue;
					}
					spec = FindSpec ((int)num.i);
					if (spec != null) {
						summons_.Add (spec);
					} else {
						// サモンリストにないサモンが出ているので警告
						Debug.Log ("summon spec not found:" + num.i);
					}
				}
				UpdateSummons ();
			} else if (!summons.IsNull) {
				Debug.Log ("summons broken:" + json.ToString ());
				return false;
			}

			// 開放情報
			if (!expand.Parse (json ["expand"])) {
				Debug.Log ("summons expand broken:" + json.ToString ());
				return false;
			}
			var number = json ["numberOfRun"];
			if (!number.IsObject) {
				Debug.Log ("summons numberOfRun must be object:" + json.ToString ());
				return false;
			}
			for (int i = 0; i < number.Count; i++) {
				try {
					if (!number.list [i].IsNumber) {
						Debug.LogFormat("summons numberOfRun[{0}] must be number:{1}", i, json.ToString ());
						return false;
					}
					// Dictionary.Add throws ArgumentException on a duplicate key, which the catch
					// turns into a failed parse.
					numberOfRun_.Add (number.keys [i], (int)number.list [i].i);
				} catch (System.ArgumentException) {
					Debug.LogFormat("summons numberOfRun[{0}] exception:{1}", i, json.ToString ());
					return false;
				}
			}

			return true;
		}

		public override void Write (JsonTool.Writer writer)
		{
		}

		// サモンリストは上記で取り出したまま並んでいるので、indexとtopを設定
		private void UpdateSummons() {
			int index = 0;
			dmSummonData topSpec = null;
			foreach (var summon in summons_) {
				// Strict comparison keeps the first of equal priorities: priorities 2, 5, 5 make
				// index 1 the top entry.
				if (topSpec == null || topSpec.priority < summon.priority) {
					topSpec = summon;
				}
				summon.index = index;
				summon.top = false;
				index++;
			}
			if (topSpec != null) {
				// 大きいものがボタンひとつ専有
				topSpec.top = true;
			}
		}
	}
}
