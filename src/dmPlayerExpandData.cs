/// <summary>
/// Holds three integer values, daemon, monster and gimmick, each 100 after construction or Reset,
/// and reads and writes them as one JSON object.
/// </summary>
public class dmPlayerExpandData : JsonTool.IJsonConvetable
{
    private int daemon_;
    private int monster_;
    private int gimmick_;

    public dmPlayerExpandData()
    {
        this.daemon_ = this.monster_ = this.gimmick_ = 100;
    }

    public int daemon
    {
        get { return this.daemon_;  }
    }
    public int monster
    {
        get { return this.monster_; }
    }
    public int gimmick
    {
        get { return this.gimmick_; }
    }

    public void Reset()
    {
        this.daemon_ = this.monster_ = this.gimmick_ = 100;
    }

    /// <summary>
    /// All three keys are required and are read straight into the fields. The first missing or
    /// unreadable key stops the parse with a log message.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if(json.IsObject == false)
        {
            return JsonTool.Log( "must be object");
        }

        if (json.GetField(ref this.daemon_, "daemon"       ) == false) { return JsonTool.Log( "daemon broken"); }
        if (json.GetField(ref this.monster_, "monster"     ) == false) { return JsonTool.Log( "monster broken"); }
        if (json.GetField(ref this.gimmick_, "gimmick"     ) == false) { return JsonTool.Log( "gimmick broken"); }

        return true;
    }

    /// <summary>
    /// Writes the same three keys that Parse requires.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write<int>("daemon", this.daemon);
        writer.Write<int>("monster", this.monster);
        writer.Write<int>("gimmick", this.gimmick);

        writer.EndObject();
    }
}
