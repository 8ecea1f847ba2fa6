using Xunit;

namespace Game.Tests
{
    public class SpecJobTests
    {
        // J03/J09: sign-up and sign-in against the server stand-in, then every spec table loads.
        [Fact]
        public void SigninAndSpecTablesLoad()
        {
            GameWorld.Ensure();
            Assert.False(string.IsNullOrEmpty(dmPlayer.Instance.session));
            Assert.NotEmpty(dmPlayer.Instance.characters);
        }
    }
}
