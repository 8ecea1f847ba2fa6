/*
 * Holds one floor's layout on a grid of chips: the prefab and bundle names, the grid size, a base
 * position, obstacles, cells marked no-invasion, floor abilities and scene effects. It also reads,
 * writes and dumps all of these as JSON or text. Parse on the outer object fills the fields in a
 * fixed order and hands each list entry to the nested type's own Parse through JsonTool.ParseList.
 * Write emits the same keys, so its output can be parsed back. The nested ability and effect types
 * also have Load coroutines that fetch their resources once parsing is done. Dump methods produce
 * indented debug text, and each nested type takes its parent's indent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

/// <summary>
/// Parse clears and refills each list, so an instance can be parsed again. A Parse that fails
/// midway returns false and leaves the fields set before the failing key already overwritten.
/// </summary>
public class dmFloorData : JsonTool.IJsonConvetable
{
    /// <summary>
    /// Parse requires this and rejects an empty value. It also supplies the lower-cased default for
    /// bundle.
    /// </summary>
    public string prefab;
    /// <summary>
    /// Grid extent in chips. dmChipPos is used as a nullable elsewhere, so it is a value type:
    /// Parse fills this field in place and it needs no allocation. Parse also uses it to bound the
    /// no-invasion cells.
    /// </summary>
    public dmChipPos size;

    /// <summary>
    /// Parse sets this to prefab.ToLower() when the key is missing, unreadable or empty, so prefab
    /// "Floor_A" gives bundle "floor_a".
    /// </summary>
    public string bundle = string.Empty;
    /// <summary>
    /// Emits every key that Parse reads, with noInvasionPos under "noInvasion" and floorAbilities
    /// under "abilities". bundle is always written, even when it was only derived from prefab.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("bundle", bundle);
        writer.Write("prefab", prefab);
        writer.Write("size", size);
        writer.Write("basePos", basePos);
        writer.Write("obstacles", obstacles);
        writer.Write("noInvasion", noInvasionPos);
        writer.Write("abilities", floorAbilities);
        writer.Write("sceneEffects", sceneEffects);
        writer.EndObject();
    }

    /// <summary>
    /// One obstacle on a grid cell, with an element number, an optional rotation and hit points.
    /// </summary>
    public class dmObstacleData : JsonTool.IJsonConvetable
    {
        public const int BROKEN_COST = 4;
        public dmChipPos chipPos = new dmChipPos();
        public int elementNo;
        /// <summary>
        /// Null means no rotation was given; Write then omits the key and Dump skips the value.
        /// </summary>
        public Vector3? rot;
        /// <summary>
        /// Zero when unset. Write omits it unless it is positive, so a zero or negative value reads
        /// back as 0.
        /// </summary>
        public int maxHp;

        public dmObstacleData(){}
        /// <summary>
        /// dmChipPos is a value type, so the obstacle keeps its own copy of pos.
        /// </summary>
        public dmObstacleData(int elementNo, dmChipPos pos, int hp, Vector3? rot = null)
        {
            this.elementNo = elementNo;
            this.chipPos = pos;
            this.maxHp = hp;
            this.rot = rot;
        }

        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }
        /// <summary>
        /// Appends one line such as "dmObstacle[3/&lt;pos&gt;]", or
        /// "dmObstacle[3/&lt;pos&gt;,&lt;rot&gt;]" when a rotation is set.
        /// </summary>
        public void Dump(StringBuilder sb, string tab = "")
        {
            sb.Append(tab);
            sb.Append("dmObstacle[");
            sb.Append(elementNo);
            sb.Append('/');
            sb.Append(chipPos.ToString());
            if(rot != null)
            {
                sb.Append(',');
                sb.Append(rot.Value.ToString());
            }
            sb.Append(']');
            sb.Append("\n");
        }
        /// <summary>
        /// elementNo is required and logged on failure. Missing both "pos" and "chipPos" fails
        /// without a log. rot and maxHp are reset before being read, so parsing an object again
        /// clears old values.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if( !json.HasField("elementNo"))
                return JsonTool.Log("elementNo");
            if (!json.GetField(ref elementNo, "elementNo"))
                return JsonTool.Log("elementNo");

            // When both keys exist, "pos" wins and "chipPos" is ignored.
            if( json.HasField("pos"))
            {
                if( !chipPos.Parse(json["pos"]))
                    return false;
            }
            else
            if( json.HasField("chipPos"))
            {
                if( ! chipPos.Parse(json["chipPos"]))
                    return false;
            }
            else
                return false;


            rot = null;
            if (json.HasField("rot"))
            {
                Vector3 tmp = Vector3.zero;
                if (!JsonTool.TryParse(json["rot"], ref tmp))
                    return false;
                rot = tmp;
            }

            // "MaxHP" is only consulted when "maxHp" is absent. Either number is cast to int.
            maxHp = 0;
            if( json.HasField("maxHp"))
            {
                if (!json["maxHp"].IsNumber)
                    return false;
                maxHp = (int)json["maxHp"].i;
            }
            else
            if (json.HasField("MaxHP"))
            {
                if (!json["MaxHP"].IsNumber)
                    return false;
                maxHp = (int)json["MaxHP"].i;
            }
            return true;
        }
        /// <summary>
        /// Always uses the "pos" key, so data read through "chipPos" is written back under "pos".
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("elementNo", elementNo);
            writer.Write("pos", chipPos);
            if (rot != null)
                writer.Write("rot", rot.Value);
            if(maxHp>0)
                writer.Write("maxHp", maxHp);
            writer.EndObject();
        }
    }
    /// <summary>
    /// Linear scan using dmChipPos equality. Returns the first obstacle on the cell, or null when
    /// none matches, so with duplicate positions the later entries are never found.
    /// </summary>
    public dmObstacleData FindObstacle(dmChipPos pos)
    {
        foreach(var o in obstacles)
        {
            if (o.chipPos == pos)
                return o;
        }
        return null;
    }

    /// <summary>
    /// Cleared and refilled by Parse in file order, which decides which duplicate FindObstacle
    /// returns.
    /// </summary>
    public List<dmObstacleData> obstacles = new List<dmObstacleData>();



    /// <summary>
    /// A floor-placed group of abilities with optional effects, sound, position, and start and
    /// finish triggers. Parse resets every optional field when its key is absent, so a reused
    /// instance keeps nothing from earlier data.
    /// </summary>
    public class dmFloorAbility : JsonTool.IJsonConvetable
    {
        public enum AwakeTiming
        {
            Entry,
            Periodic
        };

        public AwakeTiming awakeTiming;
        public dmResourceData mapeffect;
        /// <summary>
        /// -1 means unset. Write emits it only when mapeffect exists and the value is at least 0,
        /// so a removeTime with no mapeffect is dropped.
        /// </summary>
        public float removeTime = -1f;
        public dmResourceData hiteffect;
        public dmResourceData se;
        /// <summary>
        /// Filled by the callback in Load, so it stays null until Load has run with se set.
        /// </summary>
        public AudioClip seClip;

        public List<dmAbilityData> abilities = new List<dmAbilityData>();
        public int level = 1;
        /// <summary>
        /// Null when the key is missing or holds a JSON null.
        /// </summary>
        public dmChipPos? pos;
        public float angle = 0;
        public float period = 0;
        public dmTriggerData trigger;
        public dmTriggerData finish;

        public dmFloorAbility() { }
        /// <summary>
        /// Coroutine that loads mapeffect, then hiteffect, then se, skipping any that are null. Run
        /// it after Parse, because Parse replaces these objects.
        /// </summary>
        public IEnumerator Load()
        {
            if (mapeffect != null)
                yield return mapeffect.Load();
            if (hiteffect != null)
                yield return hiteffect.Load();
            if (se != null)
                yield return se.Load<AudioClip>((clip, r, m) => { seClip = clip; });
        }

        /// <summary>
        /// Each failure logs the name of the offending key through JsonTool.Log.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject)
                return JsonTool.Log("must be object");

            // Read without a presence check, so it must parse or the whole ability fails.
            if( ! JsonTool.TryParse(json["awakeTiming"], ref awakeTiming ))
                return JsonTool.Log("awakeTiming");

            // エフェクトを省略（null）できるようにする
            if( json.HasField("mapeffect") && dmResourceData.IsValidResourceJson(json["mapeffect"]))
            {
                // IsValidResourceJson gates this branch, so a present but invalid value is treated
                // as absent rather than as an error.
                mapeffect = new dmResourceData();
                if (!mapeffect.Parse(json["mapeffect"], "effect/", null))
                    return JsonTool.Log("mapeffect");
            }
            else
            {
                mapeffect = null;
            }
            if( json.HasField("removeTime"))
            {
                if (!json.GetField(ref removeTime, "removeTime"))
                    return JsonTool.Log("removeTime");
            }
            else
            {
                removeTime = -1f;
            }

            // エフェクトを省略（null）できるようにする
            if (json.HasField("hiteffect") && dmResourceData.IsValidResourceJson(json["hiteffect"]))
            {
                hiteffect = new dmResourceData();
                if (!hiteffect.Parse(json["hiteffect"], "effect/", null))
                    return JsonTool.Log("hiteffect");
            }
            else
            {
                hiteffect = null;
            }
            if( json.HasField("se") && dmResourceData.IsValidResourceJson(json["se"]))
            {
                se = new dmResourceData();
                if (!se.Parse(json["se"], "se/", null))
                    return JsonTool.Log("se");
            }
            else
            {
                se = null;
            }

            if (json.HasField("abilities"))
            {
                // An absent list empties the existing one instead of keeping earlier entries.
                if (!JsonTool.ParseList(json["abilities"], ref abilities))
                    return JsonTool.Log("abilities");
            }
            else
                abilities.Clear();

            if( json.HasField("level"))
            {
                if (!json.GetField(ref level, "level"))
                    return JsonTool.Log("level");
            }
            else
                level = 1;

            // Parsed into a temporary, so a failed parse returns without touching pos.
            if ( json.HasField("pos") && !json["pos"].IsNull)
            {
                dmChipPos tmpPos = new dmChipPos();
                if (!tmpPos.Parse(json["pos"]))
                    return JsonTool.Log("pos");
                pos = tmpPos;
            }
            else
                pos = null;
            if( json.HasField("angle"))
            {
                if (!json.GetField(ref angle, "angle"))
                    return JsonTool.Log("angle");
            }
            else
                angle = 0;
            if( json.HasField("period"))
            {
                if (!json.GetField(ref period, "period"))
                    return JsonTool.Log("period");
            }
            else
                period = 0;


            if ( json.HasField("trigger") && !json["trigger"].IsNull)
            {
                trigger = new dmTriggerData();
                if (!trigger.Parse(json["trigger"]))
                    return JsonTool.Log("trigger");
                // A trigger that parses to Op.Null becomes null, so Write omits it just as if the
                // key were absent.
                if (trigger.op == dmTriggerData.Op.Null)
                    trigger = null;
            }
            else
                trigger = null;

            if (json.HasField("finish") && !json["finish"].IsNull)
            {
                finish = new dmTriggerData();
                if (!finish.Parse(json["finish"]))
                    return JsonTool.Log("finish");
                if (finish.op == dmTriggerData.Op.Null)
                    finish = null;
            }
            else
                finish = null;

            return true;
        }
        /// <summary>
        /// Unlike the optional effects, level, abilities, angle and period are always written,
        /// using their defaults when they were absent.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("awakeTiming", awakeTiming);
            if (mapeffect != null)
                writer.Write("mapeffect", mapeffect);
            if(mapeffect != null && removeTime >= 0f )
                writer.Write("removeTime", removeTime);
            if (hiteffect != null)
                writer.Write("hiteffect", hiteffect);
            if (se != null)
                writer.Write("se", se);

            writer.Write("level", level);
            writer.Write("abilities", abilities);
            if (pos != null)
                writer.Write("pos", pos.Value);
            writer.Write("angle", angle);
            writer.Write("period", period);
            if (trigger != null)
                writer.Write("trigger", trigger);
            if (finish != null)
                writer.Write("finish", finish);
            writer.EndObject();
        }
        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }
        /// <summary>
        /// One field per line, indented by tab plus two spaces. removeTime is shown as the delete
        /// time beside mapeffect.
        /// </summary>
        public void Dump(StringBuilder sb, string tab="")
        {
            sb.Append(tab);
            sb.Append("dmFloorAbility:\n");
            sb.Append(tab);
            sb.Append("  awakeTiming:");
            sb.Append(awakeTiming);
            sb.Append("\n");
            if (mapeffect!=null)
            {
                sb.Append(tab);
                sb.Append("  mapeffect:");
                sb.Append(mapeffect.ToString());
                sb.Append("/delete time:");
                sb.Append(removeTime);
                sb.Append("\n");
            }
            if(hiteffect!=null)
            {
                sb.Append(tab);
                sb.Append("  hiteffect:");
                sb.Append(hiteffect.ToString());
                sb.Append("\n");
            }
            if (se != null)
            {
                sb.Append(tab);
                sb.Append("  se:");
                sb.Append(se.ToString());
                sb.Append("\n");
            }
            sb.Append(tab);
            sb.Append("  level:");
            sb.Append(level);
            sb.Append("\n");
            for (int i = 0; i < abilities.Count; ++i)
            {
                sb.Append(tab);
                sb.Append("  ");
                sb.Append(abilities[i].ToString());
                sb.Append("\n");
            }
            if( pos != null)
            {
                sb.Append(tab);
                sb.Append("  pos:");
                sb.Append(pos.ToString());
                sb.Append("\n");
            }
            sb.Append(tab);
            sb.Append("  angle:");
            sb.Append(angle);
            sb.Append("\n");
            sb.Append(tab);
            sb.Append("  period:");
            sb.Append(period);
            sb.Append("\n");

            if(trigger != null)
            {
                sb.Append(tab);
                sb.Append("  ");
                sb.Append(trigger.ToString());
                sb.Append("\n");
            }
        }
    };


    /// <summary>
    /// A scene-wide effect resource with optional sound, start and finish triggers, repeat settings
    /// and a removal time.
    /// </summary>
    public class dmSceneEffect : JsonTool.IJsonConvetable
    {
        /// <summary>
        /// Parsed from the effect's own JSON object rather than from a sub-key, and written back
        /// with WriteBody into that same object, so its keys sit beside "se", "trigger" and the
        /// rest.
        /// </summary>
        public dmResourceData resource = new dmResourceData();
        public dmResourceData se;
        public AudioClip seClip;
        /// <summary>
        /// True when the key is absent.
        /// </summary>
        public bool once = true;
        public float period;
        /// <summary>
        /// -1 when absent. Unlike in dmFloorAbility, Write always emits it, including -1.
        /// </summary>
        public float removeTime = -1f;
        public dmTriggerData trigger = new dmTriggerData();
        public dmTriggerData finish;

        public dmSceneEffect() { }

        /// <summary>
        /// The trigger part is empty when trigger is null, which Parse leaves it as when the
        /// "trigger" key is absent.
        /// </summary>
        public override string ToString()
        {
            return resource.ToString() + "/" + (trigger == null ? string.Empty : trigger.ToString()) + (finish == null ? string.Empty :
                ("/" + finish.ToString()));
        }


        public IEnumerator Load()
        {
            if (resource != null)
                yield return resource.Load();
            if (se != null)
                yield return se.Load<AudioClip>((clip, r, m) => { seClip = clip; });
        }

        /// <summary>
        /// Failures return false without logging. resource is parsed with the "effect/" prefix and
        /// se with "se/".
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!resource.Parse(json, "effect/", null))
                return false;
            if (json.HasField("se") && dmResourceData.IsValidResourceJson(json["se"]))
            {
                se = new dmResourceData();
                if (!se.Parse(json["se"], "se/", null))
                    return false;
            }
            else
            {
                se = null;
            }
            // When present, the trigger is parsed into the existing instance; when absent, the
            // field becomes null.
            if (json.HasField("trigger"))
            {
                if (!trigger.Parse(json["trigger"]))
                    return false;
            }
            else
                trigger = null;
            // finish gets a fresh instance on every parse.
            if (json.HasField("finish"))
            {
                finish = new dmTriggerData();
                if (!finish.Parse(json["finish"]))
                    return false;
            }
            else
                finish = null;
            if(json.HasField("once"))
            {
                if (!json.GetField(ref once, "once"))
                    return false;
            }
            else
                once = true;
            if (json.HasField("period"))
            {
                if (!json.GetField(ref period, "period"))
                    return false;
            }
            else
                period = 0f;
            if (json.HasField("removeTime"))
            {
                if (!json.GetField(ref removeTime, "removeTime"))
                    return false;
            }
            else
                removeTime = -1f;

            return true;
        }
        /// <summary>
        /// once, period and removeTime are always written, so parsing the output back restores the
        /// same values.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            resource.WriteBody(writer);
            if (se != null)
                writer.Write("se", se);

            writer.Write("trigger", trigger);
            if (finish != null)
                writer.Write("finish", finish);
            writer.Write("once", once);
            writer.Write("period", period);
            writer.Write("removeTime", removeTime);

            writer.EndObject();
        }
    }

    /// <summary>
    /// Parse only keeps cells that lie inside the grid set by size.
    /// </summary>
    public List<dmChipPos> noInvasionPos = new List<dmChipPos>();


    public List<dmFloorAbility> floorAbilities = new List<dmFloorAbility>();
    public List<dmSceneEffect> sceneEffects = new List<dmSceneEffect>();

    /// <summary>
    /// Zero when the key is absent.
    /// </summary>
    public Vector3 basePos = new Vector3();

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }
    /// <summary>
    /// The header goes at tab and each field one level deeper. Obstacles and abilities dump
    /// themselves at that deeper indent, while scene effects print their ToString.
    /// </summary>
    public void Dump(StringBuilder sb, string tab="")
    {
        string ntab = tab + "  ";
        sb.Append(tab);
        sb.Append("dmFloorData\n");
        sb.Append(ntab);
        sb.Append("bundle:");
        sb.Append(bundle);
        sb.Append("\n");
        sb.Append(ntab);
        sb.Append("prefab:");
        sb.Append(prefab);
        sb.Append("\n");
        sb.Append(ntab);
        sb.Append("size:");
        sb.Append(size.ToString());
        sb.Append("\n");
        sb.Append(ntab);
        sb.Append("basePos:");
        sb.Append(basePos.ToString());
        sb.Append("\n");
        foreach (var o in obstacles)
            o.Dump(sb, tab + "  ");
        foreach (var p in noInvasionPos)
        {
            sb.Append(ntab);
            sb.Append("NoInvasion:");
            sb.Append(p.ToString());
            sb.Append("\n");
        }
        foreach (var f in floorAbilities)
        {
            f.Dump(sb, ntab);
        }
        foreach (var s in sceneEffects)
        {
            sb.Append(ntab);
            sb.Append(s.ToString());
            sb.Append("\n");
        }
    }

    /// <summary>
    /// prefab and size are checked for presence before any value is read.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.HasField("prefab"))
            return JsonTool.Log("not found: prefab");

        if(!json.HasField("size"))
            return JsonTool.Log("not found: size");

        if (!json.GetField(ref prefab, "prefab"))
            return JsonTool.Log("broken format: prefab");
        if (string.IsNullOrEmpty(prefab))
            return JsonTool.Log("broken format: prefab is null");
        if ( json.HasField("bundle"))
        {
            if (!json.GetField(ref bundle, "bundle"))
                bundle = null;
            if (string.IsNullOrEmpty(bundle))
                bundle = prefab.ToLower();

        }else
            bundle = prefab.ToLower(); ;

        // Must come before noInvasion, because those cells are bounds-checked against size.
        if (!size.Parse(json["size"]))
            return JsonTool.Log("broken format: size");

        if (json.HasField("basePos"))
        {
            if (!JsonTool.TryParse(json["basePos"], ref basePos))
                return JsonTool.Log("broken format: basePos");
        }
        else
            basePos = Vector3.zero;

        // Cleared even when the key is absent, so stale obstacles never survive a parse.
        obstacles.Clear();
        if (json.HasField("obstacles"))
        {
            if (!JsonTool.ParseList(json["obstacles"], ref obstacles))
                return JsonTool.Log("broken format: obstacle");
        }

        floorAbilities.Clear();
        // A JSON null counts the same as an absent key.
        if(json.HasField("abilities") && !json["abilities"].IsNull)
        {
            if (!JsonTool.ParseList(json["abilities"], ref floorAbilities))
                return JsonTool.Log("broken format: abilities");
        }


        noInvasionPos.Clear();
        if ( json.HasField("noInvasion"))
        {
            var noinva = json["noInvasion"];
            // An array is checked cell by cell, and a single bad cell fails the whole parse. A
            // JSON null counts as no cells; any other value fails.
            if(noinva.IsArray)
            {
                foreach(var j in noinva.list)
                {
                    dmChipPos pos = new dmChipPos();
                    if (!pos.Parse(j))
                        return JsonTool.Log("broken format: noinvasion");
                    // Out-of-range cells are skipped rather than treated as errors: with size 10
                    // by 8, (9,7) is kept while (10,3) and (-1,0) are dropped.
                    if ( (pos.x<0 || pos.z < 0 || pos.x >= size.x || pos.z >= size.z ))
                    {
                        continue;
                    }
                        
                    noInvasionPos.Add(pos);
                }
            }
            else
            if(!noinva.IsNull)
            {
                return JsonTool.Log("broken format: noinvasion");
            }
        }

        this.sceneEffects.Clear();
        if (json.HasField("sceneEffects"))
        {
            if (!JsonTool.ParseList(json["sceneEffects"], ref sceneEffects))
                return JsonTool.Log("broken format: sceneEffects");
        }

        return true;
    }
}
