#define OUTPUT_DEBUGLOG

using System.Collections.Generic;

#if OUTPUT_DEBUGLOG
using System.Text;
#endif

public class dmQuestBaseData : JsonTool.IJsonConvetable
{
    // クエスト種別
    public enum Kind {
        Info,
        Group,
        Single = Info,
    }
    
    // 種別
    public Kind kind;

    // 番号
    public int no;

    // 識別子
    public string id;

    // クエスト名
    public string name;
    
    // クエスト捕捉
    public string caption;

    // クエスト捕捉の画像
    public string captionImage;

    // クエストアイコン
    public string icon;

    // ステータス
    public dmQuestData.Status status;

    // 解放条件
    public dmConditionData condition;

    // 発動条件トリガー
    public string triggerExplain;

    // ジャンル
    public dmQuestData.Genre genre;

    // 節
    public int section;

    // 章
    public int chapter;

    // 区間
    public dmQuestData.Campaign campaign;

    // いろいろ特別な専用モデル
    public string specialModel;

    // 表示を許可する条件
    public string lockString;

    // 以下は生成時に解析して決定

    // 背景
    private string bg_;

    public string bg { get { return GetBG(); } }

    // アチーブメント達成フラグ
    private bool achievementFlag_ = false;

    public string nameWithDegree(dmQuestData.dmDegreeData degree)
    {
        if (kind == Kind.Group)
        {
            return name;
        }

        dmQuestData quest = data;
        if (quest == null)
        {
            return name;
        }

        if (quest.degrees == null || quest.degrees.Count <= 1)
        {
            return name;
        }

        return quest.name + "(" + degree.name + ")";
    }
#region キャスト
    public dmQuestData data
    {
        get
        {
            switch (kind)
            {
                case Kind.Info: return (dmQuestData)this;
                default: return null;
            }
        }
    }
    public dmQuestGroupData group
    {
        get
        {
            switch (kind)
            {
                case Kind.Group: return (dmQuestGroupData)this;
                default: return null;
            }
        }
    }
#endregion
    // アチーブメント達成フラグを取得
    public bool achievementFlag
    {
        get
        {
            return achievementFlag_;
        }
    }
    // アチーブメント達成フラグ設定
    virtual public bool UpdateAchievement(JSONObject json)
    {
        achievementFlag_ = true;
        return true;
    }
    // アチーブメント達成フラグ破棄
    virtual public void ClearAchievement()
    {
        achievementFlag_ = false;
    }

    // ステータス更新
    virtual public bool UpdateStatus(JSONObject json)
    {
        dmQuestData.Status tmp_status = dmQuestData.Status.Hidden;

        if (JsonTool.TryParse<dmQuestData.Status>(json, ref tmp_status) == false)
        {
            return JsonTool.Log("status", false);
        }

        return UpdateStatus(tmp_status);
    }

    // ステータス更新
    virtual public bool UpdateStatus(dmQuestData.Status status)
    {
        // 表示条件が成立している場合は施錠状態にする
        if (status == dmQuestData.Status.Hidden)
        {
            if (condition != null && condition.isDisplay(0) == true)
            {
                status = dmQuestData.Status.Close;
            }
        }

        // サーバー上のステータスを上書き
        this.status = status;
        return true;
    }

    // ステータス初期化
    virtual public void ResetStatus()
    {
        UpdateStatus(dmQuestData.Status.Hidden);
    }

    // jsonからクエストデータリスト
    public static List<dmQuestBaseData> CreateList(JSONObject json)
    {
        List<dmQuestBaseData> datalist = new List<dmQuestBaseData>();
        if (json.IsArray == false)
        {
            return null;
        }

        foreach (JSONObject jsonItem in json.list)
        {
            if (jsonItem.IsNull == true)
            {
                datalist.Add(null);
                continue;
            }

            dmQuestBaseData data = dmQuestBaseData.Create(jsonItem);
            if (data == null)
            {
                return null;
            }

            datalist.Add(data);
        }
        return datalist;
    }
    // jsonからクエストデータ
    public static dmQuestBaseData Create(JSONObject json)
    {
        if (json.IsObject == false)
        {
            return null;
        }
        if (json.HasField("kind") == false)
        {
#if OUTPUT_DEBUGLOG
            dmDebug.Log("kind");
#endif
            return null;
        }
        Kind tmp_kind = Kind.Info;
        dmQuestBaseData questBase = null;
        if (JsonTool.TryParse<Kind>(json["kind"], ref tmp_kind) == false)
        {
#if OUTPUT_DEBUGLOG
            dmDebug.Log("kind:" + json.ToString());
#endif
            return null;
        }

        switch (tmp_kind)
        {
            case Kind.Info:
                questBase = new dmQuestData();
                break;
            case Kind.Group:
                questBase = new dmQuestGroupData();
                break;
            default:
                break;
        }

        if (questBase != null)
        {
            if (questBase.Parse(json) == false)
            {
                questBase = null;
            }
        }

        return questBase;
    }

#if OUTPUT_DEBUGLOG
    public string Dump()
    {
        StringBuilder buff = new StringBuilder();
        Dump(buff);
        return buff.ToString();
    }
#endif
#region JSON
    // ベース部分をダンプ
    public virtual void Dump(StringBuilder sb, string tab = "")
    {
#if OUTPUT_DEBUGLOG
        sb.Append(tab);
        sb.Append("dmQuestData:");
        sb.Append(no);
        if (id != null)
        {
            sb.Append(":");
            sb.Append(id);
        }
        sb.Append("\n");

        string tab2 = tab + "  ";
        sb.Append(tab2);
        sb.Append("QuestName:");
        sb.Append(name);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("Caption:");
        sb.Append(caption);
        if (captionImage != null)
        {
            sb.Append("[");
            sb.Append(captionImage);
            sb.Append("]");
        }
        sb.Append("\n");
        if (condition != null)
        {
            condition.Dump(sb, tab2);
        }
        sb.Append(tab2);
        sb.Append("triggerExplain:");
        sb.Append(triggerExplain);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("genre:");
        sb.Append(genre.ToString());
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("section:");
        sb.Append(section);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("chapter:");
        sb.Append(chapter);
        sb.Append("\n");

        sb.Append(tab2);
        sb.Append("questIcon:");
        sb.Append(icon);
        sb.Append("\n");

        if (bg_ != null)
        {
            sb.Append(tab2);
            sb.Append("bg:");
            sb.Append(bg_);
            sb.Append("\n");
        }
#endif
    }

    // JSONから生成
    virtual public bool Parse(JSONObject json)
    {
        if (json.IsObject == false)
        {
            return JsonTool.Log("questbase not object", false);
        }
        if (json.HasField("no") == false)
        {
            return JsonTool.Log("not found: no", false);
        }
        if (json.HasField("genre") == false)
        {
            return JsonTool.Log("not found: genre", false);
        }

        if (json.GetField(ref no, "no") == false)
        {
            return JsonTool.Log("format broken: no", false);
        }
        if (json.HasField("id") == true)
        {
            if (json.GetField(ref id, "id") == false)
            {
                return JsonTool.Log("format broken: id", false);
            }
        }
        else
        {
            id = null;
        }

        caption = string.Empty;
        if (json.HasField("caption") == true)
        {
            if (json.GetField(ref caption, "caption") == false)
            {
                return JsonTool.Log("format broken: caption", false);
            }
        }
        captionImage = null;
        if (json.HasField("captionImage") == true)
        {
            if (json.GetField(ref captionImage, "captionImage") == false)
            {
                return JsonTool.Log("format broken: captionImage", false);
            }
            if (string.IsNullOrEmpty(captionImage) == true)
            {
                captionImage = null;
            }
        }
        name = json["name"].str;
        triggerExplain = string.Empty;
        condition = null;
        if (JsonTool.TryParse<dmQuestData.Genre>(json["genre"], ref genre) == false)
        {
            return JsonTool.Log("format broken: genre", false);
        }
        section = 0;
        chapter = 0;
        status = dmQuestData.Status.Close;
        icon = null;
        bg_ = null;

        specialModel = null;
        achievementFlag_ = false;

        lockString = null;

        if (json.HasField("icon") == true)
        {
            if (json.GetField(ref icon, "icon") == false)
            {
                return false;
            }
            if (string.IsNullOrEmpty(icon) == true)
            {
                icon = null;
            }
        }
        if (json.HasField("status") == true)
        {
            if (JsonTool.TryParse<dmQuestData.Status>(json["status"], ref status) == false)
            {
                return JsonTool.Log("format broken: status", false);
            }
        }
        if (json.HasField("bg") == true)
        {
            if (json.GetField(ref bg_, "bg") == false)
            {
                return JsonTool.Log("bg", false);
            }
            if (string.IsNullOrEmpty(bg_) == true)
            {
                bg_ = null;
            }
        }
        if (json.HasField("condition") == true)
        {
            condition = new dmConditionData();
            if (condition.Parse(json["condition"]) == false)
            {
                return JsonTool.Log("condition", false);
            }
        }
        if (json.HasField("triggerExplain") == true)
        {
            if (json["triggerExplain"].IsString == false)
            {
                return JsonTool.Log("format broken: triggerExplain", false);
            }
            triggerExplain = json["triggerExplain"].str;
        }
        if (json.HasField("section") == true)
        {
            if (json["section"].IsNumber == false)
            {
                return JsonTool.Log("format broken: section", false);
            }
            section = (int)json["section"].i;
        }
        if (json.HasField("chapter") == true)
        {
            if (json["chapter"].IsNumber == false)
            {
                return JsonTool.Log("format broken: chapter", false);
            }
            chapter = (int)json["chapter"].i;
        }

        if (json.HasField("specialModel") == true)
        {
            if (json.GetField(ref specialModel, "specialModel") == false)
            {
                return JsonTool.Log("format broken: specialModel", false);
            }
            if (string.IsNullOrEmpty(specialModel) == true)
            {
                specialModel = null;
            }
        }

        if (json.HasField("lockString") == true)
        {
            if (json.GetField(ref lockString, "lockString") == false)
            {
                return JsonTool.Log("format broken: lockString", false);
            }
            if (string.IsNullOrEmpty(lockString) == true)
            {
                lockString = null;
            }
        }

        return true;
    }
    virtual public void WriteBody(JsonTool.Writer writer)
    {
        writer.Write<Kind>("kind", kind);

        writer.Write<int>("no", no);
        if (id != null)
        {
            writer.Write<string>("id", id);
        }

        writer.Write<string>("name", name);
        writer.Write<string>("caption", caption);
        if (captionImage != null)
        {
            writer.Write<string>("captionImage", captionImage);
        }
        writer.Write<dmQuestData.Status>("status", status);
        if (condition != null)
        {
            writer.Write<dmConditionData>("condition", condition);
        }
        if (triggerExplain != null)
        {
            writer.Write<string>("triggerExplain", triggerExplain);
        }
        writer.Write<string>("genre", genre.ToString());
        writer.Write<int>("section", section);
        writer.Write<int>("chapter", chapter);
        if (icon != null) writer.Write<string>("icon", icon);
        if (bg_ != null)
        {
            writer.Write<string>("bg", bg_);
        }
        if (specialModel != null)
        {
            writer.Write<string>("specialModel", specialModel);
        }
        if (lockString != null)
        {
            writer.Write<string>("lockString", lockString);
        }
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        WriteBody(writer);
        writer.EndObject();
    }

#endregion

    // 木構造構築処理
    public virtual void MakeTree(dmQuestDataSet questset) {}

#region 木構造情報
    // 親
    private dmQuestGroupData parent_;

    public dmQuestGroupData parent { get { return parent_; } }

    // 親を設定する
    public void SetParent(dmQuestGroupData parent)
    {
        parent_ = parent;
    }
    // 親の設定を解除する
    public void ResetParent()
    {
        parent_ = null;
    }

    // ステータスを親から継承
    virtual public void MakeStatus() {}
#endregion

    string GetBG()
    {
        if (bg_ != null)
        {
            return bg_;
        }

        if (parent_ != null)
        {
            return parent_.bg;
        }

        foreach (dmQuestTab tab in dmQuestDataSet.Instance.tabs)
        {
            if (tab.children.Contains(no))
            {
                return tab.bg;
            }
        }

        UnityEngine.Debug.LogWarning("BG NOT FOUND");
        return null;
    }
}
