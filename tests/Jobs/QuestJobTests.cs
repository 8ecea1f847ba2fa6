using System.Linq;
using Api;
using Xunit;

namespace Game.Tests
{
    // The quest jobs through the request classes against the server stand-in, as the quest screens
    // join them.
    public class QuestJobTests
    {
        // The quest list sets each quest's status by number or id; a quest left out falls back to hidden.
        [Fact]
        public void QuestListUpdatesTheStatuses()
        {
            JobRequests.Ensure();
            GameWorld.Server.SetReply("GET", "/api/quest/list", "{\"questlist\":{\"201\":\"Clear\",\"M0101\":\"Open\"}}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Quest.List()));
            dmQuestDataSet set = dmQuestDataSet.Instance;
            Assert.Equal(dmQuestData.Status.Clear, set.Find(201).status);
            Assert.Equal(dmQuestData.Status.Open, set.Find(101).status);
            Assert.Equal(dmQuestData.Status.Hidden, set.Find(9001).status);
        }

        // The helpers for a quest come with their kind, and each kind maps to the id the start sends.
        [Fact]
        public void QuestFriendGivesTheHelpers()
        {
            JobRequests.Ensure();
            var api = new Api.Quest.Friend(201, 0);
            Assert.Equal(Status.Success, GameWorld.Call(api));
            Assert.Equal(new[] { dmFriendKind.Friend, dmFriendKind.Guest }, api.friends.Select(f => f.kind));
            Assert.Equal("300000001", api.friends[1].GetApiFriendId());
            Assert.Equal(1001, api.friends[1].chara.elem.no);
        }

        // Saving a deck posts {name, index, daemon, monster, gimmick, masterskill}; a reply carrying decks
        // replaces the player's list.
        [Fact]
        public void DeckUpdateWritesTheDeck()
        {
            JobRequests.Ensure();
            var saved = dmPlayer.Instance.deck;
            try
            {
                var deck = (dmDeck)saved[0].Clone();
                deck.name = "G3 \"改\"";
                GameWorld.Server.SetReply("POST", "/api/my/deck", "{\"deck\":[{\"name\":\"fromServer\",\"index\":0,"
                    + "\"daemon\":[0,0,0,0,0],\"monster\":[0,0,0,0,0],\"gimmick\":[0,0,0,0,0],\"masterskill\":[0,0,0,0,0]}]}");
                Assert.Equal(Status.Success, GameWorld.Call(new Api.My.DeckUpdate(deck)));
                var body = new JSONObject(JobRequests.Body("POST /api/my/deck"))["deck"];
                Assert.Equal("G3 \"改\"", body["name"].str);
                Assert.Equal(0, body["index"].i);
                foreach (string key in new[] { "daemon", "monster", "gimmick", "masterskill" })
                {
                    Assert.Equal(dmDeck.DeckSize, body[key].Count);
                }
                Assert.Equal(deck.daemon(0).characterNo, body["daemon"][0].i);
                Assert.Equal("fromServer", dmPlayer.Instance.deck.Single().name);
            }
            finally
            {
                dmPlayer.Instance.deck = saved;
            }
        }

        // The deck name dialog as the party screen opens it (SetDeckName, then its first frame) takes a typed
        // character: the validator puts it into the name at the caret and moves the caret past it.
        [Fact]
        public void DeckNameDialogTakesATypedCharacter()
        {
            JobKit.Engine();
            var dialog = JobKit.Add<Party.dmEditDeckNameDialog>("deck name");
            dialog.InputField = JobKit.Add<TMPro.TMP_InputField>("name");
            dialog.OkButton = JobKit.NewButton("ok");
            dialog.CancelButton = JobKit.NewButton("cancel");
            dialog.SetDeckName("Deck");
            UnityEngine.PlayerLoopRunner.Step();
            string text = dialog.InputField.text;
            int pos = 2;
            Assert.Equal('x', dialog.InputField.inputValidator.Validate(ref text, ref pos, 'x'));
            Assert.Equal("Dexck", text);
            Assert.Equal(3, pos);
        }

        // On a map of three floors with transporters 0->1 and 1->2, an enemy on floor 0 heading for floor 2 is
        // sent to the transporter on its own floor, the route's first hop.
        [Fact]
        public void TransporterRouteStartsOnTheStartingFloor()
        {
            var degree = new dmQuestData.dmDegreeData();
            for (int i = 0; i < 3; i++) degree.floors.Add(new dmFloorData());
            var second = new dmQuestData.dmTransporterData { from = new dmChipPos(2, 1, 2), dest = new dmChipPos(2, 2, 2) };
            var first = new dmQuestData.dmTransporterData { from = new dmChipPos(1, 0, 1), dest = new dmChipPos(1, 1, 1) };
            degree.transporters.Add(second);
            degree.transporters.Add(first);
            var map = new Quest.dmMap();
            map.LoadMapData(null, degree).MoveNext();   // the quest's map load up to its first bundle load: the routes are set
            Assert.Same(first, map.CalcTransporter(0, 2));
        }

        // The start sends the helper and matches the enemies to the degree's spec; go deducts the quest's
        // stamina when the reply has none; continue sets the points and items.
        [Fact]
        public void QuestStartGoAndContinue()
        {
            JobRequests.Ensure();
            dmQuestData quest = dmQuestDataSet.Instance.FindQuest(201);
            var start = new Api.Quest.Start(quest, 201, 0, dmFriendKind.Guest, "300000001");
            Assert.Equal(Status.Success, GameWorld.Call(start));
            string body = JobRequests.Body("POST /api/quest/start");
            Assert.Contains("\"friendType\":\"Guest\"", body);
            Assert.Contains("\"friendId\":\"300000001\"", body);
            Assert.Equal(new[] { 1, 2 }, start.enemies.Select(e => e.enemyno));
            Assert.All(start.enemies, e => Assert.NotNull(e.spec));
            Assert.Single(start.enemies[1].rewards);

            dmPlayer.Instance.stamina = new dmStamina { current = 20, max = 50 };
            GameWorld.Server.SetReply("GET", "/api/quest/go", "{}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Quest.Go(quest)));
            Assert.Equal(20 - quest.stamina, dmPlayer.Instance.stamina.current);

            GameWorld.Server.SetReply("GET", "/api/quest/continue", "{\"point\":{\"maso\":1,\"stone\":40,\"pay\":0,\"free\":40,\"friend\":0},"
                + "\"items\":[{\"no\":10,\"number\":40}]}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Quest.Continue(10)));
            Assert.Equal(40, dmPlayer.Instance.point.stone);
            Assert.Equal(40, dmPlayer.Instance.items[10].number);
        }

        // The win reply applies the player's level and exp, the drops' item counts, the points and the master
        // skills' exp, and keeps the state from before for the result screens.
        [Fact]
        public void QuestWinAppliesExpAndDrops()
        {
            JobRequests.Ensure();
            dmPlayer.Instance.level = 1;
            dmCrypt.WriteToFile(Api.Quest.Win.Path, new Api.Quest.Win.PostData());
            var win = Api.Quest.Win.LoadCache();
            Assert.Equal(Status.Success, GameWorld.Call(win));
            Assert.Equal(1, win.beforePlayer.level);
            Assert.Equal(5, dmPlayer.Instance.level);
            Assert.Equal(170, dmPlayer.Instance.exp);
            Assert.True(win.firstClearFee);
            Assert.Equal(610, win.drops.Single().no);
            Assert.Equal(6, dmPlayer.Instance.items[610].number);
            Assert.Equal(60, dmPlayer.Instance.point.stone);
            Assert.Equal(10, dmPlayer.Instance.masterskills[1].exp);
            Assert.Equal("game-0001", win.gameId);
        }

        // The result's master skill level-up pop-up opens the box for the number of skills and fills its
        // entries.
        [Fact]
        public void MasterSkillLevelupFillsTheOpenedBox()
        {
            JobRequests.Ensure();
            var popup = new UnityEngine.GameObject("levelup").AddComponent<Quest.dmResult1MasterSkillLevelup>();
            var box = new UnityEngine.GameObject("1");
            box.transform.SetParent(popup.transform, false);
            box.SetActive(false);
            var entry = new UnityEngine.GameObject("entry").AddComponent<Quest.dmResult1MasterSkillLevelupBox>();
            entry.transform.SetParent(box.transform, false);
            entry.nameText = entry.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            entry.beforeLevelText = new UnityEngine.GameObject("before").AddComponent<TMPro.TextMeshProUGUI>();
            entry.afterLevelText = new UnityEngine.GameObject("after").AddComponent<TMPro.TextMeshProUGUI>();
            entry.expText = new UnityEngine.GameObject("exp").AddComponent<TMPro.TextMeshProUGUI>();
            var slot = new UnityEngine.GameObject("slot").AddComponent<Quest.dmResult1MasterSkill>();
            var skill = new Quest.dmResult1Dialog.MasterSkillData(slot, dmPlayer.Instance.masterskills[1], dmParams.MasterSkillExpTable(), 0, 10, 10);
            try
            {
                popup.Setup(new System.Collections.Generic.List<Quest.dmResult1Dialog.MasterSkillData> { skill });
                Assert.Equal(skill.name, entry.nameText.text);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(popup.gameObject);
                UnityEngine.Object.DestroyImmediate(slot.gameObject);
            }
        }

        // A downloaded tutorial script is cached and read back whole: a step's message and next mode come
        // through when it has no exec list too, and its seconds on a device whose decimal separator is a comma.
        [Fact]
        public void TutorialScriptIsCachedWhole()
        {
            GameWorld.Ensure();
            var script = UnityEngine.ScriptableObject.CreateInstance<Tutorial.dmQuestTutorialData>();
            Assert.True(script.Parse(new JSONObject("{\"tutorialquest1\":{\"steps\":[{\"comment\":\"c\",\"message\":\"Tap here\",\"next\":\"SlotButton\",\"elapsed\":1.5}]}}"), "tutorialquest1"));
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = comma;
                Assert.True(script.WriteToFile("/tutorialtest"));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            var step = Tutorial.dmQuestTutorialData.LoadFromFile("/tutorialtest").steps[0];
            System.IO.File.Delete(dmParams.CachePath + "/tutorialtest");
            Assert.Equal("Tap here", step.message);
            Assert.Equal(Tutorial.dmQuestTutorialStepData.Next.SlotButton, step.next);
            Assert.Equal(1.5f, step.elapsed);
        }

        // Results left unsent are resent in the menu's order: the cached win as it was, then the cached
        // stat with the id the win reply gave.
        [Fact]
        public void UnsentResultsAreResent()
        {
            JobRequests.Ensure();
            dmCrypt.WriteToFile(Api.Quest.Win.Path, "{\"enemies\":[1,2],\"kills\":[2],\"killElements\":{\"5002\":1},\"challenges\":[0],"
                + "\"realtimeEvolve\":[],\"totalKill\":1,\"totalKilled\":0,\"summon\":[1001],\"activeSkillCount\":1,\"masterskills\":[1]}");
            // The stat is cached at the quest's end, before any win id exists.
            dmCrypt.WriteToFile(Api.Quest.Stat.Path, "{\"id\":null,\"deck\":0,\"setCharacters\":[1001],\"useCharacters\":[1001],"
                + "\"setFriendCharacter\":0,\"useFriendCharacter\":0}");

            var win = Api.Quest.Win.LoadCache();
            Assert.Equal(Status.Success, GameWorld.Call(win));
            var stat = Api.Quest.Stat.LoadCache();
            Assert.NotNull(stat);
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Quest.Stat(stat, win)));

            var sent = new JSONObject(JobRequests.Body("POST /api/quest/win"));
            Assert.Equal(2, sent["kills"][0].i);
            Assert.Equal(1, sent["killElements"]["5002"].i);
            Assert.Equal(1001, sent["summon"][0].i);
            Assert.Contains("\"id\":\"game-0001\"", JobRequests.Body("POST /api/quest/stat"));
            Assert.False(Api.Quest.Stat.CacheExists);
        }

        // Ending a tutorial stage posts it, sets the player's stage from the reply and hands the next
        // stage's scene (the tutorial summon after quest 1), then refreshes the player's holdings.
        [Fact]
        public void TutorialEndMovesToTheNextStage()
        {
            JobRequests.Ensure();
            var before = dmPlayer.Instance.tutorial;
            try
            {
                GameWorld.Server.SetReply("POST", "/api/my/tutorial", "{\"tutorial\":3}");
                dmSceneController.ISceneSetting next = null;
                GameWorld.Run(Tutorial.dmTutorialManager.Instance.TutorialEnd(dmPlayer.Tutorial.TutorialQuest1, s => next = s));
                Assert.Contains("{\"tutorial\":2", JobRequests.Body("POST /api/my/tutorial"));
                Assert.Equal(dmPlayer.Tutorial.TutorialSummon, dmPlayer.Instance.tutorial);
                var summon = Assert.IsType<Summon.dmSummonAnimSetting>(next);
                Assert.Equal(Tutorial.dmTutorialManager.TutorialSummon, summon.summon.no);
                Assert.Equal(new[] { "/api/my/tutorial", "/api/my/characters", "/api/my/items", "/api/my/masterskills", "/api/my/point" },
                    JobRequests.Paths());
            }
            finally
            {
                dmPlayer.Instance.tutorial = before;
            }
        }
    }
}
