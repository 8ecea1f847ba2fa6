/*
 * Loads tables of integers grouped by rarity from cached JSON. A factory method picks an index
 * offset, LoadFromCache fetches the text through dmParams, and LoadFromJson unwraps an optional
 * object named after the file name, then turns each rarityN array into a MasoTable stored in
 * masoset. LimitBreakTable instead returns one ungrouped table with offset -1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class dmMasoTableData
{
	public class MasoTable
	{
		List<int> items = null;
		int offset = -1;
		
		public MasoTable(int offset)
		{
			this.offset = offset;
		}

		public int this[int index]
		{
			get
			{
				// Offset -1 makes indexing 1-based: table[1] reads items[0], while MatenTable uses
				// 0 for zero-based reads. An out-of-range index, or a table built from an empty
				// array (items still null), throws.
				return items[index + offset];
			}
		}
		
		public void Add(int value)
		{
			if (items == null) items = new List<int>();
			items.Add(value);
		}
	}
	int offset = -1;
	Dictionary<int, MasoTable> masoset = new Dictionary<int, MasoTable>();

	private dmMasoTableData( int offset = -1 )
	{
		this.offset = offset;
	}

	public static dmMasoTableData CharaSkillTable()
	{
		dmMasoTableData data = new dmMasoTableData(-1);
		if (!data.LoadFromCache("levelup-skill"))
		{
			return null;
		}
		return data;
	}

	public static MasoTable LimitBreakTable()
	{
		string json;
		if (!dmParams.LoadFromCache("limitbreak", out json))
		{
			return null;
		}
		JSONObject jo = new JSONObject(json);
		if (jo.IsObject && jo.HasField("limitbreak"))
		{
			jo = jo["limitbreak"];
		}
		return LoadTableFromJson(jo, -1);
	}

	public static dmMasoTableData MatenTable()
	{
		dmMasoTableData data = new dmMasoTableData(0);
		if (!data.LoadFromCache("maten"))
		{
			return null;
		}
		return data;
	}

	public MasoTable this[ int rarity ]
	{
		get
		{
			return this.rarity(rarity);
		}
	}

	public MasoTable rarity(int rarity)
	{
		if (!masoset.ContainsKey(rarity)) return null;
		return masoset[rarity];
	}
 
	private bool LoadFromResource(string path)
	{
		TextAsset data = Resources.Load<TextAsset>(path);
		return LoadFromJson(path, new JSONObject(data.text));
	}

	private bool LoadFromCache(string path)
	{
		string json;
		if (!dmParams.LoadFromCache(path, out json))
		{
			return false;
		}
		return LoadFromJson(path, new JSONObject(json));
	}

	private bool LoadFromJson(string path, JSONObject json)
	{
		// For "maten" the wrapper key is "maten"; a path "dir/x.json" would look for "x".
		string name = Path.GetFileNameWithoutExtension(path);
		if (json.IsObject && json.HasField(name))
		{
			json = json[name];
		}
		if (!json.IsObject)
		{
			return false;
		}

		// Only rarity1 to rarity6 are read; absent keys are skipped, but one present key that is
		// not an all-number array fails the load, and the factories then return null.
		for (int r = 1; r <= 6; r++)
		{
			string key = "rarity" + r.ToString();
			if (!json.HasField(key))
			{
				continue;
			}
			MasoTable table = LoadTableFromJson(json[key], offset);
			if (table == null)
			{
				return false;
			}
			masoset[r] = table;
		}
		return true;
	}

	private static MasoTable LoadTableFromJson(JSONObject json, int offset)
	{
		if (!json.IsArray)
		{
			return null;
		}
		MasoTable table = new MasoTable(offset);
		for (int i = 0; i < json.list.Count; i++)
		{
			if (!json.list[i].IsNumber)
			{
				return null;
			}
			table.Add((int)json.list[i].i);
		}
		return table;
	}
}
