/*
 * Holds a friend's player profile and character. It reads them from JSON containing a "player"
 * object, a "character" or "daemon" object, and an optional "powerupbonus" list of integers.
 * Fields are exposed only through getters and are set by the constructor or by Parse. Parse calls
 * ParsePlayer for the profile and then parses the character. Write emits the player object through
 * WritePlayer, the character under "daemon", and always a "powerupbonus" array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class dmFriendData : JsonTool.IJsonConvetable
{
    /// <summary>
    /// Default values until the constructor or ParsePlayer sets them.
    /// </summary>
    private string friend_id_ = "0";
    public string friend_id { get { return friend_id_; } }

    private string friend_name_ = string.Empty;
    public string friend_name { get { return friend_name_; } }

    private int level_ = 1;
    public int level { get { return level_; } }

    private DateTime lastlogin_;
    public DateTime lastlogin { get { return lastlogin_; } }

    private dmCharacter chara_;
    public dmCharacter chara { get { return chara_; } }

    /// <summary>
    /// Null when the JSON has no "powerupbonus" key; the getter then returns null.
    /// </summary>
    private List<int> powerupbonus_;
    public IEnumerable<int> powerupbonus { get { return powerupbonus_; } }

    public dmFriendData()
    {

    }

    /// <summary>
    /// The list reference is stored as given, not copied.
    /// </summary>
    public dmFriendData(string friend_id, string friend_name, int level, DateTime lastlogin, dmCharacter chara, List<int> powerupbonus = null) :
        base()
    {
        friend_id_ = friend_id;
        friend_name_ = friend_name;
        level_ = level;
        lastlogin_ = lastlogin;
        chara_ = chara;
        powerupbonus_ = powerupbonus;
    }

    /// <summary>
    /// Presence checks run before any parsing, and at least one of "character" or "daemon" must
    /// exist.
    /// </summary>
    public virtual bool Parse(JSONObject json)
    {
        if (!json.IsObject)
            return JsonTool.Log("must be object");
        if (!json.HasField("player"))
            return JsonTool.Log("not found: player");
        if (!json.HasField("character"))
        {
            if (!json.HasField("daemon"))
                return JsonTool.Log("not found: character");
        }

        if (!ParsePlayer(json["player"]))
        {
            return false;
        }

        // A fresh character is created on each parse. When both keys exist, both are parsed into
        // the same object, "daemon" second, and success of either one is enough.
        chara_ = new dmCharacter();
        bool foundChara = false;
        if (json.HasField("character"))
        {
            if (chara.Parse(json["character"]))
                foundChara = true;
        }
        if (json.HasField("daemon"))
        {
            if (chara.Parse(json["daemon"]))
                foundChara = true;
        }
        if (!foundChara)
            return JsonTool.Log("chara");

        if (json.HasField("powerupbonus"))
        {
            powerupbonus_ = new List<int>();
            if (!JsonTool.ParseList(json["powerupbonus"], ref powerupbonus_))
                return JsonTool.Log("powerupbonus");

        }
        else
            powerupbonus_ = null;

        // Only reached when everything succeeds; marks the character as a friend's.
        chara_.SetFriendCharacter(dmFriendKind.Friend);
        return true;
    }

    /// <summary>
    /// The character is always written under "daemon", even if it was read from "character".
    /// </summary>
    public virtual void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        // This key is written alone and takes the object opened by WritePlayer as its value.
        writer.Write("player");
        WritePlayer(writer);

        writer.Write("daemon", chara);

        // A null list is written as an empty array, so after a round trip powerupbonus reads back
        // as an empty list rather than null.
        if (powerupbonus_ != null)
            writer.Write("powerupbonus", powerupbonus_);
        else
        {
            writer.Write("powerupbonus");
            writer.BeginArray();
            writer.EndArray();
        }

        writer.EndObject();

    }

    
    /// <summary>
    /// All four keys are checked for presence first, then read in order. A failure partway leaves
    /// the earlier fields already overwritten. lastlogin must be a string that
    /// TimeFormatter.TryParse accepts.
    /// </summary>
    bool ParsePlayer(JSONObject json)
    {
        if (!json.IsObject)
            return JsonTool.Log("must be object");
        if (!json.HasField("id"))
            return JsonTool.Log("not found: id");
        if (!json.HasField("name"))
            return JsonTool.Log("not found: name");
        if (!json.HasField("level"))
            return JsonTool.Log("not found: level");
        if (!json.HasField("lastlogin"))
            return JsonTool.Log("not found: lastlogin");

        if (!json.GetField(ref friend_id_, "id"))
            return JsonTool.Log("broken: id");
        if (!json.GetField(ref friend_name_, "name"))
            return JsonTool.Log("broken: name");
        if (!json.GetField(ref level_, "level"))
            return JsonTool.Log("broken: level");
        if (!json["lastlogin"].IsString)
            return JsonTool.Log("broken: lastlogin");
        string strtime = json["lastlogin"].str;

        if (!TimeFormatter.TryParse(strtime, out lastlogin_))
            return JsonTool.Log("broken: lastlogin");

        return true;
    }

    protected void WritePlayer(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("id", friend_id_);
        writer.Write("name", friend_name_);
        writer.Write("level", level_);
        writer.Write("lastlogin", lastlogin_.ToString());
        writer.EndObject();
    }

}
