using System;
using System.Collections.Generic;
using System.Linq;
using Menu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobKit;

namespace Game.Tests
{
    // The main menu and the library screens: menu data, gift, present box, missions, album and encyclopedia,
    // each through its requests against the server stand-in.
    public class MenuJobTests
    {
        static int Count(int itemNo)
        {
            dmItemSet set;
            return dmPlayer.Instance.items.TryGetValue(itemNo, out set) ? set.number : 0;
        }

        // The menu's first load (mainmenu/all) replaces the player's state and then loads the deck.
        [Fact]
        public void MainMenuAllReplacesThePlayerAndLoadsTheDeck()
        {
            GameWorld.Ensure();
            GameWorld.Server.ClearReplies();   // the requests of this test only
            dmPlayer player = dmPlayer.Instance;
            player.level = 1;
            player.items.Remove(1000);
            player.tutorial = dmPlayer.Tutorial.TutorialEnd;
            var api = new Api.MainMenu.All();
            Assert.Equal(Api.Status.Success, GameWorld.Call(api));

            Assert.Equal(new[] { "/api/mainmenu/all", "/api/my/deck" }, Paths());
            Assert.Equal(5, player.level);
            Assert.Equal(60, player.point.stone);
            Assert.Equal(10, Count(1000));
            Assert.Equal(6, player.characters.Count);
            Assert.Equal((dmPlayer.Tutorial)6, player.tutorial);
            Assert.Equal(1, api.presentIndicator);
            Assert.Equal(1, api.missionIndicator);
            Assert.True(player.loadspec);
        }

        // The menu's pickup banners: once mainmenu/all has come, each banner row is set up with a banner of
        // the reply, whichever of the scene's objects starts first (here the banner scroll).
        [Fact]
        public void MainMenuBannerRowsShowTheRepliedBanners()
        {
            GameWorld.Ensure();
            Engine();
            var scene = new GameObject("menu");
            scene.SetActive(false);   // the scene's objects wake together once wired
            Func<string, GameObject, GameObject> part = (name, parent) => { var go = new GameObject(name); go.transform.SetParent(parent.transform, false); return go; };
            GameObject pickup = part("pickup", scene), pager = part("pager", pickup), contents = part("contents", pager);
            var scroll = contents.AddComponent<InfiniteScroll>();
            var row = part("row", contents).AddComponent<dmMenuBannerItem>();
            row.banner = row.gameObject.AddComponent<Image>();
            row.gameObject.AddComponent<Button>();
            RuleData.Set(scroll, "itemBase", row.GetComponent<RectTransform>());
            var menu = scene.AddComponent<Menu.dmMainMenu>();
            scene.AddComponent<AudioSource>();
            scene.AddComponent<dmVoiceScript>();
            menu.pickupBanner = new Menu.dmMainMenu.PickupBanner { pickup = pickup, pager = pager.AddComponent<PageScrollRect>(), contents = scroll,
                indicatorHolder = part("dots", pickup).GetComponent<RectTransform>(), leftButton = NewButton("left"), rightButton = NewButton("right") };
            menu.pickupBanner.pager.content = contents.GetComponent<RectTransform>();
            menu.pickupBanner.indicator = part("dot", menu.pickupBanner.indicatorHolder.gameObject).AddComponent<Image>();
            menu.headerData = new Menu.dmMainMenu.HeaderData { InformationButton = NewButton("info"), ProfileButton = NewButton("profile"), StaminaWindow = Add<dmStaminaWindow>("stamina") };
            menu.headerData.StaminaWindow.RecoverButton = NewButton("recover");
            menu.FavoriteChara = NewButton("favorite");
            menu.ChangeFavoriteButton = NewButton("change");
            menu.PresentButton = NewButton("present");
            menu.GiftButton = NewButton("gift");
            menu.MissionButton = NewButton("mission");
            menu.LoadingPatrs = new GameObject("loading");
            scene.SetActive(true);   // the header is left out: the loading stops there, after the banners

            var rows = scroll.itemList.Select(r => r.GetComponent<dmMenuBannerItem>());
            Until(() => rows.Any() && rows.All(r => RuleData.Get(r, "data_") != null), "the banner rows were not set up");
            Assert.Equal(new[] { "images/banner/pickup01.png", "images/banner/pickup02.png" },
                rows.Take(2).Select(r => ((Api.MainMenu.dmPickupBannerData)RuleData.Get(r, "data_")).banner));
        }

        // A gift merges its items into the player, tells whether more remain and when the next one is
        // due.
        [Fact]
        public void GiftMergesItemsAndGivesTheNextTime()
        {
            GameWorld.Ensure();
            GameWorld.Server.ClearReplies();
            int friend = Count(60);
            string due = In(TimeSpan.FromHours(3));
            GameWorld.Server.SetReply("GET", "/api/mainmenu/gift", "{\"result\":\"GreatSuccess\",\"gifts\":[{\"genre\":\"Item\",\"no\":60,\"number\":10}],"
                + "\"items\":[{\"no\":60,\"number\":" + (friend + 10) + "}],\"giftRemain\":1,\"giftRecover\":\"" + due + "\"}");
            var api = new Api.MainMenu.Gift();
            Assert.Equal(Api.Status.Success, GameWorld.Call(api));

            Assert.Equal(friend + 10, Count(60));
            Assert.Equal(Api.MainMenu.Gift.Result.GreatSuccess, api.result);
            Assert.Equal(60, api.gifts.Single().no);
            Assert.Equal(1, api.giftRemain);
            Assert.InRange((api.giftRecover.Value - DateTime.Now).TotalMinutes, 178, 181);
            Assert.DoesNotContain("/api/my/point", Paths());   // no stones: no point refresh
        }

        // The gift button shows its on picture while gifts remain and its off picture once the last one is
        // taken and no recovery is due.
        [Fact]
        public void GiftButtonTurnsOffWhenTheGiftsRunOut()
        {
            GameWorld.Ensure();
            var holder = new GameObject("menu");
            holder.SetActive(false);   // only the gift button's drawing, not the menu's Start
            var menu = holder.AddComponent<Menu.dmMainMenu>();
            menu.GiftButton = NewButton("gift");
            menu.GiftTimeText = Add<TMPro.TextMeshProUGUI>("time");
            menu.GiftIndicator = Add<dmNumberIndicator>("badge");
            menu.GiftIndicator.NumberText = Add<TMPro.TextMeshProUGUI>("number");
            menu.GiftOnSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            menu.GiftOffSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            RuleData.Set(menu, "giftEnable_", true);
            RuleData.Call(menu, "UpdateGift");
            Assert.Same(menu.GiftOnSprite, menu.GiftButton.GetComponent<Image>().sprite);
            RuleData.Set(menu, "giftEnable_", false);
            RuleData.Call(menu, "UpdateGift");
            Assert.Same(menu.GiftOffSprite, menu.GiftButton.GetComponent<Image>().sprite);
        }

        // A gift that gives a character the player already holds goes through, and the held one becomes the
        // replied one.
        [Fact]
        public void GiftOfAHeldCharacterReplacesIt()
        {
            GameWorld.Ensure();
            Func<int, string> reply = level => "{\"result\":\"Success\",\"gifts\":[{\"genre\":\"Item\",\"no\":60,\"number\":1}],\"characters\":[{\"characterNo\":11001,"
                + "\"elementNo\":2001,\"exp\":0,\"level\":" + level + ",\"maxLevel\":30,\"maten\":0,\"hpCoef\":0,\"atkCoef\":0,\"activeSkill\":1,"
                + "\"passiveSkill\":[],\"lock\":false,\"fav\":false,\"new\":false,\"welcomeDate\":\"2018-11-01T00:00:00Z\"}]}";
            GameWorld.Server.SetReply("GET", "/api/mainmenu/gift", reply(1));
            Assert.Equal(Api.Status.Success, GameWorld.Call(new Api.MainMenu.Gift()));   // now held

            GameWorld.Server.SetReply("GET", "/api/mainmenu/gift", reply(4));
            Assert.Equal(Api.Status.Success, GameWorld.Call(new Api.MainMenu.Gift()));
            Assert.Equal(4, dmPlayer.Instance.characters[11001].level);
        }

        // The stand-in's gift, a power-up bonus, is received and the gift window opens with the favourite's
        // graphic and the bonus's icon.
        [Fact]
        public void GiftWindowShowsAPowerupBonus()
        {
            GameWorld.Ensure();
            Engine();
            var prefab = Add<Menu.dmGiftWindow>("gift window");
            prefab.CharaRenderer = Add<SpriteRenderer>("chara");
            prefab.RewardRenderer = Add<SpriteRenderer>("reward");
            prefab.FrameRenderer = Add<SpriteRenderer>("frame");
            prefab.BgRenderer = Add<SpriteRenderer>("bg");
            prefab.RewardNumberText = Add<TMPro.TextMeshPro>("number");
            prefab.ClickTarget = NewButton("close");
            prefab.framreResource = ScriptableObject.CreateInstance<dmItemFrameResource>();
            GameWorld.Start(Menu.dmGiftWindow.Execute(prefab, null, new GameObject("loading"), null));
            Until(() => UnityEngine.Object.FindObjectsOfType<Menu.dmGiftWindow>().Length > 1, "the gift window did not open");
            Assert.Contains(dmPlayer.Instance.powerupbonus, b => b.no == 1);
        }

        // The present box lists the presents, and claiming them all adds the rewards to the player.
        [Fact]
        public void PresentsListedThenObtainedAddTheRewards()
        {
            GameWorld.Ensure();
            dmPlayer.Instance.items[700] = new dmItemSet(700, 1);
            var list = new Api.Present.List();
            Assert.Equal(Api.Status.Success, GameWorld.Call(list));
            Assert.Equal(new[] { "P0001", "P0002" }, list.presents.Select(p => p.id));
            Assert.Equal(700, list.presents[0].rewards.Single().no);

            var obtain = new Api.Present.Obtain(list.presents.Select(p => p.id).ToList());
            Assert.Equal(Api.Status.Success, GameWorld.Call(obtain));
            Assert.Contains("{\"list\":[\"P0001\",\"P0002\"]", Request("/api/present/obtain"));
            Assert.Equal(4, Count(700));
            Assert.Equal(700, obtain.rewards.Single().no);
        }

        // In the present box, a tapped expired row goes away; take-all then claims the rows still shown.
        [Fact]
        public void PresentBoxTakesAllAfterAnExpiredRowWentAway()
        {
            GameWorld.Ensure();
            Engine();
            GameWorld.Server.SetReply("GET", "/api/present/list", "{\"presents\":[{\"id\":\"P0001\",\"reward\":{\"genre\":\"Item\",\"no\":700,\"number\":1},"
                + "\"reason\":\"\",\"limit\":\"2000-01-01T00:00:00+09:00\"},{\"id\":\"P0002\",\"reward\":{\"genre\":\"Item\",\"no\":60,\"number\":20},\"reason\":\"\"}]}");
            var text = Add<TMPro.TextMeshProUGUI>("text");
            var image = Add<Image>("image");
            var box = Add<dmPresentDialog>("present");
            box.DaemonText = box.MonsterText = box.GimmickText = box.FriendPointText = box.StoneNumberText = box.MasoNumberText = text;
            box.PresentCountText = Add<TMPro.TextMeshProUGUI>("count");
            box.PresentContents = (RectTransform)new GameObject("contents").transform;
            var row = box.PresentItemPrefab = Add<dmPresentDialogItem>("row");
            row.transform.SetParent(box.PresentContents, false);
            row.IconImage = row.FrameImage = row.BgImage = image;
            row.NameText = row.NumberText = row.ReasonText = row.ExpireDateText = text;
            box.AllGetButton = NewButton("all");
            box.HistoryButton = NewButton("history");
            box.CloseButton = NewButton("close");
            box.ConnectingPrefab = new GameObject("connecting");
            box.ObtainDialogPrefab = Add<Menu.dmPresentObtainDialog>("obtain");
            Until(() => box.PresentCountText.text == "2", "the presents were not listed");
            PlayerLoopRunner.Step();   // the rows' Start

            var rows = box.PresentContents.Cast<Transform>().Select(t => t.GetComponent<dmPresentDialogItem>());
            rows.Single(r => r.data != null && r.data.id == "P0001").GetComponent<Button>().onClick.Invoke();
            PlayerLoopRunner.Step();   // the row is destroyed at the end of the frame
            box.AllGetButton.onClick.Invoke();
            Until(() => Request("/api/present/obtain") != null, "take-all sent nothing");
            Assert.Contains("{\"list\":[\"P0002\"]", Request("/api/present/obtain"));
            Until(() => UnityEngine.Object.FindObjectsOfType<Menu.dmPresentObtainDialog>().Length > 1, "no obtain dialog");
        }

        // The present history whose call is refused (401) takes its connecting overlay down and can be closed.
        [Fact]
        public void RefusedPresentHistoryCanBeClosed()
        {
            GameWorld.Ensure();
            Engine();
            GameWorld.Server.SetReply("GET", "/api/present/history", "{\"status\":401,\"histories\":[]}");
            var history = Add<Menu.dmPresentHistoryDialog>("history");
            history.ItemPrefab = Add<Menu.dmPresentHistoryItem>("row");
            history.CloseButton = NewButton("close");
            history.ConnectingPrefab = new GameObject("connecting");
            Until(() => Request("/api/present/history") != null, "the history was not asked for");
            Until(() => history.CloseButton.interactable, "closing stayed disabled");
            Assert.Equal(0, GameObject.Find("Canvas").transform.childCount);   // no connecting overlay
        }

        // The mission list writes the states into the cached missions, and claiming one sends its id and
        // number and adds the reward.
        [Fact]
        public void MissionStatesAreCachedAndAClearedOneIsClaimed()
        {
            GameWorld.Ensure();
            GameWorld.Server.SetReply("GET", "/api/mission/list", "{\"missions\":[{\"id\":\"N001\",\"no\":2,\"state\":\"Clear\",\"progress\":7}]}");
            Assert.Equal(Api.Status.Success, GameWorld.Call(new Api.Mission.List()));
            dmMissionData mission = dmMissionDataSet.Get().Find("Normal").FindGroup("N001").Find(2);
            Assert.Equal(Api.Mission.List.MissionState.Clear, mission.state);
            Assert.Equal(7, mission.progress);

            int friend = Count(60);
            GameWorld.Server.SetReply("POST", "/api/mission/obtain", "{\"rewards\":[{\"genre\":\"Item\",\"no\":60,\"number\":5}],\"items\":[{\"no\":60,\"number\":" + (friend + 5) + "}]}");
            var obtain = new Api.Mission.Obtain("N001", 2);
            Assert.Equal(Api.Status.Success, GameWorld.Call(obtain));
            Assert.Contains("\"id\":\"N001\",\"no\":2", Request("/api/mission/obtain"));
            Assert.Equal(friend + 5, Count(60));
            Assert.Equal(5, obtain.rewards.Single().number);

            // On the mission screen a refused claim, of one or of all, gives the input back.
            var screen = new GameObject("missions").AddComponent<MyRoom.dmMissionController>();
            screen.enabled = false;   // only the claims, not the screen's Start
            screen.WeeklyTabButton = NewButton("weekly");
            screen.NormalTabButton = NewButton("normal");
            screen.EventTabButton = NewButton("event");
            screen.FilterButton = NewButton("filter");
            screen.BackButton = NewButton("back");
            GameWorld.Server.SetReply("POST", "/api/mission/obtain", "{\"status\":404,\"rewards\":[]}");
            RuleData.Call(screen, "OnClickObtain", mission);
            Assert.False(screen.interactable);
            Until(() => screen.interactable, "a refused claim kept the input locked");
            ((Dictionary<string, int>)RuleData.Get(screen, "indicatorTable"))["Normal"] = 1;
            GameWorld.Server.SetReply("POST", "/api/mission/obtainall", "{\"status\":404,\"rewards\":[]}");
            RuleData.Call(screen, "OnClickAllGet");
            Assert.False(screen.interactable);
            Until(() => screen.interactable, "a refused claim of all kept the input locked");
        }

        // The album shows only the stories the achievement list unlocks, with their scenes to replay.
        [Fact]
        public void AlbumShowsTheUnlockedStories()
        {
            GameWorld.Ensure();
            GameWorld.Server.SetReply("GET", "/api/achieve/list", "{\"questlist\":[201]}");
            var api = new Api.Achieve.List();
            Assert.Equal(Api.Status.Success, GameWorld.Call(api));
            Assert.True(MyRoom.dmAlbumData.CreateMainStory(api.questlist).Find(201).canClick);   // it has scenes to replay
            Assert.Null(MyRoom.dmAlbumData.CreateMainStory(new HashSet<int>()).Find(201));
        }

        // The favourite's voice tap (the library's voice button, as the menu's portrait) plays its flavour line to its end.
        [Fact]
        public void LibraryVoicePlaysTheFavouritesLine()
        {
            GameWorld.Ensure();
            var library = new UnityEngine.GameObject("library");
            library.SetActive(false);   // only the button's handler, not the screen's Start
            var controller = library.AddComponent<MyRoom.dmLibraryController>();
            var voice = Add<dmVoiceScript>("voice");
            RuleData.Set(controller, "voicescript", voice);
            RuleData.Set(controller, "favorite", dmPlayer.Instance.characters[dmPlayer.Instance.favorite]);
            string played = null;
            voice.onFinish.AddListener(v => played = v.situation);
            controller.OnClickVoice();
            Until(() => played != null, "the line did not end");
            Assert.Equal("Flavor1", played);
        }

        // The album's confirm is answered by its own dialog only: cancelled, a later confirm dialog (the friend
        // search's) closes without starting the replay.
        [Fact]
        public void AlbumReplayIsNotStartedByALaterConfirm()
        {
            GameWorld.Ensure();
            Engine();
            Resources.Add("SceneChanger", Add<dmSceneChanger>("SceneChanger").gameObject);
            var screen = new GameObject("screen");   // the screens' controllers without their Start
            screen.SetActive(false);
            var scene = screen.AddComponent<MyRoom.dmAlbumButton>();
            scene.Setup(MyRoom.dmAlbumData.CreateMainStory(new HashSet<int> { 201 }).Find(201), null);
            Func<dmConfirmDialog> open = () => OpenConfirms().Single();
            RuleData.Call(screen.AddComponent<MyRoom.dmAlbumController>(), "OnClickButton", scene);
            open().OnClick(false);   // cancelled
            var friend = screen.AddComponent<Friend.dmFriendController>();
            friend.SearchFriendIdField = screen.AddComponent<TMPro.TMP_InputField>();
            RuleData.Set(friend, "canvas", GameObject.Find("Canvas").GetComponent<RectTransform>());
            RuleData.Call(friend, "OnClickSearch");
            open().OnClick(true);    // closed
            Assert.Single(UnityEngine.Object.FindObjectsOfType<dmSceneChanger>());   // the prefab: no scene change
        }

        // The encyclopedia lists what the server reports and adds the other listed elements as unknown.
        [Fact]
        public void EncyclopediaAddsUnreportedElementsAsUnknown()
        {
            GameWorld.Ensure();
            GameWorld.Server.SetReply("GET", "/api/encyclopedia/characters", "{\"characters\":[{\"no\":1001,\"state\":\"Open\",\"level\":5}]}");
            var charas = new Api.Encyclopedia.Characters();
            Assert.Equal(Api.Status.Success, GameWorld.Call(charas));
            var byNo = charas.characters.ToDictionary(c => c.no);
            Assert.Equal(Api.Encyclopedia.CharaData.State.Open, byNo[1001].state);
            Assert.Equal(Api.Encyclopedia.CharaData.State.Unknown, byNo[1002].state);
            Assert.False(byNo.ContainsKey(1012));    // not shown in the encyclopedia (a maten rank)
            Assert.NotNull(byNo[1002].chara);

            var items = new Api.Encyclopedia.Items();
            Assert.Equal(Api.Status.Success, GameWorld.Call(items));
            Assert.Contains(700, items.items);
        }
    }
}
