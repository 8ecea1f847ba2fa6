/*
 * Reads the lightweight main-menu status with a GET: badge counts for info, friends, presents,
 * missions and gifts, a gift recovery time, a ticket flag, pending present and friend-point
 * dialogs, pickup banners and the player's tutorial step. Most fields fall back to 0, false, empty
 * or null when their key is absent, so the values of an earlier parse do not linger. All extends
 * this class and calls this Parse first. The tutorial step is written straight into
 * dmPlayer.Instance instead of being kept on the request.
 */
using Api;
using System;
using System.Collections;
using System.Collections.Generic;
using static JsonTool;

namespace Api.MainMenu {
public class Fetch : ApiBase {
    public Fetch() {
    }

    public override string endPoint {
        get { return "/mainmenu/fetch"; }
    }

    public override Method method {
        get { return Method.Get; }
    }

    public override void Write(JsonTool.Writer writer) {
    }

    private int infoIndicator_;
    public int infoIndicator {
        get { return infoIndicator_; }
    }
    private int friendIndicator_;
    public int friendIndicator {
        get { return friendIndicator_; }
    }
    private int presentIndicator_;
    public int presentIndicator {
        get { return presentIndicator_; }
    }
    private int missionIndicator_;
    public int missionIndicator {
        get { return missionIndicator_; }
    }
    private int giftIndicator_;
    public int giftIndicator {
        get { return giftIndicator_; }
    }
    private DateTime giftRecover_;
    public DateTime giftRecover {
        get { return giftRecover_; }
    }
    private bool giftRecoverEnable_;
    public bool giftRecoverEnable {
        get { return giftRecoverEnable_; }
    }
    private bool ticketIndicator_;
    public bool ticketIndicator {
        get { return ticketIndicator_; }
    }
    private List<dmPresentNoticeData> presentDialog_ = new List<dmPresentNoticeData>();
    public List<dmPresentNoticeData> presentDialog {
        get { return presentDialog_; }
    }
    private dmFriendPointNoticeData friendDialog_ = null;
    public dmFriendPointNoticeData friendDialog {
        get { return friendDialog_; }
    }
    private List<dmPickupBannerData> pickupBanners_ = null;
    public List<dmPickupBannerData> pickupBanners {
        get { return pickupBanners_; }
    }

    /// <summary>
    /// Coroutine that loads the banner textures one after another, waiting for each. It does
    /// nothing when the response carried no banner list.
    /// </summary>
    public IEnumerator LoadPickupBanners() {
        if (pickupBanners == null) yield break;
        foreach(var pickup in pickupBanners) {
            yield return pickup.LoadBanner();
        }
        yield break;
    }

    public override bool Parse(JSONObject json) {
        // A missing indicator reads as 0, while a present but unreadable one fails the parse.
        if (json.HasField("infoIndicator")) {
            if (!json.GetField(ref infoIndicator_, "infoIndicator")) return false;
        } else {
            infoIndicator_ = 0;
        }
        if (json.HasField("friendIndicator")) {
            if (!json.GetField(ref friendIndicator_, "friendIndicator")) return false;
        } else {
            friendIndicator_ = 0;
        }
        if (json.HasField("presentIndicator")) {
            if (!json.GetField(ref presentIndicator_, "presentIndicator")) return false;
        } else {
            presentIndicator_ = 0;
        }
        if (json.HasField("missionIndicator")) {
            if (!json.GetField(ref missionIndicator_, "missionIndicator")) return false;
        } else {
            missionIndicator_ = 0;
        }
        if (json.HasField("giftIndicator")) {
            if (!json.GetField(ref giftIndicator_, "giftIndicator")) return false;
        } else {
            giftIndicator_ = 0;
        }
        // The recovery time is read only when giftIndicator is 0. An unparseable time string just
        // leaves giftRecoverEnable false, and in that case giftRecover keeps its previous value.
        giftRecoverEnable_ = false;
        if (json.HasField("giftRecover") && giftIndicator_ == 0) {
            string str = null;
            if (!json.GetField(ref str, "giftRecover")) return false;
            if (TimeFormatter.TryParse(str, out giftRecover_)) {
                giftRecoverEnable_ = true;
            }
        }
        // The ticket flag accepts several encodings. Null gives false and a bool is used as is. A
        // number counts as true when above 0 (2 gives true, 0 gives false). Any string other than
        // "false" is true, so "0" gives true. Any other type fails.
        if (json.HasField("ticketIndicator")) {
            var bJson = json["ticketIndicator"];
            if (bJson.IsNull) {
                ticketIndicator_ = false;
            } else if (bJson.IsBool) {
                ticketIndicator_ = bJson.b;
            } else if (bJson.IsNumber) {
                ticketIndicator_ = bJson.i > 0;
            } else if (bJson.IsString) {
                ticketIndicator_ = bJson.str != "false";
            } else {
                return false;
            }
        } else {
            ticketIndicator_ = false;
        }
        // The same list instance is passed to ParseList, and the list is emptied when the key is
        // absent.
        if (json.HasField("presentDialog")) {
            if (!ParseList(json["presentDialog"], ref presentDialog_)) return false;
        } else {
            presentDialog_.Clear();
        }
        // A friendDialog value of null is treated the same as a missing key.
        if (json.HasField("friendDialog") && !json["friendDialog"].IsNull) {
            friendDialog_ = new dmFriendPointNoticeData();
            if (!friendDialog_.Parse(json["friendDialog"])) return false;
        } else {
            friendDialog_ = null;
        }
        // pickupBanners stays null rather than empty when the key is absent, which
        // LoadPickupBanners checks for.
        if (json.HasField("pickupBanners")) {
            pickupBanners_ = new List<dmPickupBannerData>();
            if (!ParseList(json["pickupBanners"], ref pickupBanners_)) return false;
        } else {
            pickupBanners_ = null;
        }

        dmPlayer player = dmPlayer.Instance;
        // A missing "tutorial" key means the tutorial has ended. Otherwise the number is cast
        // directly to dmPlayer.Tutorial.
        if (json.HasField("tutorial")) {
            int tutorial = 0;
            if (!json.GetField(ref tutorial, "tutorial")) return false;
            player.tutorial = (dmPlayer.Tutorial)tutorial;
        } else {
            player.tutorial = dmPlayer.Tutorial.TutorialEnd;
        }
        return true;
    }
}
}
