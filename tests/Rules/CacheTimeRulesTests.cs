/*
 * Exercises the encrypted cache and the server-time helpers through their public calls. Text and
 * objects are written with dmCrypt under dmParams.CachePath and read back through each battle
 * body's LoadCache. The raw file is then overwritten to show that a garbled or incomplete cache
 * loads as failure or null. Each cache test starts with PlayerLoopRunner.Reset and removes its
 * file at the end, so later tests see no leftover body. The time tests compare TimeFormatter's
 * parsing and remaining-time text against fixed instants and durations.
 */
using System;
using System.IO;
using System.Linq;
using Api.Quest;
using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;

namespace Game.Tests
{
    // The encrypted save files (dmCrypt), the battle-result bodies cached for resending and the
    // server time strings (TimeFormatter).
    [Collection("Engine")]
    public class CacheTimeRulesTests
    {
        /// <summary>
        /// Converts a JSON array to ints through each element's integer field, so a body's lists
        /// compare against plain int arrays.
        /// </summary>
        static int[] Ints(JSONObject a) { return a.list.Select(x => (int)x.i).ToArray(); }

        [Fact]
        public void CryptRoundTripsAndRejectsAGarbledOrMissingFile()
        {
            PlayerLoopRunner.Reset();
            string text;
            Assert.True(dmCrypt.WriteToFile("/rules/a.dat", "{\"x\":\"日本語\"}"));
            // The file on disk must differ from the plain text, which shows the write encrypts it.
            // The non-ASCII value also checks that the round trip keeps multi-byte characters.
            Assert.NotEqual("{\"x\":\"日本語\"}", File.ReadAllText(dmParams.CachePath + "/rules/a.dat"));
            Assert.True(dmCrypt.LoadFromFile("/rules/a.dat", out text));
            Assert.Equal("{\"x\":\"日本語\"}", text);
            // Overwrites the file with bytes that do not decrypt to the stored text, so the load
            // must fail and leave text null.
            File.WriteAllBytes(dmParams.CachePath + "/rules/a.dat", new byte[] { 16, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            Assert.False(dmCrypt.LoadFromFile("/rules/a.dat", out text));
            Assert.Null(text);
            // A path that was never written also fails rather than throwing.
            Assert.False(dmCrypt.LoadFromFile("/rules/none.dat", out text));
            dmCrypt.WriteToFile("/rules/b.dat", "{\"daemon\":1}");
            // This overload parses into the given object. b.dat decrypts, but it lacks the fields
            // dmPlayerExpandData requires, so the parse fails and with it the load.
            Assert.False(dmCrypt.LoadFromFile("/rules/b.dat", new dmPlayerExpandData()));   // readable but not the data
        }

        [Fact]
        public void WinBodyCarriesTheBattleCounts()
        {
            PlayerLoopRunner.Reset();
            // The counts are set as fields and the lists are filled afterwards, so a new PostData
            // must already hold empty lists.
            Win.PostData data = new Win.PostData { totalKill = 7, totalKilled = 1, activeSkillCount = 2 };
            data.enemies.AddRange(new[] { 1, 2 });
            data.kills.Add(1);
            data.challenges.Add(0);
            data.summon.Add(2001);
            data.masterskills.Add(3);
            // Writes the object rather than a string, and LoadCache then rebuilds the post body
            // from the encrypted file.
            dmCrypt.WriteToFile(Win.Path, data);
            JSONObject body = Win.LoadCache().postData;
            Assert.Equal(new[] { 1, 2 }, Ints(body["enemies"]));
            Assert.Equal(new[] { 1 }, Ints(body["kills"]));
            Assert.Equal(new[] { 0 }, Ints(body["challenges"]));
            Assert.Equal(new[] { 2001 }, Ints(body["summon"]));
            Assert.Equal(new[] { 3 }, Ints(body["masterskills"]));
            // realtimeEvolve and killElements were never filled but still appear, as an empty
            // array and an object.
            Assert.Empty(Ints(body["realtimeEvolve"]));
            Assert.True(body["killElements"].IsObject);
            Assert.Equal(new long[] { 7, 1, 2 }, new[] { body["totalKill"].i, body["totalKilled"].i, body["activeSkillCount"].i });
            // Plain text that does not decrypt makes LoadCache return null instead of a body.
            File.WriteAllText(dmParams.CachePath + Win.Path, "garbled");
            Assert.Null(Win.LoadCache());
            dmParams.CacheFileRemove(Win.Path);
        }

        [Fact]
        public void LoseBodyIsRebuiltFromItsCache()
        {
            PlayerLoopRunner.Reset();
            // The cache is literal JSON, so the loader is tested against the stored shape
            // directly. This includes killElements, whose values mix a string and a number.
            dmCrypt.WriteToFile(Lose.Path, "{\"kills\":[1],\"realtimeEvolve\":[],\"totalKill\":3,\"totalKilled\":2,\"summon\":[2001],"
                + "\"enemies\":[1,2],\"activeSkillCount\":1,\"killElements\":{\"5001\":\"2\",\"5002\":1}}");
            JSONObject body = Lose.LoadCache().postData;
            Assert.Equal(new[] { 1 }, Ints(body["kills"]));
            Assert.Equal(new[] { 1, 2 }, Ints(body["enemies"]));
            Assert.Equal(new[] { 2001 }, Ints(body["summon"]));
            Assert.Equal(2, body["killElements"]["5001"].i);   // a numeric string is read as a number
            Assert.Equal(new long[] { 3, 2, 1 }, new[] { body["totalKill"].i, body["totalKilled"].i, body["activeSkillCount"].i });
            // A cache missing the other keys is rejected as a whole: LoadCache returns null, not a
            // partial body.
            dmCrypt.WriteToFile(Lose.Path, "{\"kills\":[1]}");
            Assert.Null(Lose.LoadCache());
            dmParams.CacheFileRemove(Lose.Path);
        }

        [Fact]
        public void StatBodyKeepsTheDeckAndDefaultsTheFriend()
        {
            PlayerLoopRunner.Reset();
            // The stored body has no friend fields, and they must come out as zero.
            dmCrypt.WriteToFile(Stat.Path, "{\"id\":\"g1\",\"deck\":2,\"setCharacters\":[1001,2001],\"useCharacters\":[1001]}");
            Stat stat = Stat.LoadCache();
            JSONObject body = stat.postData;
            Assert.Equal("g1", body["id"].str);
            Assert.Equal(2, body["deck"].i);
            Assert.Equal(new[] { 1001, 2001 }, Ints(body["setCharacters"]));
            Assert.Equal(new[] { 1001 }, Ints(body["useCharacters"]));
            Assert.Equal(new long[] { 0, 0 }, new[] { body["setFriendCharacter"].i, body["useFriendCharacter"].i });
            // Resent on its own (the win already went through), the body keeps its game id.
            Assert.Equal("g1", new Stat(stat, null).postData["id"].str);
            // setCharacters is present but empty and useCharacters is absent, which LoadCache
            // treats as unusable.
            dmCrypt.WriteToFile(Stat.Path, "{\"id\":\"g1\",\"deck\":2,\"setCharacters\":[]}");
            Assert.Null(Stat.LoadCache());
            dmParams.CacheFileRemove(Stat.Path);
        }

        [Theory]
        [InlineData("2018-11-03T00:49:03+09:00")]
        [InlineData("2018-11-02T15:49:03Z")]
        [InlineData("2018-11-02 15:49:03")]                 // no offset: UTC
        [InlineData("2018-11-02T15:49:03.123456789Z")]     // fractions past 7 digits are cut
        public void ServerTimesAreReadAsLocalTime(string text)
        {
            // Every input names the same instant in a different form, and the expected value
            // converts that instant to local time.
            DateTime t;
            Assert.True(TimeFormatter.TryParse(text, out t));
            // Strips the parsed value's sub-second ticks before comparing, so the fractional input
            // can match the whole-second expectation.
            Assert.Equal(new DateTime(2018, 11, 2, 15, 49, 3, DateTimeKind.Utc).ToLocalTime(), t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond)));
        }

        // The campaign list is cached with its reply's Write and read back with Parse: the expiry date survives.
        [Fact]
        public void CachedCampaignKeepsItsExpiryDate()
        {
            // Parses an expiry, writes it with JsonTool.Writer as it would be cached, and parses
            // that output again. Equal dates show that Write emits a form Parse accepts.
            var campaign = new Api.Training.Campaign();
            Assert.True(campaign.Parse(new JSONObject("{\"expireDate\":\"2030-01-02T03:04:05+09:00\"}")));
            var writer = new JsonTool.Writer();
            campaign.Write(writer);
            var cached = new Api.Training.Campaign();
            Assert.True(cached.Parse(new JSONObject(writer.ToString())));
            Assert.Equal(campaign.expireDate, cached.expireDate);
        }

        [Fact]
        public void UnreadableTimeFailsWithNow()
        {
            DateTime t;
            Assert.False(TimeFormatter.TryParse("someday", out t));
            // A failed parse still sets the out value to the current time, checked by it being at
            // most five seconds older than now.
            Assert.InRange((DateTime.Now - t).TotalSeconds, 0, 5);
        }

        [Theory]
        [InlineData(90000, false, "1日")]
        [InlineData(3725, false, "1時間02分")]
        [InlineData(3725, true, "1時間02分5秒")]
        [InlineData(3600, true, "1時間0分0秒")]
        [InlineData(59, false, "0分")]
        [InlineData(59, true, "59秒")]
        public void RemainTimeShowsDaysOrHoursAndMinutes(int seconds, bool needSecond, string text)
        {
            // Adds 0.9 s to each count so the text shows fractions are dropped, not rounded.
            // 3725.9 s is 1 hour, 2 minutes and 5 seconds, shown as 1時間02分, or with 5秒 when
            // seconds are asked for. 90000 s is over a day, so only days show. 59 s without
            // seconds shows 0分.
            Assert.Equal(text, TimeFormatter.RemainTime(TimeSpan.FromSeconds(seconds + 0.9), needSecond));
        }
    }
}
