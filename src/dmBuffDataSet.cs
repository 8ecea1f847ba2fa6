/*
 * Holds buff definitions keyed by buff number in a lazily created shared instance returned by Get.
 * Load hands this instance to a spec loader for "/buffset.json". Parse accepts an optional
 * "buffset" root, treats JSON null as an empty set and fills the table from an array of dmBuffData
 * entries. Write emits the entries back sorted by number.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class dmBuffDataSet : JsonTool.IJsonConvetable {
	static private dmBuffDataSet instance_ = null;

	Dictionary<int, dmBuffData> items = new Dictionary<int, dmBuffData>();

	public dmBuffDataSet() { }

	/**
	  singleton
	 */
	static public dmBuffDataSet Get() {
		if (instance_ == null) {
			instance_ = new dmBuffDataSet();
		}
		return instance_;
	}

	/// <summary>
	/// データを検索する
	/// </summary>
	/// <param name="buffno">検索対象</param>
	/// <returns>null : データが存在しない</returns>
	public dmBuffData Find(int buffno) {
		dmBuffData data = null;
		if (items.TryGetValue(buffno, out data)) {
			return data;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Scans linearly by id and returns the first match in dictionary enumeration order, or null if
	/// none matches.
	/// </summary>
	public dmBuffData Find(string buffid) {
		foreach (KeyValuePair<int, dmBuffData> item in items) {
			if (item.Value.id == buffid) {
				return item.Value;
			}
		}
		return null;
	}
	/// <summary>
	/// バフを持っているか判定する
	/// </summary>
	public bool ContainsKey(int buffno) {
		return items.ContainsKey(buffno);
	}

	public string Dump() {
		var sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}

	/// <summary>
	/// Entries are dumped without the tab prefix.
	/// </summary>
	public void Dump(StringBuilder sb, string tab="") {
		foreach(var itemdata in items.Values) {
			itemdata.Dump(sb);
		}
	}


	/// <summary>
	/// JSON Parser
	/// </summary>
	/// <param name="json"></param>
	public bool Parse(JSONObject json) {
		// ルート要素チェック
		if(json.IsObject && json.HasField("buffset")) {
			json = json["buffset"];
		}

		// Null clears the table and counts as success.
		if (json.IsNull) {
			// 空を許容する
			items.Clear();
			return true;

		} else if (!json.IsArray) {
			return JsonTool.Log("NOT ARRAY, BUT:" + json.type.ToString());
		}

		// The table is cleared before the loop, so a failing entry leaves only the entries parsed
		// before it. A repeated buff number makes Dictionary.Add throw.
		items.Clear();

		var list = json.list;
		foreach(var item in list) {
			dmBuffData buffdata = new dmBuffData();
			if (!buffdata.Parse(item)) {
				return false;
			}
			items.Add(buffdata.no, buffdata);
		}
		return true;
	}

	/// <summary>
	/// コンバート
	/// </summary>
	public void Write(JsonTool.Writer writer) {
		// Keys are sorted so the output order is stable by buff number.
		List<int> keys = new List<int>(items.Keys);
		keys.Sort();

		writer.BeginArray();
		foreach(var key in keys) {
			writer.Write(items[key]);
		}
		writer.EndArray();
	}

	public System.Collections.IEnumerator Load()
	{
		Debug.Log("LoadBuff at " + Time.realtimeSinceStartup);

		dmLoadSpecJson<dmBuffDataSet> loader = new dmLoadSpecJson<dmBuffDataSet>("/buffset.json", this);
		yield return loader.Load();
	}

	/// <summary>
	/// Unlike Parse, a duplicate number is rejected by returning false, and the existing entry is
	/// kept.
	/// </summary>
	public bool Add(dmBuffData buffdata) {
		if (items.ContainsKey(buffdata.no)) {
			return false;
		}

		items.Add(buffdata.no, buffdata);
		return true;
	}

	/// <summary>
	/// アイテム情報をクリアする
	/// </summary>
	public void Clear() {
		items.Clear();
	}
}
