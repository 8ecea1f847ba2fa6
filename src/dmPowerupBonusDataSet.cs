/*
 * Keeps powerup bonuses in a dictionary keyed by their no, with a lazily created shared instance
 * returned by Get. Load is a coroutine that hands this set to a spec loader for the
 * powerupbonusset file. Parse adds or updates entries from JSON, and Find, ContainsKey and
 * enumeration read them. Write emits the bonuses as a JSON array, a form that Parse accepts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class dmPowerupBonusDataSet : JsonTool.IJsonConvetable, IEnumerable<KeyValuePair<int, dmPowerupBonusData>>
{
    private static dmPowerupBonusDataSet instance_;
    public Dictionary<int, dmPowerupBonusData> items = new Dictionary<int, dmPowerupBonusData>();

    public dmPowerupBonusDataSet()
    {
    }

    /// <summary>
    /// Creates the instance on the first call and returns that same one afterwards. The public
    /// constructor can still create separate sets.
    /// </summary>
    public static dmPowerupBonusDataSet Get()
    {
        if (dmPowerupBonusDataSet.instance_ == null)
        {
            dmPowerupBonusDataSet.instance_ = new dmPowerupBonusDataSet();
        }

        return dmPowerupBonusDataSet.instance_;
    }

    public bool ContainsKey(int no)
    {
        return this.items.ContainsKey(no);
    }

    /// <summary>
    /// Returns null instead of throwing when no bonus has that number.
    /// </summary>
    public dmPowerupBonusData Find(int no)
    {
        if (this.ContainsKey(no) == false)
        {
            return null;
        }
        return this.items[no];
    }

	// 初期化用コルーチン
    public IEnumerator Load()
    {
		// スペックLoad
        dmLoadSpecJson<dmPowerupBonusDataSet> loader = new dmLoadSpecJson<dmPowerupBonusDataSet>("/powerupbonusset.json", this);
        yield return loader.Load();
    }

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        this.Dump(sb);
        return sb.ToString();
    }

    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append("dmPowerupBonusDataSet:\n");
        tab += "  ";

        foreach (KeyValuePair<int, dmPowerupBonusData> pair in this.items)
        {
            pair.Value.Dump(sb, tab);
        }
    }


    // IEnumerableの実装
    public IEnumerator<KeyValuePair<int, dmPowerupBonusData>> GetEnumerator()
    {
        return this.items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.items.GetEnumerator();
    }

    // JsonToolのパース
    public bool Parse(JSONObject json)
    {
        // Accepts either a wrapper object whose powerupbonusset key holds the bonuses, or the
        // array or object of bonuses itself.
        if (json.IsObject == true && json.HasField("powerupbonusset") == true)
        {
            JSONObject jsonpowerupbonusdata = json["powerupbonusset"];
            if (jsonpowerupbonusdata.IsArray == false && jsonpowerupbonusdata.IsObject == false)
            {
                return JsonTool.Log("broken format");
            }
            json = jsonpowerupbonusdata;
        }

        if (json.IsArray == false && json.IsObject == false)
        {
            return JsonTool.Log("broken format");
        }

        // Existing entries are not cleared, so parsing again merges into the set. A bonus whose no
        // is already present is parsed again into the stored object, so the later entry's values
        // win. The first bonus that fails stops the loop, and earlier bonuses stay added.
        foreach (JSONObject j in json.list)
        {
            dmPowerupBonusData data = new dmPowerupBonusData();
            if (data.Parse(j) == false)
            {
                return JsonTool.Log("broken format");
            }

            if (this.ContainsKey(data.no) == true)
            {
                this.items[data.no].Parse(j);
            }
            else
            {
                this.items.Add(data.no, data);
            }
        }
            
        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginArray();
        foreach (KeyValuePair<int, dmPowerupBonusData> pair in this.items)
        {
            writer.Write(pair.Value);
        }
        writer.EndArray();
    }
}
