/*
 * Holds one mission's definition as read from JSON, together with an optional state and progress
 * kept in a nested StateData. The definition includes identifiers, a title with a threshold
 * placeholder, a code with two optional options, rewards, two optional conditions and an optional
 * special model. Parse checks that the required fields are present before reading any of them,
 * Write emits the mission through a Writer, and Dump gives an indented text form. Missions are
 * ordered by genre, id and no, but compared for equality on a wider set of fields. The state,
 * progress and end date properties derive from StateData and the conditions, with defaults when
 * those are absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static JsonTool;

public class dmMissionData : IJsonConvetable, IEquatable<dmMissionData>, IComparable<dmMissionData>
{
    public string genre;
    public String id;
    public int no;

    public string title;
    public int displayNo;
    public string code;

    public string option1;
    public string option2;

    public int threshold;
    
    public List<dmRewardData> rewards = new List<dmRewardData>();

    public bool display;
    public dmConditionData condition;
    public dmConditionData obtainCondition;

    public string specialModel;

    public int index;
    public StateData stateData;

    /// <summary>
    /// Reports Unclear when no state data was parsed or set.
    /// </summary>
    public Api.Mission.List.MissionState state {
        get {
            return stateData == null ? Api.Mission.List.MissionState.Unclear : stateData.state;
        }
    }

    /// <summary>
    /// Reports 0 when no state data was parsed or set.
    /// </summary>
    public int progress {
        get {
            return stateData == null ? 0 : stateData.progress;
        }
    }

    public DateTime? endDate {
        get {
            return GetEndDate();
        }
    }

    /// <summary>
    /// Pairs a state with a progress value. The second constructor copies both from an
    /// Api.Mission.List.MissionStateData, and Parse requires both fields to be readable.
    /// </summary>
    public class StateData : IJsonConvetable {
        public Api.Mission.List.MissionState state;
        public int progress;

        public StateData() { }
        public StateData(Api.Mission.List.MissionStateData stateData)
        {
            this.state = stateData.state;
            this.progress = stateData.progress;
        }

        public bool Parse(JSONObject json)
        {
            if (!json.IsObject) {
                return Log("must be object");
            }
            if (!TryParse(json["state"], ref state)) {
                return Log("state broken");
            }
            if (!json.GetField(ref progress, "progress")) {
                return Log("progress broken");
            }
            return true;
        }

        public void Write(Writer writer)
        {
            writer.BeginObject();
            writer.Write("state", state);
            writer.Write("progress", progress);
            writer.EndObject();
        }
    }
    
    /// <summary>
    /// Requires exactly the same runtime type, so a subclass instance never equals a base instance,
    /// then defers to the typed Equals.
    /// </summary>
    override public bool Equals(System.Object obj)
    {
        if (obj == null || this.GetType() != obj.GetType())
            return false;
        dmMissionData other = (dmMissionData)obj;
        return Equals(other);
    }

    /// <summary>
    /// Uses only id and no, both of which the typed Equals requires to match, so equal missions
    /// hash alike; an id hashing to 7 with no 3 gives 73.
    /// </summary>
    public override int GetHashCode()
    {
        return id.GetHashCode() * 10 + no;
    }    

    /// <summary>
    /// Substitutes threshold for each "$v$" in title, so "Win $v$ times" with threshold 5 gives
    /// "Win 5 times".
    /// </summary>
    override public string ToString()
    {
        return title.Replace("$v$", threshold.ToString());
    }

    public string Dump()
    {
        var sb = new System.Text.StringBuilder();
        Dump(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a header line with genre, no, id and title. Lines indented two more spaces follow for
    /// code and both options (printed as "null" when unset), threshold and display, then rewards,
    /// conditions, specialModel and state when present.
    /// </summary>
    public void Dump(System.Text.StringBuilder sb, string tab = "")
    {
        var next_tab = tab + "  ";
        sb.Append(tab);
        sb.Append("dmMissionData:");
        sb.Append(genre);
        sb.Append(':');
        sb.Append(no);
        sb.Append(':');
        sb.Append(id);
        sb.Append(':');
        sb.Append(title);
        sb.Append("\n");

        sb.Append(next_tab);
        sb.Append("code:");
        sb.Append(code);
        sb.Append("/");
        if (option1 != null) {
            sb.Append(option1);
        }
        else {
            sb.Append("null");
        }
        sb.Append("/");
        if (option2 != null) {
            sb.Append(option2);
        }
        else {
            sb.Append("null");
        }
        sb.Append("\n");

        sb.Append(next_tab);
        sb.Append("threshold:");
        sb.Append(threshold);
        sb.Append("\n");

        sb.Append(next_tab);
        sb.Append("display:");

        sb.Append(display);
        sb.Append("\n");

        foreach (var reward in rewards) {
            reward.Dump(sb, next_tab);
        }

        if (condition != null) {
            condition.Dump(sb, next_tab);
        }
        if (obtainCondition != null) {
            obtainCondition.Dump(sb, next_tab);
        }

        if (specialModel != null) {
            sb.Append(next_tab); sb.Append("specialModel:");
            sb.Append(specialModel);
            sb.Append("\n");
        }

        if (stateData != null) {
            sb.Append(next_tab); sb.Append("state:");
            sb.Append(stateData.state.ToString());
            sb.Append("\n");

            sb.Append(next_tab); sb.Append("progress:");
            sb.Append(stateData.progress);
            sb.Append("\n");
        }
    }

    /// <summary>
    /// Checks the presence of eight required fields before reading any, so a missing field fails
    /// without touching the object. A field that is present but unreadable fails partway, leaving
    /// earlier fields already set.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (!json.IsObject) {
            return Log("must be object");
        }

        if(!json.HasField("genre")) { return Log("genre"); };
        if(!json.HasField("id")) { return Log("id"); }
        if(!json.HasField("no")) { return Log("no"); }
        if(!json.HasField("title")) { return Log("title"); }
        if(!json.HasField("displayNo")) { return Log("displayNo"); }
        if(!json.HasField("code")) { return Log("code"); }
        if(!json.HasField("threshold")) { return Log("threshold"); }
        if(!json.HasField("rewards")) { return Log("rewards"); }

        if (!json.GetField(ref genre, "genre")) {
            return Log("genre broken");
        }
        if(!json.GetField(ref id, "id")) {
            return Log("id broken");
        }
        if(!json.GetField(ref no, "no")) {
            return Log("no broken");
        }
        if(!json.GetField(ref title, "title")) {
            return Log("title broken");
        }
        if(!json.GetField(ref displayNo, "displayNo")) {
            return Log("displayNo broken");
        }
        if(!json.GetField(ref code, "code")) {
            return Log("code broken");
        }
        if(!json.GetField(ref threshold, "threshold")) {
            return Log("threshold broken");
        }
        if(!JsonTool.ParseList(json["rewards"], ref rewards)) {
            return Log("rewards broken");
        }

        // The options and specialModel treat an empty string like a missing field and store null,
        // which Equals, Dump and Write then handle as unset.
        if (json.HasField("option1")) {
            if (!json.GetField(ref option1, "option1")) {
                return Log("option1");
            }
            if(String.IsNullOrEmpty(option1)) {
                option1 = null;
            }
        }
        else {
            option1 = null;
        }

        if(json.HasField("option2")) {
            if (!json.GetField(ref option2, "option2")) {
                return Log("option2");
            }
            if(String.IsNullOrEmpty(option2)) {
                option2 = null;
            }
        }
        else {
            option2 = null;
        }

        if(json.HasField("display")) {
            if (!json.GetField(ref display, "display")) {
                return Log("display broken"); ;
            }
        }
        else {
            display = false;
        }

        // A JSON null counts as absent, giving a null condition that Write then omits.
        if(json.HasField("condition") && !json["condition"].IsNull) {
            condition = new dmConditionData();
            if (!condition.Parse(json["condition"])) {
                return Log("condition broken");
            }
        }
        else {
            condition = null;
        }
        if(json.HasField("obtainCondition") && !json["obtainCondition"].IsNull) {
            obtainCondition = new dmConditionData();
            if (!obtainCondition.Parse(json["obtainCondition"])) {
                return Log("obtainCondition broken");
            }
        }
        else {
            obtainCondition = null;
        }

        if(json.HasField("specialModel")) {
            if (!json.GetField(ref specialModel, "specialModel")) {
                return Log("specialModel");
            }

            if(String.IsNullOrEmpty(specialModel)) {
                specialModel = null;
            }        
        }
        else {
            specialModel = null;
        }

        // Without "state" the mission has no state data, so state reads Unclear and progress reads
        // 0.
        if(json.HasField("state")) {
            stateData = new StateData();
            if(!stateData.Parse(json["state"])) {
                return Log("state broken");
            }
        }
        else {
            stateData = null;
        }

        return true;
    }

    /// <summary>
    /// option1 and option2 are written even when null, while condition, obtainCondition,
    /// specialModel and state are left out when null.
    /// </summary>
    public void Write(Writer writer)
    {        
        writer.BeginObject();
        writer.Write("genre",genre);
        writer.Write("id",id);
        writer.Write("no",no);
        writer.Write("title",title);
        writer.Write("displayNo",displayNo);
        writer.Write("code",code);
        writer.Write("option1", option1);
        writer.Write("option2", option2);
        writer.Write("threshold", threshold);
        writer.Write("display",display);
        writer.Write("rewards",rewards);
        if(condition != null) {
            writer.Write("condition",condition);
        }
        if(obtainCondition != null) {
            writer.Write("obtainCondition", obtainCondition);
        }
        if(specialModel != null) {
            writer.Write("specialModel",specialModel);
        }
        if(stateData != null) {
            writer.Write("state", stateData);
        }

        writer.EndObject();
    }

    /// <summary>
    /// Compares genre, id, no, title, display, rewards, the two conditions and the optional
    /// strings, but not displayNo, code, threshold, index or state data, so two missions that
    /// differ only in progress are equal. Rewards must match element by element in the same order.
    /// </summary>
    public bool Equals(dmMissionData other)
    {
        if (!genre.Equals(other.genre)) {
            return false;
        }
        if (!id.Equals(other.id)) {
            return false;
        }
        if (no != other.no) {
            return false;
        }
        if (!title.Equals(other.title)) {
            return false;
        }
        if (display != other.display) {
            return false;
        }
        if (!this.rewards.SequenceEqual(other.rewards)) {
            return false;
        }
        // A null condition on this side matches only a null on the other side; a non-null one
        // decides through its own Equals, which receives other's value even when that value is
        // null.
        if (this.condition == null && other.condition != null) {
            return false;
        }
        if (this.condition != null && !this.condition.Equals(other.condition)) {
            return false;
        }
        if (this.obtainCondition == null && other.obtainCondition != null) {
            return false;
        }
        if (this.obtainCondition != null && !this.obtainCondition.Equals(other.obtainCondition)) {
            return false;
        }
        if (this.option1 != null && !this.option1.Equals(other.option1)) {
            return false;
        }
        if (this.option1 == null && other.option1 != null) {
            return false;
        }
        if (this.option2 != null && !this.option2.Equals(other.option2)) {
            return false;
        }
        if (this.option2 == null && other.option2 != null) {
            return false;
        }
        if (this.specialModel != null && !this.specialModel.Equals(other.specialModel)) {
            return false;
        }
        if (this.specialModel == null && other.specialModel != null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any mission sorts after null. Otherwise genre, then id, then no decide, each only when the
    /// earlier keys are equal, so two missions with the same genre and id and no 2 and no 5 compare
    /// as less.
    /// </summary>
    public int CompareTo(dmMissionData other) {
        if (other == null) {
            return 1;
        }
        if (genre != other.genre) {
            return genre.CompareTo(other.genre); ;
        }
        if (id != other.id) {
            return id.CompareTo(other.id);
        }
        return no.CompareTo(other.no);
    }

    /// <summary>
    /// condition takes priority: its renewDate is used whenever condition exists, and
    /// obtainCondition's only when condition is null. With neither, there is no end date.
    /// </summary>
    DateTime? GetEndDate()
    {
        if (condition == null && obtainCondition == null) {
            return null; 
        }
        if (condition != null) {
            return condition.renewDate;
        }
        return obtainCondition.renewDate;
    }        
}
