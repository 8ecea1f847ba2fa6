/*
 * Holds maten groups, each a dmMatenData with a base element number and a rank-ordered list of
 * entries, indexed by every entry's elementNo so all members of a group share one object. Parse
 * selects flat-array or grouped-object input, rebuilds dic_, checks that ranks run 0..n-1 and then
 * calls SetBaseMaten on each entry. Dump, Write and SaveToSeparately collapse dic_ by
 * baseElementNo, so each group is handled once.
 */
using System.Collections.Generic;
using System.Text;

public class dmMatenDataSet : JsonTool.IJsonConvetable
{
  /// <summary>
  /// Sorts rank entries ascending by rank.
  /// </summary>
  static System.Comparison<dmMatenData.dmMatenRankData> s_comparisonInRank = 
    (a,b) => { return a.rank - b.rank; };
  
	public dmMatenData Find(int elementNo)
	{
		dmMatenData matenData;
		if(dic_.TryGetValue(elementNo, out matenData))
			return matenData;
		
		return null;
	}
	public dmMatenData FindAll(int elementNo)
	{
		dmMatenData matenData;
		if(dic_.TryGetValue(elementNo, out matenData))
			return matenData;

		// If the direct key lookup misses, scans every group's entries for a matching elementNo.
		foreach(var m in dic_.Values)
		{
			if(m.matens != null)
			{
				foreach(var d in m.matens)
				{
					if(d.elementNo == elementNo)
						return m;
				}
			}
		}
		return null;
	}
	public string Dump()
	{
		var sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}
	public void Dump(StringBuilder sb, string tab = "")
	{
		// Several dic_ keys point at one group, so groups are keyed by baseElementNo here; the
		// first group seen for a base is used.
		var list = new Dictionary<int, dmMatenData>();
		foreach(var m in dic_.Values)
			if(!list.ContainsKey(m.baseElementNo))
				list[m.baseElementNo] = m;
		
		foreach(var m in list.Values)
			m.Dump(sb, tab);
	}
	/// <summary>
	/// Copies each element-to-base mapping into lazydata and returns true only if a value was added
	/// or changed; keys not in dic_ stay untouched.
	/// </summary>
	public bool UpdateLazyData(LazyElemData lazydata)
	{
		bool needToSave = false;
		foreach(var pairA in dic_)
		{
			int baseId = 0;
			if(lazydata.elem2MatenBase.TryGetValue(pairA.Key, out baseId))
			{
				if(baseId != pairA.Value.baseElementNo)
				{
					lazydata.elem2MatenBase[pairA.Key] = pairA.Value.baseElementNo;
					needToSave = true;
				}
			}
			else
			{
				lazydata.elem2MatenBase.Add(pairA.Key, pairA.Value.baseElementNo);
				needToSave = true;
			}
		}
		return needToSave;
	}
	public bool SaveToSeparately()
	{
		var list = new Dictionary<int, dmMatenData>();
		foreach(var m in dic_.Values)
			if(!list.ContainsKey(m.baseElementNo))
				list[m.baseElementNo] = m;

		// Stops at the first group whose Save fails and returns false, leaving later groups
		// unsaved.
		foreach(var l in list.Values)
			if(!l.Save())
				return false;

		return true;
	}
	public bool Parse(JSONObject json)
	{
    if(json.IsObject && json.HasField("matenset"))
			json = json["matenset"];

    if(!json.IsArray && !json.IsObject)
      return JsonTool.Log("must be array or object", false);

    // Only the first item decides the format; an empty list has no item and goes to ParseObject.
    bool hasField_ElementNo = false;
    foreach(var l in json.list)
    {
      hasField_ElementNo = l.HasField("elementNo");
      break;
    }

    if(hasField_ElementNo)
      return ParseArray(json);
    
    return ParseObject(json);
  }
	public void Write(JsonTool.Writer writer)
	{
		var list = new Dictionary<int, dmMatenData>();
		foreach(var m in dic_.Values)
			if(!list.ContainsKey(m.baseElementNo))
				list[m.baseElementNo] = m;
		
    writer.BeginArray();
    foreach(var m in list.Values)
      m.Write(writer);
    writer.EndArray();
	}

  /// <summary>
  /// Each item is one rank record carrying its baseElementNo; records are grouped per base. On
  /// failure dic_ may hold only part of the data.
  /// </summary>
  private bool ParseArray(JSONObject list)
  {
    dic_.Clear();
    var tempdic = new Dictionary<int, dmMatenData>();

    foreach(var o in list.list)
    {
      int baseElemNo = 0;
      if(!o.GetField(ref baseElemNo, "baseElementNo", null))
        return JsonTool.Log("baseElementNo format broken " + o.ToString(), false);
      
      dmMatenData.dmMatenRankData matenrankdata = new dmMatenData.dmMatenRankData();
      if(!matenrankdata.Parse(o))
        return JsonTool.Log("rankdata format broken" + o.ToString(), false);

      if(!tempdic.ContainsKey(baseElemNo))
      {
        tempdic[baseElemNo] = new dmMatenData();
        tempdic[baseElemNo].baseElementNo = baseElemNo;
      }

      // A rank of -1 takes the record's arrival position in its group, e.g. the third record for a
      // base gets rank 2.
      if(matenrankdata.rank == -1)
        matenrankdata.rank = tempdic[baseElemNo].matens.Count;
      
      tempdic[baseElemNo].matens.Add(matenrankdata);
    }

    foreach(var baseElemId in tempdic.Keys)
    {
      var mat = tempdic[baseElemId];
      
      // After sorting, ranks must be exactly 0..n-1: ranks 0 and 2 fail at index 1.
      mat.matens.Sort(s_comparisonInRank);
      for(int i = 0;i < mat.matens.Count;++i)
      {
        if(mat.matens[i].rank != i)
          return JsonTool.Log("rank order broken\n" + mat.Dump(), false);

        dic_[mat.matens[i].elementNo] = mat;
      }
    }

    foreach(var pairA in dic_)
      pairA.Value.SetBaseMaten();

    return true;
  }

  /// <summary>
  /// Each item is a whole group parsed by dmMatenData.Parse.
  /// </summary>
  private bool ParseObject(JSONObject list)
  {
    dic_.Clear();
    foreach(var o in list.list)
    {
      dmMatenData matenData = new dmMatenData();
      if(!matenData.Parse(o))
        return JsonTool.Log("maten format broken " + list.ToString(), false);

      for(int i = 0;i < matenData.matens.Count;++i)
      {
        // A rank of zero or below takes its index, so ranks 0, 0, 2 become 0, 1, 2 and pass.
        if(matenData.matens[i].rank <= 0)
          matenData.matens[i].rank = i;
        if(matenData.matens[i].rank != i)
          return JsonTool.Log("rank order broken\n" + list.ToString(), false);

        dic_[matenData.matens[i].elementNo] = matenData;
      }
    }
    
    foreach(var pairA in dic_)
      pairA.Value.SetBaseMaten();

    return true;
  }

	Dictionary<int/*elemNo*/, dmMatenData> dic_ = new Dictionary<int, dmMatenData>();
}
