/*
 * Asks the server to release a friend by posting a single friend_id. The response body is never
 * inspected, so any reply that reaches Parse counts as success.
 */
using Api;
using static JsonTool;

namespace Api.Friend {
public class Release : ApiBase {
    public Release(string friend_id) {
        SetPostData(new PostData(friend_id));
    }

    public override string endPoint {
        get { return "/friend/release"; }
    }

    public override Method method {
        get { return Method.Post; }
    }

    public override bool fatalApi {
        get { return false; }
    }

    public override bool Parse(JSONObject json) {
        return true;
    }

    public override void Write(JsonTool.Writer writer)
    {
    }

    /// <summary>
    /// Body sent with the POST. Write emits {"friend_id": ...} and Parse reads the same shape back,
    /// failing on a non-object or a missing or unreadable field.
    /// </summary>
    class PostData : IJsonConvetable {
        public string friend_id;

        public PostData(string friend_id) {
            this.friend_id = friend_id;
        }

        public bool Parse(JSONObject json) {
            if (!json.IsObject) return false;
            if (!json.GetField(ref friend_id, "friend_id")) return false;
            return true;
        }
        public void Write(Writer writer) {
            writer.BeginObject();
            writer.Write("friend_id", friend_id);
            writer.EndObject();
        }
    }
}
}
