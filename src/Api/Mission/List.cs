/*
 * Fetches the player's mission progress with a GET and writes it into the mission data cached by
 * dmMissionDataSet. Each state entry is matched by group id and mission number. A match receives a
 * new StateData, an unmatched entry is ignored, and the genres are saved back to the cache
 * afterward.
 */
using Api;
using static JsonTool;
using System.Collections.Generic;

namespace Api.Mission {
public class List : ApiBase {
    public List() {
    }

    public enum MissionState {
        Unclear,
        Challenge,
        Clear,
        Complete,
    }

    public override string endPoint {
        get { return "/mission/list"; }
    }

    public override Method method {
        get { return Method.Get; }
    }

    public override void Write(JsonTool.Writer writer) {
    }

    private List<MissionStateData> missions_ = new List<MissionStateData>();
    public List<MissionStateData> missions {
        get { return missions_; }
    }

    public override bool Parse(JSONObject json) {
        if (!json.IsObject) return false;
        if(!json.HasField("missions")) return false;
        if(!ParseList(json["missions"], ref missions_)) return false;

        // The states are attached to missions reached through this dictionary, and its genres are
        // then saved back.
        var genrelist = dmMissionDataSet.Get().LoadGenreDateFromCache();

        foreach (var state in missions) {
            var mission = Find(genrelist, state.id, state.no);
            if(mission != null) {
                mission.stateData = new dmMissionData.StateData(state);
            }
        }

        // Every genre is saved, including those no state touched.
        foreach(var save in genrelist.Values) {
            dmMissionDataSet.Get().SaveGenreDataToCache(save);
        }
        return true;
    }

    /// <summary>
    /// One entry of the "missions" array. All four fields are required, and state is read through
    /// TryParse into MissionState.
    /// </summary>
    public class MissionStateData : IJsonConvetable {
        public string id;
        public int no;
        public MissionState state;
        public int progress;

        public MissionStateData() {
        }

        public bool Parse(JSONObject json) {
            if (!json.IsObject) return false;
            if (!json.GetField(ref id, "id")) return false;
            if (!json.GetField(ref no, "no")) return false;
            if (!TryParse(json["state"], ref state)) return false;
            if (!json.GetField(ref progress, "progress")) return false;
            return true;
        }
        public void Write (Writer writer) {
            writer.BeginObject();
            writer.Write("id", id);
            writer.Write("no", no);
            writer.Write("state", state);
            writer.Write("progress", progress);
            writer.EndObject();
        }
    }

    /// <summary>
    /// Searches the genres in dictionary order and stops at the first genre holding a group with
    /// this id. If that group lacks the number, null is returned without checking later genres.
    /// </summary>
    private dmMissionData Find(Dictionary<string, dmMissionGenreData> genrelist, string id, int no) {
        foreach (var genre in genrelist.Values) {
            var group = genre.FindGroup(id);
            if (group == null) continue;
            return group.Find(no);
        }
        return null;
    }
}
}
