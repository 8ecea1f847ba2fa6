/*
 * Holds one realtime-evolve entry (an element number, a trigger, an optional explanation and an
 * acquired flag) and reads it from and writes it to JSON through Parse and Write. The trigger
 * object always exists: Set, Parse and Reset clear it in place instead of setting it to null, so
 * trigger and explain can be read without null checks. Equality looks only at elementNo and
 * trigger and ignores the explanation and the flag.
 */
using UnityEngine;

public class dmRealtimeEvolveData : JsonTool.IJsonConvetable
{
	int							elementNo_ = 0;
	/// <summary>
	/// Created up front so the field is never null. Set may replace it with the caller's object,
	/// which is then shared by reference.
	/// </summary>
	dmTriggerData				trigger_ = new dmTriggerData();
	string						explain_ = null;
	bool						alreadyAcquireFlag_ = false;

	public dmRealtimeEvolveData()
	{
	}

	public int elementNo { get { return elementNo_; } }
	/// <summary>
	/// Falls back to the trigger's own explanation when no entry-level text was set or parsed.
	/// </summary>
	public string explain { get { return explain_ == null ? trigger.explain : explain_; } }

	public dmTriggerData trigger { get { return trigger_; } }
	public bool alreadyAcquireFlag { get { return alreadyAcquireFlag_; } }

   	/// <summary>
   	/// Passes the raw explain_, which may be null, rather than the fallback that explain returns.
   	/// </summary>
   	public string formattedExplain { get { return dmTriggerData.GetFormattedExplain(trigger, explain_); } }

    /// <summary>
    /// Returns the previous value, so a caller can tell whether this call changed the flag.
    /// </summary>
    public bool SetAlreadyAcquireFlag(bool flag)
    {
        var prev = alreadyAcquireFlag;
        alreadyAcquireFlag_ = flag;
        return prev;
    }

	public void Set(int elementNo, dmTriggerData trigger, bool alreadyAcquireFlag, string explain = null)
    {
		elementNo_ = elementNo;
		alreadyAcquireFlag_ = alreadyAcquireFlag;
        explain_ = explain;
        // A null trigger clears the current trigger object in place, so trigger_ stays non-null.
        if(trigger != null)
        {
            trigger_ = trigger;
        }
        else
        {
            trigger_.Reset();
        }
	}

	/// <summary>
	/// Equality compares elementNo and trigger; the hash uses elementNo, so equal entries share a
	/// hash bucket.
	/// </summary>
	public override int GetHashCode()
	{
		return elementNo_.GetHashCode();
	}

	public override bool Equals(System.Object obj)
	{
		if(obj == null || this.GetType()!=obj.GetType())
			return false;

		var data = (dmRealtimeEvolveData)obj;
		if(!this.elementNo.Equals(data.elementNo))
			return false;
		if(!this.trigger.Equals(data.trigger))
			return false;
		return true;
	}

	public bool Equals(dmRealtimeEvolveData other)
	{
		if(other == null)
			return false;

		if(!this.elementNo.Equals(other.elementNo))
			return false;
		if(!this.trigger.Equals(other.trigger))
			return false;
		return true;
	}

	/// <summary>
	/// Name and Position to string.
	/// </summary>
	/// <returns>converted string.</returns>
	public override string ToString()
	{
		var strBldr = new System.Text.StringBuilder();
		strBldr.Append("RealtimeEvolve[");
		strBldr.Append(this.elementNo);
		strBldr.Append('/');
		strBldr.Append(this.trigger.ToString());
		strBldr.Append(']');

		return strBldr.ToString();
	}

	/// <summary>
	/// Dump information.
	/// </summary>
	/// <returns>The dump.</returns>
	public string Dump()
	{
		var sb = new System.Text.StringBuilder();
		Dump(sb, string.Empty);
		return sb.ToString();
	}

	/// <summary>
	/// Dump information.
	/// </summary>
	/// <param name="sb">SB.</param>
	/// <param name="tab">Tab.</param>
	public void Dump(System.Text.StringBuilder sb, string tab = "")
	{
		sb.Append(tab); sb.Append(this.ToString()); sb.Append("\n");
	}

	public bool Parse(JSONObject json)
	{
		if (! json.IsObject)
			return JsonTool.Log("elementNo", false);

		if(! json.GetField(ref elementNo_, "elementNo"))
			return JsonTool.Log("elementNo", false);

		// Cleared first so that an entry with no trigger field, or a null one, ends up with an
		// empty trigger rather than the one from before.
		trigger_.Reset();
		if(json.HasField("trigger") && ! json["trigger"].IsNull)
		{
			if (! trigger_.Parse(json["trigger"]))
				return JsonTool.Log("trigger", false);
			// A trigger that parses to Op.Null is treated the same as a missing trigger.
			if (trigger_.op == dmTriggerData.Op.Null)
				trigger_.Reset();
		}

        // When the field is missing, the current flag value is kept, not reset.
        if (json.HasField("alreadyAcquireFlag"))
        {
            if (!json["alreadyAcquireFlag"].IsBool)
                return JsonTool.Log("alreadyAcquireFlag", false);

            alreadyAcquireFlag_ = json["alreadyAcquireFlag"].b;
        }

        if ( json.HasField("explain"))
        {
            if (! json.GetField(ref explain_, "explain"))
                return JsonTool.Log("explain", false);
		}
        else
        {
            explain_ = null;
        }

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("elementNo", elementNo);
		// Left out when unset. Parse turns a missing explain back into null, so the value survives
		// a write and a parse.
		if(explain_ != null)
			writer.Write("explain", explain_);
		writer.Write("trigger", trigger);
		writer.Write("alreadyAcquireFlag", alreadyAcquireFlag);
		writer.EndObject();
	}

	public void Reset()
	{
		elementNo_ = 0;
        explain_ = null;
		trigger_.Reset();
        alreadyAcquireFlag_ = false;
	}
}
