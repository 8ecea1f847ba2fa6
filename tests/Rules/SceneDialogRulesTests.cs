using System;
using Friend;
using Menu;
using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;

namespace Game.Tests
{
    // The scene history every "back" uses (all screens), the friend-code check and the present
    // box's storage-limit and expiry rules.
    [Collection("Engine")]
    public class SceneDialogRulesTests
    {
        // What the project's assets would hold: the scene-change prefab, the SE player and the confirm dialog.
        static void Engine()
        {
            PlayerLoopRunner.Reset();
            new GameObject("Canvas");
            GameObject changer = new GameObject("SceneChanger");
            changer.AddComponent<dmSceneChanger>();
            Resources.Add("SceneChanger", changer);
            GameObject se = new GameObject("SE");
            se.AddComponent<dmSe>();
            Resources.Add("SE", se);
            GameObject confirm = new GameObject("ConfirmDialog");
            Prefab = confirm.AddComponent<dmConfirmDialog>();
            Resources.Add("ConfirmDialog", confirm);
        }
        static dmConfirmDialog Prefab;

        static void Go(Action load, string expected)
        {
            if (GameObject.Find("Canvas") == null) new GameObject("Canvas");   // each scene has its own
            int loads = UnityEngine.SceneManagement.SceneManager.loadRequests.Count;
            load();
            Assert.True(PlayerLoopRunner.RunUntil(() => UnityEngine.SceneManagement.SceneManager.loadRequests.Count > loads, 5f));
            Assert.Equal(expected, dmSceneController.Instance.sceneName);
            PlayerLoopRunner.Step();   // the transit scene loads at the next frame
        }

        [Fact]
        public void HistoryGoesBackAndFallsBackToTheTitle()
        {
            Engine();
            dmSceneController sc = dmSceneController.Instance;
            Go(() => sc.LoadScene("04000_organization"), "04000_organization");
            Call(Get(sc, "sceneHistories"), "Clear");
            Go(() => sc.LoadScene("04700_alchemy"), "04700_alchemy");
            Go(() => sc.LoadScene("04700_alchemy"), "04700_alchemy");   // the same scene again is not pushed
            Assert.Equal("04000_organization", sc.PreviousScene());
            Go(() => sc.LoadPreviousScene(), "04000_organization");
            Assert.Equal("00100_title", sc.PreviousScene());                 // empty history: the title
            Go(() => sc.LoadPreviousScene(), "00100_title");
            Assert.Equal(Api.Status.Success, ((Title.dmTitleSetting)sc.sceneSettting).status);
        }

        // The friend search takes a 9-digit, non-zero code that is not the player's own.
        [Theory]
        [InlineData("", "フレンドコードが空欄です")]
        [InlineData("12345678", "フレンドコードは9桁の数値です")]
        [InlineData("12345678a", "フレンドコードは9桁の数値です")]
        [InlineData("000000000", "フレンドコードは9桁の数値です")]
        [InlineData("123456789", "自分自身を検索することはできません")]
        public void FriendSearchRejectsBadCodes(string code, string message)
        {
            Engine();
            dmPlayer.Instance.id = "123456789";
            dmFriendController c = new GameObject("friend").AddComponent<dmFriendController>();
            c.SearchFriendIdField = c.gameObject.AddComponent<TMPro.TMP_InputField>();
            c.SearchFriendIdField.text = code;
            Set(c, "canvas", GameObject.Find("Canvas").GetComponent<RectTransform>());
            Call(c, "OnClickSearch");
            dmConfirmDialog d = Array.Find(UnityEngine.Object.FindObjectsOfType<dmConfirmDialog>(), x => x != Prefab);
            Assert.Equal(message, Get(d, "message_"));
        }

        // Claiming is refused only when a count is already above its cap (at the cap is fine).
        [Fact]
        public void PresentBoxIsOverLimitOnlyAboveTheCap()
        {
            PlayerLoopRunner.Reset();
            dmPresentDialog d = new GameObject("present").AddComponent<dmPresentDialog>();
            Set(d, "expand_", Parsed<dmPlayerExpandData>("{'daemon':2,'monster':2,'gimmick':2}"));
            Set(d, "monsterNumber", 2);
            Assert.False((bool)Call(d, "isLimitOver"));
            Set(d, "monsterNumber", 3);
            Assert.True((bool)Call(d, "isLimitOver"));
        }

        [Fact]
        public void PresentKeepsItsExpiryAndNeedsARewardAndAnId()
        {
            PlayerLoopRunner.Reset();
            dmPresentData p = Parsed<dmPresentData>("{'id':'p1','reward':{'genre':'Item','no':10,'number':5},'limit':'2000-01-01T00:00:00+09:00'}");
            Assert.True(p.limit.Value < DateTime.Now);
            Assert.Equal(5, p.reward.number);
            Assert.Null(Parsed<dmPresentData>("{'id':'p2','rewards':[]}").limit);
            Assert.False(new dmPresentData().Parse(J("{'id':'p3'}")));
            Assert.False(new dmPresentData().Parse(J("{'reward':{'genre':'Item','no':10}}")));
            Assert.False(new dmPresentData().Parse(J("{'id':'p4','rewards':[],'limit':'someday'}")));
        }
    }
}
