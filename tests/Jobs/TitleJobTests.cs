using System;
using System.IO;
using System.Linq;
using Title;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobKit;

namespace Game.Tests
{
    // The jobs of the title screen: remote config, account transfer, terms, refund, cache clear and the
    // asset download.
    public class TitleJobTests
    {
        // Remote config (fetched from this machine's settings file) fills the application configs the
        // title reads: URLs, flags, notices, bundles to load first, Twitter keys and the service-close texts.
        [Fact]
        public void RemoteConfigFillsTheApplicationConfigs()
        {
            string file = Path.Combine(TestEnvironment.DataPath, "remote_config_test.json");
            File.WriteAllText(file, "{\"home_android\":\"http://127.0.0.1:1/site\",\"api_android\":\"http://127.0.0.1:1/api\","
                + "\"spec_android\":\"\",\"assets_android\":\"http://127.0.0.1:1/assets\",\"debug_android\":true,"
                + "\"versionup_android\":\"更新してください\",\"maintenance_android\":\"\",\"requireAssets\":[\"scene/scene_common\"],"
                + "\"twitterConsumeKey\":\"key1\",\"twitterConsumeSecret\":\"secret1\",\"serviceClose\":\"close1\","
                + "\"refundMessage\":\"返金のご案内\",\"close1Message\":\"null\",\"close2Message\":\"null\"}");
            string key = TwitterComponentHandler.CONSUMER_KEY, secret = TwitterComponentHandler.CONSUMER_SECRET;
            Environment.SetEnvironmentVariable(Firebase.RemoteConfig.FirebaseRemoteConfig.EnvironmentVariable, file);
            try
            {
                Assert.True(dmFirebaseRemoteConfigUtility.Initialize());
                Run(dmFirebaseRemoteConfigUtility.Fetch());
                var configs = ScriptableObject.CreateInstance<ApplicationConfigs>();
                configs.networkConfig.specURL = "http://127.0.0.1:2/spec";
                Assert.True(configs.ParseRemoteConfig());

                Assert.Equal("http://127.0.0.1:1/api", configs.networkConfig.apiURL);
                Assert.Equal("http://127.0.0.1:2/spec", configs.networkConfig.specURL);    // empty: kept
                Assert.Equal("http://127.0.0.1:1/site/app/information/", configs.networkConfig.informationURL);
                Assert.True(configs.debugDisplay);
                Assert.Equal("更新してください", configs.versionup);
                Assert.Null(configs.maintenance);
                Assert.Equal(new[] { "scene/scene_common" }, configs.requireAssets);
                Assert.Equal("key1", TwitterComponentHandler.CONSUMER_KEY);
                Assert.Equal("close1", configs.close.status);
                Assert.Equal("返金のご案内", configs.close.refundMessage);
                Assert.Null(configs.close.close1Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable(Firebase.RemoteConfig.FirebaseRemoteConfig.EnvironmentVariable, null);
                TwitterComponentHandler.CONSUMER_KEY = key;
                TwitterComponentHandler.CONSUMER_SECRET = secret;
            }
        }

        // The title's transfer button refuses an empty field without sending; a good code writes the new
        // GUID and opens the done dialog, whose start button goes on to the download as the tap does; a wrong
        // code shows the server's message.
        [Theory]
        [InlineData("{\"status\":0,\"session\":\"s-transfer\"}", null)]
        [InlineData("{\"status\":404,\"session\":\"s-transfer\",\"message\":\"コードが違います\"}", "コードが違います")]
        public void TitleTransfersTheAccountWithACode(string reply, string refusal)
        {
            GameWorld.Ensure();
            Engine();
            Resources.Add("SceneChanger", new GameObject("SceneChanger", typeof(dmSceneChanger)));
            dmPlayer player = dmPlayer.Instance;
            string guid = player.guid, session = player.session;
            try
            {
                GameWorld.Server.SetReply("POST", "/api/succeed", reply);
                var title = new GameObject("title").AddComponent<dmTitleController>();
                title.enabled = false;   // its Start (remote config, BGM) is not what this job needs
                title.MailAddrField = Add<TMPro.TMP_InputField>("mail");
                title.CodeField = Add<TMPro.TMP_InputField>("code");
                title.SucceedDonePrefab = new GameObject("succeed done").AddComponent<dmSucceedDoneDialog>();
                title.SucceedDonePrefab.GameStartButton = NewButton("start");
                RuleData.Set(title, "ready_", true);
                title.MailAddrField.text = "a@b.jp";
                title.OnClickSucceed();
                Until(() => ConfirmMessages().Length > 0, "an empty code was not refused");
                Assert.Null(Request("/api/succeed"));

                title.CodeField.text = "CODE1";
                title.OnClickSucceed();
                if (refusal != null)
                {
                    Until(() => ConfirmMessages().Contains(refusal), "the server's message was not shown");
                    Assert.Equal(guid, player.LoadGUID());
                    return;
                }
                Until(() => UnityEngine.Object.FindObjectsOfType<dmSucceedDoneDialog>().Length > 1, "no done dialog");
                Assert.NotEqual(guid, player.LoadGUID());
                Assert.Contains("\"code\":\"CODE1\"", Request("/api/succeed"));
                Assert.Contains("\"guid\":\"" + player.LoadGUID() + "\"", Request("/api/succeed"));
                UnityEngine.Object.FindObjectsOfType<dmSucceedDoneDialog>().Last().GameStartButton.onClick.Invoke();
                Until(() => dmSceneController.Instance.sceneName == "00300_download", "the start button did not go on");
                PlayerLoopRunner.Step();   // the transit scene loads at the next frame, here and not in another test
            }
            finally
            {
                player.WriteGUID(guid);
                player.SetSession(session);
                player.SetSigninSuccessed();
            }
        }

        // The terms dialog shows the terms text from Resources, the privacy tab its own text (the
        // placeholder when the project has none), and Apply runs the caller's callback.
        [Fact]
        public void TermsDialogShowsBothTextsAndApplies()
        {
            string root = Path.Combine(TestEnvironment.DataPath, "resources_terms");
            Directory.CreateDirectory(Path.Combine(root, "txt"));
            File.WriteAllText(Path.Combine(root, "txt", "termofservice.txt"), "第1条 利用規約");
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", root);
            try
            {
                Engine();
                var dialog = new GameObject("terms").AddComponent<dmTermOfServiceDialog>();
                dialog.ScrollRect = Add<ScrollRect>("scroll");
                dialog.Contents = new GameObject("contents").GetComponent<RectTransform>();
                dialog.MessageBody = Add<TMPro.TextMeshProUGUI>("body");
                dialog.TermOfServiceButton = NewButton("tos");
                dialog.PrivacyPolycyButton = NewButton("pp");
                dialog.ApplyButton = NewButton("apply");
                bool applied = false;
                dialog.SetOnCall(() => applied = true);

                Until(() => RuleData.Get(dialog, "message") != null, "no text shown");
                Assert.Equal("第1条 利用規約", ((TMPro.TextMeshProUGUI)RuleData.Get(dialog, "message")).text);
                dialog.PrivacyPolycyButton.onClick.Invoke();
                Assert.Equal("ダミー文章です。", ((TMPro.TextMeshProUGUI)RuleData.Get(dialog, "message")).text);
                dialog.ApplyButton.onClick.Invoke();
                Assert.True(applied);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", null);
            }
        }

        // The refund dialog sends the GUID and address and answers each status with its own dialog;
        // a mail failure keeps it open, any other code counts as a failure.
        [Theory]
        [InlineData(0, "返金処理に関するメールを送信しました。", true)]
        [InlineData(402, "有償魔封石はすべて使用済みです。", true)]
        [InlineData(404, "未登録もしくは別端末にて引き継ぎ済みのアカウントです。", true)]
        [InlineData(500, "メールの送信処理に失敗しました。", false)]
        [InlineData(777, "通信エラーが発生しました。", false)]
        public void RefundAnswersEachStatus(int status, string message, bool closes)
        {
            GameWorld.Ensure();
            Engine();
            GameWorld.Server.SetReply("POST", "/api/refund", "{\"status\":" + status + "}");
            var dialog = ApplyRefund();

            Until(() => ConfirmMessages().Length > 0, "no answer dialog");
            Assert.StartsWith(message, ConfirmMessages()[0]);
            Assert.Contains("\"guid\":\"" + dmPlayer.Instance.guid + "\"", Request("/api/refund"));
            Assert.Contains("\"mailaddr\":\"maou@example.jp\"", Request("/api/refund"));
            Assert.Equal(!closes, dialog.gameObject.activeSelf);
            Assert.False(dialog.ConnectingParts.activeSelf);
        }

        // A refund request that fails (a reply that is not JSON) says so once CallApi's two error dialogs
        // on the title are closed.
        [Fact]
        public void FailedRefundSaysSo()
        {
            GameWorld.Ensure();
            Engine();
            RuleData.Set(dmSceneController.Instance, "sceneName_", "00100_title");
            GameWorld.Server.SetReply("POST", "/api/refund", "<html>busy</html>");
            ApplyRefund();
            Func<dmConfirmDialog> open = () => OpenConfirms().FirstOrDefault();
            for (int tap = 0; tap < 2; ++tap)
            {
                Until(() => open() != null, "no error dialog");
                open().OnClick(true);
            }
            Until(() => open() != null, "no answer dialog");
            Assert.StartsWith("通信エラーが発生しました。通信環境の良いところで再度申し込みを", (string)RuleData.Get(open(), "message_"));
            dmPlayer.Instance.error = dmPlayer.Error.None;
        }

        // The refund dialog as the title opens it, the same address typed twice and applied.
        static dmRefundDialog ApplyRefund()
        {
            var dialog = new GameObject("refund").AddComponent<dmRefundDialog>();
            dialog.MailAddrField = Add<TMPro.TMP_InputField>("mail");
            dialog.ConfirmField = Add<TMPro.TMP_InputField>("confirm");
            dialog.ApplyButton = NewButton("apply");
            dialog.CloseButton = NewButton("close");
            dialog.DetailButton = NewButton("detail");
            dialog.ConnectingParts = new GameObject("connecting");
            PlayerLoopRunner.Step();
            dialog.MailAddrField.text = "maou@example.jp";
            dialog.ConfirmField.text = "maou@example.jp";
            dialog.ApplyButton.onClick.Invoke();
            return dialog;
        }

        // The title's cache-clear confirmation deletes the caches but keeps the player's GUID, and the
        // download screen fetches the spec tables again.
        [Fact]
        public void CacheClearKeepsTheGuidAndReloadsTheSpecs()
        {
            GameWorld.Ensure();
            Engine();
            string guid = dmPlayer.Instance.guid;
            Assert.True(dmParams.CacheFileExists("/rv.dat") || dmCrypt.WriteToFile("/rv.dat", "1"));
            var title = new GameObject("title").AddComponent<dmTitleController>();
            title.enabled = false;   // its Start (remote config, BGM) is not what this job needs
            var prefab = new GameObject("cache clear").AddComponent<dmCacheClearConfirmDialog>();
            prefab.ApplyButton = NewButton("yes");
            prefab.CancelButton = NewButton("no");
            Resources.Add("test/CacheClear", prefab.gameObject);
            title.CacheClearPrefab = prefab;
            RuleData.Set(title, "ready_", true);

            title.OnClickCacheClear();
            var dialog = UnityEngine.Object.FindObjectsOfType<dmCacheClearConfirmDialog>().Single(d => d != prefab);
            PlayerLoopRunner.Step();
            dialog.ApplyButton.onClick.Invoke();
            Until(() => !dmPlayer.Instance.loadspec && (bool)RuleData.Get(title, "ready_"), "the cache was not cleared");

            Assert.True(dmParams.CacheFileExists("/pg.dat"));
            Assert.False(dmParams.CacheFileExists("/rv.dat"));
            Assert.Empty(Directory.GetDirectories(dmParams.CachePath));
            Assert.Null(dmElementDataSet.Get().Find(1001));
            Assert.Equal(guid, dmPlayer.Instance.LoadGUID());

            // The next start goes through the download screen, which loads the tables again.
            var download = new GameObject("download").AddComponent<dmDownloadTips>();
            download.enabled = false;
            download.SpecDownloadProgressText = Add<TMPro.TextMeshProUGUI>("spec count");
            Run((System.Collections.IEnumerator)RuleData.Call(download, "LoadSpec"));
            Until(() => dmQuestDataSet.Get().loaded, "the quests did not load");
            Assert.True(dmPlayer.Instance.loadspec);
            Assert.Equal(dmPlayer.Error.None, dmPlayer.Instance.error);
            Assert.NotNull(dmElementDataSet.Get().Find(1001));
            Assert.Contains("/spec/elemset.json", Paths());
            Assert.Equal("31/31", download.SpecDownloadProgressText.text);   // every table counted, the bonuses too
        }

        // The download lists the manifest, keeps the bundles the configs require, downloads them into
        // the cache, and the bundle manager then loads a scene bundle.
        [Fact]
        public void DownloadFillsTheCacheAndABundleLoads()
        {
            GameWorld.Ensure();
            Engine();
            var host = new GameObject("download").AddComponent<GameWorld.Host>();
            Run(ManifestUtility.ListupDownloadFiles());
            Run(ManifestUtility.LoadFileToOnlyCriticalData());
            Run(ManifestUtility.LoadFile(host));

            var manifest = new JSONObject(File.ReadAllText(Path.Combine(ServerData(), "spec", "manifests-android.json")))["manifests"];
            Assert.Equal(12, manifest.Count);
            string assets = Config.Get().networkConfig.assetURL + "/android/";
            for (int i = 0; i < manifest.Count; ++i)
            {
                Assert.Equal(manifest.list[i].str, ManifestUtility.Hash(manifest.keys[i]));
                Assert.True(Caching.IsVersionCached(assets + manifest.keys[i], Hash128.Parse(manifest.list[i].str)), manifest.keys[i]);
            }

            bool loaded = false;
            Run(dmBundleManager.Get().LoadBundle("scene/", "01000_mainmenu", (p, b, bundle, ok, m) => loaded = ok && bundle != null));
            Assert.True(loaded);
            Assert.True(dmBundleManager.Get().HasBundle("scene/", "01000_mainmenu"));
        }

        static string ServerData([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs", "Server", "data"));
        }
    }
}
