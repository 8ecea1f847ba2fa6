/*
 * Holds a daemon's summon limit, read from JSON, plus a maten reference that the element-set
 * loader attaches afterwards. Parse clears maten and Write omits it, so a JSON round trip carries
 * only the summon limit. Both Equals overloads compare maten, where null matches only null, and
 * then the summon limit.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// config内のdaemonextendから取得する
/// </summary>
public class dmExtendDaemonData : JsonTool.IJsonConvetable, IEquatable<dmExtendDaemonData>
{
	public dmMatenData maten; // Matenから取得でOK
	public float summonLimit; // 召喚上限値
	
	public dmExtendDaemonData() {}

	// Equalsをoverrideしたら、同時にGetHashCodeもoverrideしてあげる
	public override int GetHashCode()
	{
		return base.GetHashCode();
	}
	public override bool Equals(object obj)
	{
		// nullの場合はfalse
		if (obj == null) return false;
		
		// 参照元と型が違ったらfalse
		if (this.GetType() != obj.GetType()) return false;

		dmExtendDaemonData rhs = (dmExtendDaemonData)obj;
		// matenがnullでなければ比べる　nullは許容する
		if( maten != null && !maten.Equals(rhs.maten) )
			return false;
		if( maten == null && rhs.maten != null)
			return false;
		// 召喚上限値の比較
		if( !this.summonLimit.Equals(rhs.summonLimit) )
			return false;

		// 全てが同一だったらtrue
		return true;
	}

	// IEquatable
	public bool Equals(dmExtendDaemonData other)
	{
		// nullの場合はfalse
		if (other == null)
			return false;
		
		// matenがnullでなければ比べる　nullは許容する
		if( maten != null && !maten.Equals(other.maten) )
			return false;
		if( maten == null && other.maten != null)
			return false;
		// 各種数値の比較
		if( !this.summonLimit.Equals(other.summonLimit) )
			return false;
		
		// 全てが同一だったらtrue
		return true;
	}

	/// <summary>
	/// Shows only the maten, or empty brackets when it is null.
	/// </summary>
	public override string ToString()
	{
		return "ExtendDaemonData[" +(maten == null ? string.Empty : maten.ToString()) + "]";
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}
	
	public void Dump(StringBuilder sb, string tab = "")
	{
		string tab2 = tab + "\t";
		sb.Append(tab);
		sb.Append("dmExtendDaemonData:\n");
		sb.Append(tab2);
		sb.Append("summonLimit:");
		sb.Append( summonLimit );
		sb.Append("\n");
		// The maten, when present, is dumped one tab deeper than this object's fields.
		if(maten!=null)
			maten.Dump(sb, tab2);
	}
		
	public bool Parse(JSONObject json)
	{
		
		if(!json.IsObject)
			return false;
		
		
		// summonLimit is required. Without it, Parse returns false and leaves every field
		// unchanged.
		if(!json.HasField("summonLimit"))
			return false;
		
		// デーモン召喚上限値　追加
		this.summonLimit = json["summonLimit"].f;
		
		// matenはここでは読み込まずにmatenspec内から取得させる
		this.maten = null;
		
		return true;
	}
	
	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("summonLimit", this.summonLimit);
		writer.EndObject();
	}

}
