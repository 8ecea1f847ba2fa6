/*
 * Fetches the pending friend requests with a GET and parses the "requests" array into a list of
 * dmFriendData, which the requets property exposes.
 */
using Api;
using static JsonTool;
using System.Collections.Generic;

namespace Api.Friend {
public class Requests : ApiBase {
    public Requests() {
    }

    public override string endPoint {
        get { return "/friend/requests"; }
    }

    public override Method method {
        get { return Method.Get; }
    }

    public override void Write(JsonTool.Writer writer) {
    }

    private List<dmFriendData> requests_ = new List<dmFriendData>();
    public List<dmFriendData> requets {
        get { return requests_; }
    }

    /// <summary>
    /// A missing "requests" field, or any entry that fails to parse, makes the whole response fail.
    /// </summary>
    public override bool Parse(JSONObject json) {
        if (!json.IsObject) return false;

        if(!json.HasField("requests")) return false;
        if(!ParseList(json["requests"], ref requests_)) return false;


        return true;
    }
}
}
