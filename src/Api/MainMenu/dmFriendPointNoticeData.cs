/*
 * Holds the friend-point notice that Fetch reads from "friendDialog": five integer counts that
 * must all be present. When a field is missing or broken, Parse logs which field failed and
 * returns false. Write emits the same five keys.
 */
using static JsonTool;

namespace Api.MainMenu {
public class dmFriendPointNoticeData : IJsonConvetable {

    public int elementNo;
    public int friendHelp;
    public int guestHelp;
    public int present;
    public int current;

    public dmFriendPointNoticeData() {
    }

    /// <summary>
    /// Fields are read in order, so the fields before a broken one keep their newly parsed values.
    /// </summary>
    public bool Parse(JSONObject json) {
        if (!json.IsObject) return Log("must be object", false);
        if (!json.GetField(ref elementNo, "elementNo")) return Log("elementNo broken", false);
        if (!json.GetField(ref friendHelp, "friendHelp")) return Log("friendHelp broken", false);
        if (!json.GetField(ref guestHelp, "guestHelp")) return Log("guestHelp broken", false);
        if (!json.GetField(ref present, "present")) return Log("present broken", false);
        if (!json.GetField(ref current, "current")) return Log("current broken", false);
        return true;
    }

    public void Write(Writer writer) {
        writer.BeginObject();
        writer.Write("elementNo", elementNo);
        writer.Write("friendHelp", friendHelp);
        writer.Write("guestHelp", guestHelp);
        writer.Write("present", present);
        writer.Write("current", current);
        writer.EndObject();
    }
}
}
