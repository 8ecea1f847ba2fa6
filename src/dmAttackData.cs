/*
 * Holds one attack's timing, damage multiplier, abilities and optional sound and hit-effect
 * resources; Parse loads it and Write writes it back. The largest knockback distance and whether
 * any ability breaks obstacles are cached in private fields by UpdateData. Parse calls UpdateData
 * at the end, and code that changes abilities later must call it again or those two properties go
 * stale. Range, healing and attribute properties are recomputed from abilities on every read.
 * Clone and the copy constructor clone each ability but share the resource objects and the clip.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 攻撃データ
/// </summary>
public class dmAttackData : JsonTool.IJsonConvetable, System.ICloneable
{
    // 効果データリスト
    public List<dmAbilityData> abilities = new List<dmAbilityData>();
    public float period = 10; // 次の攻撃までにかかる時間
    public float speed = 1; // 攻撃アニメがモーションにかかる時間 (移動1=0.125)
    public float ratio = 1; // 攻撃力の調整 (1 = 100%)

	public AudioClip seClip;	// 移行用にキープ
	public dmResourceData se;
	public dmResourceData hiteffect;

    /// <summary>
    /// Cached results of GetCanBrokenObstacle and GetIsKnockback. They are not serialized, because
    /// Parse recomputes them.
    /// </summary>
    bool canBrokenObstacle_;
    int knockbackDistance_;


    public dmAttackData()
    {
    }

    /// <summary>
    /// Needs a non-null other with a non-null abilities list. The cached fields are copied rather
    /// than recomputed, so the copy has exactly other's cache.
    /// </summary>
    public dmAttackData( dmAttackData other )
    {
        abilities = new List<dmAbilityData>(other.abilities.Count);
        foreach (var ability in other.abilities)
        {
            this.abilities.Add((dmAbilityData)ability.Clone());
        }

        this.period         = other.period;
        this.speed          = other.speed;
        this.ratio          = other.ratio;

        this.se             = other.se;
        this.seClip         = other.seClip;
        this.hiteffect      = other.hiteffect;

        this.canBrokenObstacle_ = other.canBrokenObstacle_;
        this.knockbackDistance_ = other.knockbackDistance_;
    }

    /// <summary>
    /// Built the same way as in the active skill: attribute names joined by "/", then "マス全体" when
    /// any ability is Wide.
    /// </summary>
    public string attackAttrsText
    {
        get
        {
            string text = string.Empty;
            var attrs = attackAttrs;
            foreach (var attr in attrs)
            {
                if (text != string.Empty)
                {
                    text += "/";
                }
                text += dmAbilityData.AttackAttrToJapanease(attr);
            }
            if (attackWides == dmAbilityData.Wide.Wide)
            {
                if (text != string.Empty)
                {
                    text += "/";
                }
                text += "マス全体";
            }
            return text;
        }
    }

    /// <summary>
    /// Returns a new set on each read. Null attr collections are skipped and duplicate attributes
    /// collapse.
    /// </summary>
    public HashSet<dmAbilityData.AttackAttr> attackAttrs
    {
        get
        {
            var attrs = new HashSet<dmAbilityData.AttackAttr>();
            foreach (var ability in abilities)
            {
                if (ability.attr != null) attrs.UnionWith(ability.attr);
            }
            return attrs;
        }
    }

    /// <summary>
    /// Returns Wide if any ability is Wide, and Single for an empty list or no wide ability.
    /// </summary>
    public dmAbilityData.Wide attackWides
    {
        get
        {
            foreach (var ability in abilities)
            {
                if (ability.wide == dmAbilityData.Wide.Wide)
                {
                    return dmAbilityData.Wide.Wide;
                }
            }
            return dmAbilityData.Wide.Single;
        }
    }

    public bool canBrokenObstacle
    {
        get
        {
            return canBrokenObstacle_;
        }
    }

    /// <summary>
    /// True only for a positive cached distance, so it reflects the last UpdateData call.
    /// </summary>
    public bool isKnockback
    {
        get
        {
            return this.knockbackDistance_ > 0;
        }
    }

    public int knockbackDistance
    {
        get
        {
            return this.knockbackDistance_;
        }
    }

    /// <summary>
    /// True if any ability reaches past distance 1. For example, rangeMaxDist values 1 and 1 give
    /// false, while 1 and 3 give true.
    /// </summary>
    public bool isLongRange
    {
        get
        {
            foreach (var ability in abilities)
            {
                if (ability.rangeMaxDist > 1)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Both Floor and Map range count. An empty list gives false.
    /// </summary>
    public bool isFloorRange
    {
        get
        {
            foreach (var ability in abilities)
            {
                if (ability.range == dmAbilityData.Range.Floor ||
                    ability.range == dmAbilityData.Range.Map)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool isHealing
    {
        get
        {
            foreach (var ability in abilities)
            {
                if (ability.isHealing)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Compares abilities by their contents, plus period, speed and ratio. Resources and derived
    /// fields are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
        // 異なる型または異なる参照値であれば、処理を終了。
        if (obj == null || obj.GetType() != GetType())
        {
            return false;
        }

        dmAttackData p = (dmAttackData)obj;
        if (!abilities.SequenceEqual(p.abilities)) return false;
        if (!period.Equals(p.period)) return false;
        if (!speed.Equals(p.speed)) return false;
        if (!ratio.Equals(p.ratio)) return false;

        return true;
    }

    public bool Equals(dmAttackData other)
    {
        if (other == null)
        {
            // "この" オブジェクトは有効なので、false
            return false;
        }

        if (!abilities.SequenceEqual(other.abilities)) return false;
        if (!period.Equals(other.period)) return false;
        if (!speed.Equals(other.speed)) return false;
        if (!ratio.Equals(other.ratio)) return false;

        return true;
    }

    /// <summary>
    /// Uses the ability count, which SequenceEqual in Equals forces to match, so equal attacks hash
    /// alike. Attacks with the same number of abilities share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        return abilities.Count;
    }

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    public void Dump(StringBuilder sb, string tab = "")
    {
		sb.Append (tab); sb.Append ("dmAttackData:");  sb.Append ("\n");

        if (abilities != null)
        {
            foreach (var ability in abilities)
            {
                if (ability != null)
                {
				    sb.Append(tab); sb.Append("  "); sb.Append(ability.ToString()); sb.Append( "\n" );
                }
                else
                {
                    sb.Append(tab); sb.Append("  "); sb.Append("dmAbilityData is [NULL]"); sb.Append( "\n" );
                }
            }
        }
        else
        {
            sb.Append(tab); sb.Append("  "); sb.Append("dmAbilityData List is [NULL]"); sb.Append("\n");
        }

		sb.Append (tab); sb.Append ("  period:");	sb.Append (period); sb.Append("\n");
		sb.Append (tab); sb.Append ("  speed:");	sb.Append (speed); sb.Append("\n");
		sb.Append (tab); sb.Append ("  ratio:");	sb.Append (ratio); sb.Append("\n");
        if (se != null)
        {
            sb.Append(tab); sb.Append("  se:"); sb.Append(se.ToString()); sb.Append("\n");
        }
        if (hiteffect != null)
        {
            sb.Append(tab); sb.Append("  hiteffect:"); sb.Append(hiteffect.ToString()); sb.Append("\n");
        }
    }

    /// <summary>
    /// period and speed are required. Unlike the active skill parser, the single "ability" entry is
    /// added before the "abilities" array, and an explicit null array is accepted and skipped.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.GetField(ref period, "period")) { return JsonTool.Log("period:"+json); }
        if (!json.GetField(ref speed, "speed")) { return JsonTool.Log("speed:"+json); }

        // Clearing first makes a reparse replace the abilities instead of appending to them.
        abilities.Clear();
        if ( json.HasField( "ability" ) )
        {
            var jsonAbility = json["ability"];
			dmAbilityData data = new dmAbilityData();
            if (!data.Parse(jsonAbility)) { return JsonTool.Log("ability:"+json); }
            abilities.Add(data);
        }

        if ( json.HasField( "abilities" ) && !json["abilities"].IsNull )
        {
            if (!json["abilities"].IsArray)
            {
                return JsonTool.Log("abilities IS NOT ARRAY");
            }

            foreach (var jsonAbility in json["abilities"].list)
            {
				dmAbilityData data = new dmAbilityData();
                if (!data.Parse(jsonAbility)) { return JsonTool.Log("abilities:"+jsonAbility); }
                abilities.Add(data);
            }
        }

        if (json.HasField("ratio"))
        {
            if (!json.GetField(ref ratio, "ratio")) { return JsonTool.Log("ratio"); }
        }
        else
        {
            ratio = 1;
        }

		// SE uses only the "se/" prefix, with no second argument, unlike the hit effect. Missing
		// or invalid resource JSON leaves the field null.
		if ( json.HasField("se") && dmResourceData.IsValidResourceJson(json["se"]) )
        {
            se = new dmResourceData();
            if (!se.Parse(json["se"], "se/")) { return JsonTool.Log("se"); }
        }
        else
		{
			se = null;
		}
		// The kept clip is cleared on each parse, so it can't belong to a replaced se resource.
		seClip = null;

		if ( json.HasField("hiteffect") && dmResourceData.IsValidResourceJson(json["hiteffect"]) )
        {
			hiteffect = new dmResourceData();
			if (!hiteffect.Parse(json["hiteffect"], "effect/", "common")) { return JsonTool.Log("hiteffect"); }
		}
		else
		{
			hiteffect = null;
		}

        // Must run after the abilities are filled, because both cached values are derived from
        // them.
        UpdateData();

        return true;
    }

    public void UpdateData()
    {
        GetIsKnockback();
        GetCanBrokenObstacle();
    }

    /// <summary>
    /// Keeps the largest knockBackDistance among the abilities, starting from 0, so zero or
    /// negative distances leave it at 0. For example, distances 1, 3 and 2 give 3. Returns whether
    /// the result is positive.
    /// </summary>
    public bool GetIsKnockback()
    {
        this.knockbackDistance_ = 0;
		foreach (var ability in abilities)
		{
            if (this.knockbackDistance_ < ability.knockBackDistance)
            {
                this.knockbackDistance_ = ability.knockBackDistance;
            }
		}

        return this.knockbackDistance_ > 0;
    }

    /// <summary>
    /// Sets the flag true at the first ability whose attr contains WallBroken, and false otherwise.
    /// Abilities with a null attr are skipped.
    /// </summary>
    public bool GetCanBrokenObstacle()
    {
		foreach (var ability in abilities)
		{
            if (ability.attr == null)
            {
                continue;
            }
            if (ability.attr.Contains(dmAbilityData.AttackAttr.WallBroken))
			{
                canBrokenObstacle_ = true;
                return true;
			}
		}

        canBrokenObstacle_ = false;
        return false;
    }

    /// <summary>
    /// Always writes abilities and ratio, even when ratio is 1. se and hiteffect are written only
    /// when present.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
		writer.BeginObject ();
        writer.Write ("abilities", abilities);
		writer.Write ("period", period);
		writer.Write ("speed", speed);
		writer.Write ("ratio", ratio);
		if (se != null) {
			writer.Write ("se", se);
        }
		if (hiteffect != null) {
			writer.Write ("hiteffect", hiteffect);
        }
		writer.EndObject ();
    }

    public object Clone()
    {
        return new dmAttackData(this);
    }

    public override string ToString()
    {
        return Dump();
    }

	/**
	 * 属性に基づく倍率を適用して、アビリティを正規化する
	 */
	public void ResolveDivision( dmElementData.DivisionType div )
	{
		// Updates each ability in place without calling UpdateData.
		foreach( var item in abilities )
		{
			item.ResolveDivision (div);
		}
	}
}
