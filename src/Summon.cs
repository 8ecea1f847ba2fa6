/*
 * Holds summon definitions. Each dmSummonData has rate groups, buttons, optional guarantee groups,
 * presents and display asset paths. dmSummonDataSet.Parse takes the downloaded "summonset" JSON
 * and parses every entry. It writes each entry to its own file under /spec/summonset/, then writes
 * a list file of entry numbers. No entry is kept in memory, so Find, Dump and Write reload entries
 * from those files on every call. Load is a coroutine that fetches the JSON and marks the spec
 * cache only when Parse succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// One summon entry. Parse fills every field from a JSON object, and Write emits the same keys so a
/// written entry parses back. index is not part of the JSON; dmSummonDataSet.Parse assigns it from
/// the entry's position in the array.
/// </summary>
public class dmSummonData : JsonTool.IJsonConvetable
{
    public enum Genre {
        Premium,
        Friend,
    }
    public enum Policy {
        GuaranteeRare5,
        GuaranteeRare4,
        GuaranteeDaemon,
        PayOnly,
        OnceDay,
        Once,
    }
    /// <summary>
    /// Pairs a ratio value with a list of chara numbers; Parse requires both keys.
    /// </summary>
    public class GroupData : JsonTool.IJsonConvetable
    {
        public float ratio;
        public List<int> charas = new List<int>();

        /// <summary>
        /// Presence of both keys is checked before either is read, so a missing key and a malformed
        /// value log different messages; every failure returns through JsonTool.Log.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject) return JsonTool.Log("must be object");
            if (!json.HasField("charas")) return JsonTool.Log("charas");
            if (!json.HasField("ratio")) return JsonTool.Log("ratio");

            if (!JsonTool.ParseList(json["charas"], ref charas)) return JsonTool.Log("charas parse");
            if (!json.GetField(ref ratio, "ratio")) return JsonTool.Log("ratio parse");

            return true;
        }
        /// <summary>
        /// Writes the same two keys Parse requires, so the output parses back into an equal group.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();

            writer.Write("charas", charas);
            writer.Write("ratio", ratio);

            writer.EndObject();
        }
        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }
        /// <summary>
        /// Appends one line such as "Group:[0.5]1,2,3" for ratio 0.5 and charas 1,2,3, prefixed by
        /// tab; the ratio bracket is followed directly by the list with no separator.
        /// </summary>
        public void Dump(StringBuilder sb, string tab = "")
        {
            sb.Append(tab);
            sb.Append("Group:[");
            sb.Append(ratio);
            sb.Append("]");

            for(int i=0;i < charas.Count;i++){
                if(i > 0){
                    sb.Append(",");
                }
                sb.Append(charas[i]);
            }
            sb.Append("\n");
        }
    }
    /// <summary>
    /// One button of a summon: no identifies it, item and number are matched by FindButton, and a
    /// null item is what FindFreeButton treats as free. The Policy flags in policy are read through
    /// the is* properties.
    /// </summary>
    public class ButtonData : JsonTool.IJsonConvetable
    {
        public int no;
        public dmItemSet item;
        public int number;
        /// <summary>
        /// A set, so each Policy appears at most once; Parse refills it and the properties below
        /// only read it, staying false if it is null.
        /// </summary>
        public HashSet<Policy> policy = new HashSet<Policy>();

        public bool isPayOnly { get {
                return policy != null && policy.Contains(Policy.PayOnly);
            } }
        public bool isOnceDay { get {
                return policy != null && policy.Contains(Policy.OnceDay);
            } }
        public bool isOnce { get {
                return policy != null && policy.Contains(Policy.Once);
            } }
        /// <summary>
        /// True when either OnceDay or Once is set.
        /// </summary>
        public bool isNumberLimit { get {
                return isOnceDay || isOnce; ;
            } }
        public bool isGuaranteeRare5 { get {
                return policy != null && policy.Contains(Policy.GuaranteeRare5);
            } }
        public bool isGuaranteeRare4 { get {
                return policy != null && policy.Contains(Policy.GuaranteeRare4);
            } }
        public bool isGuaranteeDaemon { get {
                return policy != null && policy.Contains(Policy.GuaranteeDaemon);
            } }

        /// <summary>
        /// no and number are required; item and policy are optional, and an explicit JSON null is
        /// treated the same as a missing key.
        /// </summary>
        public bool Parse(JSONObject json)
        {
            if (!json.IsObject) return JsonTool.Log("must be object");

            if (!json.GetField(ref no, "no")) return JsonTool.Log("no");
            if (!json.GetField(ref number, "number")) return JsonTool.Log("number");

            if (json.HasField("item") && !json["item"].IsNull) {
                item = new dmItemSet();
                if (!item.Parse(json["item"])) return JsonTool.Log("item parse");
            } else {
                item = null;
            }

            // Cleared before reading so reparsing an existing object keeps no flags from an
            // earlier parse; duplicate names such as ["Once","Once"] merge into one flag.
            policy.Clear();
            if (json.HasField("policy") && !json["policy"].IsNull) {
                var p = json["policy"];
                if (p.IsString) {
                    // OnceDay is only a placeholder for the ref argument; the flag added is
                    // whatever TryParse produced, and parsing stops at the first unrecognized
                    // name.
                    var t = Policy.OnceDay;
                    if (!(JsonTool.TryParse<Policy>(p, ref t))) return JsonTool.Log("policy: " + p.ToString());
                    policy.Add(t);
                } else if (p.IsArray) {
                    foreach (var j in p.list) {
                        var t = Policy.OnceDay;
                        if (!j.IsString) return JsonTool.Log("policy");
                        if (!(JsonTool.TryParse<Policy>(j, ref t))) return JsonTool.Log("policy: " + p.ToString());
                        policy.Add(t);
                    }
                } else {
                    return JsonTool.Log("policy: " + p.ToString());
                }
            }
            return true;
        }
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();

            writer.Write("no", no);
            // A null item and an empty policy set are left out, which Parse reads back as a null
            // item and no flags, so a written button round-trips.
            if (item != null) {
                writer.Write("item", item);
            }
            writer.Write("number", number);

            if (policy.Count > 0) writer.Write("policy", policy);

            writer.EndObject();
        }
        public string Dump()
        {
            var sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }
        public void Dump(StringBuilder sb, string tab = "")
        {
            sb.Append(tab);
            sb.Append("Button:");
            sb.Append(no);
            if (item != null) {
                sb.Append(item.ToString());
            } else {
                sb.Append("[none]");
            }
            sb.Append(", number:");
            sb.Append(number);
            sb.Append(", policy:");
            if (policy == null || policy.Count == 0) {
                sb.Append("none");
            } else {
                bool b = true;
                foreach (var p in policy) {
                    if (b) { b = false;
                    } else { sb.Append(","); }
                    sb.Append(p);
                }
            }
            sb.Append("\n");
        }

        /// <summary>
        /// True only when the button has an item whose number is not one of the four listed below;
        /// a button with no item is never special.
        /// </summary>
        public bool isSpecialItemSummon { get {
                if (item == null) return false;
                switch(item.no) {
                case dmItemDataSet.JEWEL:
                case dmItemDataSet.SUMMON_CARD:
                case dmItemDataSet.FRIEND_POINT:
                case dmItemDataSet.MASO:
                    return false;
                }
                return true;
            } }

        public bool isSummonCard { get {
                if (item == null) { return false; }
                return (item.no == dmItemDataSet.SUMMON_CARD);
            } }

        /// <summary>
        /// Comparison for List.Sort. Buttons without an item come first, ordered by no. Item
        /// buttons follow by descending rarity of their item data, then by ascending item data no.
        /// Example: free buttons no 3 and 1 sort as 1, 3, and an item of rarity 5 comes before one
        /// of rarity 4. Results come from subtraction, so only the sign matters.
        /// </summary>
        public static int Sorter(ButtonData b1, ButtonData b2)
        {
            if (b1.item == null && b2.item == null) {
                return b1.no - b2.no;
            } else if (b1.item == null) {
                return -1;
            } else if (b2.item == null) {
                return 1;
            }
            var d1 = dmItemDataSet.Get().Find(b1.item.no);
            var d2 = dmItemDataSet.Get().Find(b2.item.no);
            if (d1.rarity != d2.rarity) {
                return d2.rarity - d1.rarity;
            }
            return d1.no - d2.no;
        }
    }

    public int no;
    public string id;
    public Genre genre;
    /// <summary>
    /// Raw genre string from JSON. Write emits this rather than the enum, so a value such as
    /// "Special" maps genre to Premium but is still written back as "Special".
    /// </summary>
    public string genrecode = "Premium";
    public string title;
    public int priority;
    public string url;
    public string icon;
    public string fg_prefix { get {
            return fg != null && fg.StartsWith("/") ? string.Empty : string.Empty;
        } }
    public string fg;
    /// <summary>
    /// Paths starting with "/" get no prefix; any other bg, including null, gets "bg/".
    /// </summary>
    public string bg_prefix { get {
            return bg != null && bg.StartsWith("/") ? string.Empty : "bg/";
        } }
    /// <summary>
    /// File name without directory or extension, e.g. "bg/top01.png" gives "top01"; fg_asset below
    /// follows the same rule.
    /// </summary>
    public string bg_asset { get {
            return bg != null ? Path.GetFileNameWithoutExtension(bg) : null;
        } }
    public string bg;
    public List<int> pickups = new List<int>();
    public List<GroupData> summons = new List<GroupData>();
    public List<ButtonData> buttons = new List<ButtonData>();
    public dmConditionData condition;
    public List<dmRewardData> presents;
    public string presentTitle;
    public string notice;
    public string explain;
    public List<GroupData> guaranteeRare5;
    public List<GroupData> guaranteeRare4;
    public List<GroupData> guaranteeDaemon;
    /// <summary>
    /// Position of this entry in the summonset array, set by dmSummonDataSet.Parse; it is never
    /// read from or written to the JSON.
    /// </summary>
    public int index;
    public bool top;

    /// <summary>
    /// Defaults to true, and Parse sets it back to true when the key is absent.
    /// </summary>
    public bool isDisplayCharacter = true;

    /// <summary>
    /// Lower-cased icon path plus ".bundle", e.g. "Icon/Sum01" becomes "icon/sum01.bundle", or null
    /// with no icon; fg_bundle and bg_bundle use the same rule.
    /// </summary>
    public string icon_bundle {
        get {
            return icon != null ? (icon.ToLower() + ".bundle") : null;
        }
    }

    public string fg_bundle {
        get {
            return fg != null ? (fg.ToLower() + ".bundle") : null;
        }
    }
    public string fg_asset {
        get {
            return fg != null ? Path.GetFileNameWithoutExtension(fg) : null;
        }
    }
    public string bg_bundle {
        get {
            return bg != null ? (bg.ToLower() + ".bundle") : null;
        }
    }

    /// <summary>
    /// An itemno of 0 searches buttons with no item; any other value must equal the item number. In
    /// both cases number must also match. The first match in list order is returned, or null if
    /// none matches.
    /// </summary>
    public ButtonData FindButton(int itemno, int number)
    {
        if (itemno != 0) {
            foreach (var b in buttons) {
                if (b.item != null && b.item.no == itemno && b.number == number) { return b; }
            }
        } else {
            foreach (var b in buttons) {
                if (b.item == null && b.number == number) { return b; }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first button with no item, or null; FindFreeButtons returns all of them in list
    /// order as a possibly empty array.
    /// </summary>
    public ButtonData FindFreeButton()
    {
        foreach (var b in buttons) {
            if (b.item == null) { return b; }
        }
        return null;
    }
    public dmSummonData.ButtonData[] FindFreeButtons()
    {
        var l = new List<ButtonData>();
        foreach (var b in buttons) {
            if (b.item == null) { l.Add(b); }
        }
        return l.ToArray();
    }

    /// <summary>
    /// no, id and genre are required. Other scalar fields fall back to empty, zero or null when
    /// absent or unreadable, and optional objects and lists become null when their key is missing.
    /// The first malformed section returns through JsonTool.Log, with fields read before it already
    /// changed.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject) return JsonTool.Log("must be object");
        if (!json.HasField("no")) return JsonTool.Log("no not found");
        if (!json.HasField("id")) return JsonTool.Log("id not found");
        if (!json.HasField("genre")) return JsonTool.Log("genre not found");

        // Only the exact string "Friend" selects Genre.Friend; any other string gives Premium.
        if (!json.GetField(ref genrecode, "genre")) return JsonTool.Log("genre broken");
        genre = (genrecode == "Friend") ? Genre.Friend : Genre.Premium;

        if (!json.GetField(ref no, "no")) return JsonTool.Log("no broken");
        if (!json.GetField(ref id, "id")) return JsonTool.Log("id broken");
        if (!json.GetField(ref title, "title")) title = string.Empty;
        if (!json.GetField(ref priority, "priority")) priority = 0;
        if (!json.GetField(ref url, "url")) { url = null; }
        if (!json.GetField(ref icon, "icon")) { icon = null; }
        if (!json.GetField(ref fg, "fg")) { fg = null; }
        if (!json.GetField(ref bg, "bg")) { bg = null; }

        // pickups, summons and buttons never become null: a missing key clears the existing list
        // instead of replacing it.
        if (json.HasField("pickups")) {
            if(!JsonTool.ParseList(json["pickups"], ref pickups)) return JsonTool.Log("pickups broken");
        } else {
            pickups.Clear();
        }

        if (json.HasField("summons")) {
            if (!JsonTool.ParseList(json["summons"], ref summons)) return JsonTool.Log("summons broken");
        } else {
            summons.Clear();
        }

        if (json.HasField("buttons")) {
            if (!JsonTool.ParseList(json["buttons"], ref buttons)) return JsonTool.Log("buttons broken");
        } else {
            buttons.Clear();
        }

        // condition is rebuilt as a new object on each parse, and a missing key leaves it null so
        // Write and Dump skip it.
        if (json.HasField("condition")) {
            condition = new dmConditionData();
            if (!condition.Parse(json["condition"])) return JsonTool.Log("condition broken");
        } else {
            condition = null;
        }

        if (json.HasField("presents")) {
            presents = new List<dmRewardData>();
            if (!JsonTool.ParseList(json["presents"], ref presents)) return JsonTool.Log("presents broken");
        } else {
            presents = null;
        }

        // An empty presentTitle becomes null here so the default below can apply.
        if (json.HasField("presentTitle")) {
            if (!json.GetField(ref presentTitle, "presentTitle")) return JsonTool.Log("presentTitle broken");
            if (string.IsNullOrEmpty(presentTitle)) presentTitle = null;
        }
        // presentTitle is kept only when presents exist. With presents but no explicit title, a
        // fixed text is used, built from title when title is non-null. Without presents, any given
        // presentTitle is dropped.
        if (presents != null) {
            if (presentTitle == null) presentTitle = (title == null ? "諸悪召喚のお礼として" : title + "お礼として");
        } else {
            presentTitle = null;
        }

        // The two-character sequence backslash-n in notice, and likewise in explain below, becomes
        // a real line break, and an empty value becomes null.
        if (json.HasField("notice")) {
            if (!json.GetField(ref notice, "notice")) return JsonTool.Log("notice");
            if (string.IsNullOrEmpty(notice)) { 
                notice = null;
            } else {
                notice = notice.Replace("\\n", "\n");
            }
        } else {
            notice = null;
        }

        if (json.HasField("explain")) {
            if (!json.GetField(ref explain, "explain")) return JsonTool.Log("explain broken");
            if (string.IsNullOrEmpty(explain)) {
                explain = null;
            } else {
                explain = explain.Replace("\\n", "\n");
            }
        } else {
            explain = null;
        }

        if (json.HasField("guaranteeRare5")) {
            guaranteeRare5 = new List<GroupData>();
            if (!JsonTool.ParseList(json["guaranteeRare5"], ref guaranteeRare5)) return JsonTool.Log("guaranteeRare5 broken");
        } else {
            guaranteeRare5 = null;
        }

        if (json.HasField("guaranteeRare4")) {
            guaranteeRare4 = new List<GroupData>();
            if (!JsonTool.ParseList(json["guaranteeRare4"], ref guaranteeRare4)) return JsonTool.Log("guaranteeRare4 broken");
        } else {
            guaranteeRare4 = null;
        }

        if (json.HasField("guaranteeDaemon")) {
            guaranteeDaemon = new List<GroupData>();
            if (!JsonTool.ParseList(json["guaranteeDaemon"], ref guaranteeDaemon)) return JsonTool.Log("guaranteeDaemon broken");
        } else {
            guaranteeDaemon = null;
        }

        // A bool is used as is, a number is true when greater than zero, and a string is true
        // unless exactly "false", so "False" gives true. JSON null gives false; any other type
        // fails the parse.
        if (json.HasField("isDisplayCharacter")) {
            var j = json["isDisplayCharacter"];
            if (j.IsBool) {
                isDisplayCharacter = j.b;
            } else if (j.IsNumber) {
                isDisplayCharacter = j.i > 0;
            } else if (j.IsString) {
                isDisplayCharacter = (j.str != "false" );
            } else if (j.IsNull) {
                isDisplayCharacter = false;
            } else {
                return JsonTool.Log("isDisplayCharacter broken: " + json.ToString());
            }
        } else {
            isDisplayCharacter = true;
        }

        // Empty strings become null so the bundle and asset properties return null for them and
        // Write omits icon, fg and bg.
        if (string.IsNullOrEmpty(url)) url = null;
        if (string.IsNullOrEmpty(icon)) icon = null;
        if (string.IsNullOrEmpty(fg)) fg = null;
        if (string.IsNullOrEmpty(bg)) bg = null;
        return true;
    }
    /// <summary>
    /// title, priority, url, pickups and isDisplayCharacter are always written, url even when null;
    /// other optional values are written only when non-null, matching how Parse treats missing
    /// keys.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write("no", no);
        writer.Write("id", id);
        writer.Write("genre", genrecode);

        writer.Write("title", title);
        writer.Write("priority", priority);
        writer.Write("url", url);
        if (icon != null) { writer.Write("icon", icon); }
        if (fg != null) { writer.Write("fg", fg); }
        if (bg != null) { writer.Write("bg", bg); }

        writer.Write("pickups", pickups);

        if (summons != null) writer.Write("summons", summons);
        if (buttons != null) writer.Write("buttons", buttons);
        if (condition != null) writer.Write("condition", condition);
        if (presents != null) { writer.Write("presents", presents); }
        if (presentTitle != null) { writer.Write("presentTitle", presentTitle); }
        if (notice != null) { writer.Write("notice", notice); }
        if (explain != null) { writer.Write("explain", explain); }

        if (guaranteeRare5 != null) writer.Write("guaranteeRare5", guaranteeRare5);
        if (guaranteeRare4 != null) writer.Write("guaranteeRare4", guaranteeRare4);
        if (guaranteeDaemon != null) writer.Write("guaranteeDaemon", guaranteeDaemon);
        writer.Write("isDisplayCharacter", isDisplayCharacter);

        writer.EndObject();
    }
    public string Dump()
    {
        var sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }
    /// <summary>
    /// Multi-line debug text: a header with index, no, id and genre code, then one indented line
    /// per set field, with groups, buttons, condition and presents nested at deeper indents.
    /// </summary>
    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append("dmSummonData:");
        sb.Append(index);
        sb.Append(":");
        sb.Append(no);
        sb.Append(":");
        sb.Append(id);
        sb.Append("[");
        sb.Append(genrecode);
        sb.Append("]");
        sb.Append("\n");

        if (title != null) {
            sb.Append(tab);
            sb.Append("  title:");
            sb.Append(title);
            sb.Append("\n");
        }

        sb.Append(tab);
        sb.Append("  priority:");
        sb.Append(priority);
        sb.Append("\n");

        if (url != null) {
            sb.Append(tab);
            sb.Append("  url:");
            sb.Append(url);
            sb.Append("\n");
        }

        if (icon != null) {
            sb.Append(tab);
            sb.Append("  icon:");
            sb.Append(icon);
            sb.Append("\n");
        }
        if (fg != null) {
            sb.Append(tab);
            sb.Append("  fg:");
            sb.Append(fg);
            sb.Append("\n");
        }
        if (bg != null) {
            sb.Append(tab);
            sb.Append("  bg:");
            sb.Append(bg);
            sb.Append("\n");
        }

        {
            bool b = true;
            sb.Append(tab);
            sb.Append("  pickups:");
            foreach (var p in pickups) {
                if (b) { b = false; } else { sb.Append(","); }
                sb.Append(p);
            }
        }
        // Groups and then buttons are dumped in list order, one indent level deeper than the
        // header.
        foreach (var s in summons) {
            s.Dump(sb, tab + "  ");
        }

        foreach (var b in buttons) {
            b.Dump(sb, tab + "  ");
        }

        if (condition != null) {
            condition.Dump(sb, tab + "  ");
        }

        if (presentTitle != null) {
            sb.Append(tab);
            sb.Append("  presentTitle:");
            sb.Append(presentTitle);
            sb.Append("\n");
        }
        if (presents != null) {
            sb.Append(tab);
            sb.Append("  presents:\n");
            foreach (var r in presents) {
                r.Dump(sb, tab + "    ");
            }
        }

        if (notice != null) {
            sb.Append(tab);
            sb.Append("  notice:");
            sb.Append(notice);
            sb.Append("\n");
        }

        if (explain != null) {
            sb.Append(tab);
            sb.Append("  explain:");
            sb.Append(explain);
            sb.Append("\n");
        }

        if (guaranteeRare5 != null) {
            sb.Append(tab); sb.Append("  guaranteeRare5");
            foreach (var g in guaranteeRare5) {
                g.Dump(sb, tab + "    ");
            }
        }
        if (guaranteeRare4 != null) {
            sb.Append(tab); sb.Append("  guaranteeRare4");
            foreach (var g in guaranteeRare4) {
                g.Dump(sb, tab + "    ");
            }
        }
        if (guaranteeDaemon != null) {
            sb.Append(tab); sb.Append("  guaranteeDaemon");
            foreach (var g in guaranteeDaemon) {
                g.Dump(sb, tab + "    ");
            }
        }

        sb.Append(tab);
        sb.Append("  isDisplayCharacter:");
        sb.Append(isDisplayCharacter);
        sb.Append("\n");
    }
}

public class dmSummonDataSet : JsonTool.IJsonConvetable
{
    /// <summary>
    /// Created by Get on first use and then shared; the instance holds no entry data, only the file
    /// access methods.
    /// </summary>
    private static dmSummonDataSet instance_;

    public dmSummonDataSet(){}

    public static dmSummonDataSet Get(){
        if(instance_== null){
            instance_ = new dmSummonDataSet();
        }
        return instance_;
    }

    public static dmSummonDataSet Instance {
        get {
            return dmSummonDataSet.Get();
        }
    }

    //------------------------------------------------------------------------------
    // 検索
    //------------------------------------------------------------------------------
    public dmSummonData Find(int no) {
        // Reads the entry from its cache file on every call and returns null if the file cannot be
        // loaded.
        dmSummonData item = new dmSummonData();
        if (!dmCrypt.LoadFromFile(item_cache_path(no), item)) {
            return null;
        }
        return item;
    }

    //------------------------------------------------------------------------------
    // Load
    //------------------------------------------------------------------------------
    public IEnumerator Load(){
        Debug.Log("LoadSummonSet at " + Time.realtimeSinceStartup);
        // Fetches summonset.json; if the fetch fails or reports that the cache is in use, nothing
        // is parsed and the files on disk stay as they are.
        dmLoadSpecNoSaveCache loader  = new dmLoadSpecNoSaveCache("/summonset.json");
        yield return loader.Load();
        if (!loader.success || loader.usecache) {
            yield break;
        }
        JSONObject json = new JSONObject(loader.data);
        // The spec cache is marked only after every entry file and the list file were written.
        if (Parse(json)) {
            dmLoadSpec.SetSpecCache("summonset");
        }
    }

    //------------------------------------------------------------------------------
    // Dump
    //------------------------------------------------------------------------------
    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        Dump(sb);
        return sb.ToString();
    }
    public void Dump(StringBuilder sb, string tab = "")
    {
        // Entries are dumped in list-file order; entries whose file fails to load are skipped, and
        // nothing is appended if the list file cannot be read.
        List<int> l = LoadNoListFromCache();
        if (l == null) { return; }
        foreach (var no in l) {
            var item = new dmSummonData();
            if (dmCrypt.LoadFromFile(item_cache_path(no), item)) {
                item.Dump(sb, tab);
            }
        }
    }

    //------------------------------------------------------------------------------
    // Json
    //------------------------------------------------------------------------------

    public bool Parse(JSONObject json)
    {
        // Accepts either an object wrapping the entries in a "summonset" field or the entries
        // directly; an object also passes the next check, and its list is iterated.
        if(json.IsObject && json.HasField("summonset")) { json = json["summonset"]; }
        if (!json.IsArray && !json.IsObject) return JsonTool.Log("must be array");

        // ri counts entries in array order, so the first entry in the JSON gets index 0.
        int ri = 0;
        JsonList jl = new JsonList();
        foreach (var jo in json.list) {
            var item = new dmSummonData();
            if (!item.Parse(jo)) return JsonTool.Log("broken");

            item.index = ri++;
            // Each entry is written as soon as it parses, so a later failure leaves earlier entry
            // files updated while the list file still holds the previous numbers. Two entries with
            // the same no share one file, with the later overwriting the earlier, while the list
            // records that no twice.
            if(!dmCrypt.WriteToFile(item_cache_path(item.no), item)) return JsonTool.Log("spec write");
            jl.list.Add(item.no);
        }
        if(!dmCrypt.WriteToFile(list_cache_path, jl)) return JsonTool.Log("list write");
        return true;
    }
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginArray();

        // Rebuilds the array from the cache and skips numbers whose file no longer loads, so the
        // output can hold fewer entries than the list.
        var l = LoadNoListFromCache();
        if (l != null) {
            foreach (var no in l) {
                var item = Find(no);
                if (item == null) { continue; }
                writer.Write(item);
            }
        }

        writer.EndArray();
    }

    //------------------------------------------------------------------------------
    // Cache
    //------------------------------------------------------------------------------
    private List<int> LoadNoListFromCache()
    {
        // Returns null when the list file cannot be read; Dump and Write then treat the set as
        // empty.
        JsonList jl = new JsonList();
        if(!dmCrypt.LoadFromFile(list_cache_path, jl)) return null;
        return jl.list;
    }
    private string cache_path { get { return "/spec/summonset/"; } }
    /// <summary>
    /// For no 12 the path is "/spec/summonset/12.ps".
    /// </summary>
    private string item_cache_path(int no) { return cache_path + no.ToString() + ".ps"; }
    private string list_cache_path { get { return cache_path + "list.ps";} }

    /// <summary>
    /// Wraps the list of entry numbers so it can be stored through dmCrypt like an entry; it reads
    /// and writes a bare JSON array of ints.
    /// </summary>
    private class JsonList : JsonTool.IJsonConvetable
    {
        public List<int> list = new List<int>();

        public bool Parse(JSONObject json){ return JsonTool.ParseList(json, ref list); }
        public void Write(JsonTool.Writer writer){ writer.Write(list); }
    }
}
