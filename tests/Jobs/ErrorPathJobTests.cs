using System.Linq;
using Api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // CallApi's error branches that every job rests on, one per branch. The dialog prefabs the project's
    // Resources hold are built here; the player taps the dialogs.
    public class ErrorPathJobTests
    {
        static T Part<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            if (typeof(Selectable).IsAssignableFrom(typeof(T)))
            {
                go.AddComponent<Image>();
                Part<TextMeshProUGUI>(go, "Text");
            }
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        // A fresh frame world in a scene (the main menu unless given), with the Canvas and the prefabs.
        static void World(string scene = "01000_mainmenu")
        {
            PlayerLoopRunner.Reset();
            JobRequests.Ensure();
            RuleData.Set(dmSceneController.Instance, "sceneName_", scene);
            RuleData.Set(dmSceneController.Instance, "sceneSettting_", null);
            new GameObject("Canvas");
            Resources.Add("SceneChanger", new GameObject("SceneChanger", typeof(dmSceneChanger)));
            Resources.Add("SE", new GameObject("SE", typeof(dmSe), typeof(AudioSource)));
            var confirm = new GameObject("ConfirmDialog");
            var c = confirm.AddComponent<dmConfirmDialog>();
            c.Message = Part<TextMeshProUGUI>(confirm, "Message");
            c.OkButton = Part<Button>(confirm, "OkButton");
            c.YesButton = Part<Button>(confirm, "YesButton");
            c.NoButton = Part<Button>(confirm, "NoButton");
            c.CancelButton = Part<Button>(confirm, "CancelButton");
            Resources.Add("ConfirmDialog", confirm);
            var notice = new GameObject("NoticeDialogPrefab");
            var n = notice.AddComponent<dmNoticeDialog>();
            n.TitleText = Part<TextMeshProUGUI>(notice, "Title");
            n.BodyText = Part<TextMeshProUGUI>(notice, "Body");
            n.CloseButton = Part<Button>(notice, "CloseButton");
            Resources.Add("NoticeDialogPrefab", notice);
        }

        // Starts the call and steps until one of its callbacks; gives the error status, or null on success.
        static Status? Start<T>(T api, out Status success) where T : ApiInterface
        {
            GameWorld.Sent sent = GameWorld.Send(api);
            Assert.True(PlayerLoopRunner.RunUntil(() => sent.ended, 10f), "no callback from CallApi");
            success = sent.ok ?? Status.Success;
            return sent.error;
        }

        static dmNoticeDialog Notice()
        {
            PlayerLoopRunner.Step();   // the dialog's Start wires its button
            return Object.FindObjectsOfType<dmNoticeDialog>().Single(d => d.transform.parent != null);
        }

        // The confirm dialog now open, tapped once its message is checked.
        static void TapConfirm(string message)
        {
            System.Func<dmConfirmDialog[]> open = () => Object.FindObjectsOfType<dmConfirmDialog>()
                .Where(d => d.transform.parent != null && !d.closed && !string.IsNullOrEmpty(d.Message.text)).ToArray();
            Assert.True(PlayerLoopRunner.RunUntil(() => open().Length > 0, 2f), "no confirm dialog");
            dmConfirmDialog dialog = open().Single();
            Assert.Equal(message, dialog.Message.text);
            dialog.OnClick(true);
        }

        static void BackToTheTitle(Status status)
        {
            Assert.True(PlayerLoopRunner.RunUntil(() => dmSceneController.Instance.sceneName == "00100_title", 5f));
            Assert.Equal(status, ((Title.dmTitleSetting)dmSceneController.Instance.sceneSettting).status);
        }

        // Maintenance, even for a non-fatal request: the error callback, the server's maintenance text, then the
        // app quits.
        [Fact]
        public void MaintenanceShowsTheTextAndQuits()
        {
            World();
            Application.quitRequested = false;
            GameWorld.Server.SetReply("POST", "/api/friend/release", "{\"status\":90,\"maintenance\":\"15時まで\"}");
            Assert.Equal(Status.Maintenance, Start(new Api.Friend.Release("200000001"), out _));
            dmNoticeDialog notice = Notice();
            Assert.Equal("メンテナンス中です。", notice.TitleText.text);
            Assert.Equal("15時まで", notice.BodyText.text);
            notice.CloseButton.onClick.Invoke();
            PlayerLoopRunner.Step();
            Assert.True(Application.quitRequested);
            Application.quitRequested = false;
        }

        // An app update opens the store page after the notice; a data update goes back to the title.
        [Fact]
        public void UpdatesOpenTheStoreOrGoBackToTheTitle()
        {
            World();
            int opened = Application.openedURLs.Count;
            GameWorld.Server.SetReply("GET", "/api/my/point", "{\"status\":91}");
            Assert.Equal(Status.ClientUpdate, Start(new Api.My.Point(), out _));
            dmNoticeDialog notice = Notice();
            Assert.Equal("最新バージョンに更新してください。", notice.TitleText.text);
            notice.CloseButton.onClick.Invoke();
            PlayerLoopRunner.Step();
            Assert.Contains("play.google.com", Application.openedURLs.Skip(opened).Single());

            World();
            GameWorld.Server.SetReply("GET", "/api/my/point", "{\"status\":92}");
            Assert.Equal(Status.ResourceUpdate, Start(new Api.My.Point(), out _));
            Notice().CloseButton.onClick.Invoke();
            TapConfirm("タイトルに戻ります。");
            BackToTheTitle(Status.ResourceUpdate);
        }

        // A fatal request turns Fatal, RetryOver and the string "99" into Fatal, and NewVersion and FraudByItem
        // into their own statuses, before its Parse runs.
        [Theory]
        [InlineData("99", Status.Fatal)]
        [InlineData("\"99\"", Status.Fatal)]
        [InlineData("98", Status.Fatal)]
        [InlineData("93", Status.NewVersion)]
        [InlineData("94", Status.FraudByItem)]
        public void FatalStatusesEndFatalRequests(string status, Status expected)
        {
            World();
            int stone = dmPlayer.Instance.point.stone;
            GameWorld.Server.SetReply("GET", "/api/my/point", "{\"status\":" + status + ",\"point\":{\"maso\":1,\"stone\":" + (stone + 1) + ",\"pay\":0,\"free\":0,\"friend\":0}}");
            Assert.Equal(expected, Start(new Api.My.Point(), out _));
            Assert.Equal(stone, dmPlayer.Instance.point.stone);   // not parsed
            Assert.NotNull(Notice());
        }

        // A non-fatal request reads the same statuses itself: the release succeeds with status 99 handed on.
        [Fact]
        public void NonFatalRequestsKeepTheirStatuses()
        {
            World();
            GameWorld.Server.SetReply("POST", "/api/friend/release", "{\"status\":99}");
            Assert.Null(Start(new Api.Friend.Release("200000001"), out Status status));
            Assert.Equal(Status.Fatal, status);
        }

        // A reply that is not JSON, or that the request cannot parse: the error callback, the two error
        // dialogs, then the title with Fatal.
        [Theory]
        [InlineData("<html>busy</html>")]
        [InlineData("{\"nopoint\":1}")]
        public void UnreadableReplyGoesBackToTheTitle(string reply)
        {
            World();
            GameWorld.Server.SetReply("GET", "/api/my/point", reply);
            Assert.Equal(Status.Fatal, Start(new Api.My.Point(), out _));
            TapConfirm("通信エラーが発生しました。\n通信環境の良いところでプレイしてください。");
            TapConfirm("タイトルに戻ります。");
            BackToTheTitle(Status.Fatal);
        }

        // On the title itself the same error only marks the player's network error (the title retries).
        [Fact]
        public void UnreadableReplyOnTheTitleMarksANetworkError()
        {
            World("00100_title");
            dmPlayer.Instance.error = dmPlayer.Error.None;
            GameWorld.Server.SetReply("GET", "/api/my/point", "<html>busy</html>");
            Assert.Equal(Status.Fatal, Start(new Api.My.Point(), out _));
            TapConfirm("通信エラーが発生しました。\n通信環境の良いところでプレイしてください。");
            TapConfirm("タイトルに戻ります。");
            Assert.True(PlayerLoopRunner.RunUntil(() => dmPlayer.Instance.error == dmPlayer.Error.Network, 2f));
            Assert.Null(dmSceneController.Instance.sceneSettting);
            dmPlayer.Instance.error = dmPlayer.Error.None;
        }
    }
}
