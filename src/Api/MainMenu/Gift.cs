/*
 * Claims a gift with a GET and merges what it grants into dmPlayer.Instance. Parse requires
 * "result" and "gifts". It then adds or replaces items and characters, updates or adds master
 * skills, appends new power-up bonuses, and reads an optional recovery time and remaining count.
 * If any granted item is a stone type, afterApi asks for a point refresh.
 */
using Api;
using System;
using System.Collections.Generic;
using static JsonTool;

namespace Api.MainMenu {
public class Gift : ApiBase {
    public Gift() { }

    public enum Result {
        Success,
        GreatSuccess,
        NoPresent,
    }

    public override string endPoint {
        get { return "/mainmenu/gift"; }
    }

    public override Method method {
        get { return Method.Get; }
    }

    public override void Write(JsonTool.Writer writer) {
    }

    private Result result_;
    public Result result {
        get { return result_; }
    }
    private List<dmRewardData> gifts_ = new List<dmRewardData>();
    public List<dmRewardData> gifts {
        get { return gifts_; }
    }
    private DateTime? giftRecover_;
    public DateTime? giftRecover {
        get { return giftRecover_; }
    }
    private int giftRemain_;
    public int giftRemain {
        get { return giftRemain_; }
    }
    /// <summary>
    /// Set when a stone item arrives and never cleared in Parse, so it stays true for the life of
    /// this instance.
    /// </summary>
    private bool pointGift_;

    public override bool Parse(JSONObject json) {
        if(!json.IsObject) return false;

        if(!json.HasField("result")) return false;
        if(!json.HasField("gifts")) return false;

        if(!TryParse(json["result"], ref result_)) return false;
        if(!ParseList(json["gifts"], ref gifts_)) return false;

        var player = dmPlayer.Instance;
        if(json.HasField("items")) {
            List<dmItemSet> li = new List<dmItemSet>();
            if(!ParseList(json["items"], ref li)) return false;
            foreach(var item in li) {
                // An item already held under the same number is replaced whole, not merged.
                if(player.items.ContainsKey(item.no)) {
                    player.items[item.no] = item;
                } else {
                    player.items.Add(item.no, item);
                }
                // Any of the three stone ids sets pointGift_. For example, a reward of
                // Item_FreeStone alone is enough to trigger My.Point afterwards.
                switch((dmItemData.Id)item.no) {
                    case dmItemData.Id.Item_Stone:
                    case dmItemData.Id.Item_PayStone:
                    case dmItemData.Id.Item_FreeStone:
                        pointGift_ = true;
                        break;
                }
            }
        }

        if(json.HasField("characters")) {
            List<dmCharacter> li = new List<dmCharacter>();
            if(!ParseList(json["characters"], ref li)) return false;
            foreach (var cha in li) {
                // A characterNo the player already owns replaces the old entry.
                player.characters[cha.characterNo] = cha;
            }
        }

        if(json.HasField("masterskills")) {
            List<My.MasterSkillData> li = new List<My.MasterSkillData>();
            if (!ParseList(json["masterskills"], ref li)) return false;
            foreach (var skill in li) {
                // For a skill the player already owns, only level and exp change on the existing
                // entry. A new skill is taken from the dmMasterSkillDataSet catalogue, and an
                // unknown number fails the parse.
                if(player.masterskills.ContainsKey(skill.no)) {
                    player.masterskills[skill.no].level = skill.level;
                    player.masterskills[skill.no].exp = skill.exp;
                } else {
                    var data = dmMasterSkillDataSet.Get().Find(skill.no);
                    if (data == null) return false;
                    data.level = skill.level;
                    data.exp = skill.exp;
                    player.masterskills.Add(data.no, data);
                }
            }
        }

        if(json.HasField("powerupbonus")) {
            var bonuses = json["powerupbonus"];
            if (!bonuses.IsArray) return false;

            // Bonuses arrive as bare numbers that are looked up in dmPowerupBonusDataSet, and a
            // non-number or an unknown number fails. A bonus already held is skipped, so repeats
            // are not added.
            foreach(var child in bonuses.list) {
                if (!child.IsNumber) return false;
                var bonus = dmPowerupBonusDataSet.Get().Find((int)child.i);
                if (bonus == null) return false;
                if (player.powerupbonus.Contains(bonus)) continue;
                player.powerupbonus.Add(bonus);
            }
        }

        // Reset first, so a missing or unreadable time leaves null rather than an earlier value.
        // Unlike giftRemain, a bad time string does not fail the parse.
        giftRecover_ = null;
        if (json.HasField("giftRecover")) {
            string recover = string.Empty;
            DateTime t;
            if (json.GetField(ref recover, "giftRecover")) {
                if (TimeFormatter.TryParse(recover, out t)) {
                    giftRecover_ = t;
                }
            }
        }

        // Defaults to 0 when the key is absent, while a present but unreadable value fails.
        giftRemain_ = 0;
        if (json.HasField("giftRemain")) {
            if (!json.GetField(ref giftRemain_, "giftRemain")) return false;
        }

        return true;
    }

    public override ApiInterface afterApi {
        get {
            if(pointGift_) {
                return new My.Point();
            }
            return null;
        }
    }
}

}
