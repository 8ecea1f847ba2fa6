/*
 * Reads the character skill level-up spec as JSON and stores one record per element number under
 * separate active and passive paths, so that single records can be read back on demand.
 * dmCharaSkillLevelupDataSet.Load fetches the spec, unwraps an optional root object, parses the
 * "activeskill" and "passiveskill" arrays into dmCharaSkillLevelupData records and writes each
 * record under its own path. ActiveSkill and PassiveSkill rebuild one record from that path, so
 * they find data only after Load has written it. Each record keeps, for each skill level, the list
 * of item sets that level requires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// スキルレベルアップの性格
/// </summary>
public class dmCharaSkillLevelupData : JsonTool.IJsonConvetable {
	private int elementNo_;
	/// <summary>
	/// The outer index is the level minus one. Each inner list holds the item sets for that level,
	/// in the order of the JSON "require" array. The list stays null until Parse runs.
	/// </summary>
	private List<List<dmItemSet>> requiredItemList; // スキルを1上げるために必要なアイテムリスト

	/// <summary>
	/// 属性
	/// </summary>
	public int elementNo { get { return elementNo_; } }

	/// <summary>
	/// レベルに対して必要なアイテムを取得
	/// </summary>
	public System.Collections.Generic.List<dmItemSet> level(int level) {
		if (requiredItemList == null) {
			return null;
		}
		// Levels are 1-based. With three entries, level 1 returns index 0 and level 3 returns
		// index 2, while 0, negative levels and 4 return null.
		if (level < 1 || level > requiredItemList.Count) {
			return null;
		}
		return requiredItemList[level-1];
	}

	/// <summary>
	/// ハッシュコード
	/// </summary>
	public override int GetHashCode() {
		// The hash uses only the element number, so records for the same element hash alike
		// whatever their item lists hold.
		return elementNo;
	}

	public override string ToString() {
		return "dmCharaSkillLevelupData:" + elementNo.ToString();
	}

	/// <summary>
	/// ダンプする
	/// </summary>
	public void Dump(StringBuilder sb, string tab="") {
		sb.Append(tab);
		sb.Append(ToString());
		sb.Append("\n");
		if (requiredItemList != null) {
			// Writes one line per level as no:number pairs, e.g. "  2:101:3,102:1" for a level-2
			// entry holding item no 101 with number 3 and item no 102 with number 1.
			for(int i=0; i<requiredItemList.Count; i++) {
				sb.Append(tab);
				sb.Append("  ");
				sb.Append(i+1);
				sb.Append(':');
				bool bFirst = true;
				foreach(var item in requiredItemList[i]) {
					if (bFirst) {
						bFirst = false;
					} else {
						sb.Append(',');
					}
					sb.Append(item.no);
					sb.Append(":");
					sb.Append(item.number);
				}
				sb.Append("\n");
			}
		}
	}

	/// <summary>
	/// ダンプする
	/// </summary>
	public string Dump() {
		var sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}

	/// <summary>
	/// JSON Parser
	/// </summary>
	/// <param name="json"></param>
	public bool Parse(JSONObject json) {
		if (!json.IsObject) {
			return JsonTool.Log("must be object");
		}

		// elementNo
		if (!json.HasField("elementNo")) {
			return JsonTool.Log("not found: elementNo");
		}

		// require
		if (!json.HasField("require")) {
			return JsonTool.Log("not found: require");
		}
		// Both fields are checked for presence before either is read, so a missing field fails
		// without touching the stored values.
		if (!json.GetField(ref elementNo_, "elementNo")) {
			return false;
		}
		// The list is reused and cleared, so parsing again replaces the earlier levels. If a later
		// check fails, the element number is already updated and the list holds only the levels
		// parsed so far.
		if (requiredItemList == null) {
			requiredItemList = new List<List<dmItemSet>>();
		} else {
			requiredItemList.Clear();
		}

		JSONObject obj = json["require"];
		if (!obj.IsArray) {
			return JsonTool.Log("must be array: require");
		}
		// Each inner array becomes one level, so its position in the array fixes the level number.
		foreach(JSONObject item in obj.list) {
			if (!item.IsArray) {
				return JsonTool.Log("must be array: require item");
			}
			List<dmItemSet> lv = new List<dmItemSet>();
			if (!JsonTool.ParseList<dmItemSet>(item, ref lv)) {
				return JsonTool.Log("require item parse failed");
			}
			requiredItemList.Add(lv);
		}

		return true;
	}

	/// <summary>
	/// コンバート
	/// </summary>
	public void Write(JsonTool.Writer writer) {
		writer.BeginObject();

		writer.Write("elementNo", elementNo);
		// Written as nested arrays, the same shape Parse reads back under "require".
		writer.Write("require", requiredItemList);

		writer.EndObject();
	}
}


/// <summary>
/// スキルレベルアップ属性
/// </summary>
public class dmCharaSkillLevelupDataSet {
	/// <summary>
	/// Storage paths get the element number appended; for example, element 3 is stored under
	/// "/charaactivelevelupset/3".
	/// </summary>
	private const string ActiveSkillPath  = "/charaactivelevelupset/";
	private const string PassiveSkillPath = "/charapassivelevelupset/";

	public dmCharaSkillLevelupDataSet() {}

	/// <summary>
	/// マスタのロード
	/// </summary>
	public static IEnumerator Load() {
		Debug.Log("LoadCharaSkillLevelup at " + Time.realtimeSinceStartup);
		dmLoadSpecNoSaveCache loader = new dmLoadSpecNoSaveCache("/charaskilllevelupset.json");
		yield return loader.Load();

		// Nothing is parsed or written when loading fails or when the loader reports that it used
		// its cache.
		if (!loader.success || loader.usecache) {
			yield break;
		}

		// テキストをJSONに分解
		var json = new JSONObject(loader.data, -2, false, false);

		// ルートはケアしておく
		if (json.IsObject && json.HasField("charaskilllevelupset")) {
			json = json["charaskilllevelupset"];
		}
		// A missing section is only logged, and parsing still goes on with that field lookup.
		if (!json.HasField("activeskill")) {
			dmDebug.Log("どうしようかねぇ");
		}
		if (!json.HasField("passiveskill")) {
			dmDebug.Log("どうしようかなぁ");
		}

		List<dmCharaSkillLevelupData> levelupdata = new List<dmCharaSkillLevelupData>();

		// アクティブスキル
		if (JsonTool.ParseList(json["activeskill"], ref levelupdata)) {
			foreach(var item in levelupdata) {
				// 保存
				JsonTool.WriteToFile(ActiveSkillPath + item.elementNo.ToString(), item);
			}
		}

		// パッシブスキル
		if (JsonTool.ParseList(json["passiveskill"], ref levelupdata)) {
			foreach(var item in levelupdata) {
				// 保存
				JsonTool.WriteToFile(PassiveSkillPath + item.elementNo.ToString(), item);
			}
		}
	}

	/// <summary>
	/// アクティブスキル属性を取得
	/// </summary>
	public static dmCharaSkillLevelupData ActiveSkill(int elementNo) {
		return LoadSkill(ActiveSkillPath + elementNo.ToString());
	}

	/// <summary>
	/// パッシブスキル属性を取得
	/// </summary>
	public static dmCharaSkillLevelupData PassiveSkill(int elementNo) {
		return LoadSkill(PassiveSkillPath + elementNo.ToString());
	}

	/// <summary>
	/// 属性をロードする
	/// </summary>
	private static dmCharaSkillLevelupData LoadSkill(string path) {
		dmCharaSkillLevelupData skill = new dmCharaSkillLevelupData();

		// Returns null when the stored record cannot be read, such as for an element number that
		// Load never wrote.
		if (!JsonTool.LoadFromFile(path, skill)) {
			return null;
		}

		return skill;
	}
}
