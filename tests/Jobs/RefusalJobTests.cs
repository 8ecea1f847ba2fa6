using System.Linq;
using Api;
using Title;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobKit;

namespace Game.Tests
{
    // The refusals of remote config, transfer, refund, name and recovery, one per branch (CallApi's own error branches are in
    // ErrorPathJobTests).
    public class RefusalJobTests
    {
        // A network config document without one of its four URLs is refused and changes no URL.
        [Fact]
        public void NetworkDocumentMissingAUrlChangesNothing()
        {
            var configs = ScriptableObject.CreateInstance<ApplicationConfigs>();
            configs.networkConfig.apiURL = "http://127.0.0.1:3/api";
            Assert.False(configs.ParseNetworkConfig(new JSONObject("{\"debugDisplay\":true,\"home\":\"h\",\"api\":\"http://x/api\",\"spec\":\"s\"}")));
            Assert.Equal("http://127.0.0.1:3/api", configs.networkConfig.apiURL);
            Assert.False(configs.debugDisplay);
        }

        // A refused transfer (status other than 0) keeps the device's GUID.
        [Fact]
        public void RefusedTransferKeepsTheGuid()
        {
            GameWorld.Ensure();
            dmPlayer player = dmPlayer.Instance;
            string guid = player.guid, session = player.session;
            try
            {
                GameWorld.Server.SetReply("POST", "/api/succeed", "{\"status\":404,\"session\":\"s-refused\"}");
                var api = new Api.Auth.Succeed("a@b.jp", "WRONG");
                Assert.Null(CallToError(api));
                Assert.Equal((Status)404, api.status);
                Assert.Equal(guid, player.LoadGUID());
            }
            finally
            {
                player.WriteGUID(guid);
                player.SetSession(session);
                player.SetSigninSuccessed();
            }
        }

        // The refund dialog checks the two addresses before anything is sent.
        [Theory]
        [InlineData("a@b.jp", "a@c.jp", "異なるメールアドレスが入力されています。")]
        [InlineData("maou@", "maou@", "無効なメールアドレスが入力されています。")]
        public void RefundChecksTheAddressesFirst(string mail, string confirm, string message)
        {
            GameWorld.Ensure();
            Engine();
            GameWorld.Server.ClearReplies();
            var dialog = new GameObject("refund").AddComponent<dmRefundDialog>();
            dialog.MailAddrField = new GameObject("mail").AddComponent<TMPro.TMP_InputField>();
            dialog.ConfirmField = new GameObject("confirm").AddComponent<TMPro.TMP_InputField>();
            dialog.ApplyButton = new GameObject("apply").AddComponent<Button>();
            dialog.CloseButton = new GameObject("close").AddComponent<Button>();
            dialog.DetailButton = new GameObject("detail").AddComponent<Button>();
            dialog.ConnectingParts = new GameObject("connecting");
            PlayerLoopRunner.Step();
            dialog.MailAddrField.text = mail;
            dialog.ConfirmField.text = confirm;
            dialog.ApplyButton.onClick.Invoke();
            PlayerLoopRunner.Step();
            Assert.StartsWith(message, ConfirmMessages().Single());
            Assert.DoesNotContain("/api/refund", Paths());
        }

        // A name the server rejects (result 403) shows the warning and leaves the dialog open.
        [Fact]
        public void RejectedNameShowsTheWarningAndKeepsTheDialog()
        {
            GameWorld.Ensure();
            bool closed = false;
            var dialog = PlayerJobTests.OpenProfile(() => closed = true);
            GameWorld.Server.SetReply("POST", "/api/my/player", PlayerJobTests.PlayerReply(403, dmPlayer.Instance.name, 1));
            dialog.NicknameText.text = "だめな名前";
            dialog.ApplyButton.onClick.Invoke();
            Until(() => ConfirmMessages().Length > 0, "no warning");
            Assert.StartsWith("登録できないワードが含まれていました。", ConfirmMessages().Single());
            Assert.False(closed);
            Assert.True(dialog.ApplyButton.interactable);
        }

        // A recovery the server no longer grants (401) is an answer, not a failure; nothing changes.
        [Fact]
        public void StaminaRecoveryWithoutRightsChangesNothing()
        {
            GameWorld.Ensure();
            int stamina = dmPlayer.Instance.stamina.current;
            var list = new Api.My.StaminaRecover.List();
            Assert.Equal(Status.Success, GameWorld.Call(list));
            GameWorld.Server.SetReply("POST", "/api/my/stamina/recover", "{\"status\":401}");
            var exec = new Api.My.StaminaRecover.Exec(list.recoverItems[2], 123);
            Assert.Null(CallToError(exec));
            Assert.Equal(Api.My.StaminaRecover.Exec.Result.End, exec.result);
            Assert.Equal(stamina, dmPlayer.Instance.stamina.current);
        }

        // The recovery dialog as the menu opens it, its options listed, with the server refusing every recovery (401).
        static dmStaminaRecoverDialog RefusingRecoveryDialog()
        {
            GameWorld.Ensure();
            Engine();
            GameWorld.Server.SetReply("POST", "/api/my/stamina/recover", "{\"status\":401}");
            var dialog = new GameObject("recover").AddComponent<dmStaminaRecoverDialog>();
            dialog.CloseButton = NewButton("close");
            dialog.ConnectingPrefab = new GameObject("connecting");
            dialog.ItemContent = new GameObject("content").GetComponent<RectTransform>();
            dialog.ItemPrefab = NewButton("row").gameObject.AddComponent<dmStaminaRecoverItem>();
            Until(() => dialog.ItemContent.childCount == 3, "no recovery options");
            PlayerLoopRunner.Step();   // the rows' Start wires their buttons
            return dialog;
        }

        // In the recovery dialog, tapping an option the server refuses shows the refusal's own message, and the
        // dialog can still be closed.
        [Fact]
        public void RefusedRecoveryShowsItsOwnMessage()
        {
            var dialog = RefusingRecoveryDialog();
            dialog.ItemContent.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Until(() => ConfirmMessages().Length > 0, "no answer dialog");
            Assert.Equal("スタミナ回復に失敗しました。\n回復権がありませんでした。", ConfirmMessages().Single());
            dialog.CloseButton.onClick.Invoke();
            Assert.True(dialog.done);
        }

        // A posted tweet starts its recovery, and the dialog takes no tap, closing included, until that
        // recovery has answered.
        [Fact]
        public void TweetRecoveryHoldsTheDialogUntilItAnswers()
        {
            var dialog = RefusingRecoveryDialog();
            RuleData.Set(dialog, "twitterItem", dialog.ItemContent.GetChild(2).GetComponent<dmStaminaRecoverItem>());
            RuleData.Call(dialog, "OnTwitterPostFinish", true, new Twity.DataModels.Core.Tweet { id = 42 });
            dialog.CloseButton.onClick.Invoke();
            Assert.False(dialog.done);
            Until(() => ConfirmMessages().Length > 0, "the recovery did not answer");
        }
    }
}
