/*
 * Holds item master records read from JSON, recipes that turn inventory items into a reward, item
 * and count pairs, and level-up tables. dmItemData.Parse fills gaps as it reads: the icon comes
 * from id, the bundle from the icon, and the prefix has a default; Write emits keys that Parse
 * accepts again. The icon sprite is loaded on demand through dmBundleManager and released with
 * ClearObject. dmItemlizeData checks dmPlayer's inventory to decide whether a recipe can run.
 * dmLevelupExpDataSet and dmLevelupParamData read per-level tables from the dmParams cache, and
 * LoadParams must run before GetCoef is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Master record for one item. Its identity is the item number `no` alone, so Equals and
/// GetHashCode ignore every other field.
/// </summary>
public class dmItemData : JsonTool.IJsonConvetable {
    // Item numbers of the stones. Item 10 is the stone everything spends (summon, continue),
    // free stones first; the paid and free kinds are numbered after it.
    public enum Id {
        Item_Stone = 10,
        Item_PayStone = 11,
        Item_FreeStone = 12,
    }
    public int no;
    public string id;
    public string name;
    public int rarity;
    /// <summary>
    /// Asset path prefix passed to the bundle manager together with bundle and icon. Parse puts
    /// this value back when the key is missing or empty.
    /// </summary>
    public string prefix = "itemicon/";
    public string bundle;
    public string icon;
    public string explain;

    public bool canUse;
    public bool canDisplay;
    public bool canStack;
    /// <summary>
    /// Parse fills this from a JSON bool or number. true gives the item's own number and false
    /// gives 0, so "dictionary": true on item 12 stores 12. A number is stored as it is.
    /// </summary>
    public int dictionary;

    /// <summary>
    /// Null when the JSON has neither "capability" nor "capabilities". A single object becomes a
    /// one-element list.
    /// </summary>
    public List<dmCapabilityData> capabilities;
    public string specialModel;

    //--------
    public Sprite sprite;

    /// <summary>
    /// True once LoadIcon has made a sprite, and false again after ClearObject.
    /// </summary>
    public bool loaded {
        get { return sprite != null; }
    }
    public bool HasCapabitiry(dmCapabilityData.Type capability) {
        return GetCapabitiry(capability) != null;
    }
    /// <summary>
    /// Linear search that returns the first capability whose type matches. It returns null when the
    /// list is null or nothing matches, and HasCapabitiry turns that null into false.
    /// </summary>
    public dmCapabilityData GetCapabitiry(dmCapabilityData.Type capability) {
        if (capabilities == null) {
            return null;
        }
        return capabilities.Find((dmCapabilityData spec) => {
            return spec.type == capability;
        });
    }

    /// <summary>
    /// Coroutine that yields on the bundle manager's load. An existing sprite ends it at once, so
    /// calling it again does not load again. The sprite spans the whole texture with its pivot at
    /// the bottom-left corner. If the texture comes back null, sprite stays null and loaded stays
    /// false.
    /// </summary>
    public IEnumerator LoadIcon() {
        if (sprite != null) {
            yield break;
        }
        yield return dmBundleManager.Get().LoadAsset<Texture2D>(prefix, bundle, icon, (Texture2D texture, bool r, string m) => {
            if (texture != null) {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
        });
    }
    /// <summary>
    /// Destroys only the Sprite object made in LoadIcon; nothing is done here with the texture it
    /// was built from.
    /// </summary>
    public void ClearObject() {
        if (sprite == null) {
            return;
        }
        UnityEngine.MonoBehaviour.Destroy(sprite);
        sprite = null;
    }
    //--- equals, hashcode
    public override int GetHashCode() {
        // Hashes the same field Equals compares, so equal items land in the same bucket of a
        // dictionary or set.
        return no.GetHashCode();
    }
    public override bool Equals(object obj) {
        if (obj == null || GetType() != obj.GetType()) {
            return false;
        }

        dmItemData data = (dmItemData)obj;
        if (!this.no.Equals(data.no)) {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Typed overload with the same rule: only the item number is compared.
    /// </summary>
    public bool Equals(dmItemData other) {
        if (other == null) {
            return false;
        }
        if (!this.no.Equals(other.no)) {
            return false;
        }

        return true;
    }
    override public string ToString() {
        // Yields "dwItemData:5" for item 5 with no id, or "dwItemData:5:abc" when id is "abc".
        string tag = "dwItemData:" + no.ToString();
        if (id != null) {
            tag += ":" + id;
        }
        return tag;
    }
    public string Dump() {
        var sb = new System.Text.StringBuilder();
        Dump(sb);

        return sb.ToString();
    }
    /// <summary>
    /// Writes a header line at the given indent, then each field on its own line two spaces deeper.
    /// specialModel appears only when set, and each capability dumps itself at the deeper indent.
    /// It appends to the caller's builder, so nested dumps share one buffer.
    /// </summary>
    public void Dump(System.Text.StringBuilder sb, string tab = "") {
        string tab2 = tab + "  ";

        sb.Append(tab);
        sb.Append("dmItemData:");
        sb.Append(no);
        if (id != null) {
            sb.Append(':');
            sb.Append(id);
        }
        sb.Append(':');
        sb.Append(name);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("rarity:");
        sb.Append(rarity);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("prefix:");
        sb.Append(prefix);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("bundle:");
        sb.Append(bundle);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("icon:");
        sb.Append(icon);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("explain:");
        sb.Append(explain);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("canUse:");
        sb.Append(canUse.ToString());
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("canDisplay:");
        sb.Append(canDisplay.ToString());
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("canStack:");
        sb.Append(canStack.ToString());
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("dictionary:");
        sb.Append(dictionary);
        sb.Append("\n");

        if (specialModel != null) {
            sb.Append(tab2);
            sb.Append("specialModel:");
            sb.Append(specialModel);
            sb.Append("\n");
        }

        if (capabilities != null) {
            foreach (var cap in capabilities) {
                cap.Dump(sb, tab2);
            }
        }
    }
    //--------
    public bool Parse(JSONObject json) {
        // Stops at the first bad field and returns the false that JsonTool.Log gives back. Fields
        // read before that point stay changed. Only "no" is always required. Items with canDisplay
        // set must also carry "name" and "explain".
        if (!json.IsObject) {
            return JsonTool.Log("itemdata not object");
        }

        if (!json.GetField(ref no, "no")) {
            return JsonTool.Log("no");
        }
        if (json.HasField("id")) {
            if (!json.GetField(ref id, "id")) {
                return JsonTool.Log("id");
            }
            // An empty id counts as missing, so the icon fallback below never builds a bare "ic_".
            if (id.Length == 0) {
                id = null;
            }
        }
        else {
            id = null;
        }
        if (json.HasField("rarity")) {
            if (!json.GetField(ref rarity, "rarity")) {
                return JsonTool.Log("rarity");
            }
        }
        else {
            rarity = 0;
        }
        // Reset before reading so that an object parsed a second time does not keep an earlier
        // true.
        canDisplay = false;
        if (json.HasField("canDisplay")) {
            if (!json.GetField(ref canDisplay, "canDisplay")) {
                return JsonTool.Log("canDisplay");
            }
        }
        // This presence check runs before name and explain are read, so a displayable item without
        // them fails here.
        if (canDisplay) {
            if (!json.HasField("name")) {
                return JsonTool.Log("name not found");
            }
            if (!json.HasField("explain")) {
                return JsonTool.Log("explain not found");
            }
        }

        // When the key is absent, name keeps whatever value it held before this call.
        if (json.HasField("name")) {
            if (!json.GetField(ref name, "name")) {
                return JsonTool.Log("name broken");
            }
        }

        // A value that cannot be read is treated as an empty icon and falls through to the
        // fallback below.
        if (json.HasField("icon")) {
            if (!json.GetField(ref icon, "icon")) {
                icon = null;
            }
        }
        // With id "sword" and no icon, icon becomes "ic_sword". With neither an icon nor an id,
        // parsing fails.
        if (string.IsNullOrEmpty(icon)) {
            if (id != null) {
                icon = "ic_" + id;
            }
            else {
                return JsonTool.Log("icon broken");
            }
        }

        // Must come after the icon is settled, because the default bundle is derived from it: icon
        // "ic_Sword" gives "ic_sword.bundle".
        if (json.HasField("bundle")) {
            if (!json.GetField(ref bundle, "bundle")) {
                bundle = null;
            }
            if (string.IsNullOrEmpty(bundle)) {
                bundle = icon.ToLower() + ".bundle";
            }
        }
        else {
            bundle = icon.ToLower() + ".bundle";
        }

        if (json.HasField("prefix")) {
            if (!json.GetField(ref prefix, "prefix")) {
                prefix = null;
            }
            if (string.IsNullOrEmpty(prefix)) {
                prefix = "itemicon/";
            }
        }
        else {
            prefix = "itemicon/";
        }

        if (json.HasField("explain")) {
            if (!json.GetField(ref explain, "explain")) {
                return JsonTool.Log("explain broken");
            }
        }
        canUse = false;
        if (json.HasField("canUse")) {
            // Must be a JSON boolean. A number or a string here fails the whole parse; canStack
            // below follows the same rule.
            if (!json["canUse"].IsBool) {
                return JsonTool.Log("canUse broken");
            }
            canUse = json["canUse"].b;
        }
        canStack = false;
        if (json.HasField("canStack")) {
            if (!json["canStack"].IsBool) {
                return JsonTool.Log("canStack broken");
            }
            canStack = json["canStack"].b;
        }
        dictionary = 0;
        if (json.HasField("dictionary")) {
            JSONObject jdic = json["dictionary"];
            // Bool form: true stores the item's own number and false stores 0.
            if (jdic.IsBool) {
                dictionary = jdic.b ? no : 0;
            }
            else if (jdic.IsNumber) {
                // Number form: the integer value is stored directly, so it can name another item's
                // number.
                dictionary = (int)jdic.i;
            }
            else {
                return JsonTool.Log("dictionary");
            }
        }
        else {
            dictionary = 0;
        }

        if (json.HasField("specialModel")) {
            if (!json.GetField(ref specialModel, "specialModel")) {
                return JsonTool.Log("specialModel");
            }
            if (string.IsNullOrEmpty(specialModel)) {
                specialModel = null;
            }
        }
        else {
            specialModel = null;
        }

        // If both keys are present, "capabilities" wins because it is read second.
        JSONObject jcap = null;
        if (json.HasField("capability")) {
            jcap = json["capability"];
        }
        if (json.HasField("capabilities")) {
            jcap = json["capabilities"];
        }
        if (jcap != null) {
            // Built as a new list, so capabilities from an earlier parse are dropped.
            capabilities = new List<dmCapabilityData>();
            if (jcap.IsObject) {
                dmCapabilityData capdata = new dmCapabilityData();
                if (!capdata.Parse(jcap)) {
                    return JsonTool.Log("capability broken:" + jcap.ToString());
                }
                capabilities.Add(capdata);
            }
            else if (jcap.IsArray) {
                foreach (JSONObject json2 in jcap.list) {
                    dmCapabilityData capdata = new dmCapabilityData();
                    if (!capdata.Parse(json2)) {
                        return JsonTool.Log("capability broken:" + json2.ToString());
                    }
                    capabilities.Add(capdata);
                }
            }
            else {
                return JsonTool.Log("capabilities must be object or array");
            }
        }
        else {
            capabilities = null;
        }
        return true;
    }
    //--------
    public void Write(JsonTool.Writer writer) {
        // id, prefix, specialModel and capabilities are left out when they are at their default or
        // null, and Parse maps each missing key back to that same state. dictionary is written as
        // a number, so it reads back unchanged.
        writer.BeginObject();

        writer.Write("no", no);
        if (id != null) {
            writer.Write("id", id);
        }
        writer.Write("name", name);
        // prefix is written only when it differs from its default. bundle is always written.
        if (prefix != "itemicon/") {
            writer.Write("prefix", prefix);
        }
        writer.Write("bundle", bundle);

        writer.Write("icon", icon);
        writer.Write("explain", explain);
        writer.Write("canUse", canUse);
        writer.Write("canDisplay", canDisplay);
        writer.Write("canStack", canStack);
        writer.Write("dictionary", dictionary);
        if (specialModel != null) {
            writer.Write("specialModel", specialModel);
        }

        if (capabilities != null) {
            writer.Write("capabilities", capabilities);
        }
        writer.EndObject();
    }
}

/// <summary>
/// Recipe that spends materialNumber of item `material` to grant `product`, with an optional
/// condition. index and counter are not part of the JSON: they are set through SetIndex and
/// SetCounter, Parse resets counter to 0, and Write omits both.
/// </summary>
public class dmItemlizeData : JsonTool.IJsonConvetable {
    [SerializeField] private string id_;
    [SerializeField] private int material_;
    [SerializeField] private int materialNumber_;
    [SerializeField] private dmConditionData condition_;
    [SerializeField] private string specialModel_;

    /// <summary>
    /// Created up front so that Parse can fill it in place through product.Parse.
    /// </summary>
    [SerializeField] private dmRewardData product_ = new dmRewardData();

    [SerializeField] private int index_;
    [SerializeField] private int counter_;

    public int index { get { return index_; } }

    public string id { get { return id_; } }
    public int material { get { return material_; } }
    public int materialNumber { get { return materialNumber_; } }
    public dmRewardData product { get { return product_; } }
    public dmConditionData condition { get { return condition_; } }

    public string specialModel { get { return specialModel_; } }

    public int counter { get { return counter_; } }

    public void SetIndex(int index) {
        index_ = index;
    }
    public void SetCounter(int counter) {
        counter_ = counter;
    }

    /// <summary>
    /// Reads dmPlayer.Instance.items, so the player must exist. A recipe needing 3 of an item fails
    /// when the player holds 2 or has no entry for it. Otherwise the condition is checked against
    /// counter, and a null condition passes.
    /// </summary>
    public bool canItemlizable {
        get {
            dmItemSet itemset = null;
            if (!dmPlayer.Instance.items.TryGetValue(material, out itemset)) {
                return false;
            }
            if (itemset.number < materialNumber) {
                return false;
            }
            return condition == null || condition.Check(counter);
        }
    }
    /// <summary>
    /// A recipe without a condition is never limited.
    /// </summary>
    public bool isLimit {
        get {
            if (condition == null) {
                return false;
            }
            return condition.isLimit(counter);
        }
    }
    //--------
    public bool Parse(JSONObject json) {
        // id, material, materialNumber and product are required. condition is optional and built
        // new on each parse, and an empty specialModel is stored as null.
        if (!json.IsObject) {
            return JsonTool.Log("must be object");
        }

        if (!json.GetField(ref id_, "id")) {
            return JsonTool.Log("id");
        }
        if (!json.GetField(ref material_, "material")) {
            return JsonTool.Log("material");
        }
        if (!json.GetField(ref materialNumber_, "materialNumber")) {
            return JsonTool.Log("materialNumber");
        }
        if (!json.HasField("product")) {
            return JsonTool.Log("product");
        }
        if (!product.Parse(json["product"])) {
            return JsonTool.Log("product");
        }

        if (json.HasField("condition")) {
            condition_ = new dmConditionData();
            if (!condition_.Parse(json["condition"])) {
                return JsonTool.Log("condition");
            }
        }
        else {
            condition_ = null;
        }

        if (json.HasField("specialModel")) {
            if (!json.GetField(ref specialModel_, "specialModel")) {
                return JsonTool.Log("specialModel");
            }
            if (string.IsNullOrEmpty(specialModel_)) {
                specialModel_ = null;
            }
        }
        else {
            specialModel_ = null;
        }
        counter_ = 0;
        return true;
    }
    //--------
    public void Write(JsonTool.Writer writer) {
        writer.BeginObject();

        // Only the recipe definition is written, in the shape Parse reads.
        writer.Write("id", id);
        writer.Write("material", material);
        writer.Write("materialNumber", materialNumber);
        writer.Write("product", product);
        if (condition != null) {
            writer.Write("condition", condition);
        }
        if (specialModel != null) {
            writer.Write("specialModel", specialModel);
        }

        writer.EndObject();
    }
}

/// <summary>
/// Pairs an item number with a held count.
/// </summary>
public class dmItemSet : JsonTool.IJsonConvetable {
    public int no = 0; // ID
    public int number; // アイテムの所持数

    public dmItemSet() {
    }
    public dmItemSet(int itemNo, int number) {
        this.no = itemNo;
        this.number = number;
    }
    /// <summary>
    /// Unlike dmItemData, both the number and the count must match. The hash uses only `no`, so
    /// sets that are equal always share a hash.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj == null || GetType() != obj.GetType()) {
            return false;
        }

        dmItemSet other = (dmItemSet)obj;
        if (!no.Equals(other.no)) {
            return false;
        }
        if (!number.Equals(other.number)) {
            return false;
        }
        return true;
    }
    public bool Equals(dmItemSet other) {
        if (other == null) {
            return false;
        }

        if (!no.Equals(other.no)) {
            return false;
        }
        if (!number.Equals(other.number)) {
            return false;
        }
        return true;
    }
    public override int GetHashCode() {
        return no;
    }
    override public string ToString() {
        var sb = new System.Text.StringBuilder();
        sb.Append("[");
        sb.Append(no);
        sb.Append(":");
        sb.Append(number);
        sb.Append("]");

        return sb.ToString();
    }
    public bool Parse(JSONObject json) {
        // A bare number is shorthand for one of that item: 7 gives no 7 and number 1.
        if (json.IsNumber) {
            no = (int)json.i;
            number = 1;
            return true;
        }
        if (!json.IsObject) {
            return JsonTool.Log("itemset not object");
        }

        // "no" takes priority. Otherwise "id" is looked up in dmItemDataSet, so the item master
        // must be loaded before this form is parsed.
        if (!json.GetField(ref no, "no")) {
            string id = null;
            if (!json.GetField(ref id, "id")) {
                return JsonTool.Log("broken format: id => " + json.ToString());
            }
            dmItemData item = dmItemDataSet.Get().Find(id);
            if (item == null) {
                return JsonTool.Log("item not found:" + id);
            }
            no = item.no;
        }
        if (json.HasField("number")) {
            if (!json.GetField(ref number, "number")) {
                return JsonTool.Log("broken format: number");
            }
        }
        else {
            // A missing "number" means a count of one.
            number = 1;
        }

        return true;
    }
    public void Write(JsonTool.Writer writer) {
        writer.BeginObject();

        // Always writes the numeric `no` and never the id, so reading the output back takes the
        // first branch above.
        writer.Write("no", no);
        writer.Write("number", number);

        writer.EndObject();
    }
}

//レベルアップ時の経験値テーブルデータ
public class dmLevelupExpData : JsonTool.IJsonConvetable {
    /// <summary>
    /// totalexp_ holds the cumulative value read from "exp". exp_ is the amount for this level
    /// alone and stays 0 until CalcTotal runs.
    /// </summary>
    private int exp_;
    private int totalexp_;
    private int maso_;

    public int exp {
        get { return exp_; }
    }
    public int totalexp {
        get { return totalexp_; }
    }
    public int maso {
        get { return maso_; }
    }

    public override string ToString() {
        return string.Format("exp:{0}/{1}, maso:{2}", exp, totalexp, maso);
    }

    /// <summary>
    /// Takes the previous level's total, stores the difference, and returns this level's own total
    /// for the next call. With totals 0, 100 and 250, passing 100 to the third entry sets exp to
    /// 150 and returns 250.
    /// </summary>
    public int CalcTotal(int total) {
        exp_ = totalexp_ - total;
        return totalexp;
    }
    public virtual bool Parse(JSONObject json) {
        // All three fields are cleared before any check, so a failed or partial parse leaves
        // zeros. A missing key also leaves 0.
        maso_ = 0;
        exp_ = 0;
        totalexp_ = 0;
        if (!json.IsObject) {
            return JsonTool.Log("must be object or number");
        }
        if (json.HasField("maso")) {
            if (!json.GetField(ref maso_, "maso")) {
                return JsonTool.Log("maso");
            }
        }
        if (json.HasField("exp")) {
            if (!json.GetField(ref totalexp_, "exp")) {
                return JsonTool.Log("exp");
            }
        }

        return true;
    }
    public void Write(JsonTool.Writer writer) {
        writer.BeginObject();
        WriteBody(writer);
        writer.EndObject();
    }
    public virtual void WriteBody(JsonTool.Writer writer) {
        // Zero values are left out, and Parse reads a missing key back as 0. The per-level exp_ is
        // not written.
        if (maso != 0) {
            writer.Write("maso", maso);
        }
        // The running total is written as "exp", matching what Parse reads.
        if (totalexp != 0) {
            writer.Write("exp", totalexp);
        }
    }
}

public partial class dmLevelupExpDataSet<T> where T : dmLevelupExpData, new() {
    /// <summary>
    /// Entry 0 is level 1, and every accessor below subtracts one.
    /// </summary>
    private List<T> items = new List<T>();

    public dmLevelupExpDataSet() {
    }

    //こっちは複数のデータを保持するクラス
    //それぞれのゲーム内パラメータ毎に用意してる
    public static dmLevelupExpDataSet<dmLevelupExpData> CharaExpTable(dmElementData.ElementType elemtype) {
        // Picks a cached table by element type; Circle and Monster share one file. Any other type,
        // or a failed load, gives null. Because the method is static on a generic class, it can be
        // called through any T.
        dmLevelupExpDataSet<dmLevelupExpData> set = null;
        switch (elemtype) {
        case dmElementData.ElementType.Daemon:
            set = new dmLevelupExpDataSet<dmLevelupExpData>();
            if (!set.LoadFromPath("levelup-daemon")) {
                set = null;
            }
            break;
        case dmElementData.ElementType.Circle:
            set = new dmLevelupExpDataSet<dmLevelupExpData>();
            if (!set.LoadFromPath("levelup-monster")) {
                set = null;
            }
            break;
        case dmElementData.ElementType.Monster:
            set = new dmLevelupExpDataSet<dmLevelupExpData>();
            if (!set.LoadFromPath("levelup-monster")) {
                set = null;
            }
            break;
        case dmElementData.ElementType.Gimmick:
            set = new dmLevelupExpDataSet<dmLevelupExpData>();
            if (!set.LoadFromPath("levelup-gimmick")) {
                set = null;
            }
            break;
        }
        return set;
    }
    public static dmLevelupExpDataSet<dmLevelupExpData> MasterSkillExpTable() {
        // Returns null when the cached file cannot be loaded.
        var set = new dmLevelupExpDataSet<dmLevelupExpData>();
        if (!set.LoadFromPath("levelup-masterskill")) {
            return null;
        }
        return set;
    }
    public static dmLevelupExpDataSet<dmLevelupPlayerData> PlayerTable() {
        // Same as above, with entries of type dmLevelupPlayerData.
        var set = new dmLevelupExpDataSet<dmLevelupPlayerData>();
        if (!set.LoadFromPath("levelup-player")) {
            return null;
        }
        return set;
    }
    /// <summary>
    /// Loads from a Resources text asset instead of the cache. If the root is an object holding a
    /// key named after the file, that member is used: path "data/levelup-player" looks for
    /// "levelup-player".
    /// </summary>
    private bool LoadFromResource(string path) {
        TextAsset text = Resources.Load<TextAsset>(path);

        // {"dataname": [
        JSONObject json = new JSONObject(text.text);
        string name = System.IO.Path.GetFileNameWithoutExtension(path);
        if (json.IsObject && json.HasField(name)) {
            json = json[name];
        }
        return LoadFromJson(json);
    }
    /// <summary>
    /// Returns false when dmParams has no cached text for the path. Otherwise it unwraps the root
    /// the same way as the Resources loader.
    /// </summary>
    private bool LoadFromPath(string path) {
        string text = null;
        if (!dmParams.LoadFromCache(path, out text)) {
            return false;
        }

        // {"dataname": [
        JSONObject json = new JSONObject(text);
        string name = System.IO.Path.GetFileNameWithoutExtension(path);
        if (json.IsObject && json.HasField(name)) {
            json = json[name];
        }
        return LoadFromJson(json);
    }

    //[0]がレベル1だが、たまにindexが0で読んでしまうので、その時はレベル1のデータを返す
    //若干後ろめたい処理
    public T this[int index] {
        // Index 3 returns items[2]. An index that is negative or larger than the count throws
        // ArgumentOutOfRangeException from List.
        get {
            if (index == 0) {
                Debug.Log("INDEX IS ZERO");
                index = 1;
            }
            return items[index - 1];
        }
    }

    //レベル(キャラの持っているレベルなどがこっち)
    public T level(int level) {
        // Same mapping as the indexer: a level above the count throws, and 0 is read as 1.
        if (level == 0) {
            Debug.Log("INDEX IS ZERO");
            level = 1;
        }
        return items[level - 1];
    }

    //たくさんあるExpTableから目的のレベルのデータを引っ張ってくるときに使う
    //index+1が経験値テーブルのindexらしい
    public int FindLevel(int totalexp) {
        // Scans from the second entry for the first total greater than totalexp and returns that
        // entry's position, which read as a level is the level just below it. With totals 0, 100
        // and 250, totalexp 150 returns 2 and totalexp 50 returns 1. Anything at or past the last
        // total returns Count, the top level.
        for (int i = 1; i < items.Count; i++) {
            int exp = totalexp;
            T current = items[i];
            if (exp < current.totalexp) {
                return i;
            }
        }
        return items.Count;
    }
}

/// <summary>
/// One coefficient per level, for up to 100 levels. Each instance is one rarity row, or the single
/// enemy row.
/// </summary>
public class dmLevelupParamData {
    private float[] params_;

    //こっちは一つのパラメータのレートと数値を担当
    public dmLevelupParamData() {
        // 100 matches the level cap in ParseParams. Levels that no line fills stay 0.
        params_ = new float[100];
    }

    //レベルを渡すとその時点の倍率を返す
    public float coef(int level) {
        // Level 0 gives 0, and level n reads slot n-1. A level above 100 throws
        // IndexOutOfRangeException.
        if (level == 0) {
            return 0.0f;
        }
        return params_[level - 1];
    }

    //ゲーム内で実際に使われる処理
    public static float GetCoef(dmElementData.ElementType elemtype, int levelupPattern, int rarity, int level) {
        // Enemies use the enemy row whatever their pattern or rarity. Otherwise the pattern picks
        // the table and rarity 1 to 6 picks the row: rarity 3 with pattern 1 reads normal_[2]. An
        // unknown pattern gives 0. LoadParams must have run first, or the static arrays are null.
        if (elemtype == dmElementData.ElementType.Enemy) {
            return enemy_[0].coef(level);
        }
        switch (levelupPattern) {
        case 0: return early_[rarity - 1].coef(level);
        case 1: return normal_[rarity - 1].coef(level);
        case 2: return slowly_[rarity - 1].coef(level);
        }
        return 0.0f;
    }

    //----- static table values
    private static dmLevelupParamData[] early_ = null;
    /// <summary>
    /// These arrays are null until LoadParams runs and null again after Clear.
    /// </summary>
    private static dmLevelupParamData[] normal_ = null;
    private static dmLevelupParamData[] slowly_ = null;
    private static dmLevelupParamData[] enemy_ = null;

    public static void LoadParams() {
        Debug.Log("LoadLevelupParam at " + Time.realtimeSinceStartup);
        // early_ alone serves as the loaded flag, since all four arrays are created together
        // below.
        if (early_ != null) {
            return;
        }
        // Six rows, one per rarity, which matches the rarity - 1 indexing in GetCoef.
        early_ = new dmLevelupParamData[6];
        for (int i = 0; i < 6; ++i) {
            early_[i] = new dmLevelupParamData();
        }
        // If the file is not cached, the rows stay at zero and nothing reports it.
        LoadFromCache("levelup-0early.csv", early_);

        normal_ = new dmLevelupParamData[6];
        for (int i = 0; i < 6; ++i) {
            normal_[i] = new dmLevelupParamData();
        }
        LoadFromCache("levelup-1normal.csv", normal_);

        slowly_ = new dmLevelupParamData[6];
        for (int i = 0; i < 6; ++i) {
            slowly_[i] = new dmLevelupParamData();
        }
        LoadFromCache("levelup-2slowly.csv", slowly_);

        enemy_ = new dmLevelupParamData[1];
        for (int i = 0; i < 1; ++i) {
            enemy_[i] = new dmLevelupParamData();
        }
        LoadFromCache("levelup-3enemy.csv", enemy_);
    }
    /// <summary>
    /// Drops all tables, so the next LoadParams loads them again.
    /// </summary>
    public static void Clear() {
        early_ = null;
        normal_ = null;
        slowly_ = null;
        enemy_ = null;
    }
    public static void CheckParams() {
        CheckParams("early", early_, 6);
        CheckParams("normal", normal_, 6);
        CheckParams("slowly", slowly_, 6);
        CheckParams("enemy", enemy_, 1);
    }
    static void CheckParams(string name, dmLevelupParamData[] param, int length) {
        // Walks the array's own length. Each row's check first makes sure the tables are loaded.
        for (int i=0; i<param.Length; ++i) {
            param[i].CheckParam(name);
        }
    }

    protected static void LoadFromResource(string path, dmLevelupParamData[] levelupParams) {
        TextAsset text = Resources.Load<TextAsset>(path);
        ParseParams(text.text, levelupParams);
    }
    protected static void LoadFromCache(string path, dmLevelupParamData[] levelupParams) {
        string text = null;
        if (!dmParams.LoadFromCache(path, out text)) {
            return;
        }
        ParseParams(text, levelupParams);
    }
    /// <summary>
    /// Each line is one level, starting at level 1. Numeric cells fill tables left to right, cell j
    /// into table j, and cells that do not parse are skipped without using a table slot. The line
    /// "1.0,1.2,x,1.5" sets tables 0 to 2 to 1.0, 1.2 and 1.5 for that level. Extra cells are
    /// dropped. Every line counts as a level, even one with no numbers, and reading stops after 100
    /// lines.
    /// </summary>
    protected static void ParseParams(string text, dmLevelupParamData[] levelupParams) {
        int level = 1;
        System.IO.StringReader reader = new System.IO.StringReader(text);
        while (reader.Peek() >= 0) {
            int j = 0;
            // CSV
            string line = reader.ReadLine();
            string[] values = line.Split(',');
            foreach (var val in values) {
                float temp = 0.0f;

                //その1 CSVから取出し
                if (float.TryParse(val, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out temp)) {
                    levelupParams[j].Set(level, temp);
                    if (++j >= levelupParams.Length) {
                        break;
                    }
                }
            }
            if (++level > 100) {
                break;
            }
        }
    }

    private void Set(int level, float param) {
        // level is 1-based, matching coef.
        params_[level - 1] = param;
    }

    override public string ToString() {
        var sb = new System.Text.StringBuilder();
        // Prints zero-based slots, so slot 0 is level 1.
        for (int i = 0; i < params_.Length; ++i) {
            sb.Append(i);
            sb.Append(':');
            sb.Append(params_[i]);
            sb.Append('\n');
        }
        return sb.ToString();
    }

    //「err_codeが無かったらdefaultを使う」がExp部分だけ現実的じゃなく感じるので
    //各パラメータを書く際に参照式にしないように、チェックメソッドを用意した。
    public void CheckParam(string name) {
        // LoadParams returns at once when the tables already exist, so this only loads them on
        // first use.
        LoadParams();
        if (params_ == null) {
            return;
        }
        for (int i = 1; i < params_.Length; ++i) {
        }
    }
}
