/*
 * One present notice from Fetch's "presentDialog": a reason text and the rewards it grants. Both
 * keys are required, and any bad reward fails the notice. ToString returns the reason.
 */
using System.Collections.Generic;
using static JsonTool;

namespace Api.MainMenu {
public class dmPresentNoticeData : IJsonConvetable {
    public dmPresentNoticeData() {
    }

    public string reason;
    public List<dmRewardData> presents = new List<dmRewardData>();

    public bool Parse(JSONObject json) {
        if(!json.IsObject) return Log("must be object", false);
        if(!json.HasField("reason")) return Log("reason not found", false);
        if(!json.HasField("presents")) return Log("presents not found", false);

        if(!json.GetField(ref reason, "reason")) return Log("reason broken", false);
        // The presents list is created together with the object, so ParseList receives an existing
        // list to fill.
        if(!ParseList(json["presents"], ref presents)) return Log("presents broken", false);

        return true;
    }

    public void Write(Writer writer) {
        writer.BeginObject();
        writer.Write("reason", reason);
        writer.Write("presents", presents);
        writer.EndObject();
    }

    public override string ToString() {
        return reason;
    }
}
}
