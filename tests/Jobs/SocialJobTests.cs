using System.Linq;
using Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Twitter link, friends, the character dialog's lock, the library and web view pages, and the error
    // log: the parts these screens call, through the request classes against the server stand-in.
    public class SocialJobTests
    {
        // A Twitter link kept in PlayerPrefs is restored at start into Twity's OAuth settings; without a
        // request token a PIN is refused at once and no link is stored.
        [Fact]
        public void TwitterLinkIsRestoredFromThePrefs()
        {
            JobRequests.Ensure();
            string[] keys = { "Twitter/UserID", "Twitter/UserScreenName", "Twitter/UserToken", "Twitter/UserTokenSecret" };
            try
            {
                foreach (string k in keys) PlayerPrefs.DeleteKey(k);
                var unlinked = new GameObject("twitter").AddComponent<TwitterComponentHandler>();
                bool? pin = null;
                unlinked.StartAuthPinCode("1234", (ok, id, name) => pin = ok);
                Assert.False(pin);
                Assert.False(TwitterComponentHandler.isEnableAccessToken);

                PlayerPrefs.SetString("Twitter/UserScreenName", "maou");
                PlayerPrefs.SetString("Twitter/UserToken", "token");
                PlayerPrefs.SetString("Twitter/UserTokenSecret", "secret");
                new GameObject("twitter").AddComponent<TwitterComponentHandler>();
                PlayerLoopRunner.Step();
                Assert.True(TwitterComponentHandler.isEnableAccessToken);
                Assert.Equal("maou", TwitterComponentHandler.ScreenName);
                Assert.Equal("token", Twity.Oauth.accessToken);
                Assert.Equal("secret", Twity.Oauth.accessTokenSecret);
            }
            finally
            {
                foreach (string k in keys) PlayerPrefs.DeleteKey(k);
            }
        }

        // The friend list and requests, a search that finds (0) or does not find (404), an invite answered
        // with one of its own statuses, and permit/release posting the friend's id.
        [Fact]
        public void FriendCallsReadTheirStatuses()
        {
            JobRequests.Ensure();
            var list = new Api.Friend.List();
            Assert.Equal(Status.Success, GameWorld.Call(list));
            Assert.Equal("200000001", list.friends.Single().friend_id);
            var requests = new Api.Friend.Requests();
            Assert.Equal(Status.Success, GameWorld.Call(requests));
            Assert.Equal("申請者", requests.requets.Single().friend_name);

            var found = new Api.Friend.Search("200000002");
            Assert.Equal(Status.Success, GameWorld.Call(found));
            GameWorld.Server.SetReply("POST", "/api/friend/search", "{\"status\":\"404\",\"friend\":null}");
            var missing = new Api.Friend.Search("123456789");
            GameWorld.Call(missing);
            Assert.True(missing.isNotFound);
            Assert.False(missing.isError);
            Assert.Null(missing.friend);

            GameWorld.Server.SetReply("POST", "/api/friend/invite", "{\"status\":13}");
            var invite = new Api.Friend.Invite("200000002");
            GameWorld.Call(invite);
            Assert.Equal(Api.Friend.Invite.Result.AlreadyFriend, invite.result);
            Assert.Equal("申請者は\n既にフレンドでした。", Api.Friend.Invite.Result2Japanease("申請者", invite.result));

            GameWorld.Server.SetReply("POST", "/api/friend/permit", "{\"status\":12}");
            var permit = new Api.Friend.Permit("200000002", "申請者", Api.Friend.Permit.Response.deny);
            GameWorld.Call(permit);
            Assert.Contains("\"friend_id\":\"200000002\",\"permit\":\"deny\"", JobRequests.Body("POST /api/friend/permit"));
            Assert.Equal(Api.Friend.Permit.Result.MyLimitOver, permit.result);
            Assert.False(permit.isApiError);

            Assert.Equal(Status.Success, GameWorld.Call(new Api.Friend.Release("200000001")));
            Assert.Contains("\"friend_id\":\"200000001\"", JobRequests.Body("POST /api/friend/release"));
        }

        // The lock toggle posts the character's flags; the reply updates the player's character and the
        // dialog's own copy.
        [Fact]
        public void CharacterLockIsSavedAndApplied()
        {
            JobRequests.Ensure();
            const string Chara = "{\"characterNo\":36001,\"elementNo\":1001,\"exp\":0,\"level\":1,\"maxLevel\":30,\"maten\":0,\"hpCoef\":0,"
                + "\"atkCoef\":0,\"activeSkill\":1,\"passiveSkill\":[],\"lock\":LOCK,\"fav\":false,\"new\":true,\"welcomeDate\":\"2018-11-01T00:00:00Z\"}";
            var held = new dmCharacter();
            Assert.True(held.Parse(new JSONObject(Chara.Replace("LOCK", "false"))));
            dmPlayer.Instance.characters[36001] = held;
            dmCharacter shown = held.Clone();
            GameWorld.Server.SetReply("POST", "/api/my/characters", "{\"characters\":[" + Chara.Replace("LOCK", "true") + "]}");
            Assert.Equal(Status.Success, GameWorld.Call(new Api.My.CharactersUpdate(shown, !shown.lockFlag, shown.newFlag)));
            Assert.Contains("\"characters\":[{\"characterNo\":36001,\"lock\":true,\"new\":true}]", JobRequests.Body("POST /api/my/characters"));
            Assert.True(held.lockFlag);
            Assert.True(shown.lockFlag);
        }

        // The web view window as the scenes hold it: a prefab with its close button and header as children.
        static WebViewWindow WebViewPrefab()
        {
            var root = new GameObject("WebViewWindow", typeof(CanvasScaler));
            var window = root.AddComponent<WebViewWindow>();
            var close = new GameObject("CloseButton");
            close.transform.SetParent(root.transform, false);
            close.AddComponent<Image>();
            window.CloseButton = close.AddComponent<Button>();
            var header = new GameObject("HeaderImage");
            header.transform.SetParent(root.transform, false);
            window.HeaderImage = header.GetComponent<RectTransform>() ?? header.AddComponent<RectTransform>();
            Resources.Add("test/WebViewWindow", root);
            return window;
        }

        static WebViewObject View(WebViewWindow window)
        {
            return (WebViewObject)typeof(WebViewWindow).GetField("webview", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
        }

        // A banner's site-relative link and the library's help open in the web view on siteURL (spaces
        // escaped) at 60 fps and the loaded page gets the guid; closing hides and destroys the page and gives the
        // frame rate back.
        [Fact]
        public void WebPagesOpenOnTheSite()
        {
            JobRequests.Ensure();
            string site = Config.Get().networkConfig.siteURL;
            WebViewWindow prefab = WebViewPrefab();
            var banner = new Api.MainMenu.dmPickupBannerData();
            Assert.True(banner.Parse(new JSONObject("{\"banner\":\"img/b.png\",\"type\":\"url\",\"url\":\"event/a b.html\"}")));
            Assert.Equal(site + "/img/b.png", banner.bannerUrl);

            Application.targetFrameRate = 30;
            WebViewWindow window = WebViewWindow.Open(prefab, banner.Url);
            Assert.Equal(site + "/event/a%20b.html", View(window).Url);
            Assert.StartsWith("document.cookie='guid=" + dmPlayer.Instance.guid + ";", View(window).Script);   // the load callback's cookie
            Assert.Equal(60, Application.targetFrameRate);
            PlayerLoopRunner.Step();   // Start wires the close button
            WebViewObject view = View(window);
            window.CloseButton.onClick.Invoke();
            Assert.False(view.Visibility);
            PlayerLoopRunner.Step();
            Assert.True(view == null);   // destroyed with the window, not left behind
            Assert.Equal(30, Application.targetFrameRate);

            var library = new GameObject("library");
            library.SetActive(false);   // only the button's handler, not the screen's Start
            var controller = library.AddComponent<MyRoom.dmLibraryController>();
            controller.webviewPrefab = prefab;
            controller.OnClickHelp();
            Assert.Contains(Object.FindObjectsOfType<WebViewObject>(), v => v.Visibility && v.Url == site + "/app/help/");
        }

        // A logged parse error is sent to the server as /putlog with the player's guid at error level.
        [Fact]
        public void LoggedErrorIsPutToTheServer()
        {
            JobRequests.Ensure();
            Assert.False(JsonTool.Log("job test: broken reply"));
            Assert.True(PlayerLoopRunner.RunUntil(() => JobRequests.Bodies("POST /api/putlog").Length > 0, 10f));
            var body = new JSONObject(JobRequests.Body("POST /api/putlog"));
            Assert.Equal("job test: broken reply", body["message"].str);
            Assert.Equal(0, body["loglevel"].i);
            Assert.Equal(dmPlayer.Instance.guid, body["guid"].str);
        }
    }
}
