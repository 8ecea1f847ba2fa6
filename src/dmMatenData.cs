/*
 * Holds, per base element, an ordered list of rank entries that is read from and written to JSON.
 * Each entry has an element number, a set of Info values, required item sets, optional strings and
 * a table of five optional texture names. Parse fills the object from a JSONObject, Write emits it
 * through a Writer, and Dump renders an indented text form. After parsing, SetBaseMaten lets each
 * rank entry take the texture names it lacks from the entry before it, so later ranks inherit from
 * earlier ones. findMaten maps a level to a rank index using limit levels computed from the base
 * element's type and rarity, which is looked up once and cached, while Save and Load move the
 * whole object to and from a file keyed by baseElementNo.
 */
using System;
using System.Collections.Generic;
using System.Text;

using static JsonTool;

public class dmMatenData : IJsonConvetable {

    /// <summary>
    /// Values held in a rank entry's infos set, which keeps each value at most once however often
    /// the JSON lists it.
    /// </summary>
    public enum Info {
        NameChange,
        ReinforceActiveSkill,
        ReinforcePassiveSkill,
        IncreaseLevelLimit,
        IncreaseVoice,
        IncreaseIllust,
    }

    /// <summary>
    /// One rank entry. A successful Parse resets every field it owns, so one instance can be parsed
    /// again without keeping values from an earlier document.
    /// </summary>
    public class dmMatenRankData :  IJsonConvetable {     
        /// <summary>
        /// -1 means the JSON gave no rank; Parse resets the field to this before reading the
        /// optional value.
        /// </summary>
        public int rank = -1;
        public int elementNo;
        /// <summary>
        /// Never null from construction; Parse clears this table rather than replacing it when
        /// "textures" is absent.
        /// </summary>
        public dmTextureTable textures = new dmTextureTable();
        public HashSet<Info> infos = new HashSet<Info>();
        public List<dmItemSet> needs = new List<dmItemSet>();
        public string charaIllust;       
        public string flavor;

        public dmMatenRankData() { }

        override public string ToString()
        {
            return rank + ":" + elementNo;
        }
        
        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Writes the header line at the given indent, then the texture lines two spaces deeper.
        /// Infos and needs each go on one comma-separated line, tracked by the first flag, and that
        /// line is left out entirely when the collection is empty.
        /// </summary>
        public void Dump(StringBuilder sb, string tab = "")
        {
            sb.Append(tab);
            sb.Append("dmMatenRankData:");
            sb.Append(rank);
            sb.Append(':');
            sb.Append(elementNo);
            sb.Append("\n");

            textures.Dump(sb, tab + "  ");

            var first = true;
            foreach (var info in infos) {
                if(first) {
                    sb.Append(tab);
                    sb.Append("  infos:");
                    first = false;
                }
                else {
                    sb.Append(',');
                }
                sb.Append(info.ToString());
            }
            if(!first) {
                sb.Append("\n");
            }

            first = true;
            foreach (var need in needs) {
                if(first) {
                    sb.Append(tab);
                    sb.Append("  needs:");
                    first = false;
                }
                else {
                    sb.Append(",");
                }
                sb.Append(need.ToString());
            }
            if(!first) {
                sb.Append("\n");
            }

            if(charaIllust != null) {
                sb.Append("charaIllust:");
                sb.Append(charaIllust);
                sb.Append("\n");
            }

            if(flavor != null) {
                sb.Append("flavor:");
                sb.Append(flavor);
                sb.Append("\n");
            }
        }
        
        /// <summary>
        /// Returns false at the first bad field and leaves the entry partly filled; each failure
        /// goes through Log, and Log's result is returned. elementNo is the only required field.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject)
            {
                return Log("NOT OBJECT");
            }

            if (!json.HasField("elementNo")) {
                return Log("elementNo not found");
            }
            if (!json.GetField(ref elementNo, "elementNo")) {
                return Log("elementNo broken format");
            }

            infos.Clear();
            // A list under "infos" takes priority; if that field is absent or JSON null, a single
            // value under "info" is accepted instead, so both shapes end up in the same set.
            if (json.HasField("infos") && !json["infos"].IsNull) {
                var infos_json = json["infos"];
                if (!infos_json.IsArray) {
                    return Log("infos broken format");
                }

                foreach (var info_json in infos_json.list) {
                    // Placeholder for the ref argument; the value is kept only if TryParse
                    // succeeds.
                    var info = Info.NameChange;
                    if (!TryParse(info_json, ref info)) {
                        return Log("infos broken format:" + infos_json.ToString());
                    }
                    infos.Add(info);
                }
            }
            else if(json.HasField("info")) {
                var info = Info.NameChange;
                if (!TryParse(json["info"], ref info)) {
                    return Log("infos broken format:" + json.ToString());
                }
                infos.Add(info);
            }

            needs.Clear();
            // Accepts the same two shapes as infos: an array under "needs", or else one item set
            // under "need".
            if (json.HasField("needs") && !json["needs"].IsNull) {
                var needs_json = json["needs"];
                if (!needs_json.IsArray) {
                    return Log("needs broken format");
                }
                
                foreach (var need_json in needs_json.list) {
                    var need = new dmItemSet();
                    if (!need.Parse(need_json)) {
                        return Log("needs broken format:" + needs_json.ToString());
                    }
                    needs.Add(need);
                }
            }
            else if(json.HasField("need")) {
                var need = new dmItemSet();
                if (!need.Parse(json["need"])) {
                    return Log("need broken format:" + json.ToString());
                }
                needs.Add(need);
            }

            rank = -1;
            // A missing rank leaves -1, but a rank that is present and fails to read is an error.
            if(json.HasField("rank") && !json.GetField(ref rank, "rank")) {
                return Log("rank broken format:");
            }

            if (json.HasField("charaIllust")) {
                if (!json.GetField(ref charaIllust, "charaIllust")) {
                    return Log("charaIllust broken format");
                }
            }
            else
            {
                charaIllust = null;
            }

            if (json.HasField("flavor")) {
                if (!json.GetField(ref flavor, "flavor")) {
                    return Log("flavor broken format");
                }
            }
            else {
                flavor = null;
            }

            // Clearing the table when "textures" is absent matters, because SetBaseMaten fills
            // only null names, so this entry then inherits all five names from the previous rank.
            if (json.HasField("textures")) {
                if (!textures.Parse(json["textures"])) {
                    return Log("textures broken");
                }
            }
            else {
                textures.Clear();
            }
            
            return true;
        }
        
        /// <summary>
        /// Writes the "infos" and "needs" array form, which Parse reads back.
        /// </summary>
        public void Write(Writer writer)
        {
            writer.BeginObject();
            writer.Write("rank", rank);
            writer.Write("elementNo", elementNo);
            writer.Write("infos", infos);
            writer.Write("needs", needs);
            if(charaIllust != null) {
                writer.Write("charaIllust", charaIllust);
            }
            
            if(textures != null) {
                writer.Write("textures", textures);
            }

            writer.EndObject();
        }        
    }

    /// <summary>
    /// Five optional string names where null means unset. Parse turns empty strings into null, and
    /// Write skips null names, so null is the only unset value.
    /// </summary>
    public class dmTextureTable : IJsonConvetable
    {
        public string gp;
        public string deck;
        public string ic;
        public string cd;
        public string il;
        public dmTextureTable()
        {       
        }

        /// <summary>
        /// Fills only the names that are still null, so names this table already holds take
        /// priority over other's; SetBaseMaten uses this to chain rank entries.
        /// </summary>
        public void CopyFromIfNull(dmTextureTable other)
        {
            if(gp == null) {
                gp = other.gp;
            }
            if(deck == null) {
                deck = other.deck;
            }
            if(ic == null) {
                ic = other.ic;
            }
            if(cd == null) {
                cd = other.cd;
            }
            if (il == null) {
                il = other.il;
            }            
        }
        /// <summary>
        /// Overwrites all five names, nulls included, unlike CopyFromIfNull.
        /// </summary>
        public void CopyFrom(dmTextureTable other)
        {
            gp = other.gp;            
            deck = other.deck;
            ic = other.ic;
            cd = other.cd;
            il = other.il;
        }

        public void Clear()
        {
            ic = cd = deck = gp = null;
            il = null;
        }

        /// <summary>
        /// Fails only when json is not an object. Any name that is missing or unreadable becomes
        /// null, and so does an empty string, so {"gp":"","ic":"x"} leaves gp null and ic set to
        /// "x".
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject) {
                return Log("object");
            }

            if (!json.GetField(ref gp, "gp")) {
                gp = null;
            }

            if (!json.GetField(ref deck, "deck")) {
                deck = null;
            }

            if (!json.GetField(ref ic, "ic")) {
                ic = null;
            }

            if (!json.GetField(ref cd, "cd")) {
                cd = null;
            }

            if (!json.GetField(ref il, "il")) {
                il = null;
            }

            if (String.IsNullOrEmpty(gp)) {
                gp = null;
            }
            if (String.IsNullOrEmpty(deck)) {
                deck = null;
            }
            if (String.IsNullOrEmpty(ic)) {
                ic = null;
            }
            if (String.IsNullOrEmpty(cd)) {
                cd = null;
            }
            if (String.IsNullOrEmpty(il)) {
                il = null;
            }

            return true;
        }

        public void Write(Writer writer)
        {
            writer.BeginObject();

            if (gp != null) {
                writer.Write("gp", gp);
            }
            if (deck != null) {
                writer.Write("deck", deck);
            }
            if (ic != null) {
                writer.Write("ic", ic);
            }
            if (cd != null) {
                writer.Write("cd", cd);
            }
            if (il != null) {
                writer.Write("il", il);
            }

            writer.EndObject();
        }
     
        /// <summary>
        /// Only non-null names appear, each followed by a comma except il; for example, gp "a" and
        /// il "b" give "texture:gp=a,il=b".
        /// </summary>
        override public string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("texture:");

            if (gp != null) {
                sb.Append("gp=" + gp + ",");
            }
            if (deck != null) {
                sb.Append("deck=" + deck + ",");
            }
            if (ic != null) {
                sb.Append("ic=" + ic + ",");
            }
            if (cd != null) {
                sb.Append("cd=" + cd + ",");
            }
            if (il != null) {
                sb.Append("il=" + il);
            }

            return sb.ToString();
        }
        
        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Writes one "name:value" line at the given indent for each non-null name, so an empty
        /// table writes nothing.
        /// </summary>
        public void Dump(StringBuilder sb, string tab = "")
        {
            if (gp != null) {
                sb.Append(tab);
                sb.Append("gp:");
                sb.Append(gp);
                sb.Append("\n");
            }
            if (deck != null) {
                sb.Append(tab);
                sb.Append("deck:");
                sb.Append(deck);
                sb.Append("\n");
            }
            if (ic != null) {
                sb.Append(tab);
                sb.Append("ic:");
                sb.Append(ic);
                sb.Append("\n");
            }
            if (cd != null) {
                sb.Append(tab);
                sb.Append("cd:");
                sb.Append(cd);
                sb.Append("\n");
            }
            if (il != null) {
                sb.Append(tab);
                sb.Append("il:");
                sb.Append(il);
                sb.Append("\n");
            }
        }
    }

    public int baseElementNo;
    /// <summary>
    /// Cache for baseElementSpec, filled on first use by GetBaseElementSpec.
    /// </summary>
    dmElementData baseElementSpec_;

    public dmElementData baseElementSpec {
        get {
            return GetBaseElementSpec();
        }
    }

    public List<dmMatenRankData> matens = new List<dmMatenRankData>();

    public dmMatenData()
    {
    }

    /// <summary>
    /// Scans rank indexes in order and returns the first one whose limit level is at least level.
    /// The limit comes from dmElementData.CalcBaseLimitLevelFromRarity using the base element's
    /// type and rarity. If those limits were 20, 40 and 60 for indexes 0, 1 and 2, both level 35
    /// and level 40 give 1; a level above every limit, or an empty list, gives 0.
    /// </summary>
    public int findMaten(int level)
    {
        var baseSpec = GetBaseElementSpec();
        for(int cur = 0; cur < matens.Count; cur++) {
            var limitLevel = dmElementData.CalcBaseLimitLevelFromRarity(
                        baseSpec.type, baseSpec.rarity, cur);
            if(level <= limitLevel) {
                return cur;
            }
        }
        return 0;
    }

    override public string ToString()
    {
        return "dmMatenData:" + baseElementNo;
    }

    public string Dump()
    {
        var sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a header line, then each rank entry indented two more spaces.
    /// </summary>
    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append(ToString());
        sb.Append("\n");
        tab += "  ";

        foreach(var maten in matens) {
            maten.Dump(sb, tab);
        }
    }

    /// <summary>
    /// Both baseElementNo and matens are required. matens is cleared before the presence check, so
    /// a document without "matens" leaves the list empty.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject) {
            return Log("matendata not object");
        }

        if(!json.GetField(ref baseElementNo, "baseElementNo")) {
            return Log("baseElementNo");
        }

        matens.Clear();

        if(!json.HasField("matens")) {
            return Log("matens not found");
        }
        if(!ParseList(json["matens"], ref matens)) {
            return Log("matens broken format");
        }

        return true;
    }

    public void Write(Writer writer)
    {
        writer.BeginObject();
        writer.Write("baseElementNo", baseElementNo);
        writer.Write("matens", matens);
        writer.EndObject();
    }

    /// <summary>
    /// Walks upward from index 1, so each entry fills its gaps from the already-filled entry before
    /// it and a name can propagate across several ranks. If only entry 0 sets gp to "a", entries 1
    /// and 2 both end with "a", while an entry that sets its own gp passes that value on instead.
    /// Walking downward would copy a name only one step.
    /// </summary>
    public void SetBaseMaten()
    {
        for(int i = 1; i < matens.Count; i++) {
            matens[i].textures.CopyFromIfNull(
                matens[i-1].textures);
        }
    }

    /// <summary>
    /// Keeps only a non-null result, so if Find gives null the lookup repeats on the next call.
    /// </summary>
    dmElementData GetBaseElementSpec()
    {
        if (baseElementSpec_ == null) {
            baseElementSpec_ = dmElementDataSet.Get().Find(baseElementNo);
        }
        return baseElementSpec_;
    }

    /// <summary>
    /// Writes through dmCrypt to a path ending in baseElementNo, the same path Load builds from its
    /// number, so Load(baseElementNo) reads this object back.
    /// </summary>
    public bool Save()
    {
        return dmCrypt.WriteToFile("/spec/matendata/" + baseElementNo, this);
    }

    /// <summary>
    /// Returns null rather than a partly filled object when the file can't be loaded.
    /// </summary>
    public static dmMatenData Load(int no)
    {
        var ret = new dmMatenData();
        if (!dmCrypt.LoadFromFile("/spec/matendata/" + no, ret)) {
            return null;
        }
        return ret;
    }
}
