/*
 * Builds the POST body for /quest/stat, which records the deck a quest started with and which of
 * those characters were summoned, then merges the returned items, characters, player and point
 * into the dmPlayer singleton. The body is a private PostData built from a running dmQuest, from
 * an earlier Stat plus a Win, or from the encrypted file at Path. Both public constructors write
 * that file, LoadCache reads it back and Done deletes it. Parse fills this object from the
 * response, so the items, characters, player and point getters stay empty or null until it has
 * run.
 */
using System.Collections.Generic;

using Quest;

namespace Api.Quest
{
    public class Stat : ApiBase
    {
        /// <summary>
        /// One key shared by CacheExists, LoadCache, both public constructors and Done, so a later
        /// Stat writes to the same file an earlier one used.
        /// </summary>
        public const string Path = "/../stat.dat";

        /// <summary>
        /// Single shape for the request and for the cache file: the constructors hand it to
        /// SetPostData, dmCrypt stores it, and Parse reads the stored form back.
        /// </summary>
        private class PostData : JsonTool.IJsonConvetable
        {
            /// <summary>
            /// Stays null in a body built from a quest; only the copy constructor or Parse gives it
            /// a value.
            /// </summary>
            public string gameId;
            public int deck;
            public List<int> setCharacters;
            public List<int> useCharacters;
            public int setFriendCharacter;
            public int useFriendCharacter;

            public PostData()
            {
                // Empty body used by LoadCache, which then fills it through Parse.
                this.deck = 0;
                this.gameId = null;
                this.setCharacters = new List<int>();
                this.useCharacters = new List<int>();
                this.setFriendCharacter = 0;
                this.useFriendCharacter = 0;
            }

            /// <summary>
            /// Copies a cached or earlier body and adds the game id from a finished win; a null win
            /// keeps the body's own id. The lists are shared with the source body, not copied.
            /// </summary>
            public PostData(PostData data, Win win)
            {
                this.gameId = win == null ? data.gameId : win.gameId;
                this.deck = data.deck;
                this.setCharacters = data.setCharacters;
                this.useCharacters = data.useCharacters;
                this.setFriendCharacter = data.setFriendCharacter;
                this.useFriendCharacter = data.useFriendCharacter;
            }

            /// <summary>
            /// The friend is kept out of both lists. setFriendCharacter is the friend's
            /// baseElementNo, or 0 with no friend. useFriendCharacter repeats it only if the quest
            /// reports the friend as summoned. Example: a friend with baseElementNo 305 that was
            /// never summoned gives set 305 and use 0.
            /// </summary>
            public PostData(dmQuest quest)
            {
                this.deck = quest.deck.index;
                // A new list is built from the quest's sequence, so the body keeps its own list
                // apart from the quest.
                this.useCharacters = new List<int>(quest.summonElementListWithoutFriends);
                this.setCharacters = new List<int>();
                this.setFriendCharacter = (quest.deck.friendChara == null) ? 0 : quest.deck.friendChara.baseElementNo;
                this.useFriendCharacter = (0 < this.setFriendCharacter && quest.summonFriendCharacter) ? this.setFriendCharacter : 0;
                // Adds baseElementNo for every non-null slot, first daemons, then monsters, then
                // gimmicks. Empty slots are skipped, so the list can be shorter than the deck, and
                // two slots with the same base number give two entries.
                foreach (dmCharacter daemon in quest.deck.daemons())
                {
                    if (daemon != null)
                    {
                        this.setCharacters.Add(daemon.baseElementNo);
                    }
                }
                foreach (dmCharacter monster in quest.deck.monster())
                {
                    if (monster != null)
                    {
                        this.setCharacters.Add(monster.baseElementNo);
                    }
                }
                foreach (dmCharacter gimmick in quest.deck.gimmick())
                {
                    if (gimmick != null)
                    {
                        this.setCharacters.Add(gimmick.baseElementNo);
                    }
                }
            }

            /// <summary>
            /// Reads the cached form. id, deck and both character lists are required, and the first
            /// one missing or unreadable fails the whole load. The two friend fields are optional
            /// and fall back to 0.
            /// </summary>
            public bool Parse(JSONObject json)
            {
                if (json.IsObject == false)
                {
                    return (false);
                }

                if (json.GetField(ref gameId, "id", null) == false)
                {
                    return (false);
                }

                if (json.GetField(ref deck, "deck", null) == false)
                {
                    return (false);
                }

                if (json.HasField("setCharacters") == false)
                {
                    return (false);
                }

                if (json.HasField("useCharacters") == false)
                {
                    return (false);
                }

                if (JsonTool.ParseList(json["setCharacters"], ref setCharacters) == false)
                {
                    return (false);
                }

                if (JsonTool.ParseList(json["useCharacters"], ref useCharacters) == false)
                {
                    return (false);
                }

                if (json.HasField("setFriendCharacter"))
                {
                    if (json.GetField(ref setFriendCharacter, "setFriendCharacter", null) == false)
                    {
                        return (false);
                    }
                }
                else
                {
                    setFriendCharacter = 0;
                }

                if (json.HasField("useFriendCharacter"))
                {
                    if (json.GetField(ref useFriendCharacter, "useFriendCharacter", null) == false)
                    {
                        return (false);
                    }
                }
                else
                {
                    useFriendCharacter = 0;
                }

                return (true);
            }

            /// <summary>
            /// Key names match the ones Parse reads, so a body written to the cache file loads back
            /// into the same fields; gameId is written even when null.
            /// </summary>
            public void Write(JsonTool.Writer writer)
            {
                writer.BeginObject();
                writer.Write("id", gameId);
                writer.Write("deck", deck);
                writer.Write("setCharacters", setCharacters);
                writer.Write("useCharacters", useCharacters);
                writer.Write("setFriendCharacter", setFriendCharacter);
                writer.Write("useFriendCharacter", useFriendCharacter);
                writer.EndObject();
            }
        }

        /// <summary>
        /// Kept next to the copy given to SetPostData so the getters and the Win-based constructor
        /// can read the body.
        /// </summary>
        private PostData postdata_;

        private Api.My.Player player_;
        private List<dmItemSet> items_ = new List<dmItemSet>();
        private List<dmCharacter> characters_ = new List<dmCharacter>();
        private dmGamePoint point_;

        /// <summary>
        /// Reached only from LoadCache; unlike the public constructors it does not write the file,
        /// since the body was just read from it.
        /// </summary>
        private Stat(PostData postdata)
        {
            postdata_ = postdata;
            this.SetPostData(postdata_);
        }
        public Stat(dmQuest quest)
        {
            postdata_ = new PostData(quest);
            this.SetPostData(postdata_);
            // Written at construction, so LoadCache can rebuild this request from the file until
            // Done removes it.
            dmCrypt.WriteToFile(Path, postdata_);
        }

        /// <summary>
        /// Makes a new request from an earlier Stat's body with the game id taken from a finished
        /// Win, and writes that body over the same cache path.
        /// </summary>
        public Stat(Stat other, Win win)
        {
            postdata_ = new PostData(other.postdata_, win);
            this.SetPostData(postdata_);
            dmCrypt.WriteToFile(Path, postdata_);

        }

        public override string endPoint
        {
            get { return "/quest/stat"; }
        }

        public override Method method
        {
            get { return (Method.Post); }
        }

        public IEnumerable<int> setCharacters
        {
            // With no body these return a new empty list or 0; otherwise they return the body's
            // own lists, not copies.
            get { return (postdata_ == null ? new List<int>() : postdata_.setCharacters); }
        }

        public IEnumerable<int> useCharacters
        {
            get { return (postdata_ == null ? new List<int>() : postdata_.useCharacters); }
        }

        public int useFriendCharacter { get { return (postdata_ == null ? 0 : postdata_.useFriendCharacter); } }
        public int setFriendCharacter { get { return (postdata_ == null ? 0 : postdata_.setFriendCharacter); } }

        public IEnumerable<dmItemSet> items { get { return items_; } }
        public IEnumerable<dmCharacter> characters { get { return characters_; } }
        public Api.My.Player player { get { return (player_); } }
        public dmGamePoint point { get { return (point_); } }


        public static bool CacheExists
        {
            get { return (dmParams.CacheFileExists(Path)); }
        }

        /// <summary>
        /// Returns null both when no file exists and when it fails to load or parse, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public static Stat LoadCache()
        {
            if (CacheExists == false) { return (null); }

            var data = new PostData();
            if (dmCrypt.LoadFromFile(Path, data) == false) { return (null); }

            var ret = new Stat(data);
            return (ret);
        }

        /// <summary>
        /// items, characters, player and point are each optional; a missing one clears the stored
        /// list or sets it to null instead of keeping a value from an earlier parse. A failed field
        /// logs its name and returns false, and dmPlayer keeps whatever earlier steps already
        /// applied, for example player.Setup before a bad point.
        /// </summary>
        public override bool Parse(JSONObject json)
        {
            var player = dmPlayer.Instance;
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
            if (json.HasField("player"))
            {
                player_ = new Api.My.Player();
                if (this.player_.Parse(json["player"]) == false)
                {
                    return (JsonTool.Log("player", false));
                }

                player.Setup(this.player);
            }
            else
            {
                player_ = null;
            }
            if (json.HasField("point"))
            {
                point_ = new dmGamePoint();
                if (this.point_.Parse(json["point"]) == false)
                {
                    return (JsonTool.Log("point", false));
                }
                player.point = this.point;
            }
            else
            {
                point_ = null;
            }

            // Items merge by no: an item the player already owns only takes the returned count,
            // and a new one is added as it came back.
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
            // outright instead of updating its fields.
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

            return (true);
        }

        public override void Write(JsonTool.Writer writer)
        {
        }

        /// <summary>
        /// The cache file is removed after the base class handles the status, whatever status is
        /// passed in.
        /// </summary>
        public override void Done(Status status)
        {
            base.Done(status);

            // 正常に処理出来たので、キャッシュファイルは不要
            dmParams.CacheFileRemove(Path);
        }
    }
}
