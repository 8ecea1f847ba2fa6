using Title;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        // J01: the splash writes the encrypted version file.
        [Fact]
        public void SplashWritesTheVersionFile()
        {
            PlayerLoopRunner.Reset();
            new GameObject("splash").AddComponent<dmSplashController>();
            string version;
            Assert.True(dmCrypt.LoadFromFile("/ver.dat", out version));
            Assert.False(string.IsNullOrEmpty(version));
        }
    }
}
