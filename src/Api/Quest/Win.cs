/*
 * Builds the POST body for /quest/win from a finished dmQuest and applies the server's reward
 * response to the dmPlayer singleton. The body covers enemies seen and killed, challenges met,
 * base units that evolved during play, summons, first-time active skill use and the deck's master
 * skills. As in Stat, the body is written to the encrypted file at Path on construction, rebuilt
 * by LoadCache and deleted in Done. Each constructor also copies the player's level, exp, stamina
 * and master skills into BeforePlayerData, so those earlier values stay readable after Parse
 * merges items, characters, master skills and power-up bonuses into dmPlayer.
 */
#define OUTPUT_DEBUGLOG

using System;
using System.Collections.Generic;

using Quest;

namespace Api.Quest
{
    public class Win : ApiBase
    {
        /// <summary>
        /// Shared by CacheExists, LoadCache, the public constructor and Done.
        /// </summary>
        public const string Path = "/../win.dat";

        /// <summary>
        /// Request body and cache-file form; Set fills it from a quest, and Parse fills it back
        /// from the stored file.
        /// </summary>
        public class PostData : JsonTool.IJsonConvetable
        {
            public int totalKill = 0;
            public int totalKilled = 0;
            public List<int> enemies = new List<int>();
            public List<int> kills = new List<int>();
            /// <summary>
            /// Taken by reference from quest.GetKillAllEnemies in Set and rebuilt entry by entry in
            /// Parse; it has no public accessor.
            /// </summary>
            Dictionary<int, int> killElements = new Dictionary<int, int>();

            public List<int> challenges = new List<int>();
            public List<int> realtimeEvolve = new List<int>();
            public List<int> summon = new List<int>();

            public Int32 activeSkillCount = 0; // クエスト中に初めて使用されたアクティブスキルの数
            public List<int> masterskills = new List<int>();

            public PostData()
            {
            }

            /// <summary>
            /// Appends to the list fields, so a second call on the same PostData would add every
            /// entry again.
            /// </summary>
            public void Set(dmQuest quest)
            {
                enemies.AddRange(quest.GetPopupEnemies());
                kills.AddRange(quest.GetKillNormalEnemies());
                killElements = quest.GetKillAllEnemies();

                // チャレンジ
                for (int i = 0; i < quest.degree.challenges.Count; i++)
                {
                    dmQuestData.dmChallengeData challenge = quest.degree.challenges[i];
                    // Records the challenge's index in degree.challenges, not its data. Example:
                    // three challenges with only the last one met give [2].
                    if (quest.CheckTrigger(null, challenge.trigger))
                    {
                        challenges.Add(i);
                    }
                }

                // 進化
                IEnumerator<int> keys = quest.GetRealtimeEvolveList();
                while (keys.MoveNext())
                {
                    var element = dmElementDataSet.Get().Find(keys.Current);
                    // Only Normal and Monster elements are kept.
                    if (element.type != dmElementData.ElementType.Normal && element.type != dmElementData.ElementType.Monster)
                    {
                        continue;
                    }

                    // Only base forms are kept, where baseElementNo equals no. Example: element
                    // 1203 whose base is 1201 is skipped.
                    if (element.baseElementNo != element.no)
                    {
                        continue;
                    }

                    realtimeEvolve.Add(keys.Current);
                }

                // 倒した数
                dmQuest.CondValue totalKillCond = quest.GetCondValue(dmTrigger.Killed, dmTriggerData.Genre.Side,
                    (int)dmTriggerData.Side.Enemy, 0, 0, null, 0, null);
                // If the quest has no condition value for enemy-side kills, the total is 0; the
                // two counts below follow the same rule.
                totalKill = (totalKillCond != null ? totalKillCond.value : 0);

                // 倒された数
                dmQuest.CondValue totalKilledCond = quest.GetCondValue(dmTrigger.Killed, dmTriggerData.Genre.Side,
                    (int)dmTriggerData.Side.Player, 0, 0, null, 0, null);
                totalKilled = (totalKilledCond != null ? totalKilledCond.value : 0);

                Dictionary<int, dmQuest.CondValue> summonCounts = quest.GetElementCondList(dmTrigger.TotalSummonCount);
                // Only the element numbers that have a summon-count entry are sent, not the counts
                // themselves.
                foreach (KeyValuePair<int, dmQuest.CondValue> elem in summonCounts)
                {
                    summon.Add(elem.Key);
                }

                dmQuest.CondValue activeSkillCountCond = quest.GetCondValue(dmTrigger.ActiveSkillCount, dmTriggerData.Genre.Side,
                    (int)dmTriggerData.Side.Player, 0, 0, null, 0, null);
                activeSkillCount = (activeSkillCountCond != null ? activeSkillCountCond.value : 0);

                foreach (dmMasterSkillData skill in quest.deck.masterskills())
                {
                    // Empty master-skill slots in the deck are skipped.
                    if (skill == null) { continue; }

                    this.masterskills.Add(skill.no);
                }
            }
            /// <summary>
            /// Reads the cached form and stops at the first field that fails. killElements alone is
            /// checked with HasField, so if it is absent the map keeps its earlier content, which
            /// after LoadCache is the empty map.
            /// </summary>
            public bool Parse(JSONObject json)
            {
                if (json.IsObject == false)
                {
                    return (false);
                }

                if (JsonTool.ParseList(json["enemies"], ref enemies) == false)
                {
                    return (false);
                }
                if (JsonTool.ParseList(json["kills"], ref kills) == false)
                {
                    return (false);
                }
                if (JsonTool.ParseList(json["challenges"], ref challenges) == false)
                {
                    return (false);
                }
                if (JsonTool.ParseList(json["realtimeEvolve"], ref realtimeEvolve) == false)
                {
                    return (false);
                }
                if (JsonTool.ParseList(json["summon"], ref summon) == false)
                {
                    return (false);
                }

                if (json.GetField(ref totalKill, "totalKill", null) == false)
                {
                    return (false);
                }
                if (json.GetField(ref totalKilled, "totalKilled", null) == false)
                {
                    return (false);
                }

                if (json.GetField(ref activeSkillCount, "activeSkillCount", null) == false)
                {
                    return (false);
                }

                if (JsonTool.ParseList(json["masterskills"], ref masterskills) == false)
                {
                    return (false);
                }

                if (json.HasField("killElements"))
                {
                    JSONObject killElems = json["killElements"];
                    if (killElems.IsObject == false)
                    {
                        return (JsonTool.Log("killElements:" + json.ToString(), false));
                    }

                    // Cleared before refilling so the stored object fully replaces the earlier
                    // map.
                    killElements.Clear();
                    for (int i = 0; i < killElems.keys.Count; ++i)
                    {
                        int key = 0;
                        int value = 0;
                        // JSON object keys are strings, so each key must parse as an int or the
                        // load fails.
                        if (int.TryParse(killElems.keys[i], out key) == false)
                        {
                            return (JsonTool.Log("killElements:[" + i.ToString() + "] key is not number... => " + json.ToString(), false));
                        }

                        // A value may be a JSON number or a numeric string. Example: {"12":3} and
                        // {"12":"3"} both give key 12 with value 3; any other value fails the
                        // load.
                        if (killElems.list[i].IsNumber)
                        {
                            value = (int)killElems.list[i].i;
                        }
                        else if (killElems.list[i].IsString == false || int.TryParse(killElems.list[i].str, out value) == false)
                        {
                            return (JsonTool.Log("killElements:[" + i.ToString() + "] value is not number... => " + json.ToString(), false));
                        }

                        // A repeated key keeps the last value instead of making Add throw.
                        if (killElements.ContainsKey(key))
                        {
                            killElements[key] = value;
                        }
                        else
                        {
                            killElements.Add(key, value);
                        }
                    }
                }

                return (true);
            }
            /// <summary>
            /// Key names match the ones Parse reads, so a body saved by the constructor loads back
            /// through LoadCache.
            /// </summary>
            public void Write(JsonTool.Writer writer)
            {
                writer.BeginObject();
                writer.Write("enemies", enemies);
                writer.Write("kills", kills);
                writer.Write("killElements", killElements);
                writer.Write("challenges", challenges);
                writer.Write("realtimeEvolve", realtimeEvolve);
                writer.Write("totalKill", totalKill);
                writer.Write("totalKilled", totalKilled);
                writer.Write("summon", summon);
                writer.Write("activeSkillCount", activeSkillCount);
                writer.Write("masterskills", masterskills);
                writer.EndObject();
            }
        }

        /// <summary>
        /// Game id from the response; Parse turns an empty id into null.
        /// </summary>
        private string gameId_;
        private bool firstClearFee_;
        private List<bool> firstChallenges_ = new List<bool>();
        private List<bool> challenges_ = new List<bool>();
        private int playerexp_;
        private List<dmRewardData> drops_ = new List<dmRewardData>();
        private List<dmItemSet> items_ = new List<dmItemSet>();
        private List<dmCharacter> characters_ = new List<dmCharacter>();
        /// <summary>
        /// Filled when the object is built, before any response, so it holds the player as they
        /// were before this win's rewards.
        /// </summary>
        private BeforePlayerData beforePlayer_ = new BeforePlayerData();
        /// <summary>
        /// Created up front because Parse fills player_ and point_ in place from the top-level
        /// response.
        /// </summary>
        private Api.My.Player player_ = new Api.My.Player();
        private My.Point point_ = new My.Point();
        private int masterskillexp_;
        private List<My.MasterSkillData> masterskills_ = new List<My.MasterSkillData>();
        /// <summary>
        /// Master skills the player did not own before this win. Filled in Parse partly before
        /// dmPlayer.masterskills is merged, since the ownership check reads that dictionary.
        /// </summary>
        private List<My.MasterSkillData> rewardMasterskills_ = new List<My.MasterSkillData>();
        private List<int> powerupbonus_ = new List<int>();

        /// <summary>
        /// The snapshot and the file write both happen here, so the BeforePlayerData values come
        /// from before the response is applied.
        /// </summary>
        public Win(dmQuest quest)
        {
            PostData data = new PostData();
            data.Set(quest);
            SetPostData(data);
            beforePlayer_.Setup();
            dmCrypt.WriteToFile(Path, data);
        }

        /// <summary>
        /// Used only by LoadCache. The snapshot is taken at load time, so it shows the player as
        /// they are then.
        /// </summary>
        private Win(PostData postdata)
        {
            SetPostData(postdata);
            beforePlayer_.Setup();
        }

        public override string endPoint
        {
            get { return ("/quest/win"); }
        }

        public override Method method
        {
            get { return (Method.Post); }
        }

        public string gameId { get { return (gameId_); } }
        public bool firstClearFee { get { return (firstClearFee_); } }
        public List<bool> firstChallenges { get { return (firstChallenges_); } }
        public List<bool> challenges { get { return (challenges_); } }
        public List<dmRewardData> drops { get { return (drops_); } }
        public List<dmItemSet> items { get { return (items_); } }
        public List<dmCharacter> characters { get { return (characters_); } }
        public int playerexp { get { return (playerexp_); } }
        public Api.My.Player player { get { return (this.player_); } }
        public My.Point point { get { return (this.point_); } }
        public int masterskillexp { get { return (masterskillexp_); } }
        public List<My.MasterSkillData> masterskills { get { return (masterskills_); } }
        public List<My.MasterSkillData> rewardMasterskills { get { return (rewardMasterskills_); } }
        public List<int> powerupbonus { get { return (powerupbonus_); } }
        public BeforePlayerData beforePlayer { get { return (beforePlayer_); } }

        public static bool CacheExists
        {
            get
            {
                return (dmParams.CacheFileExists(Path));
            }
        }

        public static Win LoadCache()
        {
            if (CacheExists == false) { return (null); }

            var data = new PostData();
            if (dmCrypt.LoadFromFile(Path, data) == false) { return (null); }

            var ret = new Win(data);
            return (ret);
        }

        /// <summary>
        /// A null argument leaves the current value. A player replaces the stored reference, while
        /// a point goes through CopyFrom on the existing point object.
        /// </summary>
        public void UpdateData(My.Player player, dmGamePoint point)
        {
            if (player != null) { this.player_ = player; }
            if (point != null) { this.point_.point.CopyFrom(point); }
        }

        /// <summary>
        /// Takes reward fields either at the top level or wrapped in a "win" object, and only the
        /// wrapped form sets isSuccess, which gates the master-skill reward check. The id, items,
        /// characters, player, point, masterskills and powerupbonus fields are always read from the
        /// top level.
        /// </summary>
        public override bool Parse(JSONObject json)
        {
            JSONObject win = json;
            bool isSuccess = false;
            if (json.IsObject == false)
            {
                return (JsonTool.Log("must be object", false));
            }

            if (json.HasField("win"))
            {
                win = json["win"];
                isSuccess = true;
                if (win.IsObject == false)
                {
                    return (JsonTool.Log("must be object", false));
                }
            }

            // firstClearFee, playerexp, masterskillexp and both challenge lists are required in
            // whichever object holds the rewards.
            if (win.GetField(ref firstClearFee_, "firstClearFee", null) == false)
            {
                return (JsonTool.Log("firstClearFee", false));
            }

            if (win.GetField(ref playerexp_, "playerexp", null) == false)
            {
                return (JsonTool.Log("playerexp", false));
            }
            if (win.GetField(ref masterskillexp_, "masterskillexp", null) == false)
            {
                return (JsonTool.Log("masterskillexp", false));
            }

            if (JsonTool.ParseList(win["firstChallenges"], ref firstChallenges_) == false)
            {
                return (false);
            }
            if (JsonTool.ParseList(win["challenges"], ref challenges_) == false)
            {
                return (false);
            }

            // Cleared first so a response without drops leaves no drops from an earlier parse.
            drops_.Clear();
            if (win.HasField("drops"))
            {
                if (JsonTool.ParseList<dmRewardData>(win["drops"], ref drops_) == false)
                {
                    return (JsonTool.Log("broken drops", false));
                }
            }
            rewardMasterskills_.Clear();
            if (isSuccess)
            {
                if (win.HasField("masterskills"))
                {
                    List<My.MasterSkillData> skilldata_list = new List<My.MasterSkillData>();
                    if (JsonTool.ParseList(json["masterskills"], ref skilldata_list) == false)
                    {
                        return (JsonTool.Log("rewardMasterskills", false));
                    }
                    foreach (My.MasterSkillData skilldata in skilldata_list)
                    {
                        // Only skills the player does not yet own count as rewards; this runs
                        // before the merge below adds them to dmPlayer.
                        if (!dmPlayer.Instance.masterskills.ContainsKey(skilldata.no))
                        {
                            rewardMasterskills.Add(skilldata);
                        }
                    }
                }
            }

            if (json.HasField("id"))
            {
                if (json.GetField(ref gameId_, "id", null) == false)
                {
                    return (JsonTool.Log("gameId", false));
                }

                // An empty id becomes null, so callers only need to test for null.
                if (string.IsNullOrEmpty(gameId_)) { gameId_ = null; }
            }
            else
            {
                gameId_ = null;
            }

            if (json.HasField("items"))
            {
                if (JsonTool.ParseList(json["items"], ref items_) == false)
                {
                    return (JsonTool.Log("items", false));
                }
            }
            else
            {
                items_.Clear();
            }

            if (json.HasField("characters"))
            {
                if (JsonTool.ParseList(json["characters"], ref characters_) == false)
                {
                    return (JsonTool.Log("characters", false));
                }
            }
            else
            {
                characters_.Clear();
            }

            // Player and point read their fields from the whole response object, not from a nested
            // one.
            if (player_.Parse(json) == false)
            {
                return (JsonTool.Log("player", false));
            }

            if (point_.Parse(json) == false)
            {
                return (JsonTool.Log("point", false));
            }

            if (JsonTool.ParseList(json["masterskills"], ref masterskills_) == false)
            {
                return (JsonTool.Log("masterskills", false));
            }

            dmDebug.Log("Win/after player => " + this.player.ToString());

            dmDebug.Log("Win/get exp:" + playerexp.ToString());
            if (json.HasField("powerupbonus"))
            {
                if (JsonTool.ParseList(json["powerupbonus"], ref powerupbonus_) == false)
                {
                    return (JsonTool.Log("powerupbonus", false));
                }
            }
            else
            {
                powerupbonus_.Clear();
            }

            var player = dmPlayer.Instance;
            // Items merge by no: an owned item only takes the new count, and a new one is added as
            // returned.
            foreach (dmItemSet itemset in this.items)
            {
                if (player.items.ContainsKey(itemset.no))
                {
                    player.items[itemset.no].number = itemset.number;
                }
                else
                {
                    player.items.Add(itemset.no, itemset);
                }
            }

            // Characters merge by characterNo, and the returned object replaces an owned one
            // outright.
            foreach (dmCharacter character in characters)
            {
                if (player.characters.ContainsKey(character.characterNo))
                {
                    player.characters[character.characterNo] = character;
                }
                else
                {
                    player.characters.Add(character.characterNo, character);
                }
            }

            // masterskill
            foreach (My.MasterSkillData skill in masterskills)
            {
                if (player.masterskills.ContainsKey(skill.no))
                {
                    player.masterskills[skill.no].level = skill.level;
                    player.masterskills[skill.no].exp = skill.exp;
                }
                else
                {
                    dmMasterSkillData masterskill = dmMasterSkillDataSet.Get().Find(skill.no);
                    if (masterskill != null)
                    {
                        masterskill.level = skill.level;
                        masterskill.exp = skill.exp;
                        player.masterskills.Add(masterskill.no, masterskill);
                        // FindIndex gives -1 when no entry matches, so a skill already listed in
                        // the isSuccess step is not added twice.
                        if (0 > this.rewardMasterskills.FindIndex((My.MasterSkillData data) => { return data.no == skill.no; }))
                        {
                            this.rewardMasterskills.Add(skill);
                        }

                    }
                }

            }

            // powerupbonus
            foreach (int no in this.powerupbonus)
            {
                // A bonus is added only if the player lacks it and dmPowerupBonusDataSet knows its
                // number; bonuses already owned are left as they are.
                int index = player.powerupbonus.FindIndex((dmPowerupBonusData data) => { return data.no == no; });
                if (index < 0)
                {
                    dmPowerupBonusData powerupBonus = dmPowerupBonusDataSet.Get().Find(no);
                    if (powerupBonus != null)
                    {
                        player.powerupbonus.Add(powerupBonus);
                    }
                }
            }

            // Runs after all dictionaries are merged, then the point is applied.
            player.Setup(this.player);
            player.point = this.point.point;

            return (true);
        }

        /// <summary>
        /// Writes the parsed response. drops, items and characters are left out when empty, and
        /// rewardMasterskills and beforePlayer are not written.
        /// </summary>
        public override void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("id", this.gameId);
            writer.Write("firstClearFee", firstClearFee);
            writer.Write("firstChallenges", firstChallenges);
            writer.Write("challenges", challenges);
            if (0 < this.drops.Count) { writer.Write("drops", this.drops); }
            if (0 < this.items.Count) { writer.Write("items", this.items); }
            if (0 < this.characters.Count) { writer.Write("characters", this.characters); }
            writer.Write("playerexp", playerexp);
            writer.Write("player", player);
            writer.Write("point", point);
            writer.Write("masterskillexp", masterskillexp);
            writer.Write("masterskills", masterskills);
            writer.Write("powerupbonus", powerupbonus);
            writer.EndObject();
        }

        public override void Done(Status status)
        {
            // The cache file is removed after the base class handles the status, whatever status
            // is passed in.
            base.Done(status);

            // 正常に処理出来たので、キャッシュファイルは不要
            dmParams.CacheFileRemove(Path);
        }

        /// <summary>
        /// Holds the player's level, exp, stamina and master skills from when Setup ran.
        /// </summary>
        public class BeforePlayerData
        {
            int level_;
            int exp_;
            int stamina_;
            Dictionary<int, My.MasterSkillData> masterskills = new Dictionary<int, My.MasterSkillData>();
            public BeforePlayerData() { }
            public int level { get { return level_; } }
            public int exp { get { return exp_; } }
            public int stamina { get { return stamina_; } }
            /// <summary>
            /// Returns null for a skill the player did not own when Setup ran.
            /// </summary>
            public My.MasterSkillData masterskill(int no)
            {
                My.MasterSkillData ret = null;
                return (masterskills.TryGetValue(no, out ret) == false ? null : ret);
            }
            /// <summary>
            /// Call once per instance: a second call adds the same master-skill keys again, and
            /// Dictionary.Add throws on a duplicate key.
            /// </summary>
            public void Setup()
            {
                var player = dmPlayer.Instance;
                level_ = player.level;
                exp_ = player.exp;
                stamina_ = player.stamina.current;

                dmDebug.Log("Win/before player=> lv:" + level.ToString() + ", exp:" + exp.ToString() + ", stamina:" + stamina.ToString());
                foreach (KeyValuePair<int, dmMasterSkillData> elem in player.masterskills)
                {
                    // Stores a separate My.MasterSkillData built from each entry instead of the
                    // player's own skill object.
                    masterskills.Add(elem.Key, new My.MasterSkillData(elem.Value));
                }
            }

        }

    }
}
