/*
 * Looks up one user by friend_id with a POST and reads back an optional friend record and a
 * numeric status. Parse accepts only a status of 0 or 404 and treats any other status as failure.
 * After the call, isNotFound and isError let the caller tell the cases apart.
 */
using Api;
using static JsonTool;

namespace Api.Friend {
public class Search : ApiBase {
    public Search(string friend_id) {
        SetPostData(new PostData(friend_id));
    }

    public override string endPoint {
        get { return "/friend/search"; }
    }

    public override Method method {
        get { return Method.Post; }
    }

    private dmFriendData friend_ = null;
    public dmFriendData friend {
        get { return friend_; }
    }

    /// <summary>
    /// Parse never resets this field, so a response without "status" leaves the previous value,
    /// which is 0 on a fresh instance.
    /// </summary>
    private int status_;
    public int status {
        get { return status_; }
    }
    public bool isNotFound {
        get { return status == 404; }
    }
    public bool isError {
        get { return status != 0 && !isNotFound; }
    }

    public override bool fatalApi {
        get { return false; }
    }

    public override bool Parse(JSONObject json) {
        if (!json.IsObject) return false;

        // The record may arrive under "friend" or "Friend", and the lower-case key wins when both
        // exist. An explicit null and an absent key both leave friend as null.
        if (json.HasField("friend")) {
            if (json["friend"].IsNull) {
                friend_ = null;
            } else {
                friend_ = new dmFriendData();
                if (!friend_.Parse(json["friend"])) return false;
            }
        } else if (json.HasField("Friend")) {
            if (json["Friend"].IsNull) {
                friend_ = null;
            } else {
                friend_ = new dmFriendData();
                if (!friend_.Parse(json["Friend"])) return false;
            }
        } else {
            friend_ = null;
        }

        // A status sent as a string such as "404" is parsed to an int, and a string that is not a
        // number fails. A value that is neither a number nor a string is ignored.
        if (json.HasField("status")) {
            if (json["status"].IsNumber) {
                status_ = (int)json["status"].i;
            } else if (json["status"].IsString) {
                if (!int.TryParse(json["status"].str, out status_)) return false;
            }
        }

        // Example: status 404 returns true with isNotFound set, while status 500 returns false
        // with isError true.
        if (status == 0 || status == 404) return true;
        return false;
    }

    public override void Write(JsonTool.Writer writer)
    {
    }

    class PostData : IJsonConvetable {
        public string friend_id;

        public PostData(string friend_id) {
            this.friend_id = friend_id;
        }
        public bool Parse(JSONObject json) {
            if (!json.IsObject) return false;
            if (!json.HasField("friend_id")) return false;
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
