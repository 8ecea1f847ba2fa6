/*
 * Stores a set of dmElementData.AffectAttr targets as bits of one uint, one bit per enum value
 * below Max, and converts the set to and from JSON. Parse only sets bits, so on a value that
 * already has flags it produces the union; call Reset first to start from an empty set. Write
 * emits the set flags as enum name strings, which Parse accepts back. Because this is a struct,
 * each copy carries its own flags.
 */
using UnityEngine;
using System.Text;

/// <summary>
/// 攻撃対象属性データ
/// </summary>
public struct dmAffectAttrData : JsonTool.IJsonConvetable
{
	// 攻撃と回復の対象
	private uint flag_;

    public bool isNoAttackTarget
    {
        get
        {
            return GetAffectTargetFlag(dmElementData.AffectAttr.NoAttackTarget);
        }
    }

    public bool isNoBuffTarget
    {
        get
        {
            return GetAffectTargetFlag(dmElementData.AffectAttr.NoBuffTarget);
        }
    }

	// 指定対象フラグのセッター
	public void SetAffectTargetFlag( dmElementData.AffectAttr attr, bool value )
	{
		// Clears the attribute's bit, then adds it back only when value is true, so setting it
		// twice never carries into the next bit. For example, attr 3 gives mask 8, and a flag_ of
		// 8 stays 8 after setting it again.
		uint flg = (uint)1 << (int)attr;
		flag_ &= ~(uint)flg;
		if( value ) flag_ += flg;
	}

	// 指定対象フラグのゲッター
	public bool GetAffectTargetFlag( dmElementData.AffectAttr attr )
	{
		// Shifts the attribute's bit down to position 0 and tests it.
		return ((flag_ >> (int)attr) & 1) != 0 ? true : false;
	}

	// リセット
	public void Reset()
	{
		flag_ = 0;
	}

	/// <summary>
	/// Accepts an array of names or indices, a single name, or a single index. Numeric indices
	/// outside 0 to Max-1 fail, and so does any other JSON type. Inside an array, a bad item stops
	/// parsing after the earlier items have already set their bits.
	/// </summary>
	public bool Parse(JSONObject json)
	{
        if (json.IsArray)
        {
            foreach (JSONObject item in json.list)
            {
				dmElementData.AffectAttr attr = dmElementData.AffectAttr.Max;
                if (item.IsString)
                {
                    if (!JsonTool.TryParse<dmElementData.AffectAttr>(item, ref attr)) { return JsonTool.Log("affect:"+item); }
                }
                else if (item.IsNumber)
                {
					int index = (int)item.i;
					if( index < 0 || index >= (int)attr ) return JsonTool.Log("affect: [range over] " + json);
					attr = (dmElementData.AffectAttr)index;
                }
                else
                {
                    return JsonTool.Log("affect");
                }
				SetAffectTargetFlag (attr, true);
            }
        }
        else if (json.IsString)
        {
			dmElementData.AffectAttr attr = dmElementData.AffectAttr.Max;
            if (!JsonTool.TryParse<dmElementData.AffectAttr>(json, ref attr)) { return JsonTool.Log("affect:"+json); }
			SetAffectTargetFlag (attr, true);
        }
        else if (json.IsNumber)
        {
			dmElementData.AffectAttr maxEnum = dmElementData.AffectAttr.Max;
			int index = (int)json.i;
			if( index < 0 || index >= (int)maxEnum ) return JsonTool.Log("affect: [range over] " + json);
			dmElementData.AffectAttr attr = (dmElementData.AffectAttr)index;
			SetAffectTargetFlag (attr, true);
		}
        else
        {
			return JsonTool.Log("affect");
        }
        return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginArray ();
        for(int i=0; i<(int)dmElementData.AffectAttr.Max; ++i)
        {
			var attr = (dmElementData.AffectAttr)i;
			if (GetAffectTargetFlag ( attr )) {
                writer.Write (attr.ToString ());
            }
		}
		writer.EndArray ();
	}

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    public void Dump( StringBuilder sb, string tab = "" )
    {
		sb.Append (tab); sb.Append ("dmElementData.AffectAttr:");

        for(int i=0; i<(int)dmElementData.AffectAttr.Max; ++i)
        {
			var attr = (dmElementData.AffectAttr)i;
			if (GetAffectTargetFlag ( attr )) {
                sb.Append(attr.ToString());
                sb.Append( "," );
            }
        }

        sb.Append("\n");
    }

    // デバッグ用
    public override string ToString()
    {
        return Dump();
    }
}
