using Title;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BootTests
    {
        // A first start only writes the encrypted version file; the next start, with the same version, asks
        // for the title scene.
        [Fact]
        public void SplashWritesTheVersionThenOpensTheTitle()
        {
            PlayerLoopRunner.Reset();
            new GameObject("Canvas");
            Resources.Add("SceneChanger", new GameObject("SceneChanger", typeof(dmSceneChanger)));
            Resources.Add("SE", new GameObject("SE", typeof(dmSe)));
            dmParams.CacheFileRemove("/ver.dat");
            int loads = SceneManager.loadRequests.Count;

            new GameObject("splash").AddComponent<dmSplashController>();
            string version;
            Assert.True(dmCrypt.LoadFromFile("/ver.dat", out version));
            Assert.False(PlayerLoopRunner.RunUntil(() => SceneManager.loadRequests.Count > loads, 1f));

            new GameObject("splash").AddComponent<dmSplashController>();
            Assert.True(PlayerLoopRunner.RunUntil(() => SceneManager.loadRequests.Count > loads, 5f));
            Assert.Equal("00100_title", dmSceneController.Instance.sceneName);
            PlayerLoopRunner.Step();   // the transit scene loads at the next frame, here and not in another test
        }
    }
}
