/*
 * Represents one present: an id, one or more rewards, an optional reason and an optional expiry
 * time, read from and written to JSON. Parse requires id and either a rewards list or a single
 * reward. Write always emits the rewards under the rewards key, so either form is written back as
 * a list.
 */
using System;
using System.Collections.Generic;

public class dmPresentData : JsonTool.IJsonConvetable
{
    private string id_;
    private string reason_;
    private DateTime? limit_;
    private List<dmRewardData> rewards_;

	public dmPresentData()
    {
        this.rewards_ = new List<dmRewardData>();
    }

    public string id
    {
        get { return this.id_; }
    }
    /// <summary>
    /// Shortcut to the first reward, or null when the list is missing or empty.
    /// </summary>
    public dmRewardData reward
    {
        get { return (this.rewards_ == null || this.rewards_.Count <= 0) ? null : this.rewards_[0]; }
    }
    public IEnumerable<dmRewardData> rewards
    {
        get { return this.rewards_; }
    }
    public string reason
    {
        get { return this.reason_; }
    }
    public DateTime?    limit
    {
        get { return this.limit_; }
    }    

    public bool Parse(JSONObject json)
    {
        if (json.IsObject == false)
        {
            return false;
        }

        if (json.GetField(ref this.id_, "id") == false)
        {
            return JsonTool.Log("id");
        }

        // rewards takes precedence over reward, and a present with neither key fails.
        if (json.HasField("rewards") == true)
        {
            if (JsonTool.ParseList(json["rewards"], ref this.rewards_) == false)
            {
                return JsonTool.Log("rewards");
            }
        }
        else if (json.HasField("reward") == true)
        {
            dmRewardData reward = new dmRewardData();

            if (reward.Parse(json["reward"]) == false)
            {
                return JsonTool.Log("reward");
            }

            this.rewards_.Add(reward);
        }
        else
        {
            return JsonTool.Log("rewards");
        }

        if (json.HasField("reason"))
        {
            if (json.GetField(ref this.reason_, "reason") == false)
            {
                return JsonTool.Log("reason");
            }
        }
        else { this.reason_ = null; }

        // limit is read as a string and converted by TimeFormatter.TryParse. An absent key leaves
        // limit null, and an unparsable string fails the parse.
        if (json.HasField("limit") == true)
        {
            string tmp = null;
            DateTime limit;

            if (json.GetField(ref tmp, "limit") == false)
            {
                return JsonTool.Log("limit");
            }

            if (TimeFormatter.TryParse(tmp, out limit) == false)
            {
                return JsonTool.Log("limit");
            }

            this.limit_ = limit;
        }
        else { this.limit_ = null; }

        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write<string>("id", this.id);
        writer.Write<IEnumerable<dmRewardData>>("rewards", this.rewards);

        if (this.reason != null)
        {
            writer.Write<string>("reason", this.reason);
        }

        if (this.limit != null)
        {
            writer.Write<string>("limit", this.limit.Value.ToString());
        }

        writer.EndObject();
    }

    /// <summary>
    /// Uses only id and reason. A null reason leaves nothing after the colon, because string
    /// concatenation treats null as empty.
    /// </summary>
    public override string ToString()
    {
        return this.id.ToString() + ":" + this.reason;
    }
}
