/*
 * Holds every master skill, keyed by no, in one shared instance created on first use. Parse
 * rebuilds the contents from a JSON array, Write emits them sorted by no, and Load runs
 * dmLoadSpecJson on masterskillset.json with this instance. Lookup by no uses the dictionary and
 * lookup by id scans it.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//=============================================================================
// マスタースキルのデータセット
//=============================================================================
public class dmMasterSkillDataSet : JsonTool.IJsonConvetable
{
	private static dmMasterSkillDataSet instance_ = null;
	public	static dmMasterSkillDataSet Get()
	{
		// Created on the first call; Clear empties the items but the same instance stays in use.
		if (instance_ == null) instance_= new dmMasterSkillDataSet();
		return instance_;
	}
	public	Dictionary<int, dmMasterSkillData>	items = new Dictionary<int, dmMasterSkillData>();

	public dmMasterSkillData Find(int masterSkillNo)
	{
		dmMasterSkillData data;
		if (items.TryGetValue(masterSkillNo, out data))
		{
			return data;
		}
		else
		{
			return null;
		}
	}

	public dmMasterSkillData Find(string id)
	{
		if (id == null)
		{
			return null;
		}

		// A linear scan in dictionary order; ids are not checked for uniqueness, so with
		// duplicates which match is returned is not fixed.
		foreach (KeyValuePair<int, dmMasterSkillData> pair in items)
		{
			if (pair.Value.id == id)
			{
				return pair.Value;
			}
		}
		return null;
	}

	public bool ContainsKey(int masterSkillNo)
	{
		return items.ContainsKey(masterSkillNo);
	}

	//-------------------------------------------------------------------------
	// Debug
	//-------------------------------------------------------------------------
	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		Dump(sb, string.Empty);
		return sb.ToString();
	}

	public void Dump(StringBuilder sb, string tab = "")
	{
		foreach (dmMasterSkillData data in items.Values)
		{
			data.Dump(sb, string.Empty);
		}
	}

	//-------------------------------------------------------------------------
	// Json変換
	//-------------------------------------------------------------------------
	public bool Parse( JSONObject json )
	{
		if (json.IsArray == false) return false;
		
		// Because items is cleared first, a failing element leaves only the skills parsed before
		// it, and a repeated no makes Dictionary.Add throw.
		items.Clear();

		foreach (JSONObject jsonit in json.list)
		{
			dmMasterSkillData data = new dmMasterSkillData();
			if (!data.Parse(jsonit)) return false;
			items.Add(data.no, data);
		}
		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		List<int> keys = new List<int>(items.Keys);
		// Sorting by no gives the same output order for the same contents.
		keys.Sort();

		writer.BeginArray();
		foreach (int key in keys)
		{
			writer.Write(items[key]);
		}
		writer.EndArray();
	}

	public IEnumerator Load()
	{
		Debug.Log("LoadMasterSkillSet at " + Time.realtimeSinceStartup);
		dmLoadSpecJson<dmMasterSkillDataSet> loader = new dmLoadSpecJson<dmMasterSkillDataSet>("/masterskillset.json", this);
		yield return loader.Load();
	}

	public void Clear()
	{
		items.Clear();
	}
}
