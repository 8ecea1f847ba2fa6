/*
 * Holds the signed-in player's state as a lazily created singleton: profile fields, decks,
 * characters, items, master skills, stamina, points and the list of open special events. Parse
 * fills these fields from a JSON response, and Write serialises the profile part back under the
 * same keys. SetPoint and ParsePoint copy currency counts into the items dictionary, so item
 * lookups see them as ordinary items. The GUID and resource version are kept in dmCrypt cache
 * files, and the GUID also drives Signin, which signs up first when a GUID had to be created.
 * RunDummyLoad runs the startup sequence once: it signs in, loads every master data set, then
 * fetches the player data from the API; ClearSpec and ErrorSequence undo that state.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Api;
using Api.Auth;
using UnityEngine;

using Tutorial;

using static JsonTool;
using System;

/// <summary>
/// Implements IJsonConvetable through Parse and Write; Parse accepts either the player object
/// itself or a wrapper that holds it in a player field.
/// </summary>
public class dmPlayer : IJsonConvetable
{
    /// <summary>
    /// Created by Get on first use and never reset here, so field values persist across scenes.
    /// </summary>
    private static dmPlayer instance_;

    /// <summary>
    /// Item numbers under which SetPoint and ParsePoint store the point's stone and friend counts
    /// in the items dictionary.
    /// </summary>
    public const int ITEM_MANA_JEWEL_NO = 10;
    public const int ITEM_FRIEND_POINT_NO = 60;

    /// <summary>
    /// ローカルプッシュメッセージ(スタミナ全回復時)
    /// </summary>
    public const string LOCALPUSH_MESSAGE_AT_STAMINA_RECOVER_ALL = "魔王さま！スタミナが全回復しましたよ！";

    /// <summary>
    /// Pairs the player's owned entry for an item with its master-data spec; built by
    /// ListupCapabilityData and GetCapabilityData.
    /// </summary>
    public struct ItemData
    {
        public dmItemSet item;
        public dmItemData spec;
        public ItemData(dmItemSet item, dmItemData spec)
        {
            this.item = item;
            this.spec = spec;
        }
    }

    /// <summary>
    /// 性別
    /// </summary>
    public enum Gender
    {
        Male,
        Female,
    }

    /// <summary>
    /// ゲーム進行状態
    /// </summary>
    public enum Tutorial
    {
        TutorialStart,
        TutorialQuest0,
        TutorialQuest1,
        TutorialSummon,
        TutorialMenu,
        TutorialQuest2,
        TutorialEnd,
        // The stages by their number: 1 is the first quest, 2 the second.
        Tutorial1 = TutorialQuest0,
        Tutorial2 = TutorialQuest1,
    }

    /// <summary>
    /// Returns the same object on every call after the first.
    /// </summary>
    public static dmPlayer Get()
    {
        if (instance_ == null)
        {
            instance_ = new dmPlayer();
        }
        return instance_;
    }
    public static dmPlayer Instance
    {
        get
        {
            return Get();
        }
    }

    /// <summary>
    /// プレイヤーID
    /// </summary>
    public string id;

    /// <summary>
    /// プレイヤー名
    /// </summary>
    public string name = "魔王";

    /// <summary>
    /// 性別
    /// </summary>
    public Gender gender;

    /// <summary>
    /// ゲーム進行状態
    /// </summary>
    public Tutorial tutorial = Tutorial.TutorialEnd;

    /// <summary>
    /// プレイヤーレベル
    /// </summary>
    public int level;

    /// <summary>
    /// プレイヤー経験値
    /// </summary>
    public int exp;

    /// <summary>
    /// プレイヤーのレベルにおける経験値
    /// </summary>
    public int currLevelExp;

    /// <summary>
    /// プレイヤーの次のレベルまでの経験値
    /// </summary>
    public int nextLevelExp;

    /// <summary>
    /// 所持魔力マスの初期値。
    /// この値から初期魔力通貨が決定される。
    /// </summary>
    public int initialMana;

    /// <summary>
    /// 所持魔力マスの最大値
    /// </summary>
    public int maximumMana;

    /// <summary>
    /// お気に入り設定中キャラ
    /// </summary>
    public long favorite;

    /// <summary>
    /// 妖魔の好感度
    /// </summary>
    public long daemonForFriend;

    /// <summary>
    /// デッキ一覧
    /// </summary>
    public List<dmDeck> deck = new List<dmDeck>();

    /// <summary>
    /// 所持キャラ一覧
    /// </summary>
    public Dictionary<long, dmCharacter> characters = new Dictionary<long, dmCharacter>();

    /// <summary>
    /// マスタースキル一覧
    /// </summary>
    public Dictionary<int, dmMasterSkillData> masterskills = new Dictionary<int, dmMasterSkillData>();

    /// <summary>
    /// 使用出来るアイテム一覧
    /// </summary>
    public Dictionary<int, dmItemSet> items = new Dictionary<int, dmItemSet>();

    /// <summary>
    /// パワーアップボーナス(出現キャラ)
    /// </summary>
    public List<dmPowerupBonusData> powerupbonus = new List<dmPowerupBonusData>();

    /// <summary>
    /// Pending resource version accepted by SetResourceVersion; it stays in memory until
    /// SaveResourceVersion writes it and is null until then.
    /// </summary>
    private string resourceVersion_;
    /// <summary>
    /// Set to true by MakeGUID and SetSigninFailed and to false by SetSigninSuccessed; Signin reads
    /// it to decide whether Signup must run first.
    /// </summary>
    private bool firstStartUp_;
    /// <summary>
    /// Cached GUID; null until GetGUID, RemakeGUID or WriteGUID fills it.
    /// </summary>
    private string guid_;
    /// <summary>
    /// Null until SetSession is called; Signin returns at once when it is non-null.
    /// </summary>
    private string session_;

    private dmStamina stamina_ = new dmStamina();
    private dmGamePoint point_ = new dmGamePoint();
    private List<dmSpecialOpenData> openEvents_ = new List<dmSpecialOpenData>();
    /// <summary>
    /// Time after which the open-event list is pruned again. It starts at construction time, so the
    /// first read of openEvents always runs UpdateOpenSpecialEvents.
    /// </summary>
    private System.DateTime openEventsUpdate = System.DateTime.Now;

    /// <summary>
    /// クライアントバージョン
    /// </summary>
    public string clientVersion
    {
        get
        {
            return Application.version;
        }
    }

    /// <summary>
    /// クライアントのOS
    /// </summary>
    public string os
    {
        get
        {
            return GetOS();
        }
    }
    /// <summary>
    /// クライアントのプラットフォーム(in-appdataのresouse_id判定で使用)
    /// </summary>
    public string platform
    {
        get
        {
            return GetPlatform();
        }
    }

    /// <summary>
    /// GUID
    /// </summary>
    public string guid
    {
        get
        {
            return GetGUID();
        }
    }
    /// <summary>
    /// ユーザー登録直後か
    /// </summary>
    public bool firstStartUp
    {
        get
        {
            // GetGUID runs first because creating a missing GUID is what sets firstStartUp_ to
            // true.
            GetGUID();
            return firstStartUp_;
        }
    }
    /// <summary>
    /// サインイン成功
    /// </summary>
    public void SetSigninSuccessed()
    {
        firstStartUp_ = false;
    }
    /// <summary>
    /// サインイン失敗
    /// </summary>
    public void SetSigninFailed()
    {
        firstStartUp_ = true;
    }

    /// <summary>
    /// セッションキー
    /// </summary>
    public string session
    {
        get
        {
            return session_;
        }
    }
    public void SetSession(string session)
    {
        session_ = session;
    }

    /// <summary>
    /// リソースバージョンを取得
    /// </summary>
    public string resourceVersion
    {
        get
        {
            return GetResourceVersion();
        }
    }
    /// <summary>
    /// Reads the file on every call rather than resourceVersion_; a missing or unreadable file
    /// yields an empty string.
    /// </summary>
    private string GetResourceVersion()
    {
        string resourceVersion;
        if (!dmCrypt.LoadFromFile("/rv.dat", out resourceVersion))
        {
            resourceVersion = string.Empty;
        }
        return resourceVersion;
    }
    public bool SetResourceVersion(string resourceVersion)
    {
        // A value equal to the one on disk is rejected with false and nothing is stored.
        if (GetResourceVersion() == resourceVersion)
        {
            return false;
        }
        // Kept in memory only; the file changes only when SaveResourceVersion runs.
        resourceVersion_ = resourceVersion;
        return true;
    }
    public bool SaveResourceVersion()
    {
        // Returns false without writing when SetResourceVersion has not accepted a value since
        // startup.
        if (resourceVersion_ == null)
        {
            return false;
        }
        return dmCrypt.WriteToFile("/rv.dat", resourceVersion_);
    }

    /// <summary>
    /// Reads the GUID file without touching guid_ or firstStartUp_; returns null when the file
    /// cannot be loaded.
    /// </summary>
    public string LoadGUID()
    {
        string guid;
        if (dmCrypt.LoadFromFile("/pg.dat", out guid))
        {
            return guid;
        }
        return null;
    }

    /// <summary>
    /// GUIDを作り直す。
    /// </summary>
    /// <returns></returns>
    public string RemakeGUID()
    {
        // MakeGUID sets firstStartUp_ to true, so the next Signin without a session calls Signup
        // with the new GUID.
        WriteGUID(MakeGUID());
        return guid_;
    }
    /// <summary>
    /// GUIDを取得する。
    /// </summary>
    /// <returns></returns>
    private string GetGUID()
    {
        // A cached value skips both the file read and the analytics call.
        if (guid_ != null)
        {
            return guid_;
        }
        // When loading fails, a new GUID is generated and saved; MakeGUID marks this as a first
        // start-up.
        if (!dmCrypt.LoadFromFile("/pg.dat", out guid_))
        {
            guid_ = MakeGUID();
            dmCrypt.WriteToFile("/pg.dat", guid_);
        }
        dmDebug.Log("GUID loaded, firstStartUp:" + firstStartUp_.ToString());

        // Registers the GUID as the analytics user property each time it is loaded or created.
        Firebase.Analytics.FirebaseAnalytics.SetUserProperty("guid", guid_);
        return guid_;
    }
    /// <summary>
    /// GUIDをCacheから取得可能か
    /// </summary>
    public bool HasGUID
    {
        get
        {
            // Checks only that the file exists, so unlike the guid property it neither creates a
            // GUID nor changes firstStartUp_.
            return dmParams.CacheFileExists("/pg.dat");
        }
    }
    public string MakeGUID()
    {
        firstStartUp_ = true;
        // Removing the hyphens from the default format leaves 32 hexadecimal characters.
        return Guid.NewGuid().ToString().Replace("-", "");
    }
    public bool WriteGUID(string guid)
    {
        // The cached value and the analytics property are updated before the write, so they change
        // even when the file write returns false.
        guid_ = guid;
        Firebase.Analytics.FirebaseAnalytics.SetUserProperty("guid", guid_);
        return dmCrypt.WriteToFile("/pg.dat", guid_);
    }

    private string GetOS()
    {
        // The operating system and the device model, joined by an at-sign.
        return SystemInfo.operatingSystem + "@" + SystemInfo.deviceModel;
    }
    private string GetPlatform()
    {
        // Fixed value, independent of the device the code runs on.
        return "googleplay";
    }

    /// <summary>
    /// スタミナ情報
    /// </summary>
    public dmStamina stamina
    {
        get
        {
            // Update is called on the shared stamina_ before every read, and the same object is
            // returned each time.
            stamina_.Update();
            return stamina_;
        }
        set
        {
            // SetStamina calls CopyFrom on the existing stamina_, so the field keeps referring to
            // the same object.
            SetStamina(value);
        }
    }

    /// <summary>
    /// ゲームポイント
    /// </summary>
    public dmGamePoint point
    {
        get
        {
            return point_;
        }
        set
        {
            // SetPoint copies into point_ and also updates the mirrored item counts.
            SetPoint(value);
        }
    }

    private dmPlayerExpandData expand_;

    /// <summary>
    /// MyPage Expend情報
    /// </summary>
    public dmPlayerExpandData expand
    {
        get
        {
            return expand_;
        }
    }


    /// <summary>
    /// 開催中のイベント一覧
    /// </summary>
    public IEnumerable<dmSpecialOpenData> openEvents
    {
        get
        {
            return GetOpenSpecialEvents();
        }
    }
    /// <summary>
    /// 開催中のイベント数
    /// </summary>
    public int openEventCount
    {
        get
        {
            // Counts openEvents_ directly without pruning, so it can include expired events until
            // openEvents is read.
            return openEvents_.Count;
        }
    }

    /// <summary>
    /// プレイヤーデータの取得エラー内容
    /// </summary>
    public enum Error
    {
        None,       //!< エラーは発生していない。
        Network,    //!< 通信エラー
        IO,         //!< IOエラー
        Fatal,      //!< 致命的なエラー
    }
    public string errorMessage;
    Error error_;

    /// <summary>
    /// エラー内容
    /// </summary>
    public Error error
    {
        get
        {
            return error_;
        }
        set
        {
            SetError(value);
        }
    }
    void SetError(Error e)
    {
        error_ = e;
    }

    public void SetExpandData(dmPlayerExpandData expand)
    {
        expand_ = expand;
    }
    public void ResetExpandData()
    {
        expand_ = null;
    }

    void SetStamina(dmStamina stamina)
    {
        // Copies into the existing object rather than replacing the reference.
        stamina_.CopyFrom(stamina);
    }

    /// <summary>
    /// After copying the values, mirrors stone, friend and maso into items under their item
    /// numbers, updating an existing entry or adding a new one, so capability lookups over items
    /// also see the currency counts.
    /// </summary>
    void SetPoint(dmGamePoint point)
    {
        point_.CopyFrom(point);
        dmItemSet item = null;
        // アイテムにも登録する
        if (this.items.TryGetValue(ITEM_MANA_JEWEL_NO, out item))
        {
            item.number = point.stone;
        }
        else
        {
            this.items.Add(ITEM_MANA_JEWEL_NO, new dmItemSet(ITEM_MANA_JEWEL_NO, point.stone));
        }

        // アイテムにも登録する
        if (this.items.TryGetValue(ITEM_FRIEND_POINT_NO, out item))
        {
            item.number = point.friend;
        }
        else
        {
            this.items.Add(ITEM_FRIEND_POINT_NO, new dmItemSet(ITEM_FRIEND_POINT_NO, point.friend));
        }

        // アイテムにも登録する
        if (this.items.TryGetValue(dmItemDataSet.MASO, out item))
        {
            item.number = point.maso;
        }
        else
        {
            this.items.Add(dmItemDataSet.MASO, new dmItemSet(dmItemDataSet.MASO, point.maso));
        }
    }

    /// <summary>
    /// Reads openEvents, which prunes expired events first, and returns true on the first drop
    /// bonus or bonus skill whose element number matches; with no open events it returns false.
    /// </summary>
    public bool isSpecialBonusChara(int baseElementNo)
    {
        foreach (dmSpecialOpenData data in this.openEvents)
        {
            // Events without a spec are skipped, not counted as a match.
            if (data.spec == null)
            {
                continue;
            }
            foreach (dmSpecialEventData.dmDropBonus bonus in data.spec.dropBonus)
            {
                if (bonus.elementNo == baseElementNo)
                {
                    return true;
                }
            }
            foreach (dmSpecialEventData.dmBonusSkill bonus in data.spec.bonusSkills)
            {
                if (bonus.elementNo == baseElementNo)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SetupSkillDescription(dmElementData spec, List<dmPassiveSkillDescriptionInterface> list)
    {
        SetupSkillDescription(spec.baseElementNo, list);
    }
    /// <summary>
    /// Each open event with a spec appends its own descriptions, so two open events can both add
    /// entries for the same element.
    /// </summary>
    public void SetupSkillDescription(int baseElementNo, List<dmPassiveSkillDescriptionInterface> list)
    {
        foreach (dmSpecialOpenData data in this.openEvents)
        {
            if (data.spec == null)
            {
                continue;
            }
            data.spec.SetupSkillDescription(baseElementNo, list);
        }
    }
    public void SetupSkillDescriptionDropBonus(string specialModel, dmElementData spec, List<dmPassiveSkillDescriptionInterface> list)
    {
        // A null model adds nothing.
        if (specialModel == null)
        {
            return;
        }
        foreach (dmSpecialOpenData data in this.openEvents)
        {
            if (data.spec == null)
            {
                continue;
            }
            // Only events whose specialModel equals the argument contribute; every matching drop
            // bonus is added to list, so matches from several events all appear.
            if (data.specialModel != specialModel)
            {
                continue;
            }

            foreach (dmSpecialEventData.dmDropBonus bonus in data.spec.dropBonus)
            {
                if (bonus.elementNo == spec.baseElementNo)
                {
                    list.Add(bonus);
                }
            }
        }
    }

    /// <summary>
    /// 開催中のイベント一覧を取得
    /// </summary>
    /// <returns></returns>
    IEnumerable<dmSpecialOpenData> GetOpenSpecialEvents()
    {
        // The stored time is the earliest end among the kept events, or one day ahead when none
        // were kept, so pruning runs at most once per such deadline.
        if (openEventsUpdate <= DateTime.Now)
        {
            UpdateOpenSpecialEvents();
        }
        return openEvents_;
    }

    /// <summary>
    /// 開催中のイベント一覧をエントリー
    /// </summary>
    void UpdateOpenSpecialEvents()
    {
        var current = DateTime.Now;
        var list = new List<dmSpecialOpenData>();
        var first = true;
        // Default deadline of one day ahead, used when no event is still open.
        this.openEventsUpdate = current.AddDays(1);
        foreach (var evt in this.openEvents_)
        {
            // Events whose end time has passed are dropped. Example: with events ending in 2 hours
            // and 5 hours, both are kept and the next prune time becomes 2 hours from now.
            if (current <= evt.endAt)
            {
                // first forces the first kept event's end time to replace the one-day default even
                // when it is later. The deadline therefore becomes the earliest end among kept
                // events; an event ending in 3 days alone gives a 3-day deadline.
                if (first || this.openEventsUpdate > evt.endAt)
                {
                    first = false;
                    this.openEventsUpdate = evt.endAt;
                }
                list.Add(evt);
            }
        }
        this.openEvents_ = list;
    }

    /// <summary>
    /// 開催中のイベントを登録
    /// </summary>
    /// <param name="openEvents"></param>
    public void SetOpenSpecialEvents(List<dmSpecialOpenData> openEvents)
    {
        if (openEvents == null)
        {
            // Null is replaced by an empty list, so later reads never see null.
            openEvents = new List<dmSpecialOpenData>();
        }
        // The caller's list object is stored without copying, and expired entries stay in it until
        // the next prune.
        this.openEvents_ = openEvents;

        var first = true;

        // Same earliest-end computation as UpdateOpenSpecialEvents, but nothing is dropped; an
        // already expired event sets a deadline in the past, so the next openEvents read prunes
        // it.
        this.openEventsUpdate = DateTime.Now.AddDays(1);
        foreach (var evt in this.openEvents_)
        {
            if (first || this.openEventsUpdate > evt.endAt)
            {
                first = false;
                this.openEventsUpdate = evt.endAt;
            }
        }
    }


    /// <summary>
    /// Lists every item spec with the capability, including items the player lacks; each missing
    /// one gets a new dmItemSet with count 0 that is not added to items.
    /// </summary>
    public IEnumerable<ItemData> ListupCapabilityData(dmCapabilityData.Type capability)
    {
        dmItemDataSet spec = dmItemDataSet.Get();
        List<ItemData> list = new List<ItemData>();
        foreach (var item in spec.ListupCapability(capability))
        {
            dmItemSet set;
            if(!items.TryGetValue(item.no, out set))
            {
                set = new dmItemSet(item.no, 0);
            }
            list.Add(new ItemData(set, item));
        }
        return list;
    }    

    /// <summary>
    /// Like ListupCapabilityData, but specs with no entry in items are skipped; an entry whose
    /// count is 0 is still included.
    /// </summary>
    public IEnumerable<ItemData> GetCapabilityData(dmCapabilityData.Type capability)
    {
        dmItemDataSet spec = dmItemDataSet.Get();
        List<ItemData> list = new List<ItemData>();
        foreach(var item in spec.ListupCapability(capability))
        {
            dmItemSet set;
            if(!items.TryGetValue(item.no, out set))
            {
                continue;
            }
            list.Add(new ItemData(set, item));
        }
        return list;
    }

    /// <summary>
    /// True as soon as any item with the capability has an entry in items, regardless of its count.
    /// </summary>
    public bool HasCapabilityData(dmCapabilityData.Type capability)
    {
        dmItemDataSet spec = dmItemDataSet.Get();
        foreach(var item in spec.ListupCapability(capability))
        {
            if(items.ContainsKey(item.no))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts owned characters by element type, counting Circle together with Monster and ignoring
    /// other types. It returns false when any count exceeds its limit in expand. Example: 31
    /// daemons against expand.daemon 30 returns false, and exactly 30 returns true.
    /// </summary>
    public bool CheckLimitOver(dmPlayerExpandData expand)
    {
        int curDaemon = 0;
        int curMonster = 0;
        int curGimmick = 0;
        foreach (var c in characters)
        {
            switch (c.Value.elem.type)
            {
                case dmElementData.ElementType.Daemon:
                    ++curDaemon;
                    break;
                case dmElementData.ElementType.Circle:
                case dmElementData.ElementType.Monster:
                    ++curMonster;
                    break;
                case dmElementData.ElementType.Gimmick:
                    ++curGimmick;
                    break;
            }
        }

        if (curDaemon > expand.daemon)
        {
            return false;
        }
        if (curMonster > expand.monster)
        {
            return false;
        }
        if (curGimmick > expand.gimmick)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks that every required profile field exists before assigning any, so a missing field
    /// leaves the profile untouched; a GetField failure after that point can leave earlier fields
    /// already updated.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        JSONObject obj = json;
        if (!obj.IsObject)
        {
            return Log("must be object", false);
        }
        // The profile may be wrapped in a player field; the list sections further down are still
        // read from the outer json, not from obj.
        if(obj.HasField("player"))
        {
            obj = obj["player"];
            if(!obj.IsObject)
            {
                return Log("must be object", false);
            }
        }
        if (!obj.HasField("id"))
        {
            return Log("not found: id", false);
        }
        if (!obj.HasField("name"))
        {
            return Log("not found: name", false);
        }
        if (!obj.HasField("gender"))
        {
            return Log("not found: genrer", false);
        }
        if (!obj.HasField("level"))
        {
            return Log("not found: level", false);
        }
        if (!obj.HasField("exp"))
        {
            return Log("not found: exp", false);
        }
        if (!obj.HasField("currLevelExp"))
        {
            return Log("not found: currLevelExp", false);
        }
        if (!obj.HasField("nextLevelExp"))
        {
            return Log("not found: nextLevelExp", false);
        }
        if (!obj.HasField("mana"))
        {
            return Log("not found: mana", false);
        }
        if (!obj.HasField("maxmana"))
        {
            return Log("not found: maxmana", false);
        }

        if (!obj.GetField(ref id, "id", null))
        {
            return Log("id", false);
        }
        if (!obj.GetField(ref name, "name", null))
        {
            return Log("name", false);
        }
        if (!obj.GetField(ref level, "level", null))
        {
            return Log("level", false);
        }
        if (!obj.GetField(ref exp, "exp", null))
        {
            return Log("exp", false);
        }
        if (!obj.GetField(ref currLevelExp, "currLevelExp", null))
        {
            return Log("currLevelExp", false);
        }
        if (!obj.GetField(ref nextLevelExp, "nextLevelExp", null))
        {
            return Log("nextLevelExp", false);
        }
        if (!obj.GetField(ref initialMana, "mana", null))
        {
            return Log("mana", false);
        }
        if (!obj.GetField(ref maximumMana, "maxmana", null))
        {
            return Log("maxmana", false);
        }
        // Gender changes only when the value parses; otherwise the previous gender stays.
        var v = Gender.Male;
        if (TryParse<Gender>(obj["gender"], ref v))
        {
            gender = v;
        }

        // Optional scalars reset to 0 when absent, unlike the sections below, which keep their
        // previous contents when their field is missing.
        if (obj.HasField("favorite"))
        {
            if (!obj.GetField(ref favorite, "favorite", null))
            {
                return Log("favorite", false);
            }
        }
        else
        {
            favorite = 0;
        }
        if (obj.HasField("daemonForFriend"))
        {
            if (!obj.GetField(ref daemonForFriend, "daemonForFriend", null))
            {
                return Log("daemonForFriend", false);
            }
        }
        else
        {
            daemonForFriend = 0;
        }

        if (json.HasField("deck"))
        {
            if (!(ParseList<dmDeck>(json["deck"], ref deck)))
            {
                return Log("deck", false);
            }
        }

        if (json.HasField("characters"))
        {
            List<dmCharacter> clist = new List<dmCharacter>();
            if (!(ParseList<dmCharacter>(json["characters"], ref clist)))
            {
                return Log("characters", false);
            }
            // Cleared only after the whole list parsed, so a parse failure keeps the previous
            // characters; a duplicate characterNo makes Dictionary.Add throw.
            characters.Clear();
            foreach (var c in clist)
            {
                characters.Add(c.characterNo, c);
            }
        }

        if (json.HasField("masterskills"))
        {
            var mlist = new List<dmMasterSkillData>();
            if (!(ParseList<dmMasterSkillData>(json["masterskills"], ref mlist)))
            {
                return Log("masterskills", false);
            }
            // Same clear-after-parse order as characters, keyed by skill number.
            masterskills.Clear();
            foreach (var m in mlist)
            {
                masterskills.Add(m.no, m);
            }

        }

        if (json.HasField("items"))
        {
            JSONObject items_ = json["items"];
            if (!items_.IsArray)
            {
                return Log("items", false);
            }
            // Cleared before the entries are parsed, so a bad or duplicate entry returns false
            // with items only partly filled.
            this.items.Clear();
            foreach (JSONObject obj_ in items_.list)
            {
                dmItemSet item = new dmItemSet();
                if (!item.Parse(obj_))
                {
                    return Log("item:" + obj_.ToString(), false);
                }
                if (this.items.ContainsKey(item.no))
                {
                    return Log("duplicate item:" + item.ToString(), false);
                }

                this.items.Add(item.no, item);
            }
        }
        if (json.HasField("powerupbonus"))
        {
            if (!ParseList<dmPowerupBonusData>(json["powerupbonus"], ref powerupbonus))
            {
                return Log("powerupbonus", false);
            }
        }
        if (json.HasField("stamina"))
        {
            // Goes through the stamina property, so stamina_.Update runs before parsing into that
            // same object.
            if (!stamina.Parse(json["stamina"]))
            {
                return Log("stamina", false);
            }
        }
        if (json.HasField("point"))
        {
            if (!this.ParsePoint(json["point"]))
            {
                return Log("point", false);
            }
        }
        if (json.HasField("tutorial"))
        {
            JSONObject val = json["tutorial"];
            // A string is matched by enum name and a number is cast directly, so 6 becomes
            // TutorialEnd; any other JSON type leaves tutorial unchanged.
            if (val.IsString)
            {
                if (!TryParse<Tutorial>(val, ref tutorial))
                {
                    return Log("tutorial", false);
                }
            }
            else if (val.IsNumber)
            {
                tutorial = (Tutorial)(int)val.n;
            }
        }
        return true;
    }

    /// <summary>
    /// Parses into the existing point object, then mirrors stone and friend into the singleton's
    /// items under their item numbers; unlike SetPoint, maso is not mirrored here.
    /// </summary>
    public bool ParsePoint(JSONObject json)
    {
        if (!this.point.Parse(json))
        {
            return false;
        }
        dmItemSet item = null;
        // アイテムにも登録する
        if (dmPlayer.Instance.items.TryGetValue(ITEM_MANA_JEWEL_NO, out item))
        {
            item.number = this.point.stone;
        }
        else
        {
            dmPlayer.instance_.items.Add(ITEM_MANA_JEWEL_NO, new dmItemSet(ITEM_MANA_JEWEL_NO, this.point.stone));
        }

        // アイテムにも登録する
        if (dmPlayer.instance_.items.TryGetValue(ITEM_FRIEND_POINT_NO, out item))
        {
            item.number = this.point.friend;
        }
        else
        {
            dmPlayer.instance_.items.Add(ITEM_FRIEND_POINT_NO, new dmItemSet(ITEM_FRIEND_POINT_NO, this.point.friend));
        }

        return true;
    }

    /// <summary>
    /// Writes only the profile scalars, under the keys Parse reads, so mana carries initialMana;
    /// decks, characters, items, stamina, points and tutorial are left out.
    /// </summary>
    public void Write(Writer writer)
    {
        writer.BeginObject();

        writer.Write<string>("id", id);
        writer.Write<string>("name", name);
        writer.Write<Gender>("gender", gender);
        writer.Write<int>("level", level);
        writer.Write<int>("exp", exp);
        writer.Write<int>("currLevelExp", currLevelExp);
        writer.Write<int>("nextLevelExp", nextLevelExp);
        writer.Write<int>("mana", initialMana);
        writer.Write<int>("maxmana", maximumMana);
        writer.Write<long>("favorite", favorite);
        writer.Write<long>("daemonForFriend", daemonForFriend);

        writer.EndObject();
    }

    /// <summary>
    /// サインインする（サインアップ済み前提）
    /// </summary>
    /// <returns></returns>
    public IEnumerator Signin()
    {
        // サインイン済みだったら、いらない
        if (session != null)
        {
            yield break;
        }
        // Reading firstStartUp loads or creates the GUID; a newly made GUID or an earlier
        // SetSigninFailed makes Signup run before Signin.
        if (firstStartUp)
        {
            // 初引き
            yield return CallApi.Call<Signup>(new Signup(), null, null);
        }
        // Signin is called even right after Signup; nothing here checks whether either call
        // succeeded before continuing.
        yield return CallApi.Call<Signin>(new Signin(), null, null);
        // The config's putGuid flag sends the guid to the server once signed in.
        if (Config.Get().putGuid)
        {
            yield return CallApi.Call<PutGuid>(new PutGuid(), null, null);
        }
    }

    /// <summary>
    /// Copies profile fields from an Api.My.Player result; currLevelExp, nextLevelExp and tutorial
    /// are left unchanged.
    /// </summary>
    public void Setup(Api.My.Player player)
    {
        id = player.id;
        name = player.name;
        gender = player.gender;
        level = player.level;
        exp = player.exp;
        initialMana = player.mana;
        maximumMana = player.maxmana;
        favorite = player.favorite;
        daemonForFriend = player.daemonForFriend;
    }

    /// <summary>
    /// Set at the start of RunDummyLoad, so every later call takes the waiting branch instead of
    /// loading again.
    /// </summary>
    bool dummyloaded;
    bool dummyloading;
    /// <summary>
    /// True once the master data sets are loaded; RunDummyLoad skips that step when it is set, and
    /// ClearSpec does not reset it.
    /// </summary>
    public bool loadspec;
    /// <summary>
    /// Marks loading as done without running it, so a later RunDummyLoad only waits and then
    /// invokes its callback.
    /// </summary>
    public void SetLoaded()
    {
        this.dummyloaded = true;
        this.loadspec = true;
    }

    /// <summary>
    /// Clears the in-memory master data sets, waits for the quest set's clear coroutine, then
    /// deletes cache files and folders.
    /// </summary>
    public IEnumerator ClearSpec()
    {
        dmLevelupParamData.Clear();
        dmBuffDataSet.Get().Clear();
        dmElementDataSet.Get().Clear();
        dmMasterSkillDataSet.Get().Clear();
        dmItemDataSet.Get().Clear();
        yield return dmQuestDataSet.Get().Clear();


        int counter = 0;
        // Cacheをすべて消す。
        foreach (var file in Directory.GetFiles(dmParams.CachePath))
        {
            var name = Path.GetFileName(file);
            // 削除したくないファイルはスルー
            if (name == "pg.dat" || name == "tp.dat" || name == "tutorial_windows.json")
            {
                continue;
            }

            File.Delete(file);
            // Yields one frame after every 101 deletions, so a large cache is removed over several
            // frames; the counter is shared with the directory loop below.
            if (++counter > 100)
            {
                counter = 0;
                yield return null;
            }
        }
        foreach (var dir in Directory.GetDirectories(dmParams.CachePath))
        {
            // Subdirectories are deleted recursively, with no exclusions.
            Directory.Delete(dir, true);
            if (++counter > 100)
            {
                counter = 0;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Clears cached data first, then shows the error dialog and a return-to-title dialog in turn,
    /// polling each frame until each closes, and finally loads the title scene with a Fatal status.
    /// </summary>
    public static IEnumerator ErrorSequence(string message = null)
    {
        yield return Instance.ClearSpec();

        if (message == null)
        {
            message = "通信エラーが発生しました。\n通信環境の良いところでプレイしてください。";
        }

        if (!string.IsNullOrEmpty(Get().errorMessage))
        {
            // A stored errorMessage is appended in brackets to the default or given message.
            message += "[" + Get().errorMessage + "]";
        }
        var dialog = dmConfirmDialog.Create(message, "閉じる", false, true, null);

        while (!dialog.closed)
        {
            yield return null;
        }

        dialog = dmConfirmDialog.Create("タイトルに戻ります。", "閉じる", false, true, null);

        while (!dialog.closed)
        {
            yield return null;
        }

        dmSceneController.Get().LoadScene(new Title.dmTitleSetting(Status.Fatal));
    }

    /// <summary>
    /// The first caller does the full load. A caller arriving while that load runs waits until
    /// dummyloading clears and then runs call, and a caller after SetLoaded gets call at once.
    /// </summary>
    public IEnumerator RunDummyLoad(Action call)
    {
        if (dummyloaded)
        {
            // 誰かがロードしているので、待機する
            while (dummyloading)
            {
                yield return null;
            }
            if (call != null)
            {
                call();
            }
            yield break;
        }
        // Both flags are set before the first yield, so another coroutine started in the same
        // frame takes the waiting branch.
        dummyloading = true;

        this.dummyloaded = true;

        yield return Signin();

        if (!loadspec)
        {
            // The MessagePack resolvers are registered as default before any master data below is
            // loaded.
            MessagePack.Resolvers.CompositeResolver.RegisterAndSetAsDefault(
                MessagePack.Resolvers.GeneratedResolver.Instance,
                MessagePack.Unity.UnityResolver.Instance,
                MessagePack.Resolvers.StandardResolver.Instance
    );

            yield return ManifestUtility.LoadHash();

            yield return dmParams.LoadParams((r) =>
            {
                if (!r)
                {
                    // A failed parameter load only logs through LoadFatalFailed; the remaining
                    // sets are still loaded.
                    LoadFatalFailed();
                }
                return;
            }, null);
            yield return dmTitleCharaData.Load();
            dmLevelupParamData.LoadParams();
            // Each set finishes loading before the next one starts, in this fixed order.
            yield return dmBuffDataSet.Get().Load();
            yield return dmElementDataSet.Get().Load2();
            yield return dmMasterSkillDataSet.Get().Load();
            yield return dmItemDataSet.Get().Load();
            yield return dmQuestDataSet.Get().Load();
            yield return dmCharaSkillLevelupDataSet.Load();
            yield return dmSummonDataSet.Get().Load();
            yield return dmMissionDataSet.Get().Load();
            yield return dmVoiceScriptDataSet.Get().Load();
            yield return dmTipsDataSet.Load();
            yield return dmSpecialEventDataSet.Load();
            yield return dmPowerupBonusDataSet.Get().Load();
            yield return dmTutorialManager.Instance.Load();
            loadspec = true;
        }


        dmDebug.Log("Player");
        // Player data is requested after master data, one call at a time, in this order.
        yield return CallApi.Call<Api.My.Player>(new Api.My.Player(), null, null);
        dmDebug.Log("Point");
        yield return CallApi.Call<Api.My.Point>(new Api.My.Point(), null, null);
        dmDebug.Log("Stamina");
        yield return CallApi.Call<Api.My.Stamina>(new Api.My.Stamina(), null, null);
        dmDebug.Log("Characters");
        yield return CallApi.Call<Api.My.Characters>(new Api.My.Characters(), null, null);
        dmDebug.Log("Items");
        yield return CallApi.Call<Api.My.Items>(new Api.My.Items(), null, null);
        dmDebug.Log("MasterSkill");
        yield return CallApi.Call<Api.My.MasterSkills>(new Api.My.MasterSkills(), null, null);
        dmDebug.Log("Deck");
        yield return CallApi.Call<Api.My.Deck>(new Api.My.Deck(), null, null);

        dmParams.CheckParams();
        if (call != null)
        {
            call();
        }
        // Cleared only after the callback runs, so waiting coroutines resume afterwards.
        dummyloading = false;
    }

    private void LoadFatalFailed()
    {
        dmDebug.Log("FATAL LOAD ERROR");
    }
}
