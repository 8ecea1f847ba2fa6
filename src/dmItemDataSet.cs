/*
 * Holds the item master data in two dictionaries that point at the same dmItemData objects, one
 * keyed by item number and one by item ID, and exposes a lazily created shared instance. Parse
 * fills or updates both indexes from a JSON array, Write emits them back sorted by number, and
 * Load runs a coroutine loader bound to this set. Clear empties both indexes together so lookups
 * by number and by ID stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using UnityEngine;


public class dmItemDataSet : JsonTool.IJsonConvetable
{
	/// <summary>
	/// Primary index by item number; every parsed item is stored here, and it drives Keys, Write,
	/// Dump, ClearObject and capability listing.
	/// </summary>
	private Dictionary<int, dmItemData> items = new Dictionary<int, dmItemData>();
	/// <summary>
	/// Secondary index by ID; items whose id is null are present only in the number index.
	/// </summary>
	private Dictionary<string, dmItemData> itemidset = new Dictionary<string, dmItemData>();

	public dmItemDataSet()
	{

	}

	/**
	\brief	インスタンス
	*/
	static dmItemDataSet instance_ = null;

	/**
	\brief	インスタンスの取得
	*/
	public static dmItemDataSet Get()
	{
		// The instance is created on the first call, unless MakeDummy has already installed its
		// dummy set.
		if (instance_ == null) {
			instance_ = new dmItemDataSet();
		}
		return instance_;
	}

	
	public const int MASO = 380;
	public const int JEWEL = 10;
	public const int SUMMON_CARD = 50;
	public const int FRIEND_POINT = 60;
	/// <summary>
	/// The read-only wrapper stops callers from replacing elements of the shared array.
	/// </summary>
	public static readonly ReadOnlyCollection<int> MANA_STONE = Array.AsReadOnly(new[] { 0, 640, 630, 620, 610, 600, 600 });
	
	/**	
	\brief	指定したアイテム番号のものが含まれているか
	\param[in]	itemno	アイテム番号
	*/
	public bool Contains(int itemno)
	{
		return items.ContainsKey(itemno);
	}

	/**	
	\brief	指定したアイテム番号のアイテムを探す
	\param[in]	itemno	アイテム番号
	\retval	null !=	発見したアイテム
	\retval	null ==	見つからなかった
	*/
	public dmItemData Find(int itemno)
	{
        dmItemData ret = null;
        if (items.TryGetValue(itemno, out ret))
        {
			return ret;
		}
		return null;
	}

    public IEnumerable<int> Keys
    {
        get { return items.Keys; }
    }

	/**	
	\brief	指定したアイテムIDのアイテムを探す
	\param[in]	itemid	アイテムID
	\retval	null !=	発見したアイテム
	\retval	null ==	見つからなかった
	*/
	public dmItemData Find(string itemid)
	{
        dmItemData ret;
        // Dictionary lookup with a null itemid throws ArgumentNullException rather than returning
        // null.
        if (itemidset.TryGetValue(itemid, out ret))
        {
			return ret;
		}
		return null;
	}

	public IEnumerable<dmItemData> ListupCapability(dmCapabilityData.Type capability)
    {
        // The query is lazy, so it reflects the set's contents at enumeration time, not at call
        // time.
        return items.Where(i => i.Value.HasCapabitiry(capability)).Select(i => i.Value);
    }

	/**
	\brief	指定したアイテム番号が含まれているか
	\param[in]	itemno	アイテム番号
	\retval	true	含まれていた
	\retval	false	含まれていない
	*/
	public bool ContainsKey(int itemno)
	{
		return items.ContainsKey(itemno);
	}
	/**
	\brief	指定したアイテムIDが含まれているか
	\param[in]	itemid	アイテムID
	\retval	true	含まれていた
	\retval	false	含まれていない
	*/
	public bool ContainsKey(string itemid)
	{
		return itemidset.ContainsKey(itemid);
	}
	
	public void ClearObject()
	{
		foreach (var kv in items)
		{
			kv.Value.ClearObject();
		}
	}
	
	/**	
	\brief	JSONオブジェクトから設定する
	\param[in]	json	JSONオブジェクト
	\retval	true	正しく設定できた
	\retval	false	エラーが起こり正しく設定できなかった
	*/
	public bool Parse(JSONObject json)
	{
		// Accepts either a wrapper object with an itemset field or the bare array itself.
		if (json.HasField("itemset"))
		{
			json = json["itemset"];
		}

		if (!json.IsArray)
		{
			return JsonTool.Log("not array", false);
		}

		foreach (var li in json.list)
		{
			var item = new dmItemData();
			if (!item.Parse(li))
			{
				// Entries handled before the failing one stay in both indexes, so a false result
				// can leave the set partly updated.
				return false;
			}
			if (items.ContainsKey(item.no))
			{
				// For a known number, the stored object is re-parsed in place and kept, so
				// existing references to it see the new values.
				items[item.no].Parse(li);
				item = items[item.no];
			}
			else
			{
				items.Add(item.no, item);
			}
			
			if (item.id != null)
			{
				if (itemidset.ContainsKey(item.id))
				{
					// Removing before adding lets a later entry with the same ID replace the
					// earlier one instead of throwing.
					itemidset.Remove(item.id);
				}
				itemidset.Add(item.id, item);
			}
		}

		return true;

	}
	
	/**	
	\brief	アイテム番号順にJSON配列として書き出す
	\param[in]	writer	書き込み先
	*/
	public void Write(JsonTool.Writer writer)
	{
		List<int> keys = new List<int>(items.Keys);
		// Sorting gives a stable ascending-number order, e.g. keys 3, 1, 2 are written as 1, 2, 3.
		keys.Sort();

		writer.BeginArray();
		foreach (var key in keys)
		{
			writer.Write(items[key]);
		}
		writer.EndArray();
	}

	/**	
	\brief	ダンプ
	\return	生成文字列
	*/
	public string Dump()
	{
		var sb = new StringBuilder();
		Dump(sb, string.Empty);
		return sb.ToString();
	}
	/**	
	\brief	ダンプ
	\param[out]	sb	書き込み先文字列
	\param[in]	tab	加算で使用する空白
	*/
	public void Dump(StringBuilder sb, string tab = "")
	{
		foreach (var kv in items)
		{
			kv.Value.Dump(sb, string.Empty);
		}
	}

	public IEnumerator Load()
	{
		Debug.Log("LoadItemSet at " + Time.realtimeSinceStartup);
		var loader = new dmLoadSpecJson<dmItemDataSet>("/itemset.json", this);
		// Yielding the loader's coroutine makes a caller's yield on Load wait until that loader
		// finishes.
		yield return loader.Load();
	}

	/**	
	\brief	全アイテムの削除
	*/	
	public void Clear()
	{
		items.Clear();
		itemidset.Clear();
	}

	// テスト用ダミーデータの生成
	public static dmItemDataSet MakeDummy()
	{
		var item1 = new dmItemData();
		item1.no = 1;
		item1.id = "I0001_Gouri";
		item1.name = "薬草";
		item1.canDisplay = true;
		item1.canUse = true;
		item1.canStack = true;
		item1.explain = "どんな傷もたちどころに癒す草をすりつぶして乾燥させたもの。白い粉状。常習性がある";

		var item2 = new dmItemData();
		item2.no = 2;
		item2.id = "I0001_Gouri2";
		item2.name = "やる気";
		item2.canDisplay = true;
		item2.canUse = false;
		item2.canStack = false;
		item2.explain = "どこかに置き忘れてしまった純真な気持ち。持っていると力に満ち溢れ、攻撃力が小アップする";
		var item3 = new dmItemData();
		item3.no = 3;
		item3.id = "I0001_Gouri3";
		item3.name = "やる気";
		item3.canDisplay = true;
		item3.canUse = false;
		item3.canStack = false;
		item3.explain = "どこかに置き忘れてしまった純真な気持ち。持っていると力に満ち溢れ、攻撃力が小アップする";

		var res = new dmItemDataSet();
		res.items.Add(item1.no, item1);
		res.items.Add(item2.no, item2);
		res.items.Add(item3.no, item3);
		res.itemidset.Add(item1.id, item1);
		res.itemidset.Add(item2.id, item2);
		res.itemidset.Add(item3.id, item3);
		
		// The dummy becomes the shared instance only if Get has not created one yet.
		if (instance_ == null)
		{
			instance_ = res;
		}

		return res;
	}
}
