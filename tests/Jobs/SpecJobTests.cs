using Xunit;

namespace Game.Tests
{
    public class SpecJobTests
    {
        // Sign-up and sign-in against the server stand-in, then every spec table loads.
        [Fact]
        public void SigninAndSpecTablesLoad()
        {
            GameWorld.Ensure();
            Assert.False(string.IsNullOrEmpty(dmPlayer.Instance.session));
            Assert.NotEmpty(dmPlayer.Instance.characters);
        }

        // A parameter table served empty with nothing cached (a first start) fails the parameter load,
        // which the download screen and the dummy load turn into their fatal error.
        [Fact]
        public void EmptyParameterTableFailsTheLoad()
        {
            GameWorld.Ensure();
            GameWorld.Server.SetReply("GET", "/spec/levelup-daemon.json", "");
            dmParams.CacheFileRemove("/spec/levelup-daemon");
            bool loaded = true;
            GameWorld.Run(dmParams.LoadParams(r => loaded = r));
            Assert.False(loaded);
            Assert.Equal("levelup-daemon", dmPlayer.Instance.errorMessage);
            GameWorld.Server.ClearReplies();
            GameWorld.Run(dmParams.LoadParams(null));   // the table cached again for the other tests
        }

        // A spec server answering the tables with an HTTP error (404) fails the parameter load; a table's cached
        // copy stays as it was, not taken as the table's data.
        [Fact]
        public void HttpErrorForATableFailsTheLoadAndKeepsTheCache()
        {
            GameWorld.Ensure();
            Assert.True(dmCrypt.LoadFromFile("/spec/levelup-daemon", out string cached));
            // A server stand-in with an empty data folder answers 404 to every table.
            string prefix = GameWorld.FreePrefix();
            using (new GameServer(prefix, System.IO.Directory.CreateTempSubdirectory().FullName))
            {
                Config.Get().networkConfig.specURL = prefix + "spec";
                bool loaded = true;
                GameWorld.Run(dmParams.LoadParams(r => loaded = r));
                Assert.False(loaded);
            }
            Assert.True(dmCrypt.LoadFromFile("/spec/levelup-daemon", out string after));
            Assert.Equal(cached, after);
            dmPlayer.Instance.error = dmPlayer.Error.None;
            GameWorld.Ensure();   // the spec server back for the other tests
        }
    }
}
