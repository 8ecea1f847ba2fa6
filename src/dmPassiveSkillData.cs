/*
 * Holds one passive skill's texts, its list of abilities, a ratio, a level and a display flag, and
 * converts it to and from JSON. Parse fills an instance from a JSON object, and Write emits
 * matching keys, leaving out display when it is true. formattedExplainText and ResolveDivision
 * pass the level or the division down to the abilities. Clone gives the copy its own list of
 * cloned abilities. Equality compares the texts, the abilities in order, the ratio and the display
 * flag.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class dmPassiveSkillData : JsonTool.IJsonConvetable, dmPassiveSkillDescriptionInterface, System.ICloneable
{
    public string id { get; private set; }
    public string name { get; private set; }
    public string ruby { get; private set; }
    public string explain { get; private set; }
    /// <summary>
    /// Created here so the parameterless constructor and Parse can add to it. The other constructor
    /// replaces it with the caller's list, which is then shared rather than copied.
    /// </summary>
    public List<dmAbilityData> abilities = new List<dmAbilityData>();
    public float ratio { get; private set; }
    /// <summary>
    /// The only property with a public setter. Both constructors start it at 1, and
    /// formattedExplainText and Dump read it.
    /// </summary>
    public int level { get; set; }
    public bool display { get; private set; }

    public dmPassiveSkillData()
    {
        level = 1;
        ratio = 1.0f;
        display = true;
    }
    public dmPassiveSkillData(string id, string skillName, string ruby, string explain, List<dmAbilityData> effects, float ratio, bool display = true)
    {
        this.id = id;
        this.name = skillName;
        this.ruby = ruby;
        this.explain = explain;
        this.abilities = effects;
        this.ratio = ratio;
        this.display = display;
        this.level = 1;
    }

    /// <summary>
    /// Fills the explain template from the abilities at the current level, so changing level
    /// changes this text without touching explain.
    /// </summary>
    public string formattedExplainText
    {
        get
        {
            return dmAbilityData.FormatString(this.explain, this.abilities, this.level);
        }
    }

    /// <summary>
    /// Requires the exact same runtime type, then compares field by field. level is not compared,
    /// so skills that differ only in level are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }

        dmPassiveSkillData obj2 = ((dmPassiveSkillData)obj);
        if (!this.id.Equals(obj2.id)) { return false; }
        if (!this.name.Equals(obj2.name)) { return false; }
        if (!this.ruby.Equals(obj2.ruby)) { return false; }
        if (!this.explain.Equals(obj2.explain)) { return false; }
        if (!AbilitiesEqual(this.abilities, obj2.abilities)) { return false; }
        if (!this.ratio.Equals(obj2.ratio)) { return false; }
        if (!this.display.Equals(obj2.display)) { return false; }

        return true;
    }

    /// <summary>
    /// Typed overload with the same checks as Equals(object), except that it has no runtime-type
    /// test and so also accepts subclasses.
    /// </summary>
    public bool Equals(dmPassiveSkillData other)
    {
        if (other == null)
        {
            return false;
        }

        if (!this.id.Equals(other.id)) { return false; }
        if (!this.name.Equals(other.name)) { return false; }
        if (!this.ruby.Equals(other.ruby)) { return false; }
        if (!this.explain.Equals(other.explain)) { return false; }
        if (!AbilitiesEqual(this.abilities, other.abilities)) { return false; }
        if (!this.display.Equals(other.display)) { return false; }
        if (!this.ratio.Equals(other.ratio)) { return false; }

        return true;
    }


    /// <summary>
    /// Two null lists are equal, and one null list against a non-null list is not. Otherwise both
    /// lists must hold equal abilities in the same order, as judged by each ability's Equals.
    /// </summary>
    private static bool AbilitiesEqual(List<dmAbilityData> a, List<dmAbilityData> b)
    {
        if (a == null || b == null) { return a == b; }
        return a.SequenceEqual(b);
    }

    /// <summary>
    /// Hashes only id, which stays consistent with Equals because equal skills always share an id.
    /// </summary>
    public override int GetHashCode()
    {
        return this.id.GetHashCode();
    }

    public override string ToString()
    {
        return "dmPassiveSkillData:" + this.id + ":" + this.name;
    }

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        this.Dump(sb, string.Empty);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a header with id, name and ruby, then indented lines for explain, level (only when
    /// above 0), each ability ([NULL] for a missing entry), ratio and display. tab prefixes every
    /// line so callers can nest this output.
    /// </summary>
    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append("dmPassiveSkillData:");
        sb.Append(this.id);
        sb.Append(":");
        sb.Append(this.name);
        sb.Append(":");
        sb.Append(this.ruby);
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  ");
        sb.Append("explain:");
        sb.Append(this.explain);
        sb.Append("\n");

        if (this.level > 0)
        {
            sb.Append(tab);
            sb.Append("  level:");
            sb.Append(this.level);
            sb.Append("\n");
        }

        if (this.abilities != null)
        {
            foreach (dmAbilityData ability in this.abilities)
            {
                sb.Append(tab);
                sb.Append("  ");
                if (ability != null)
                {
                    sb.Append(ability.ToString());
                }
                else
                {
                    sb.Append("[NULL]");
                }
                sb.Append("\n");
            }
        }

        sb.Append(tab);
        sb.Append("  ratio:");
        sb.Append(this.ratio);
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  display:");
        sb.Append(this.display);
        sb.Append("\n");
    }

    /// <summary>
    /// Reads into locals and copies them to the fields only at the end, so a failed read leaves the
    /// texts, ratio, level and display unchanged. The ability list is cleared and refilled as
    /// parsing goes. name and explain are required; id and ruby default to empty, ratio and level
    /// to 1, and display to true.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        string id = string.Empty;
        string name = null;
        string ruby = string.Empty;
        string explain = null;
        float ratio = 1.0f;
        int level = 1;
        bool display = true;

        if (json.IsObject == false)
        {
            return JsonTool.Log("passiveskill not object");
        }

        if (json.GetField(ref name, "name") == false) { return JsonTool.Log("name"); }
        if (json.GetField(ref explain, "explain") == false) { return JsonTool.Log("explain"); }

        if (json.HasField("id"))
        {
            if(json.GetField(ref id, "id") == false) { return JsonTool.Log("id"); }
        }
        if (json.HasField("ruby"))
        {
            if (json.GetField(ref ruby, "ruby") == false) { return JsonTool.Log("ruby"); }
        }
        if (json.HasField("ratio"))
        {
            if (json.GetField(ref ratio, "ratio") == false) { return JsonTool.Log("ratio"); }
        }
        if (json.HasField("level"))
        {
            if (json.GetField(ref level, "level") == false) { return JsonTool.Log("level"); }
        }

        // abilitysがあるときはそれを優先してパース
        this.abilities.Clear();
        // Because the list was cleared before this check, a skill with neither abilities nor
        // ability ends up with an empty list.
        if (json.HasField("abilities"))
        {
            JSONObject jsonabilities = json["abilities"];

            // A single object counts as a one-element list. A value that is neither an object nor
            // an array adds nothing and is not an error.
            if (jsonabilities.IsObject == true)
            {
                dmAbilityData ability = new dmAbilityData();
                if (ability.Parse(jsonabilities) == false)
                {
                    return JsonTool.Log("abilities");
                }
                this.abilities.Add(ability);
            }
            else if (jsonabilities.IsArray == true)
            {
                // Stops at the first ability that fails, and the abilities already added stay in
                // the list.
                foreach (JSONObject j in jsonabilities.list)
                {
                    dmAbilityData ability = new dmAbilityData();
                    if (ability.Parse(j) == false)
                    {
                        return JsonTool.Log("abilities");
                    }
                    this.abilities.Add(ability);
                }
            }
        }
        else if (json.HasField("ability"))
        {
            // The single-ability form, read only when abilities is absent. Here a value that is
            // not an object is an error.
            JSONObject jsonff = json["ability"];
            if (jsonff.IsObject == false)
            {
                return JsonTool.Log("ability");
            }

            dmAbilityData ff = new dmAbilityData();

            if (ff.Parse(jsonff) == false)
            {
                return JsonTool.Log("ability");
            }

            this.abilities.Add(ff);
        }

        if (json.HasField("display"))
        {
            // A display value that cannot be read fails without a log message, unlike the other
            // fields.
            if (json.GetField(ref display, "display") == false)
            {
                return false;
            }
        }

        this.id = id;
        this.name = name;
        this.ruby = ruby;
        this.explain = explain;
        this.ratio = ratio;
        this.level = level;
        this.display = display;

        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write<string>("id", this.id);
        writer.Write<string>("name", this.name);
        writer.Write<string>("ruby", this.ruby);
        writer.Write<string>("explain", this.explain);

        writer.Write<List<dmAbilityData>>("abilities", this.abilities);

        writer.Write<int>("level", this.level);
        writer.Write<float>("ratio", this.ratio);

        // Omitted when true because Parse defaults display to true when the key is absent.
        if (this.display == false)
        {
            writer.Write<bool>("display", this.display);
        }

        writer.EndObject();
    }

    /// <summary>
    /// Passes the division to every ability; the skill itself stores no division.
    /// </summary>
    public void ResolveDivision(dmElementData.DivisionType div)
    {
        foreach (dmAbilityData ability in this.abilities)
        {
            ability.ResolveDivision(div);
        }
    }

    /// <summary>
    /// Copies the scalar fields and fills the new object's own list with clones made through each
    /// ability's ICloneable. Adding or removing abilities on the clone does not touch this skill's
    /// list.
    /// </summary>
    public object Clone()
    {
        dmPassiveSkillData obj = new dmPassiveSkillData();
        obj.id = this.id;
        obj.name = this.name;
        obj.ruby = this.ruby;
        obj.explain = this.explain;
        obj.ratio = this.ratio;
        obj.level = this.level;
        obj.display = this.display;

        foreach (dmAbilityData ability in this.abilities)
        {
            obj.abilities.Add((dmAbilityData)((System.ICloneable)ability).Clone());
        }

        return obj;
    }
}
