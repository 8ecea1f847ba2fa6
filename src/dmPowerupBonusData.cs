/*
 * Describes one powerup bonus: the element it belongs to, a genre saying what it does, and the
 * payload that genre needs. The payload is a replacement active skill, a passive skill, a buff, a
 * target element number or a flavor text. Parse checks the shared keys, resets optional ones to
 * defaults, then reads only the payload for the parsed genre. Write mirrors Parse and skips keys
 * whose value equals the parse default. Dump and formattedExplain give debug and display text, and
 * dmPowerupBonusDataSet keys instances by no.
 */
using System.Text;

// 強化ボーナスデータ
public class dmPowerupBonusData : JsonTool.IJsonConvetable
{
    // ボーナス種類
    public enum Genre
    {
        ChangeActiveSkill,      // アクティブスキル変更
        ChangePassiveSkill,     // パッシブスキル変更
        AddPassiveSkill,        // パッシブスキル追加
        AddBuff,                // バフ付与
        ChangeElement,          // 能力変化
        AddFlavorText,          // 解説追加
    }

    // ボーナス番号(keyにもする)
    public int no;

    // ボーナスID
    public string id;

    // 付加された元の個体No
    public int elementNo;

    // ボーナス種類
    public Genre genre;

    // 置き換えするインデックス
    public int index;

    // 優先度
    public int priority;

    // アクティブスキル変更時のアクティブスキル
    public dmActiveSkillData activeSkill;

    // パッシブスキル変更時のパッシブスキル
    public dmPassiveSkillData passiveSkill;

    // バフ付与時のバフ
    public dmBuffData buff;

    // 解説説明時のメッセージ
    public string flavorText;

    // 変化させる先の個体No
    public int changeElementNo;

    /// <summary>
    /// Leaves every field at its type default, for callers that fill the object afterwards through
    /// Parse.
    /// </summary>
    public dmPowerupBonusData()
    {

    }

    /// <summary>
    /// The result of Parse is not passed on, so this constructor cannot report incomplete JSON.
    /// Fields read before a failing key keep the values they were given.
    /// </summary>
    public dmPowerupBonusData(JSONObject json)
    {
        this.Parse(json);
    }

    /// <summary>
    /// Copies every field. passiveSkill is shared with other rather than cloned, so changes made
    /// through one bonus show in both.
    /// </summary>
    public dmPowerupBonusData(dmPowerupBonusData other)
    {
        this.no = other.no;
        this.id = other.id;
        this.elementNo = other.elementNo;
        this.genre = other.genre;
        this.index = other.index;
        this.priority = other.priority;
        this.activeSkill = other.activeSkill;
        this.passiveSkill = other.passiveSkill;
        this.buff = other.buff;
        this.changeElementNo = other.changeElementNo;
        this.flavorText = other.flavorText;
    }

    // 追加文字列を取得
    public string formattedExplain
    {
        get
        {
            string str = string.Empty;

            // Looks up the source element by elementNo. When none is found, the text starts
            // directly with the genre phrase.
            dmElementData data = dmElementDataSet.Get().Find(this.elementNo);
            if (data != null)
            {
                str = data.name + "の";
            }

            // Each genre appends a fixed phrase. A genre value outside the enum adds nothing,
            // leaving only the element prefix or an empty string.
            switch (this.genre)
            {
            case Genre.ChangeActiveSkill:
                str += "アクティブスキルを変更する強化ボーナス";
                break;
            case Genre.ChangePassiveSkill:
                str += "パッシブスキルを変更する強化ボーナス";
                break;
            case Genre.AddPassiveSkill:
                str += "パッシブスキルを追加する強化ボーナス";
                break;
            case Genre.AddBuff:
                str += "バフを付与する強化ボーナス";
                break;
            case Genre.ChangeElement:
                str += "能力変化を行う強化ボーナス";
                break;
            case Genre.AddFlavorText:
                str += "解説文言を追加する強化ボーナス";
                break;
            }
            
            return str;
        }
    }

    public string Dump()
    {
        StringBuilder sb = new StringBuilder();
        this.Dump(sb);
        return sb.ToString();
    }
    /// <summary>
    /// Writes no (with id only when set), then elementNo, genre, priority and index, then only the
    /// payload that matches genre, indented two more spaces. A missing skill or buff is skipped
    /// without output.
    /// </summary>
    public void Dump(StringBuilder sb, string tab = "")
    {
        sb.Append(tab);
        sb.Append("dmPowerupBonusData:");
        sb.Append(this.no);
        if (this.id != null)
        {
            sb.Append(":");
            sb.Append(this.id);
        }
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  elementNo:");
        sb.Append(this.elementNo);
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  genre:");
        sb.Append(this.genre);
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  priority:");
        sb.Append(this.priority);
        sb.Append("\n");

        sb.Append(tab);
        sb.Append("  index:");
        sb.Append(this.index);
        sb.Append("\n");

        switch (this.genre)
        {
        case Genre.ChangeActiveSkill:
            if (this.activeSkill != null)
            {
                this.activeSkill.Dump(sb, tab + "  ");
            }
            break;
        case Genre.ChangePassiveSkill:
        case Genre.AddPassiveSkill:
            if (this.passiveSkill != null)
            {
                this.passiveSkill.Dump(sb, tab + "  ");
            }
            break;
        case Genre.AddBuff:
            if (this.buff != null)
            {
                this.buff.Dump(sb, tab + "  ");
            }
            break;
        case Genre.ChangeElement:
            sb.Append(tab);
            sb.Append("  changeElementNo:");
            sb.Append(this.changeElementNo);
            sb.Append("\n");
            break;
        case Genre.AddFlavorText:
            sb.Append(tab);
            sb.Append("  flavor:");
            sb.Append(this.flavorText);
            sb.Append("\n");
            break;
        }

    }

    // JsonToolのパース
    public bool Parse(JSONObject json)
    {
        if (json.IsObject == false)
        {
            return JsonTool.Log("MUST BE OBJECT");
        }

        // All three required keys are checked for presence before any value is read, so a missing
        // one fails before no, elementNo or genre change.
        if (json.HasField("no") == false)
        {
            return JsonTool.Log( "no NOT FOUND");
        }

        if (json.HasField("elementNo") == false)
        {
            return JsonTool.Log("elementNo NOT FOUND");
        }

        if (json.HasField("genre") == false)
        {
            return JsonTool.Log("genre NOT FOUND");
        }

        if (json.GetField(ref this.no, "no") == false)
        {
            return JsonTool.Log( "broken: no");
        }

        if (json.GetField(ref this.elementNo, "elementNo") == false)
        {
            return JsonTool.Log("broken: elementNo");
        }

        if (JsonTool.TryParse(json["genre"], ref this.genre) == false)
        {
            return JsonTool.Log("broken: genre");
        }

        // An absent key resets id to null and index and priority to 0, so reparsing an object
        // keeps no earlier values. Write omits these fields at exactly these defaults.
        if (json.HasField("id"))
        {
            if (json.GetField(ref this.id, "id") == false)
            {
                return JsonTool.Log("broken: id");
            }
        }
        else
        {
            this.id = null;
        }

        if (json.HasField("index"))
        {
            if (json.GetField(ref this.index, "index") == false)
            {
                return JsonTool.Log("broken: index");
            }
        }
        else
        {
            this.index = 0;
        }

        // 優先度フィールドパース
        if (json.HasField("priority"))
        {
            if (json.GetField(ref this.priority, "priority") == false)
            {
                return JsonTool.Log("broken: priority");
            }
        }
        else
        {
            this.priority = 0;
        }

        // Clears the genre payloads before the switch. After a successful parse, activeSkill,
        // passiveSkill and buff are non-null only for their own genre, and changeElementNo is 0
        // unless the genre is ChangeElement.
        this.activeSkill = null;
        this.passiveSkill = null;
        this.buff = null;
        this.changeElementNo = 0;

        switch (this.genre)
        {
        // Each payload genre requires its own key. A missing or unreadable payload fails the whole
        // parse.
        case Genre.ChangeActiveSkill:
            if(json.HasField("activeSkill") == false)
            {
                return JsonTool.Log("NOT FOUND: activeSkill");
            }
            this.activeSkill = new dmActiveSkillData();
            if(this.activeSkill.Parse(json["activeSkill"]) == false)
            {
                return JsonTool.Log("broken: activeSkill");
            }
            break;
        // Both passive-skill genres share one key and one field.
        case Genre.ChangePassiveSkill:
        case Genre.AddPassiveSkill:
            if (json.HasField("passiveSkill") == false)
            {
                return JsonTool.Log("NOT FOUND: passiveSkill");
            }
            this.passiveSkill = new dmPassiveSkillData();
            if (this.passiveSkill.Parse(json["passiveSkill"]) == false)
            {
                return JsonTool.Log("broken: passiveSkill");
            }
            break;
        case Genre.AddBuff:
            if (json.HasField("buff") == false)
            {
                return JsonTool.Log("NOT FOUND: buff");
            }
            this.buff = new dmBuffData();
            if (this.buff.Parse(json["buff"]) == false)
            {
                return JsonTool.Log("broken: buff");
            }
            break;
        case Genre.ChangeElement:
            if (json.HasField("changeElementNo") == false)
            {
                return JsonTool.Log("NOT FOUND: changeElementNo");
            }
            if (json.GetField(ref this.changeElementNo, "changeElementNo") == false)
            {
                return JsonTool.Log("broken: changeElementNo");
            }
            break;
        case Genre.AddFlavorText:
            // The text is accepted under four keys, tried in the order flavor, flavorText, Flavor,
            // option. The first key present is used and the others are ignored; if none is
            // present, the parse fails.
            if (json.HasField("flavor") == true)
            {
                if (json.GetField(ref this.flavorText, "flavor") == false)
                {
                    return JsonTool.Log("broken: flavor");
                }
            }
            else if (json.HasField("flavorText") == true)
            {
                if (json.GetField(ref this.flavorText, "flavorText") == false)
                {
                    return JsonTool.Log("broken: flavorText");
                }
            }
            else if (json.HasField("Flavor") == true)
            {
                if (json.GetField(ref this.flavorText, "Flavor") == false)
                {
                    return JsonTool.Log("broken: Flavor");
                }
            }
            else if (json.HasField("option") == true)
            {
                if (json.GetField(ref this.flavorText, "option") == false)
                {
                    return JsonTool.Log("broken: option");
                }
            }
            else
            {
                return JsonTool.Log("Not Fround FlavorText");
            }
            break;
        }

        return true;
    }

    /// <summary>
    /// Writes id, priority and index only when they differ from the values Parse substitutes for a
    /// missing key. The payload goes under the single key chosen by genre.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write<int>("no", this.no);
        if (this.id != null)
        {
            writer.Write<string>("id", this.id);
        }
        writer.Write<int>("elementNo", this.elementNo);
        writer.Write<Genre>("genre", this.genre);

        if(this.priority != 0)
        {
            writer.Write<int>("priority", this.priority);
        }

        if (this.index != 0)
        {
            writer.Write<int>("index", this.index);
        }

        switch (this.genre)
        {
        case Genre.ChangeActiveSkill:
            writer.Write<dmActiveSkillData>("activeSkill", this.activeSkill);
            break;
        case Genre.ChangePassiveSkill:
        case Genre.AddPassiveSkill:
            writer.Write<dmPassiveSkillData>("passiveSkill", this.passiveSkill);
            break;
        case Genre.AddBuff:
            writer.Write<dmBuffData>("buff", this.buff);
            break;
        case Genre.ChangeElement:
            writer.Write<int>("changeElementNo", this.changeElementNo);
            break;
        case Genre.AddFlavorText:
            // Always written as flavor, the first key Parse tries, whichever key the text was read
            // from.
            writer.Write<string>("flavor", this.flavorText);
            break;
        }

        writer.EndObject();
    }
}
