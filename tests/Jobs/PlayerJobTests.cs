using System;
using System.Linq;
using MyRoom;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobKit;

namespace Game.Tests
{
    // The player's own settings and stamina: profile and name, favourite, options, stamina sync and
    // recovery.
    public class PlayerJobTests
    {

        /// <summary>
        /// The {0} and {1} slots are filled with string.Replace rather than string.Format, because
        /// the JSON's own braces would make Format throw.
        /// </summary>
        const string Player = "{\"id\":\"100000001\",\"name\":\"{0}\",\"gender\":\"Male\",\"level\":5,\"exp\":120,\"currLevelExp\":100,"
            + "\"nextLevelExp\":200,\"mana\":10,\"maxmana\":30,\"favorite\":{1},\"daemonForFriend\":1}";

        internal static string PlayerReply(int result, string name, int favorite)
        {
            // For example PlayerReply(0, "魔王", 4) gives result 0 and a player named 魔王 with
            // favourite 4, everything else as in Player.
            return "{\"result\":" + result + ",\"player\":" + Player.Replace("{0}", name).Replace("{1}", favorite.ToString()) + "}";
        }

        // The profile dialog as the menu opens it (CreateDialog: profile request, then the dialog), shown.
        internal static dmProfileDialog OpenProfile(Action closed)
        {
            Engine();
            // The prefab carrying the dialog's parts is registered in Resources under
            // test/ProfileDialog and is also passed to CreateDialog directly.
            var prefab = new GameObject("profile").AddComponent<dmProfileDialog>();
            prefab.gameObject.AddComponent<Animator>();
            prefab.NicknameText = Add<TMPro.TMP_InputField>("nickname");
            prefab.MaleButton = NewButton("male");
            prefab.FemaleButton = NewButton("female");
            prefab.ApplyButton = NewButton("apply");
            prefab.CancelButton = NewButton("cancel");
            prefab.ProfileText = Add<TMPro.TextMeshProUGUI>("profile text");
            Resources.Add("test/ProfileDialog", prefab.gameObject);
            var connecting = new GameObject("connecting");
            dmProfileDialog.CreateDialog(Add<GameWorld.Host>("menu"), prefab, connecting, closed);
            // The connecting overlay hiding marks the profile request as finished.
            Until(() => !connecting.activeSelf, "the profile did not load");
            // The shown dialog is the one instance besides the prefab; Single fails if none or
            // more than one was made.
            var dialog = UnityEngine.Object.FindObjectsOfType<dmProfileDialog>().Single(d => d != prefab);
            PlayerLoopRunner.Step();
            PlayerLoopRunner.Step();
            return dialog;
        }

        // The profile dialog shows the profile counts; a new name is posted and the reply updates the player.
        [Fact]
        public void ProfileShowsCountsAndChangesTheName()
        {
            GameWorld.Ensure();
            bool closed = false;
            var dialog = OpenProfile(() => closed = true);
            Assert.Contains("連続ログイン：2日", dialog.ProfileText.text);
            Assert.Contains("通算ログイン：3日", dialog.ProfileText.text);
            Assert.Equal(dmPlayer.Instance.name, dialog.NicknameText.text);

            // The reply is set before Apply is pressed, since pressing it posts the new name.
            GameWorld.Server.SetReply("POST", "/api/my/player", PlayerReply(0, "新しい魔王", 1));
            dialog.NicknameText.text = "新しい魔王";
            dialog.ApplyButton.onClick.Invoke();
            Until(() => closed, "the dialog did not close");
            Assert.Contains("\"player\":{\"name\":\"新しい魔王\",\"gender\":\"Male\"", Request("/api/my/player"));
            Assert.Equal("新しい魔王", dmPlayer.Instance.name);
            // Restores the shared player's name for the tests that run after this one.
            dmPlayer.Instance.name = "魔王";
        }

        // Choosing a favourite posts it with the name, gender and friend-support character unchanged, and
        // the reply makes it the player's favourite.
        [Fact]
        public void FavouriteIsPostedWithTheRestUnchanged()
        {
            GameWorld.Ensure();
            dmPlayer p = dmPlayer.Instance;
            GameWorld.Server.SetReply("POST", "/api/my/player", PlayerReply(0, "魔王", 4));
            // Only the favourite changes, to 4; the name, gender and friend character are passed
            // as the player holds them, and the body must list them in that order.
            Assert.Equal(Api.Status.Success, GameWorld.Call(new Api.My.PlayerUpdate(p.name, p.gender, 4, p.daemonForFriend)));
            Assert.Contains("{\"player\":{\"name\":\"" + p.name + "\",\"gender\":\"Male\",\"favorite\":4,\"daemonForFriend\":1}", Request("/api/my/player"));
            Assert.Equal(4, p.favorite);
            Assert.Equal(1, p.daemonForFriend);
            // Puts the shared favourite back.
            p.favorite = 1;
        }

        // The option dialog starts its sliders from the saved volumes, and moving a slider sets the
        // player's volume, saves it and shows its digits.
        [Fact]
        public void OptionSlidersSetAndSaveTheVolumes()
        {
            Engine();
            // Saved volumes of 0.3 and 0.5 should start sliders whose maximum is 10 at 3 and 5.
            PlayerPrefs.SetFloat("volume/bgm", 0.3f);
            PlayerPrefs.SetFloat("volume/se", 0.5f);
            dmBGM.Get();
            dmSe.Get();
            PlayerLoopRunner.Step();
            var option = new GameObject("option").AddComponent<dmOptionDialog>();
            // Ten one-pixel sprites, one for each digit 0 to 9 and indexed by digit.
            option.numberSprites = Enumerable.Range(0, 10).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            foreach (string name in new[] { "bgm", "se", "voice" })
            {
                // Each slider, with its tens and ones images, is set by reflection on the public
                // field named bgm, se or voice.
                var v = new dmOptionDialog.VolumeSlider { slider = Add<Slider>(name), image10 = Add<Image>(name + "10"), image01 = Add<Image>(name + "01") };
                v.slider.maxValue = 10;
                typeof(dmOptionDialog).GetField(name).SetValue(option, v);
            }
            option.DownloadButton = NewButton("download");
            option.CloseButton = NewButton("close");
            // One frame lets the dialog read the saved volumes into its sliders before they are
            // checked.
            PlayerLoopRunner.Step();
            Assert.Equal(3, option.bgm.slider.value);
            Assert.Equal(5, option.se.slider.value);

            // Setting 7 saves 0.7 and sets dmBGM.volume to 0.7, while the AudioSource itself is
            // expected at 0.35, half of that. A one-digit value shows only the ones sprite, with
            // the tens image hidden.
            option.bgm.slider.value = 7;
            Assert.Equal(0.7f, PlayerPrefs.GetFloat("volume/bgm", -1f), 3);
            Assert.Equal(0.7f, dmBGM.volume, 3);
            Assert.Equal(0.35f, dmBGM.Instance.GetComponent<AudioSource>().volume, 3);
            Assert.Same(option.numberSprites[7], option.bgm.image01.sprite);
            Assert.False(option.bgm.image10.gameObject.activeSelf);

            // 10 is the two-digit case: sprite 1 in the tens place and 0 in the ones.
            option.se.slider.value = 10;
            Assert.Equal(1f, PlayerPrefs.GetFloat("volume/se", -1f), 3);
            Assert.Same(option.numberSprites[1], option.se.image10.sprite);
            Assert.Same(option.numberSprites[0], option.se.image01.sprite);

            // Voice is saved and applied at 0.2, with no dmVoice set up beforehand.
            option.voice.slider.value = 2;
            Assert.Equal(0.2f, PlayerPrefs.GetFloat("volume/voice", -1f), 3);
            Assert.Equal(0.2f, dmVoice.volume, 3);
        }

        // When the app comes back the stamina window syncs the stamina with the server and shows it; when
        // it goes to the background a notice is scheduled for the full recovery.
        [Fact]
        public void StaminaSyncsOnResumeAndSchedulesTheFullRecoveryNotice()
        {
            GameWorld.Ensure();
            Engine();
            var saved = new dmStamina();
            // The stamina is copied, not referenced, so the finally block can put the original
            // back after the reply has overwritten it.
            saved.CopyFrom(dmPlayer.Instance.stamina);
            try
            {
                // Stamina 10 of 50, with the next point in 200 seconds and full recovery in 3
                // hours.
                GameWorld.Server.SetReply("GET", "/api/my/stamina", "{\"stamina\":{\"current\":10,\"max\":50,\"recover\":\""
                    + In(TimeSpan.FromSeconds(200)) + "\",\"recoverAll\":\"" + In(TimeSpan.FromHours(3)) + "\"}}");
                var window = new GameObject("stamina").AddComponent<dmStaminaWindow>();
                window.NowText = Add<TMPro.TextMeshProUGUI>("now");
                window.MaxText = Add<TMPro.TextMeshProUGUI>("max");
                window.RecoverTimeText = Add<TMPro.TextMeshProUGUI>("time");
                window.GaugeImage = Add<Image>("gauge");
                window.OverGaugeImage = Add<Image>("over");
                window.RecoverButton = NewButton("recover");
                PlayerLoopRunner.Step();
                // Resuming from a pause is what triggers the sync.
                RuleData.Call(window, "OnApplicationPause", false);
                Until(() => dmPlayer.Instance.stamina.current == 10, "no stamina sync");
                Until(() => window.NowText.text == "10", "the window did not update");
                Assert.Equal("50", window.MaxText.text);
                // A recovery 200 seconds away shows as 03:20, which this pattern accepts, as it
                // also accepts a value in the fourth minute.
                Assert.Matches("^0[34]:[0-5][0-9]$", window.RecoverTimeText.text);

                var notice = new GameObject("notice").AddComponent<dmNotificationStaminaRecoverAll>();
                // Going to the background is what schedules the notice.
                RuleData.Call(notice, "OnApplicationPause", true);
                // The scheduled notices are read from UniLocalNotification's private static list
                // named registered; it must hold exactly one entry, a time paired with a message.
                var registered = (System.Collections.IList)typeof(UniLocalNotification).GetField("registered", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
                var entry = (System.Collections.Generic.KeyValuePair<DateTime, string>)registered.Cast<object>().Single();
                Assert.Equal(dmPlayer.LOCALPUSH_MESSAGE_AT_STAMINA_RECOVER_ALL, entry.Value);
                // Full recovery is 3 hours away, so the notice must be set about 180 minutes from
                // now, within a minute either way.
                Assert.InRange((entry.Key - DateTime.Now).TotalMinutes, 179, 181);
            }
            finally
            {
                dmPlayer.Instance.stamina = saved;
            }
        }

        // The recovery options come sorted with the player's counts, and using one posts its number and
        // applies the new stamina and items, keeping the stamina before for the result dialog.
        [Fact]
        public void StaminaRecoveryListsOptionsAndRecovers()
        {
            GameWorld.Ensure();
            var saved = new dmStamina();
            saved.CopyFrom(dmPlayer.Instance.stamina);
            try
            {
                // Item 700 is set to 3 before listing; the first option must report a count of 3,
                // and after using it item 700 must hold 2.
                dmPlayer.Instance.items[700] = new dmItemSet(700, 3);
                var list = new Api.My.StaminaRecover.List();
                Assert.Equal(Api.Status.Success, GameWorld.Call(list));
                Assert.Equal(new[] { 1, 2, 3 }, list.recoverItems.Select(i => i.no));
                var item = list.recoverItems[0];
                Assert.Equal(3, item.number);
                // For a stamina maximum of 50 the first option recovers 25.
                Assert.Equal(25, item.CalcRecover(50));
                Assert.True(list.recoverItems[1].isUseStone);
                Assert.False(list.recoverItems[2].isUnlimited);

                // item.unit is posted as the number, 1 here, alongside the option's own number 1.
                var exec = new Api.My.StaminaRecover.Exec(item, item.unit);
                Assert.Equal(Api.Status.Success, GameWorld.Call(exec));
                Assert.Contains("\"no\":1,\"number\":1", Request("/api/my/stamina/recover"));
                Assert.Equal(Api.My.StaminaRecover.Exec.Result.Success, exec.result);
                Assert.Equal(2, dmPlayer.Instance.items[700].number);
                // The reply leaves the stamina at 75, while beforeStamina keeps the value from
                // before the call.
                Assert.Equal(75, dmPlayer.Instance.stamina.current);
                Assert.Equal(saved.current, exec.beforeStamina.current);
            }
            finally
            {
                dmPlayer.Instance.stamina = saved;
            }
        }
    }
}
