/*
 * Holds one voice id and turns it into per-situation lists of voice clip names, counts and
 * resources. dmVoicePath builds a clip name from id, situation and a 1-based index, e.g. "v01",
 * Attack, 2 gives path "v01_Attack2" and bundle "v01/v01_attack2.bundle". How many clips a
 * situation has comes from fixed tables, either a ceiling or a count that depends on element type
 * and maten. dmVoiceList creates paths on demand rather than storing them. The id is read from
 * JSON through ParseVoiceData or the IJsonConvetable Parse, which accept different shapes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class dmVoiceData : JsonTool.IJsonConvetable, IEquatable<dmVoiceData>
{
    /// <summary>
    /// Max and Nop fall to the default branch in both count methods, giving 0 voices.
    /// </summary>
    public enum Type
    {
        Summon,
        Attack,
        Down,
        Skill,
        RealtimeEvolve,
        Win,
        Maten,
        PowerUp,
        GreatPowerUp,
        Gift,
        GreatGift,
        Flavor,
        Max,
        Nop = -1,   // no voice (nothing played yet)
    }

    /// <summary>
    /// Immutable name for one clip; the path keeps the id's and enum's case, while the bundle name
    /// is lowercased.
    /// </summary>
    public class dmVoicePath
    {
        private string bundle_;
        private string path_;
        private string voiceid_;
        private Type type_;
        private int idx_;

        public dmVoicePath(string voiceid, Type type, int idx)
        {
            // type.ToString() gives the enum member name, so renaming a member changes every file
            // name built from it.
            path_ = voiceid + "_" + type.ToString() + idx.ToString();
            bundle_ = voiceid + "/" + path_ + ".bundle";
            bundle_ = bundle_.ToLower();

            voiceid_ = voiceid;
            type_ = type;
            idx_ = idx;
        }

        /// <summary>
        /// Casting to string yields path, the same value ToString returns.
        /// </summary>
        public static explicit operator string(dmVoicePath path)
        {
            return path.path;
        }

        public override string ToString()
        {
            return path_;
        }

        public string bundle { get { return bundle_; } }
        public string path { get { return path_; } }

        public string voiceid { get { return voiceid_; } }
        public Type type { get { return type_; } }
        public int index { get { return idx_; } }
        /// <summary>
        /// Looks up the script by the id and a situation such as "Attack2"; null when no cached
        /// script file exists or it fails to load.
        /// </summary>
        public dmVoiceScriptData voicescript
        {
            get { return dmVoiceScriptDataSet.Instance.Find(voiceid, type.ToString() + index.ToString()); }
        }

        /// <summary>
        /// A new descriptor under the voice folder on every access.
        /// </summary>
        public dmResourceData resource
        {
            get { return new dmResourceData("voice/", bundle, path); }
        }
    }

    /// <summary>
    /// Lazy view of count clips for one id and situation; nothing is stored but the three values.
    /// </summary>
    public class dmVoiceList : IEnumerable<dmVoicePath>
    {
        private string voiceid_;
        private Type type_;
        private int count_;

        public dmVoiceList(string voiceid, Type type, int count)
        {
            voiceid_ = voiceid;
            type_ = type;
            count_ = count;
        }

        public string voiceid { get { return voiceid_; } }
        public Type type { get { return type_; } }
        public int count { get { return count_; } }

        /// <summary>
        /// Zero-based index mapped to the one-based file number: list[0] gives index 1, and an
        /// out-of-range index gives null instead of throwing.
        /// </summary>
        public dmVoicePath this[int index]
        {
            get
            {
                if (index < 0 || index >= count_) return null;
                return new dmVoicePath(voiceid, type, index + 1);
            }
        }

        public IEnumerator<dmVoicePath> GetEnumerator()
        {
            return new dmVoiceListEnumrator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new dmVoiceListEnumrator(this);
        }
    }

    /// <summary>
    /// Starts at 0 and pre-increments in MoveNext, so it yields indices 1 to count, matching the
    /// indexer's numbering; count 0 or less yields nothing.
    /// </summary>
    public class dmVoiceListEnumrator : IEnumerator<dmVoicePath>
    {
        private dmVoiceList owner_;
        private int index_;

        public dmVoiceListEnumrator(dmVoiceList owner)
        {
            owner_ = owner;
            index_ = 0;
        }

        public dmVoicePath Current
        {
            get { return new dmVoicePath(owner_.voiceid, owner_.type, index_); }
        }

        object IEnumerator.Current
        {
            get { return new dmVoicePath(owner_.voiceid, owner_.type, index_); }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            return (++index_) <= owner_.count;
        }

        public void Reset()
        {
            index_ = 0;
        }
    }

    private string voiceid_;

    public dmVoiceData(string voiceid)
    {
        voiceid_ = voiceid;
    }

    /// <summary>
    /// Situations used in quests, a subset of the dialog list.
    /// </summary>
    public static List<Type> GetQuestVoiceList()
    {
        List<Type> list = new List<Type>();
        list.Add(Type.Summon);
        list.Add(Type.Attack);
        list.Add(Type.Down);
        list.Add(Type.Skill);
        list.Add(Type.RealtimeEvolve);

        return list;
    }

    /// <summary>
    /// All twelve situations, in enum order; Max and Nop are left out.
    /// </summary>
    public static List<Type> GetCharaDialogVoiceList()
    {
        List<Type> list = new List<Type>();
        list.Add(Type.Summon);
        list.Add(Type.Attack);
        list.Add(Type.Down);
        list.Add(Type.Skill);
        list.Add(Type.RealtimeEvolve);
        list.Add(Type.Win);
        list.Add(Type.Maten);
        list.Add(Type.PowerUp);
        list.Add(Type.GreatPowerUp);
        list.Add(Type.Gift);
        list.Add(Type.GreatGift);
        list.Add(Type.Flavor);

        return list;
    }

    /// <summary>
    /// Ceiling per situation, equal to the Main-element counts of the overload below at maten 4,
    /// e.g. Summon 4 + 1 = 5.
    /// </summary>
    public static int GetMaxVoiceCount(Type voicetype)
    {
        switch (voicetype)
        {
            case Type.Attack:            return 5;
            case Type.Down:              return 3;
            case Type.Flavor:            return 5;
            case Type.PowerUp:           return 1;
            case Type.GreatPowerUp:      return 1;
            case Type.Gift:              return 1;
            case Type.GreatGift:         return 1;
            case Type.Maten:             return 4;
            case Type.Skill:             return 2;
            case Type.RealtimeEvolve:    return 2;
            case Type.Summon:            return 5;
            case Type.Win:               return 2;
            default:                     return 0;
        }
    }

    /// <summary>
    /// For Main elements most counts grow with maten, e.g. at maten 2: Attack 3, Down 2, Flavor 3,
    /// Summon 3, Win 1, Maten 2. Other elements get 1 for Attack, Down, Skill, RealtimeEvolve and
    /// Summon and 0 for the rest.
    /// </summary>
    public static int GetMaxVoiceCount(Type voicetype, dmElementData.ElementType elemtype, int maten)
    {
        switch(voicetype)
        {
            case Type.Attack:           return elemtype == dmElementData.ElementType.Main ? (maten >= 4 ? 5 : maten >= 3 ? 4 : 3) : 1;
            case Type.Down:             return elemtype == dmElementData.ElementType.Main ? (maten >= 3 ? 3 : maten >= 2 ? 2 : 1) : 1;
            case Type.Flavor:           return elemtype == dmElementData.ElementType.Main ? maten + 1 : 0;
            case Type.PowerUp:          return elemtype == dmElementData.ElementType.Main ? 1 : 0;
            case Type.GreatPowerUp:     return elemtype == dmElementData.ElementType.Main ? 1 : 0;
            case Type.Gift:             return elemtype == dmElementData.ElementType.Main ? 1 : 0;
            case Type.GreatGift:        return elemtype == dmElementData.ElementType.Main ? 1 : 0;
            case Type.Maten:            return elemtype == dmElementData.ElementType.Main ? maten : 0;
            case Type.Skill:            return elemtype == dmElementData.ElementType.Main ? (maten >= 4 ? 2 : 1) : 1;
            case Type.RealtimeEvolve:   return elemtype == dmElementData.ElementType.Main ? (maten >= 4 ? 2 : 1) : 1;
            case Type.Summon:           return elemtype == dmElementData.ElementType.Main ? maten + 1 : 1;
            case Type.Win:              return elemtype == dmElementData.ElementType.Main ? (maten >= 3 ? 2 : 1) : 0;
            default:                    return 0;
        }
    }

    /// <summary>
    /// Accepts "voices" either as an object carrying "voiceid" or as a value read directly as a
    /// string; a missing or null field, or a failed read, returns null.
    /// </summary>
    public static dmVoiceData ParseVoiceData(JSONObject json)
    {
        if (!json.IsObject) return null;
        if(!json.HasField("voices")) return null;

        var jsonfield0 = json["voices"];
        if (jsonfield0.IsNull) return null;

        if (jsonfield0.IsObject)
        {
            string voiceid = null;
            if (!jsonfield0.GetField(ref voiceid, "voiceid")) return null;

            return new dmVoiceData(voiceid);
        }
        else
        {
            string voiceid = null;
            if (!json.GetField(ref voiceid, "voices")) return null;

            return new dmVoiceData(voiceid);
        }
    }

    public string voiceid { get { return voiceid_; } }

    public override string ToString()
    {
        return "dmVoiceData:" + voiceid_;
    }

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append("voices:");
        sb.Append(voiceid_);
        sb.Append("\n");
    }

    /// <summary>
    /// Uses the ceiling counts, not the element- and maten-dependent ones.
    /// </summary>
    public dmVoiceList this[Type type]
    {
        get { return new dmVoiceList(voiceid_, type, GetMaxVoiceCount(type)); }
    }

    public dmVoiceList List(Type situation, dmElementData.ElementType elemtype, int maten)
    {
        return new dmVoiceList(voiceid, situation, GetMaxVoiceCount(situation, elemtype, maten));
    }

    /// <summary>
    /// Unity's integer Range excludes the upper bound, giving 0 to count-1; with count 0 it returns
    /// 0 and the indexer then returns null.
    /// </summary>
    public dmVoicePath Random(Type type, dmElementData.ElementType elemtype, int maten)
    {
        var list = List(type, elemtype, maten);
        int index = UnityEngine.Random.Range(0, list.count);
        return list[index];
    }

    #region IJsonConvetable

    /// <summary>
    /// Unlike ParseVoiceData, this form is a bare JSON string, which Write produces in turn.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.IsString) return JsonTool.Log("must be string");
        voiceid_ = json.str;

        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.Write(voiceid_);
    }

    /// <summary>
    /// Compares ids with case-sensitive ordinal equality; two null ids are equal.
    /// </summary>
    public bool Equals(dmVoiceData other)
    {
        if (other == null) return false;
        return (voiceid == null) ? (other.voiceid == null) : voiceid.Equals(other.voiceid);
    }

    public override bool Equals(object obj)
    {
        var cast = obj as dmVoiceData;
        if (cast == null) return false;
        return Equals(cast);
    }

    /// <summary>
    /// Kept in step with Equals: equal ids give equal hashes, and a null id hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
        return (voiceid == null) ? 0 : voiceid.GetHashCode();
    }

    #endregion
}
