using System.Linq;
using Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    // Summon, training, atelier, event exchange and shop against the server stand-in, on characters
    // of each test's own numbers.
    public class EconomyJobTests
    {
        /// <summary>
        /// Builds one character's JSON with exp and coefficients at zero, no passive skills and a
        /// fixed welcome date; only the number, element, level, max level, maten and active-skill
        /// level vary. For example Chara(31001, 1001, level: 6) gives a level-6 character with the
        /// default max level of 30.
        /// </summary>
        static string Chara(long no, int elementNo, int level = 1, int maxLevel = 30, int maten = 0, int active = 1)
        {
            return "{\"characterNo\":" + no + ",\"elementNo\":" + elementNo + ",\"exp\":0,\"level\":" + level + ",\"maxLevel\":" + maxLevel
                + ",\"maten\":" + maten + ",\"hpCoef\":0,\"atkCoef\":0,\"activeSkill\":" + active + ",\"passiveSkill\":[],\"lock\":false,"
                + "\"fav\":false,\"new\":false,\"welcomeDate\":\"2018-11-01T00:00:00Z\"}";
        }

        // A character of the test's own, held by the player.
        static dmCharacter Held(long no, int elementNo)
        {
            var c = new dmCharacter();
            // Parse must accept the JSON or the test stops here; the parsed character then
            // replaces whatever the shared player already held under that number.
            Assert.True(c.Parse(new JSONObject(Chara(no, elementNo))));
            dmPlayer.Instance.characters[no] = c;
            return c;
        }

        /// <summary>
        /// Points block reused by several replies; the later checks of stone 33 and maso 700 come
        /// from these values.
        /// </summary>
        const string Point = "\"point\":{\"maso\":700,\"stone\":33,\"pay\":3,\"free\":30,\"friend\":9}";

        // The summon list offers the summons (the tutorial one only during the tutorial) with the storage
        // limits; a summon adds the drawn characters, marks the first ones and sets the points and items.
        [Fact]
        public void SummonAddsCharactersAndSpendsPoints()
        {
            JobRequests.Ensure();
            var list = new Api.Summon.List();
            Assert.Equal(Status.Success, GameWorld.Call(list));
            Assert.Equal(new[] { 2, 3 }, list.summons.Select(s => s.no));
            Assert.Equal(50, list.expand.daemon);

            dmSummonData premium = list.summons.First();
            // The reply draws 30001 (element 1002) and 30002, sets item 10 to 33 and names only
            // 30001 as a first character, which the isFirstCharacter checks below tell apart.
            GameWorld.Server.SetReply("POST", "/api/summon/execute", "{\"result\":0,\"characters\":[" + Chara(30001, 1002) + "," + Chara(30002, 2001)
                + "]," + Point + ",\"items\":[{\"no\":10,\"number\":33}],\"firstCharacters\":[30001]}");
            var exec = new Api.Summon.Execute(premium.no, premium.buttons[0].no);
            Assert.Equal(Status.Success, GameWorld.Call(exec));
            // premium is the first offered summon, number 2, and the body must carry that number
            // followed by charge 1 for the chosen button.
            Assert.Contains("\"no\":2,\"charge\":1", JobRequests.Body("POST /api/summon/execute"));
            Assert.Equal(1002, dmPlayer.Instance.characters[30001].elem.no);
            Assert.True(exec.isFirstCharacter(30001));
            Assert.False(exec.isFirstCharacter(30002));
            // Both are 33 but come from different parts of the reply: the stone from the Point
            // block, the item count from the items list.
            Assert.Equal(33, dmPlayer.Instance.point.stone);
            Assert.Equal(33, dmPlayer.Instance.items[10].number);
        }

        // Powerup, limit break, maten and skill up each post their target and put the reply's character in
        // its place, with the points and the materials used.
        [Fact]
        public void TrainingUpdatesTheTarget()
        {
            JobRequests.Ensure();
            dmCharacter target = Held(31001, 1001);
            Held(31002, 2001);
            // Result 1 must map to GreatSuccess and the target comes back at level 6; listing
            // 31002 under characters marks it as used, so it leaves the player's characters.
            GameWorld.Server.SetReply("POST", "/api/training/character", "{\"result\":1," + Point + ",\"target\":" + Chara(31001, 1001, level: 6)
                + ",\"characters\":[31002]}");
            var powerup = new Api.Training.Character(target, new long[] { 31002 });
            Assert.Equal(Status.Success, GameWorld.Call(powerup));
            Assert.Contains("\"target\":31001,\"characters\":[31002]", JobRequests.Body("POST /api/training/character"));
            Assert.Equal(Api.Training.Character.Result.GreatSuccess, powerup.result);
            Assert.Matches("^GreatPowerUp[1-9]$", powerup.situation);   // the voice line the result screen plays
            Assert.Equal(6, dmPlayer.Instance.characters[31001].level);
            Assert.False(dmPlayer.Instance.characters.ContainsKey(31002));

            // Each material count is set just before its call, so the count afterwards reflects
            // that call alone.
            dmPlayer.Instance.items[101001] = new dmItemSet(101001, 2);
            GameWorld.Server.SetReply("POST", "/api/training/limitbreak", "{\"items\":[{\"no\":101001,\"number\":1}]," + Point
                + ",\"target\":" + Chara(31001, 1001, level: 6, maxLevel: 35) + "}");
            var limit = new Api.Training.LimitBreak(dmPlayer.Instance.characters[31001], 1);
            Assert.Equal(Status.Success, GameWorld.Call(limit));
            Assert.Equal(35, dmPlayer.Instance.characters[31001].maxLevel);
            Assert.Equal(1, dmPlayer.Instance.items[101001].number);

            // Item 900 starts at 1 and the reply gives it number 0; the check after the call
            // expects the entry removed rather than kept at zero.
            dmPlayer.Instance.items[900] = new dmItemSet(900, 1);
            GameWorld.Server.SetReply("POST", "/api/training/maten", "{" + Point + ",\"target\":" + Chara(31001, 1001, level: 6, maxLevel: 35, maten: 1)
                + ",\"items\":[{\"no\":900,\"number\":0}]}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Training.Maten(dmPlayer.Instance.characters[31001])));
            Assert.Equal(1, dmPlayer.Instance.characters[31001].maten);
            Assert.False(dmPlayer.Instance.items.ContainsKey(900));   // used up

            dmPlayer.Instance.items[800] = new dmItemSet(800, 3);
            GameWorld.Server.SetReply("POST", "/api/training/skillup", "{" + Point + ",\"target\":" + Chara(31001, 1001, level: 6, maxLevel: 35, maten: 1, active: 2)
                + ",\"items\":[{\"no\":800,\"number\":2}]}");
            // The active-skill target must be posted as genre 0, and the reply raises the active
            // skill from level 1, Chara's default, to 2.
            var skill = new Api.Training.Skillup(dmPlayer.Instance.characters[31001], Training.dmSkillPowerup.Target.ActiveSkill, 0);
            Assert.Equal(Status.Success, GameWorld.Call(skill));
            Assert.Contains("\"target\":31001,\"genre\":0", JobRequests.Body("POST /api/training/skillup"));
            Assert.Equal(2, dmPlayer.Instance.characters[31001].activeSkill.level);
            Assert.Equal(2, dmPlayer.Instance.items[800].number);
        }

        // Selling and corelizing remove the characters and set the items (and, for a sale, the points); the
        // item list carries the exchange counts; an exchange whose reply leaves out the material takes its cost
        // locally.
        [Fact]
        public void AtelierSellsCorelizesAndItemlizes()
        {
            JobRequests.Ensure();
            dmCharacter sold = Held(32001, 2001);
            // The sale reply removes 32001, sets item 630 to 4 and carries the Point block, hence
            // maso 700 after the call.
            GameWorld.Server.SetReply("POST", "/api/alchemy/sell", "{\"characters\":[32001],\"items\":[{\"no\":630,\"number\":4}]," + Point + "}");
            var sell = new Api.Alchemy.Sell(new[] { sold });
            Assert.Equal(Status.Success, GameWorld.Call(sell));
            Assert.Contains("\"characters\":[32001]", JobRequests.Body("POST /api/alchemy/sell"));
            Assert.False(dmPlayer.Instance.characters.ContainsKey(32001));
            Assert.Equal(4, dmPlayer.Instance.items[630].number);
            Assert.Equal(700, dmPlayer.Instance.point.maso);

            dmCharacter core = Held(32002, 2002);
            // The corelize reply has no points, so only the removal of 32002 and item 620's count
            // of 7 are checked.
            GameWorld.Server.SetReply("POST", "/api/alchemy/corelize", "{\"characters\":[32002],\"items\":[{\"no\":620,\"number\":7}]}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Alchemy.Corelize(new[] { core })));
            Assert.False(dmPlayer.Instance.characters.ContainsKey(32002));
            Assert.Equal(7, dmPlayer.Instance.items[620].number);

            // One exchange, IZ001, costs 2 of material 610 for 1 of item 700; the counter map's 3
            // for IZ001 must end up as that exchange's count.
            GameWorld.Server.SetReply("GET", "/api/alchemy/itemlist", "{\"itemlist\":[{\"id\":\"IZ001\",\"material\":610,\"materialNumber\":2,"
                + "\"product\":{\"genre\":\"Item\",\"no\":700,\"number\":1}}],\"counter\":{\"IZ001\":3}}");
            var itemlist = new Api.Alchemy.Itemlist();
            Assert.Equal(Status.Success, GameWorld.Call(itemlist));
            dmItemlizeData data = itemlist.itemlizeList.Single();
            Assert.Equal(3, data.counter);

            // Material 610 starts at 5 and item 700 is removed first, so the 700 count afterwards
            // is the reply's 2 alone and the 610 count shows only the local deduction for 2
            // exchanges.
            dmPlayer.Instance.items[610] = new dmItemSet(610, 5);
            dmPlayer.Instance.items.Remove(700);
            GameWorld.Server.SetReply("POST", "/api/alchemy/itemlize", "{\"result\":0,\"items\":[{\"no\":700,\"number\":2}]}");
            var itemlize = new Api.Alchemy.Itemlize(data, 2);
            Assert.Equal(Status.Success, GameWorld.Call(itemlize));
            Assert.Contains("\"itemlizeID\":\"IZ001\",\"number\":2", JobRequests.Body("POST /api/alchemy/itemlize"));
            Assert.Equal(1, dmPlayer.Instance.items[610].number);   // 5 - 2 x 2
            Assert.Equal(2, dmPlayer.Instance.items[700].number);
            // itemlize.items holds what the reply listed, here only item 700.
            Assert.Equal(700, itemlize.items.Single().no);
        }

        // The atelier's exchange that the server refuses (401) closes the loading overlay it opened.
        [Fact]
        public void RefusedItemlizeClosesTheLoading()
        {
            JobRequests.Ensure();
            JobKit.Engine();
            // A 401 status with result 301 is the refusal the controller must recover from.
            GameWorld.Server.SetReply("POST", "/api/alchemy/itemlize", "{\"status\":401,\"result\":301}");
            var alchemy = JobKit.Add<Atelier.dmAlchemyController>("alchemy");
            alchemy.enabled = false;   // the commit handler only, not the screen's Start
            var loading = JobKit.Add<dmLoadingParts>("loading");
            // Starting the overlay hidden lets the check after the commit show that the handler
            // itself opened it.
            loading.gameObject.SetActive(false);
            // Puts the overlay into the controller's member named Loading, which the commit
            // handler opens and must close again.
            RuleData.Set(alchemy, "Loading", loading);
            var data = RuleData.Parsed<dmItemlizeData>("{'id':'IZ001','material':610,'materialNumber':2,'product':{'genre':'Item','no':700,'number':1}}");
            // Calls the handler with a fresh button, the exchange data and a count of 1; the
            // overlay must already be showing when it returns, before any frame runs.
            RuleData.Call(alchemy, "OnItemlizeCommit", JobKit.Add<Atelier.dmItemlizeButton>("button"), data, 1);
            Assert.True(loading.gameObject.activeSelf);
            JobKit.Until(() => JobKit.Request("/api/alchemy/itemlize") != null, "the exchange was not sent");
            JobKit.Until(() => !loading.gameObject.activeSelf, "the loading overlay stayed open");
        }

        // The open events reach the player with their event spec; the event's exchange list carries the
        // counts and puts the exchanges that reached their limit last.
        [Fact]
        public void SpecialOpenListAndItemList()
        {
            JobRequests.Ensure();
            Assert.Equal(Status.Success, GameWorld.Call(new Api.Special.OpenList()));
            dmSpecialOpenData open = dmPlayer.Instance.openEvents.Single(e => e.specialId == "SP01");
            Assert.NotNull(open.spec);
            Assert.True(open.isOpening);

            // A condition allowing one exchange; A and B have it, C has none.
            const string Limit = "\"condition\":{\"conditions\":[],\"limit\":1,\"display\":false,\"remove\":false}";
            GameWorld.Server.SetReply("GET", "/api/special/itemlist", "{\"itemlist\":["
                + "{\"id\":\"A\",\"material\":1000,\"materialNumber\":5,\"product\":{\"genre\":\"Item\",\"no\":700,\"number\":1}," + Limit + "},"
                + "{\"id\":\"B\",\"material\":1000,\"materialNumber\":5,\"product\":{\"genre\":\"Item\",\"no\":700,\"number\":1}," + Limit + "},"
                + "{\"id\":\"C\",\"material\":1000,\"materialNumber\":9,\"product\":{\"genre\":\"Item\",\"no\":10,\"number\":1}}],"
                + "\"counter\":{\"A\":1,\"B\":0}}");
            var items = new Api.Special.ItemList(open.specialId);
            Assert.Equal(Status.Success, GameWorld.Call(items));
            // A has used its 1 allowed exchange and moves last, flagged isLimit at index 2. B
            // (count 0) and C (no condition and no count) keep their order, which gives B, C, A.
            Assert.Equal(new[] { "B", "C", "A" }, items.itemlizeList.Select(d => d.id));
            Assert.True(items.itemlizeList[2].isLimit);
        }

        // The shop's stone list registers the products with the store; a purchase the store does not pay
        // for is reported as declined, the server is told to cancel and the stones stay as they were.
        [Fact]
        public void StonePurchaseFailsUnpaid()
        {
            JobRequests.Ensure();
            var list = new Api.Buy.ItemList();
            Assert.Equal(Status.Success, GameWorld.Call(list));
            // Removes a store manager left over from an earlier test before Get is given this
            // list.
            if (dmStoreManager.Instance != null) Object.DestroyImmediate(dmStoreManager.Instance.gameObject);
            dmStoreManager store = dmStoreManager.Get(list.items);
            Api.Buy.dmBuyItem item = list.items.First();
            Assert.NotNull(store.findProduct(item.storeId));

            Assert.False(StandInStore.PurchaseSucceeds);
            int stones = dmPlayer.Instance.point.stone;
            // Both are nullable so the checks can tell a callback that never ran from one that ran
            // with false.
            dmStoreManager.FailureReason? reason = null;
            bool? finished = null;
            store.onBuyFinish.AddListener(ok => finished = ok);
            store.StartPurchase(item, (id, r) => reason = r);
            // Runs frames until the failure reason has arrived and the cancel request has been
            // posted; the test fails if that does not happen within the limit of 10 given to
            // RunUntil.
            Assert.True(PlayerLoopRunner.RunUntil(() => reason != null && JobRequests.Paths().Contains("/api/buy/googleplay/cancel"), 10f));
            Assert.Equal(dmStoreManager.FailureReason.PaymentDeclined, reason);
            Assert.False(finished);
            Assert.Contains("\"storeId\":\"" + item.storeId + "\"", JobRequests.Body("POST /api/buy/googleplay/start"));
            // The purchase was started on the server but never completed, and the stone count
            // stays as it was read before.
            Assert.DoesNotContain("/api/buy/googleplay/complete", JobRequests.Paths());
            Assert.Equal(stones, dmPlayer.Instance.point.stone);
        }

        // Storage expansion sets the new limit and the points; a refusal keeps the limits and gives the
        // server's message.
        [Fact]
        public void ExpandUpdateSetsTheLimits()
        {
            JobRequests.Ensure();
            // The reply raises the daemon limit to 65 and carries the Point block, hence stone 33.
            GameWorld.Server.SetReply("POST", "/api/my/expand", "{\"result\":0,\"expand\":{\"daemon\":65,\"monster\":50,\"gimmick\":50}," + Point + "}");
            var api = new Api.My.ExpandUpdate(Api.My.ExpandUpdate.Target.Daemon, 3);
            Assert.Equal(Status.Success, GameWorld.Call(api));
            Assert.Contains("\"target\":\"Daemon\",\"exchange\":3", JobRequests.Body("POST /api/my/expand"));
            Assert.Equal(65, api.targetExpandCount);
            Assert.Equal(65, dmPlayer.Instance.expand.daemon);
            Assert.Equal(33, dmPlayer.Instance.point.stone);

            GameWorld.Server.SetReply("POST", "/api/my/expand", "{\"result\":5,\"message\":\"no\"}");
            var refused = new Api.My.ExpandUpdate(Api.My.ExpandUpdate.Target.Monster, 1);
            // The refused call still returns Status.Success; the refusal shows only in result and
            // resultMessage, and the daemon limit stays at 65.
            Assert.Equal(Status.Success, GameWorld.Call(refused));
            Assert.NotEqual(Result.Success, refused.result);
            Assert.Equal("no", refused.resultMessage);
            Assert.Equal(65, dmPlayer.Instance.expand.daemon);
        }
    }
}
