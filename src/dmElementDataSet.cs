/*
 * Holds element specs keyed by element number in a shared instance, loading each one from its own
 * encrypted file the first time it is looked up. A separate index, stored with MessagePack in an
 * encrypted file, maps element numbers to ids, circle creature numbers to elements, and elements
 * to their realtime-evolve base and maten base. Lookups by id, by circle and by existence consult
 * this index as well as the cached items. Load2 is a coroutine that loads maten specs, downloads
 * the element set, updates the index, saves each element and then the index, and records the spec
 * cache time only when no error is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MessagePack;

public class dmElementDataSet : JsonTool.IJsonConvetable
{
	/// <summary>
	/// Created lazily by Get. The constructor is public, so separate instances with their own cache
	/// can also exist.
	/// </summary>
	static dmElementDataSet instance;

	const string SpecName = "elemset";
	const string SpecPath = "/" + SpecName + ".json";

	/// <summary>
	/// Cache of specs already loaded from file or parsed, keyed by element number.
	/// </summary>
	Dictionary<int, dmElementData> items = new Dictionary<int, dmElementData>();

	public dmElementDataSet()
    {
    }

	public static dmElementDataSet Get()
	{
		if(instance == null)
		{
			instance = new dmElementDataSet();
		}
		return instance;
	}
	
	// 所持時のdmElementDataを返す
	public dmElementData Find(int elementno)
	{
		dmElementData data = null;
		
		// Cached entries return at once. Otherwise the spec is read from file and cached only on
		// success, so a number with no readable file is tried again from disk on every call.
		if(items.TryGetValue(elementno, out data))
			return data;

		data = LoadElemData(elementno);
		if(data != null)
		{
			items.Add(elementno, data);
			return data;
		}
		else
			return null;
	
	}
	
	// 所持時のdmElementDataを返す
	public dmElementData Find(string elementId)
	{
		// Scans the cached specs by id first, then the index's number-to-id map. On an index hit
		// it delegates to Find(int), so the spec is loaded and cached. Returns null when neither
		// source knows the id.
		foreach(KeyValuePair<int,dmElementData> kvp in items)
		{
			if(kvp.Value.id==elementId)
			{
				return kvp.Value;
			}
		}
		LazyElemData lazydata = lazyData();
		if(lazydata != null)
		{
			foreach(KeyValuePair<int, string> elemset in lazydata.elemset)
			{
				if(elemset.Value==elementId)
				{
					return Find(elemset.Key);
				}
			}
		}
		return null;
	}
	
	// サークルキャラ返す
	public dmElementData FindCircle(int elementno)
	{
		int elementNo = 0;
		// The index maps a circle's creature number to its circle element. For example, an entry
		// 120→45 makes FindCircle(120) return Find(45). Without an entry, only specs already
		// cached are scanned by their circle's creatureNo.
		LazyElemData lazydata = lazyData();
		if(lazydata != null && lazydata.elem2circle.TryGetValue(elementno, out elementNo))
		{
			// サークルエレメントの検索
			return Find(elementNo);
		}	
		foreach(KeyValuePair<int,dmElementData> kvp in items)
		{
			if(kvp.Value.circle != null)
			{
				if(kvp.Value.circle.creatureNo==elementno)
				{
					return kvp.Value;
				}
			}
		}
		return null;
	}
	
	// 所持# エレメントがあるか返す
	public bool ContainsKey(int elementno)
	{
		// True if either the index lists the number or it is cached. The spec file is not checked,
		// so Find can still return null for a number reported here.
		LazyElemData lazydata = lazyData();
		if(lazydata != null && lazydata.elemset.ContainsKey(elementno))
			return true;
		return items.ContainsKey(elementno);
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}

	public void Dump(StringBuilder sb, string tab = "")
	{
		// Walks the index entries, loading each spec through Find, which also caches it. Cached
		// specs missing from the index are not dumped, and nothing is written when the index can't
		// be read.
		LazyElemData lazydata = lazyData();
		if(lazydata != null)
		{	
			foreach(KeyValuePair<int, string> kvp in lazydata.elemset)
			{
				dmElementData data = Find(kvp.Key);
				if(data != null)
				{
					data.Dump(sb, tab);
				}
			}
		}
	}

	/// <summary>
	/// Builds one "key:value" line per entry, so {3:7} gives "3:7\n". An empty dictionary gives an
	/// empty string.
	/// </summary>
	string dumpmap(IDictionary<int, int> dic)
	{
		string ret = string.Empty;
		foreach(KeyValuePair<int,int> kv in dic)
		{
			ret += kv.Key.ToString() + ":" + kv.Value.ToString() + "\n";
		}
		return ret;
	}

	public bool Parse(JSONObject json)
	{
		// Accepts either an object wrapping the list under "elemset" or the list itself.
		if(json.IsObject && json.HasField(SpecName))
			json = json[SpecName];
		if(!json.IsArray && !json.IsObject)
        {
			return false;
        }

		// Each entry is parsed into a fresh spec. The first failure returns false, and entries
		// added before it stay in the cache.
		foreach (var itemjson in json.list) {
			var item = new dmElementData();
			if (!item.Parse(itemjson))
			{
				dmDebug.LogError("dmElementDataSet.Parse FAILED:" + itemjson.ToString());
				item.Parse(itemjson);
				return false;
			}
			// A number already known is parsed again into the existing spec that Find returns, so
			// references held elsewhere see the new values. Find may load that spec from file
			// first.
			if( ContainsKey(item.no) )
			{
				Find(item.no).Parse(itemjson);
			}
			else
				items.Add (item.no, item);
		}
		
		// リアルタイム進化の場合はその前段階の元になる仕様も必要。
		foreach(KeyValuePair<int,dmElementData> kvp in new List<KeyValuePair<int,dmElementData>>(items))
		{
			// The loop walks a copy of the pairs because Find can add to items during the loop.
			// Each evolvable spec is handed to the spec named by its realtimeEvolve.elementNo as
			// that spec's base.
			if(kvp.Value.CanRealtimeEvolve)
			{
				// リアルタイム進化用の仕様がある場合はその仕様を渡しておく
				dmElementData realtimeEvolveBaseSpec = Find(kvp.Value.realtimeEvolve.elementNo);
				realtimeEvolveBaseSpec.SetRealtimeEvolveBaseSpec(kvp.Value);
			}
		}

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		// Specs are written in ascending number order, so the output does not depend on dictionary
		// order.
		List<int> keys = new List<int>(items.Keys);
		keys.Sort();
		writer.BeginArray();
		foreach(int key in keys)
		{
			writer.Write(items[key]);
		}
		writer.EndArray();
	}


	public IEnumerator Load2()
	{
		dmMatenDataSet matens = new dmMatenDataSet();
		dmLoadSpecJson<dmMatenDataSet> matenloader = new dmLoadSpecJson<dmMatenDataSet>("/matenset.json", matens);
		yield return matenloader.Load();
		// Maten specs not served from cache are split into separate files. A failure there sets an
		// IO error and ends the coroutine before any download.
		if(!matenloader.usecache)
		{
			// saveToSeparatelyが継続確認に必要なので実行する必要アリ
			if(!matens.SaveToSeparately())
			{
				dmPlayer.Instance.error = dmPlayer.Error.IO;
				yield break;
			}
		}

		// 取得
		UnityEngine.Networking.UnityWebRequest www = GetWebRequest();
		yield return www.SendWebRequest();
		if(www.isNetworkError || www.isHttpError)
		{
			dmPlayer.Instance.error = dmPlayer.Error.Network;
			yield break;
		}
		// The body is parsed asynchronously, and the coroutine yields one frame per poll until the
		// parser stops.
		JsonAsyncParser parsr = new JsonAsyncParser(www.downloadHandler.text);
		while(parsr.isRunning)
			yield return null;
		JSONObject json = parsr.json;

		if(json.HasField(SpecName))
			json = json[SpecName];
		// A null or non-list payload ends the coroutine without an error and without updating the
		// cache time.
		if(json.IsNull)
            yield break;
		if(!json.IsArray && !json.IsObject)
			yield break;

		// A missing index file yields an empty index. Only a read or deserialize exception gives
		// null, which is treated as an IO error.
		LazyElemData lazydata = lazyData();
		if(lazydata==null)
		{
			dmPlayer.Instance.error = dmPlayer.Error.IO;
			yield break;
		}

        // darty starts as whether the maten update changed the index. Any downloaded element also
        // sets it, so the index is then rewritten.
        bool darty = matens.UpdateLazyData(lazydata);

		//elemsetは最後に保存する
		Dictionary<int, dmElementData> elemset = new Dictionary<int, dmElementData>();

		foreach (var itemjson in json.list) 
		{
			var item = new dmElementData();
			if (!item.Parse(itemjson))
			{
				dmPlayer.Instance.error = dmPlayer.Error.Network;
				yield break;
			}
			// The index records number→id, creature→circle element, and
			// realtimeEvolve.elementNo→declaring spec. For example, spec 10 with
			// realtimeEvolve.elementNo 11 stores 11→10.
			lazydata.elemset[item.no] = item.id;
			if( item.type == dmElementData.ElementType.Circle
				&& item.circle != null )
				lazydata.elem2circle[item.circle.creatureNo] = item.no;
			if( item.CanRealtimeEvolve )
				lazydata.elem2RealtimeBase[item.realtimeEvolve.elementNo] = item.no;

			// Downloaded specs replace any cached spec with the same number.
			if( items.ContainsKey(item.no) )
				items[item.no] = item;
			else
				items.Add (item.no, item);			
			
			if( elemset.ContainsKey(item.no) )
				Debug.Log("FATAL");

			elemset.Add(item.no, item);
			darty = true;
		}

		// Runs only after every downloaded spec is parsed, so a realtime-evolve base from the same
		// download can be found.
		foreach(int elementno in elemset.Keys)
		{
			int basenoOfElement = 0;
			if( lazydata.elem2RealtimeBase.TryGetValue(elementno, out basenoOfElement) )
			{
				dmElementData baseSpec = null;
				// LazyのリアルタイムエボルブベースのエレメントがSetAを使用する仕様になっている
				if( !elemset.TryGetValue(basenoOfElement, out baseSpec) )
				{
					// ↑で見つからなかった？　
					//	↓SetBを使用する場合は現在はちゃんと見つからないだろうから、
					//	 現在のoptimaized.datから呼ぶ。
					//	 新しいoptimaized.datにはリアルタイムエボルブ情報は保存しないので新旧どちらにも対応するはず。
					baseSpec = Find(basenoOfElement);
				}
				// The base comes from this download first. Otherwise it comes from Find, which
				// uses the cache or the element file.
				elemset[elementno].SetRealtimeEvolveBaseSpec(baseSpec);
			}
			dmElementData spec = elemset[elementno];
			
			// あえて別ファイルにしなくても良いのかもしれないが仕方ないのでガッツリ別ファイルを呼ぶ
			if(spec.type==dmElementData.ElementType.Daemon)
			{
				// Looks up the maten by the realtime-evolve base number, or by the daemon's own
				// number when it has no realtime-evolve base.
				dmMatenData maten = matens.FindAll(spec.realtimeEvolveBaseSpec != null ? spec.realtimeEvolveBaseSpec.no : spec.no);
				if(maten != null)
					spec.daemon.maten = maten;
			}

			// Each spec is saved to its own file. The first failure sets IO and stops before the
			// index is written.
			if( !spec.Save() ) 
			{
				dmPlayer.Instance.error = dmPlayer.Error.IO;
				yield break;
			}
		}

		// The index is saved only after all spec files were written.
		if( darty )
			if( !SaveLazyData(lazydata) )
			{
				dmPlayer.Instance.error = dmPlayer.Error.IO;
				yield break;
			}

		// Any error already set on the player, from this run or earlier, keeps the cache time
		// unchanged, so the next request is not narrowed by it.
		if( dmPlayer.Instance.error == dmPlayer.Error.None)
			dmLoadSpec.SetSpecCache(SpecName);
	}

	/// <summary>
	/// Reads /spec/elemdata/&lt;no&gt; and returns null if it can't. For a daemon, the number maps
	/// through elem2RealtimeBase to its base (or itself), then through elem2MatenBase to a maten.
	/// For example, 30→28 and 28→5 attach maten 5 when it loads.
	/// </summary>
	dmElementData LoadElemData(int no)
	{
		var data = new dmElementData();
		if(!dmCrypt.LoadFromFile("/spec/elemdata/" + no.ToString(), data))
			return null;
		
		// 個体生成に必要な情報をここで付加
		if(data.type==dmElementData.ElementType.Daemon)
		{
			LazyElemData lazydata = lazyData();
			int baseElementNo = 0;
			int baseMatenNo = 0;
			if(lazydata!=null)
			{
				if( !lazydata.elem2RealtimeBase.TryGetValue(data.no, out baseElementNo) )
					baseElementNo = data.no;
				
				if(lazydata.elem2MatenBase.TryGetValue(baseElementNo, out baseMatenNo))
				{
					dmMatenData maten = dmMatenData.Load(baseMatenNo);
					if(maten != null)
						data.daemon.maten = maten;
				}
			}
		}
		return data;
	}

	// 仕様の更新チェックをしてサーバからデータを取ってくる
	UnityEngine.Networking.UnityWebRequest GetWebRequest()
	{
		string from = string.Empty;
		// Once a cache time exists, the request asks for changes from one hour before it, so this
		// download overlaps the previous one by an hour.
		if(dmLoadSpec.HasSpecCache(SpecName))
			from = "&from=" + TimeFormatter.QueryDateTime(dmLoadSpec.GetSpecCache(SpecName).AddHours(-1.0));
		//	ダウンロードTSVなどに対するキャッシュベースの差分配信の実装　
		string tick = "?tick="+System.DateTime.Now.Ticks.ToString();
		return UnityEngine.Networking.UnityWebRequest.Get(Config.Get().networkConfig.specURL+SpecPath+tick+from);
	}

	/// <summary>
	/// Reads and deserializes the file on every call with no caching. A missing file yields an
	/// index with all four maps empty, and any exception yields null. Changes to the returned
	/// object persist only through SaveLazyData.
	/// </summary>
	public LazyElemData lazyData()
	{
		try
		{
			byte[] bin;
			if(!dmCrypt.LoadFromFile("/spec/elemset.lazy", out bin))
			{
				var newData = new LazyElemData();
				newData.elemset = new Dictionary<int, string>();
				newData.elem2circle = new Dictionary<int, int>();
				newData.elem2RealtimeBase = new Dictionary<int, int>();
				newData.elem2MatenBase = new Dictionary<int, int>();
				return newData;
			}
			return MessagePackSerializer.Deserialize<LazyElemData>(bin);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Returns false when serializing throws or the encrypted write fails.
	/// </summary>
	public bool SaveLazyData(LazyElemData data)
	{
		try
		{
			byte[] bin = MessagePackSerializer.Serialize<LazyElemData>(data);
			return dmCrypt.WriteToFile("/spec/elemset.lazy", bin);
		}
		catch
		{
			return false;
		}
	}

	// 全消し
	public void Clear()
	{
		// Empties only the cache. The index and spec files remain, so Find loads specs again on
		// demand.
		items.Clear();
	}
}
