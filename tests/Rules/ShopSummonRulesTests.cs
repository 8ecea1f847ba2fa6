/*
 * Drives the storage-expansion dialogs and dmLobby's summon checks through Unity components
 * created in the test, with player state set directly on dmPlayer.Instance. The expansion tests
 * parse dmPlayerExpandData limits, then read back the confirm dialog's texts and the expand
 * dialog's computed caps. The summon tests parse one List reply, place it in the lobby's private
 * api_ field, and ask CanSummon why each spec's button may or may not run. The reported failure
 * depends on the card limit, run counts by genre, paid or free stones, and item stock. The last
 * test calls the lobby's private Initialize to build pick icons.
 */
using System.Linq;
using Api.Summon;
using Shop;
using Summon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.RuleData;
using Target = Api.My.ExpandUpdate.Target;

namespace Game.Tests
{
    // Storage expansion (10 stones buy 5 slots, 200 at most) and CanSummon and the lobby's pick icons,
    // with the summon specs and run counts taken from a /summon/list reply.
    [Collection("Engine")]
    public class ShopSummonRulesTests
    {
        [Fact]
        public void ExpandDataNeedsAllThreeLimits()
        {
            PlayerLoopRunner.Reset();
            dmPlayerExpandData e = Parsed<dmPlayerExpandData>("{'daemon':110,'monster':120,'gimmick':130}");
            Assert.Equal(new[] { 110, 120, 130 }, new[] { e.daemon, e.monster, e.gimmick });
            // gimmick is missing, so the parse fails.
            Assert.False(new dmPlayerExpandData().Parse(J("{'daemon':1,'monster':2}")));
        }

        [Fact]
        public void ConfirmShowsTenStonesSpentPerFiveSlots()
        {
            PlayerLoopRunner.Reset();
            dmPlayer.Instance.point.stone = 35;
            dmExpandConfirmDialog d = new GameObject("confirm").AddComponent<dmExpandConfirmDialog>();
            d.BeforeStoneText = d.gameObject.AddComponent<TextMeshProUGUI>();
            d.AfterStoneText = new GameObject().AddComponent<TextMeshProUGUI>();
            d.BeforeExpandText = new GameObject().AddComponent<TextMeshProUGUI>();
            d.AfterExpandText = new GameObject().AddComponent<TextMeshProUGUI>();
            // 35 stones and 2 exchanges on the monster limit spend 20 stones and add 10 slots, so
            // 35 becomes 15 and 40 becomes 50.
            d.Setup(Target.Monster, Parsed<dmPlayerExpandData>("{'daemon':10,'monster':40,'gimmick':20}"), 2);
            Assert.Equal("35", d.BeforeStoneText.text);
            Assert.Equal("15", d.AfterStoneText.text);
            Assert.Equal("40", d.BeforeExpandText.text);
            Assert.Equal("50", d.AfterExpandText.text);
        }

        // The slider allows min(stones / 10, (200 - slots) / 5) exchanges.
        [Theory]
        [InlineData(47, 180, 4, true)]
        [InlineData(100, 190, 2, true)]
        [InlineData(9, 100, 0, false)]
        [InlineData(100, 196, 0, false)]
        public void ExchangesAreCappedByStonesAndByTheTwoHundredSlots(int stones, int gimmick, int max, bool can)
        {
            PlayerLoopRunner.Reset();
            dmPlayer.Instance.point.stone = stones;
            dmExpandDialog d = new GameObject("expand").AddComponent<dmExpandDialog>();
            d.mode = Target.Gimmick;
            // expandData_ is private and is set through Set. mode selects the gimmick limit for
            // the caps below.
            Set(d, "expandData_", Parsed<dmPlayerExpandData>("{'daemon':0,'monster':0,'gimmick':" + gimmick + "}"));
            // 47 stones allow 4 and 20 free slots allow 4, giving 4. 100 stones allow 10 but 10
            // free slots allow only 2, giving 2. 9 stones allow 0. 196 slots leave 4, less than
            // one exchange of 5, giving 0 with canExpand false.
            Assert.Equal(max, d.maxExpandCount);
            Assert.Equal(max * 10, d.maxUseStone);
            Assert.Equal(can, d.canExpand);
        }

        // Spec 5 ("Premium", run once already) and spec 6 ("Fresh", never run) come in the reply's specs.
        const string Reply = "{'summons':[5,6],'expand':{'daemon':100,'monster':100,'gimmick':100},'numberOfRun':{'Premium':1},"
            + "'specs':[{'no':5,'id':'s5','genre':'Premium','buttons':[{'no':1,'number':1,'policy':'OnceDay'},"
            + "{'no':2,'number':1,'policy':['Once']}]},"
            + "{'no':6,'id':'s6','genre':'Fresh','buttons':[{'no':1,'number':1,'item':{'no':10,'number':5}},"
            + "{'no':2,'number':11,'item':{'no':10,'number':30},'policy':'PayOnly'},{'no':3,'number':1},"
            + "{'no':4,'number':1,'item':{'no':50,'number':1},'policy':'Once'}]}]}";

        /// <summary>
        /// Parses the reply and places it in the lobby's private api_, so no request is made. The
        /// reply must parse, or the test stops here.
        /// </summary>
        static dmLobby Lobby(string reply)
        {
            PlayerLoopRunner.Reset();
            List api = new List();
            Assert.True(api.Parse(J(reply)));
            dmLobby lobby = new GameObject("lobby").AddComponent<dmLobby>();
            Set(lobby, "api_", api);
            return lobby;
        }

        /// <summary>
        /// Looks up the spec and button by number and asks CanSummon. The assertion requires
        /// success exactly when the failure is None.
        /// </summary>
        static SummonFailure Why(dmLobby lobby, int spec, int button)
        {
            dmSummonData s = ((List)Get(lobby, "api_")).summons.First(x => x.no == spec);
            SummonFailure f;
            bool ok = lobby.CanSummon(s, s.buttons.First(b => b.no == button), out f);
            Assert.Equal(ok, f == SummonFailure.None);
            return f;
        }

        [Fact]
        public void RunLimitsComeFromNumberOfRunByGenre()
        {
            dmLobby lobby = Lobby(Reply);
            // Premium has run once in numberOfRun, so both its OnceDay and its Once buttons are
            // refused, each with its own failure. The Once policy also parses from a one-element
            // array.
            Assert.Equal(SummonFailure.OnlyOnceDay, Why(lobby, 5, 1));
            Assert.Equal(SummonFailure.OnlyOnce, Why(lobby, 5, 2));
            // Spec 6's genre, Fresh, has no entry in numberOfRun, which counts as no runs.
            Assert.Equal(SummonFailure.None, Why(lobby, 6, 3));      // free button, never run
        }

        [Fact]
        public void CardLimitIsCheckedFirst()
        {
            // A negative daemon limit makes even the free, never-run button fail with CardLimit,
            // so the card check runs before the others.
            dmLobby lobby = Lobby(Reply.Replace("'daemon':100", "'daemon':-1"));
            Assert.Equal(SummonFailure.CardLimit, Why(lobby, 6, 3));
        }

        [Fact]
        public void PayOnlyButtonsCountPaidStonesOnly()
        {
            dmLobby lobby = Lobby(Reply);
            // Plenty of item 10 is given so only paid stones can fall short. Button 2 costs 30, so
            // 29 fails and 30 passes.
            dmPlayer.Instance.items[10] = new dmItemSet(10, 1000);
            dmPlayer.Instance.point.pay = 29;
            Assert.Equal(SummonFailure.PayStoneShortage, Why(lobby, 6, 2));
            dmPlayer.Instance.point.pay = 30;
            Assert.Equal(SummonFailure.None, Why(lobby, 6, 2));
        }

        [Fact]
        public void ItemButtonsNeedTheItemCount()
        {
            dmLobby lobby = Lobby(Reply);
            // With items 10 and 50 removed, there is no stock for button 1, which needs 5 of item
            // 10, or for button 4, which needs one of item 50.
            dmPlayer.Instance.items.Remove(10);
            dmPlayer.Instance.items.Remove(50);
            Assert.Equal(SummonFailure.StoneShortage, Why(lobby, 6, 1));   // item 10 = stones
            Assert.Equal(SummonFailure.ItemShortage, Why(lobby, 6, 4));
            dmPlayer.Instance.items[10] = new dmItemSet(10, 4);
            // 4 of the 5 stones is still short, and exactly 5 passes.
            Assert.Equal(SummonFailure.StoneShortage, Why(lobby, 6, 1));
            dmPlayer.Instance.items[10] = new dmItemSet(10, 5);
            Assert.Equal(SummonFailure.None, Why(lobby, 6, 1));
        }

        // The lobby makes each summon's pick icon from its hidden template; the icon takes its own button, and
        // the summon shown is the one whose icon cannot be tapped.
        [Fact]
        public void LobbyPickIconsTakeTheirButtons()
        {
            JobKit.Engine();
            var screen = new GameObject("lobby");
            // Parts are parented to this inactive object, so none of their components wakes before
            // the fields below are set.
            screen.SetActive(false);   // the scene's objects, without their Start
            GameObject Part(string name) { var go = new GameObject(name); go.transform.SetParent(screen.transform); return go; }
            dmLobby lobby = screen.AddComponent<dmLobby>();
            lobby.StoneText = lobby.FriendPointText = Part("points").AddComponent<TextMeshProUGUI>();
            lobby.loading = Part("loading");
            lobby.selectionObject = (RectTransform)Part("selection").transform;
            // The inactive template is copied into selectionObject, one icon per spec. Its Image
            // and Button are what each copy needs.
            dmLobbySelectIcon template = lobby.friendSelectIconPrefab = Part("icon").AddComponent<dmLobbySelectIcon>();
            template.maskImage = template.gameObject.AddComponent<Image>();
            template.gameObject.AddComponent<Button>();
            template.gameObject.SetActive(false);
            lobby.premiumWindow = Part("premium").AddComponent<dmLobbyPremium>();
            dmLobbyFriend friend = lobby.friendWindow = Part("friend").AddComponent<dmLobbyFriend>();
            friend.foregroundImage = lobby.bgImage = Part("images").AddComponent<Image>();
            friend.noticeWindow = Part("notice");
            // One dmLobbyButton fills all three button slots and one Image serves both
            // backgrounds, because only the pick icons are checked.
            friend.onceButton = friend.oneButton = friend.tenButton = Part("buttons").AddComponent<dmLobbyButton>();
            lobby.defaultSpriteStudioEffectList = new System.Collections.Generic.List<GameObject>();
            List api = new List();
            // Both specs are Friend. Spec 8 has priority 1 and spec 7 none, which makes 8 the one
            // shown.
            Assert.True(api.Parse(J("{'summons':[7,8],'expand':{'daemon':1,'monster':1,'gimmick':1},'numberOfRun':{},"
                + "'specs':[{'no':7,'id':'s7','genre':'Friend'},{'no':8,'id':'s8','genre':'Friend','priority':1}]}")));
            Call(lobby, "Initialize", api);
            // includeInactive is true so every copied icon is found. The order follows the
            // hierarchy.
            Button[] picks = lobby.selectionObject.GetComponentsInChildren<Button>(true);
            Assert.Equal(new[] { true, false }, picks.Select(b => b.interactable));   // 7, and 8 (the top one, shown)
        }

        [Fact]
        public void SummonReplyAndSpecRejectMissingFields()
        {
            PlayerLoopRunner.Reset();
            // A reply without numberOfRun and specs fails. A spec without a genre fails, even
            // though buttons may be absent, as the lobby test's specs show. An unknown policy
            // fails the button.
            Assert.False(new List().Parse(J("{'summons':[],'expand':{'daemon':1,'monster':1,'gimmick':1}}")));
            Assert.False(new dmSummonData().Parse(J("{'no':5,'id':'s5'}")));
            Assert.False(new dmSummonData.ButtonData().Parse(J("{'no':1,'number':1,'policy':'Twice'}")));
        }
    }
}
