/*
 * Keeps a static map of special events keyed by specialModel, which Find reads and which returns
 * null until Load has filled it. The Load coroutine fetches the JSON through dmLoadSpecJson into a
 * Table. Table accepts a bare array or an object wrapping "specialeventset". Load swaps in a new
 * map only when data arrived and parsing succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スペシャルイベントのマスター（/specialeventset.json）。specialModel で引く。
/// </summary>
public class dmSpecialEventDataSet
{
	// アルバム用：マスターに SPsummer2018 が無い時に作るイベント
	const string SPsummer2018Model = "SPsummer2018";
	const string SPsummer2018Name = "サマーイベント2018";

	/// <summary>
	/// Load replaces this whole dictionary rather than editing it.
	/// </summary>
	private static Dictionary<string, dmSpecialEventData> items_ = new Dictionary<string, dmSpecialEventData>();

	// specialModel から探す（無ければ null）
	public static dmSpecialEventData Find(string specialModel)
	{
		if (specialModel == null) return null;
		dmSpecialEventData value;
		return items_.TryGetValue(specialModel, out value) ? value : null;
	}

	// アルバム用の SPsummer2018（マスターにあればそれを使う）
	public static dmSpecialEventData CreateSPsummer2018()
	{
		var spec = Find(SPsummer2018Model);
		if (spec != null) return spec;
		// A new instance is made on each call and is not stored, so Find still returns null for
		// this model.
		return new dmSpecialEventData(SPsummer2018Model, SPsummer2018Name);
	}

	// マスターのロード
	public static IEnumerator Load()
	{
		Debug.Log("LoadSpecialEvent at " + Time.realtimeSinceStartup);
		var table = new Table();
		var loader = new dmLoadSpecJson<Table>("/specialeventset.json", table);
		yield return loader.Load();

		// 取得・解析に失敗したときは前のデータのまま
		if (loader.data.Length == 0 || !table.parsed)
		{
			yield break;
		}

		var dic = new Dictionary<string, dmSpecialEventData>();
		foreach (var one in table.list)
		{
			// 後にあるものを優先
			dic[one.specialModel] = one;
		}
		// Swapped in only after the map is complete, so Find never sees a half-built map.
		items_ = dic;
	}

	class Table : JsonTool.IJsonConvetable
	{
		public List<dmSpecialEventData> list = new List<dmSpecialEventData>();
		public bool parsed;

		public bool Parse(JSONObject json)
		{
			// Either form is accepted; any other object goes to ParseList as is.
			if (json.IsObject && json.HasField("specialeventset")) json = json["specialeventset"];
			if (!JsonTool.ParseList(json, ref list)) return false;
			list.RemoveAll(x => x == null);
			// Set only after the list parsed, so Load can tell a failed parse from a successful
			// empty one.
			parsed = true;
			return true;
		}

		public void Write(JsonTool.Writer writer)
		{
			writer.Write(list);
		}
	}
}
