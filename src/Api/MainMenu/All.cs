/*
 * Loads the full main-menu state with a GET. It first runs the Fetch parse for indicators and
 * dialogs, then requires seven more keys and copies player, point, stamina, characters, master
 * skills, items and power-up bonuses into the shared dmPlayer.Instance. Each collection is cleared
 * before it is refilled, and any bad entry stops the parse at once. After a full success the
 * player is marked loaded and My.Deck is named as the following request.
 */
using Api;
using static JsonTool;

namespace Api.MainMenu {
public class All : Fetch {
    public All() {
    }

    public override string endPoint {
        get { return "/mainmenu/all"; }
    }

    public override Method method {
        get { return Method.Get; }
    }

    public override bool Parse(JSONObject json) {
        // Fetch's fields (indicators, dialogs, tutorial step) are filled first, and a failure
        // there fails this call.
        if (!base.Parse(json)) return false;
        if(!json.IsObject) return false;

        // All seven keys must be present even when their values are null. For the three lists
        // below, null empties the player's collection and any other non-array value fails.
        if(!json.HasField("player")) return false;
        if(!json.HasField("point")) return false;
        if(!json.HasField("stamina")) return false;
        if(!json.HasField("characters")) return false;
        if(!json.HasField("masterskills")) return false;
        if(!json.HasField("items")) return false;
        if (!json.HasField("powerupbonus")) return false;

        var player = dmPlayer.Instance;
        if(!player.Parse(json["player"])) return false;
        if(!player.point.Parse(json["point"])) return false;
        if(!player.stamina.Parse(json["stamina"])) return false;

        var characters = json["characters"];
        if (characters.IsArray) {
            player.characters.Clear();
            foreach(var child in characters.list) {
                var c = new dmCharacter();
                if(!c.Parse(child)) return false;
                player.characters.Add(c.characterNo, c);
            }
        } else if(characters.IsNull) {
            player.characters.Clear();
        } else {
            return false;
        }

        var skills = json["masterskills"];
        if (skills.IsArray) {
            player.masterskills.Clear();
            foreach (var child in skills.list) {
                var d = new My.MasterSkillData();
                if (!d.Parse(child)) return false;
                // The catalogue entry itself receives the server level and exp and is stored in
                // the player's map. An unknown number gives null and fails the parse.
                var data = dmMasterSkillDataSet.Get().Find(d.no);
                if (data == null) return false;
                data.level = d.level;
                data.exp = d.exp;
                player.masterskills.Add(data.no, data);
            }
        } else if(skills.IsNull) {
            player.masterskills.Clear();
        } else {
            return false;
        }

        var items = json["items"];
        if(items.IsArray) {
            player.items.Clear();
            foreach (var child in items.list) {
                var d = new dmItemSet();
                if (!d.Parse(child)) return false;
                player.items.Add(d.no, d);
            }
        } else if(items.IsNull) {
            player.items.Clear();
        } else {
            return false;
        }

        var powerupbonus = json["powerupbonus"];
        // Power-up bonuses are type-checked before anything is cleared, so a bad type leaves the
        // existing list untouched. A null value leaves the list empty.
        if (!powerupbonus.IsNull && !powerupbonus.IsArray) return false;
        player.powerupbonus.Clear();
        if (powerupbonus.IsArray) {
            foreach (var child in powerupbonus.list) {
                var bonus = new dmPowerupBonusData();
                if (!bonus.Parse(child)) return false;
                player.powerupbonus.Add(bonus);
            }
        }

        // Reached only after every section has parsed, so the loaded mark is set only on full
        // success.
        dmPlayer.Instance.SetLoaded();
        return true;
    }

    /// <summary>
    /// Names My.Deck as the request to follow this one.
    /// </summary>
    public override ApiInterface afterApi {
        get {
            return new My.Deck();
        }
    }
}
}
