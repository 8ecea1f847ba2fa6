/*
 * Holds five integer point counters, read from a JSON object either directly or from a nested
 * "point" object and written back in flat form. The + and - operators build new instances field by
 * field, and isValid tells whether every counter is non-negative, for example after a subtraction.
 */
using UnityEngine;

public class dmGamePoint : JsonTool.IJsonConvetable
{
    public int maso;
    public int stone;
    public int pay;
    public int free;
    public int friend;

    public dmGamePoint() { }
    public dmGamePoint( dmGamePoint other )
    {
        maso   = other.maso;
        stone  = other.stone;
        pay    = other.pay;
        free   = other.free;
        friend = other.friend;
    }

    /// <summary>
    /// Overwrites this instance in place, where the copy constructor makes a separate one; both
    /// need a non-null other.
    /// </summary>
    public void CopyFrom( dmGamePoint other )
    {
        maso   = other.maso;
        stone  = other.stone;
        pay    = other.pay;
        free   = other.free;
        friend = other.friend;
    }

    /// <summary>
    /// Zero counts as valid, and a single negative field makes the whole value invalid.
    /// </summary>
    public bool isValid
    {
        get
        {
            return maso >= 0 && stone >= 0 && pay >= 0 && free >= 0 && friend >= 0;
        }
    }

    /// <summary>
    /// When a "point" field exists, only that inner object is read. All five fields are checked for
    /// presence before any is read, so a missing one leaves this object unchanged. A wrongly typed
    /// field is caught only while reading, after the earlier fields already hold new values. Every
    /// log message includes the whole input.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        JSONObject root = json;

        if (!json.IsObject)
        {
            return JsonTool.Log("must be object:" + root, false);
        }
        if( json.HasField("point") )
        {
            json = json["point"];
            if (!json.IsObject)
            {
                return JsonTool.Log("must be object" + root, false);
            }
        }

        if (!json.HasField("maso"))     { return JsonTool.Log("maso not found:" + root, false); }
        if (!json.HasField("stone"))    { return JsonTool.Log("stone not found:" + root, false); }
        if (!json.HasField("pay"))      { return JsonTool.Log("pay not found:" + root, false); }
        if (!json.HasField("free"))     { return JsonTool.Log("free not found:" + root, false); }
        if (!json.HasField("friend"))   { return JsonTool.Log("friend not found:" + root, false); }

        if (!json.GetField(ref maso, "maso")) { return JsonTool.Log("maso:" + root, false); }
        if (!json.GetField(ref stone, "stone")) { return JsonTool.Log("stone:" + root, false); }
        if (!json.GetField(ref pay, "pay")) { return JsonTool.Log("pay:" + root, false); }
        if (!json.GetField(ref free, "free")) { return JsonTool.Log("free:" + root, false); }
        if (!json.GetField(ref friend, "friend")) { return JsonTool.Log("friend:" + root, false); }

        return true;
    }

    /// <summary>
    /// Always writes the flat form, without the "point" wrapper.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write("maso"     , maso);
        writer.Write("stone"    , stone);
        writer.Write("pay"      , pay);
        writer.Write("free"     , free);
        writer.Write("friend"   , friend);

        writer.EndObject();
    }

    public static dmGamePoint operator + (dmGamePoint p1, dmGamePoint p2)
    {
        dmGamePoint ret = new dmGamePoint();

        ret.maso    = p1.maso   + p2.maso;
        ret.stone   = p1.stone  + p2.stone;
        ret.pay     = p1.pay    + p2.pay;
        ret.free    = p1.free   + p2.free;
        ret.friend  = p1.friend + p2.friend;

        return ret;
    }

    /// <summary>
    /// Subtracts field by field into a new instance; fields can go negative, which isValid then
    /// reports.
    /// </summary>
    public static dmGamePoint operator - (dmGamePoint p1, dmGamePoint p2)
    {
        dmGamePoint ret = new dmGamePoint();

        ret.maso = p1.maso - p2.maso;
        ret.stone = p1.stone - p2.stone;
        ret.pay = p1.pay - p2.pay;
        ret.free = p1.free - p2.free;
        ret.friend = p1.friend - p2.friend;

        return ret;
    }
}
