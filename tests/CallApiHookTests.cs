using System;
using System.Collections;
using System.Linq;
using Api;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The chain that ApiBase declares and CallApi runs (beforeApi, afterApi, Done, retryCount), through the real
    // request classes against the server stand-in.
    [Collection("Engine")]
    public class CallApiHookTests : IDisposable
    {
        // Every reply is set by the test; an empty data folder answers 404 to the rest. A free port of this
        // machine keeps it apart from other servers running at the same time.
        readonly GameServer server;
        readonly string prefix;
        const string Point = "{\"point\":{\"maso\":1,\"stone\":77,\"pay\":7,\"free\":70,\"friend\":2}}";

        public CallApiHookTests()
        {
            prefix = GameWorld.FreePrefix();
            server = new GameServer(prefix, System.IO.Directory.CreateTempSubdirectory().FullName);
            PlayerLoopRunner.Reset();
            Config.Get().networkConfig.apiURL = prefix + "api";
        }

        public void Dispose() { server.Dispose(); }

        static void Run(IEnumerator routine)
        {
            Assert.True(PlayerLoopRunner.RunUntil(GameWorld.Start(routine), 10f));
        }

        string[] Paths() { return JobRequests.PathsOf(server); }

        // Sign-in follows with the shop's item list (which creates dmStoreManager), then PutGuid when
        // the config asks for it.
        [Fact]
        public void SigninLoadsTheShopAndPutsTheGuid()
        {
            server.SetReply("POST", "/api/signup", "{\"session\":\"s0\"}");
            server.SetReply("POST", "/api/signin", "{\"session\":\"s1\"}");
            server.SetReply("GET", "/api/buy/googleplay/itemlist", "{\"items\":[{\"itemId\":\"i1\",\"storeId\":\"st1\",\"title\":\"t\",\"explain\":\"e\",\"stone\":10,\"fee\":120,\"enable\":true}]}");
            server.SetReply("POST", "/api/putguid", "{}");
            Config.Get().putGuid = true;
            dmPlayer.Instance.SetSession(null);
            Run(dmPlayer.Instance.Signin());
            Config.Get().putGuid = false;
            Assert.Equal("/api/putguid", Paths().Last());
            Assert.Equal("/api/buy/googleplay/itemlist", Paths()[Array.LastIndexOf(Paths(), "/api/signin") + 1]);
            Assert.NotNull(dmStoreManager.Instance);
        }

        // The present list loads the storage limits first.
        [Fact]
        public void PresentListLoadsTheLimitsFirst()
        {
            server.SetReply("GET", "/api/my/expand", "{\"expand\":{\"daemon\":40,\"monster\":50,\"gimmick\":60}}");
            server.SetReply("GET", "/api/present/list", "{\"presents\":[]}");
            var api = new Api.Present.List();
            Run(CallApi.Call(api));
            Assert.Equal(new[] { "/api/my/expand", "/api/present/list" }, Paths());
            Assert.Equal(50, api.expand.monster);
        }

        // The quest list follows with the open events.
        [Fact]
        public void QuestListLoadsTheOpenEvents()
        {
            server.SetReply("GET", "/api/quest/list", "{\"questlist\":{}}");
            server.SetReply("GET", "/api/special/openlist", "{\"specialList\":[{\"specialId\":\"ev1\",\"specialModel\":\"m\",\"startAt\":\"2000-01-01T00:00:00+09:00\",\"endAt\":\"2999-01-01T00:00:00+09:00\"}]}");
            Run(CallApi.Call(new Api.Quest.List()));
            Assert.Equal(new[] { "/api/quest/list", "/api/special/openlist" }, Paths());
            Assert.Equal(1, dmPlayer.Instance.openEventCount);
        }

        // A gift of stones refreshes the points.
        [Fact]
        public void GiftOfStonesRefreshesThePoints()
        {
            server.SetReply("GET", "/api/mainmenu/gift", "{\"result\":\"Success\",\"gifts\":[],\"items\":[{\"no\":10,\"number\":5}]}");
            server.SetReply("GET", "/api/my/point", Point);
            Run(CallApi.Call(new Api.MainMenu.Gift()));
            Assert.Equal(new[] { "/api/mainmenu/gift", "/api/my/point" }, Paths());
            Assert.Equal(77, dmPlayer.Instance.point.stone);
        }

        // The event exchange sends its specialId and, when a point item changed, refreshes the points.
        [Fact]
        public void SpecialItemlizeRefreshesThePoints()
        {
            var data = new dmItemlizeData();
            Assert.True(data.Parse(new JSONObject("{\"id\":\"x1\",\"material\":60,\"materialNumber\":1,\"product\":{\"genre\":\"Item\",\"no\":1,\"number\":1}}")));
            server.SetReply("POST", "/api/special/itemlize", "{\"result\":0,\"items\":[]}");
            server.SetReply("GET", "/api/my/point", Point);
            Run(CallApi.Call(new Api.Special.Itemlize("ev1", data, 2)));
            Assert.Equal(new[] { "/api/special/itemlize", "/api/my/point" }, Paths());
            Assert.Contains("\"specialId\":\"ev1\"", server.requests[0]);
        }

        // A cached win that was sent successfully is deleted (Done), so the menu does not resend it.
        [Fact]
        public void SentWinCacheIsDeleted()
        {
            dmCrypt.WriteToFile(Api.Quest.Win.Path, new Api.Quest.Win.PostData());
            var win = Api.Quest.Win.LoadCache();
            Assert.NotNull(win);
            server.SetReply("POST", "/api/quest/win", "{\"win\":{\"firstClearFee\":false,\"playerexp\":0,\"masterskillexp\":0,\"firstChallenges\":[],\"challenges\":[]},"
                + "\"player\":{\"id\":\"p1\",\"name\":\"n\",\"level\":1,\"exp\":0,\"mana\":10,\"maxmana\":10},"
                + "\"point\":{\"maso\":0,\"stone\":0,\"pay\":0,\"free\":0,\"friend\":0},\"masterskills\":[]}");
            Run(CallApi.Call(win));
            Assert.False(Api.Quest.Win.CacheExists);
        }

        // A request that finds no answer is tried retryCount times (3 by default) before its error callback.
        [Fact]
        public void FailedCallIsTriedRetryCountTimes()
        {
            GameWorld.Sent sent = GameWorld.Send(new Api.My.Point());
            Assert.True(PlayerLoopRunner.RunUntil(() => sent.error != null, 10f));
            Assert.Equal(new[] { "/api/my/point", "/api/my/point", "/api/my/point" }, Paths());
        }
    }
}
