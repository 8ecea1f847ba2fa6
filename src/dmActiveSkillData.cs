/*
 * Holds one active skill's definition: Parse fills it from master JSON, ParsePersonal can overlay
 * a per-player level, and Write produces JSON in the shape Parse reads. Parse turns missing
 * optional keys into fixed defaults, so later code sees empty strings, nulls or 1.0 instead of
 * absent values. The abilities list is the shared core: the formatted explain text, the attack
 * attribute text, the wide-area check and ResolveDivision all walk it. Clone copies abilities one
 * by one but shares the resource objects and the audio clip. Equality and hashing look only at the
 * definition fields.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// アクティブスキルデータ
/// </summary>
public class dmActiveSkillData : JsonTool.IJsonConvetable, System.ICloneable
{
	public string id;
    public string name;
    public string ruby;
    public string explain;
    public string bundle;
    public string prefab;
	public string icon;
    public List<dmAbilityData> abilities = new List<dmAbilityData>();
    public float ratio;         // 各種技の倍率補正
    public int maxSkillGauge;   // 最大スキルゲージ値
    /// <summary>
    /// Starts at 1, and Parse changes it only when the JSON has a level key. A skill that never
    /// gets a level from JSON therefore counts as level 1.
    /// </summary>
    public int level = 1;

    /// <summary>
    /// Parse sets each of these to null when its key is missing or
    /// dmResourceData.IsValidResourceJson rejects it, so readers must null-check them.
    /// </summary>
    public dmResourceData se;
    public dmResourceData hiteffect;

    // 保存用
	public AudioClip seClip;	// 使用用セッター/ゲッター

    public dmActiveSkillData()
    {
    }

    /// <summary>
    /// Reads only the level and leaves every master field untouched. Parse overwrites level
    /// whenever its own JSON has that key, so call this after Parse for the personal value to
    /// stick.
    /// </summary>
    public bool ParsePersonal(JSONObject json)
    {
        if (!json.IsObject)
        {
            return JsonTool.Log("NOT OBJECT");
        }

        if (!json.GetField(ref level, "level")) { return JsonTool.Log("level"); }

        return true;
    }

    public bool Parse(JSONObject json)
    {
        if (!json.IsObject)
        {
            return JsonTool.Log("NOT OBJECT");
        }

        // These three are required. If GetField can't read one of them, Parse returns early and
        // keeps whatever fields were already assigned.
        if (!json.GetField(ref name, "name")) { return JsonTool.Log("name"); }
        if (!json.GetField(ref explain, "explain")) { return JsonTool.Log("explain"); }
        if (!json.GetField(ref maxSkillGauge, "maxSkillGauge")) { return JsonTool.Log("maxSkillGauge"); }

        // id and ruby are optional and end up as an empty string, never null, when absent or
        // empty. The icon fallback below relies on id being set at this point.
        if ( json.HasField("id") )
        {
            if (!json.GetField(ref id, "id")) { return JsonTool.Log("id"); }
            if (string.IsNullOrEmpty(id))
            {
                id = string.Empty;
            }
        }
        else
        {
            id = string.Empty;
        }

        if ( json.HasField("ruby") )
        {
            if (!json.GetField(ref ruby, "ruby")) { return JsonTool.Log("ruby"); }
            if (string.IsNullOrEmpty(ruby))
            {
                ruby = string.Empty;
            }
        }
        else
        {
            ruby = string.Empty;
        }

        // prefab normalizes the other way: it becomes null when absent or empty. Write, Dump and
        // the bundle fallback all test for that null.
        if ( json.HasField("prefab") )
        {
            if (!json.GetField(ref prefab, "prefab")) { return JsonTool.Log("prefab"); }
            if (string.IsNullOrEmpty(prefab))
            {
                prefab = null;
            }
        }
        else
        {
            prefab = null;
        }

        // When present, bundle must be a JSON string. When it is absent or empty it falls back to
        // the lower-cased prefab, e.g. prefab "Slash01" gives bundle "slash01". With no prefab it
        // stays null, which is why prefab is parsed first.
        if ( json.HasField("bundle") )
		{
			if (!json["bundle"].IsString) { return JsonTool.Log("bundle"); }
			bundle = json["bundle"].str;
            if (string.IsNullOrEmpty(bundle))
            {
                bundle = (prefab == null) ? null : prefab.ToLower();
            }
		}
		else
		{
            bundle = (prefab == null) ? null : prefab.ToLower();
        }

        // Without a ratio key the multiplier is a neutral 1.0.
        if ( json.HasField("ratio") )
        {
            if (!json.GetField(ref ratio, "ratio")) { return JsonTool.Log("ratio"); }
        }
        else
        {
            ratio = 1.0f;
        }

        // Clearing first makes a reparse replace the abilities instead of appending to them.
        // Entries from the "abilities" array go in first, then a single "ability" entry is
        // appended if present, so both keys can be combined. A failing entry aborts Parse with the
        // list only partly filled.
        abilities.Clear();

        if ( json.HasField( "abilities" ) )
        {
            JSONObject jsonAbilityList = json.GetField("abilities");
            if (!jsonAbilityList.IsArray)
            {
                return JsonTool.Log("abilities IS NOT ARRAY");
            }
            foreach (var jsonAbility in jsonAbilityList.list)
            {
				dmAbilityData data = new dmAbilityData();
                if (!data.Parse(jsonAbility)) { return false; }
                abilities.Add(data);
            }
        }

        if ( json.HasField( "ability" ) )
        {
            var jsonAbility = json.GetField ("ability");
			dmAbilityData data = new dmAbilityData();
            if (!data.Parse(jsonAbility)) { return false; }
            abilities.Add(data);
        }

        // アイコン
        if (json.HasField("icon"))
		{
			if (!json.GetField(ref icon, "icon")) { return JsonTool.Log("icon"); }
		}
		else
		{
			// The default icon name is built from the already-normalized id. For example, id
			// "fire01" gives "ic_fire01", and an absent id gives "ic_".
			icon = "ic_" + id;
		}

        // 打撃効果
		if ( json.HasField("hiteffect") && dmResourceData.IsValidResourceJson(json["hiteffect"]) )
        {
			hiteffect = new dmResourceData();
			// Hit effects use the "effect/" prefix with "common", while the SE below uses "se/"
			// with "quest".
			if (!hiteffect.Parse(json["hiteffect"], "effect/", "common")) { return JsonTool.Log("hiteffect"); }
		}
		else
		{
			hiteffect = null;
		}
		// SE
		if ( json.HasField("se") && dmResourceData.IsValidResourceJson(json["se"]) )
        {
            se = new dmResourceData();
            if (!se.Parse(json["se"], "se/", "quest")) { return JsonTool.Log("se"); }
        }
        else
		{
			se = null;
		}
		// The clip is reset on every parse, so it can't stay paired with a replaced se resource.
		seClip = null;

		if ( json.HasField("level") )
		{
            if (!json.GetField(ref level, "level")) { return JsonTool.Log("level"); }
		}

        return true;
    }

    /// <summary>
    /// Hashes name only. Equals requires equal names, so skills that compare equal always hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
        return name.GetHashCode();
    }

    /// <summary>
    /// Compares name, explain, bundle, prefab, abilities, ratio and maxSkillGauge. id, ruby, icon,
    /// level, se and hiteffect are ignored, so two levels of the same skill compare equal. bundle
    /// and prefab use the static string.Equals, which accepts nulls on either side.
    /// </summary>
    public override bool Equals(object obj)
    {
        // 異なる型または異なる参照値であれば、処理を終了。
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        dmActiveSkillData p = (dmActiveSkillData)obj;
		if (!name.Equals(p.name) ) return false;
		if (!explain.Equals(p.explain) ) return false;
		if (!string.Equals(bundle, p.bundle) ) return false;
		if (!string.Equals(prefab, p.prefab) ) return false;
		// Abilities are compared element by element, in order.
		if (p.abilities == null || !abilities.SequenceEqual(p.abilities) ) return false;
		if (!ratio.Equals(p.ratio) ) return false;
		if (!maxSkillGauge.Equals(p.maxSkillGauge) ) return false;

        return true;
    }

    /// <summary>
    /// Checks the same field set as Equals(object), so a change to one overload must also be made
    /// in the other.
    /// </summary>
    public bool Equals(dmActiveSkillData other)
    {
        if (other == null)
        {
            // "この" オブジェクトは有効なので、false
            return false;
        }

        // "この" オブジェクトのプロパティフィールド値を使用し、
        // "これ" オブジェクトと “他” オブジェクトを比較
        // (他のどのメンバとの不一致でも、発散させます)
		if (!name.Equals(other.name) ) return false;
		if (!explain.Equals(other.explain) ) return false;
		if (!string.Equals(bundle, other.bundle) ) return false;
		if (!string.Equals(prefab, other.prefab) ) return false;
		if (other.abilities == null || !abilities.SequenceEqual(other.abilities) ) return false;
		if (!ratio.Equals(other.ratio) ) return false;
		if (!maxSkillGauge.Equals(other.maxSkillGauge) ) return false;

        return true;
    }

    /// <summary>
    /// Runs explain through dmAbilityData.FormatString with the abilities and current level. The
    /// result is rebuilt on every read, so it follows level changes.
    /// </summary>
    public string formattedExplainText
    {
        get
        {
            return dmAbilityData.FormatString(explain, abilities, level);
        }
    }

    /// <summary>
    /// Joins the Japanese name of each attribute with "/" and appends "マス全体" when any ability is
    /// wide. For example, two attributes plus a wide ability give three slash-separated parts. The
    /// attribute order follows HashSet enumeration. The text is empty when there are no attributes
    /// and no wide ability.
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
    /// Builds a new set on every read by merging each ability's attr collection. An attribute
    /// shared by several abilities appears once, and abilities whose attr is null add nothing.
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
    /// Returns Wide as soon as any ability is Wide. Otherwise it returns Single, including when the
    /// list is empty.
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

	public override string ToString ()
	{
		return "dmActiveSkill:"+name;
	}

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Nested lines are indented two spaces deeper than the header. A null ability prints a
    /// placeholder line instead of throwing.
    /// </summary>
    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab); sb.Append("dmActiveSkill:"); sb.Append("\n");
        tab += "  ";

        sb.Append(tab); sb.Append("skillName:"); sb.Append(name); sb.Append("\n");
        sb.Append(tab); sb.Append("explain:"); sb.Append(explain); sb.Append("\n");
        if (bundle != null) {
        sb.Append(tab); }
        sb.Append("bundle:"); sb.Append(bundle); sb.Append("\n");
        if (prefab != null) {
        sb.Append(tab); }
        sb.Append("prefab:"); sb.Append(prefab); sb.Append("\n");
        sb.Append(tab); sb.Append("icon:"); sb.Append(icon); sb.Append("\n");
        sb.Append(tab); sb.Append("ratio:"); sb.Append(ratio); sb.Append("\n");

        sb.Append(tab); sb.Append("level:"); sb.Append(level); sb.Append("\n");

        if (se != null)
        {
            sb.Append(tab); sb.Append("se:"); sb.Append(se.ToString()); sb.Append("\n");
        }
        if (hiteffect != null)
        {
            sb.Append(tab); sb.Append("hiteffect"); sb.Append(hiteffect.ToString()); sb.Append("\n");
        }

        if (abilities != null)
        {
            foreach (var ability in abilities)
            {
                sb.Append(tab);
                if (ability != null) {
                    sb.Append(ability.ToString());
                } else {
                    sb.Append("dmAbilityData is [NULL]");
                }
                sb.Append("\n");
            }
        }
        else
        {
            sb.Append(tab); sb.Append("dmEffectDataList is [NULL]");
        }
        sb.Append(tab); sb.Append("maxSkillGauge:"); sb.Append(maxSkillGauge); sb.Append("\n");
    }


    /// <summary>
    /// Null bundle, prefab, se and hiteffect are left out, and Parse applies its own defaults for
    /// them on read. level is written only when nonzero, and Parse keeps the current level when
    /// that key is absent.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("id", id);
        writer.Write("name", name);
        writer.Write("ruby", ruby);
        writer.Write("explain", explain);
        if (bundle != null) { writer.Write("bundle", bundle); }
        if (prefab != null) { writer.Write("prefab", prefab); }
        writer.Write("icon", icon);
        writer.Write("abilities", abilities);
        writer.Write("ratio", ratio);
        writer.Write("maxSkillGauge", maxSkillGauge);
        if (se != null) { writer.Write("se", se); }
        if (hiteffect != null) { writer.Write("hiteffect", hiteffect); }
        if (level != 0) { writer.Write("level", level); }
        writer.EndObject();
    }

	/**
	 * 属性に基づく倍率を適用して、アビリティを正規化する
	 */
	public void ResolveDivision( dmElementData.DivisionType div )
	{
		// Changes each ability in place, so every holder of these ability objects sees the result.
		foreach( var item in abilities )
		{
			item.ResolveDivision (div);
		}
	}


    /// <summary>
    /// Copies value fields and strings directly and rebuilds the abilities list from each ability's
    /// Clone. se, hiteffect and seClip stay shared references, so clearing a resource through the
    /// copy also affects the original.
    /// </summary>
    public object Clone()
    {

        dmActiveSkillData copy = new dmActiveSkillData();

        copy.id = id;
        copy.name = name;
        copy.ruby = ruby;
        copy.explain = explain;
        copy.bundle = bundle;
        copy.prefab = prefab;
        copy.icon = icon;

        copy.abilities = new List<dmAbilityData>();
        copy.ratio = ratio;
        copy.maxSkillGauge = maxSkillGauge;

        copy.se = se;
        copy.seClip = seClip;
        copy.hiteffect = hiteffect;
        copy.level = level;

        foreach (var ability in abilities)
        {
            dmAbilityData elem = (dmAbilityData)ability.Clone();
            copy.abilities.Add (elem);
        }

        return copy;
    }
}
