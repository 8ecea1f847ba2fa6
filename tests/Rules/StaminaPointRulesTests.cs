/*
 * Covers dmStamina's parsing, spending and timed recovery, dmGamePoint's parsing, and the
 * stamina-recovery options. Both dmStamina and dmGamePoint accept their fields at the top level or
 * inside a wrapper key. Use and Update work against DateTime.Now, so the timer checks allow a few
 * seconds of slack. Recovery options read the player's points from dmPlayer.Instance.
 */
using System;
using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;
using RecoverItem = Api.My.StaminaRecover.Item;

namespace Game.Tests
{
    // Stamina (one point per 300 s, the accepted reply shapes, recovery options) and the point
    // block (dmGamePoint) every paying job reads.
    [Collection("Engine")]
    public class StaminaPointRulesTests
    {
        [Theory]
        [InlineData("{'current':3,'max':10}")]
        [InlineData("{'stamina':{'current':3,'max':10}}")]
        [InlineData("{'stamina':{'stamina':{'current':3,'max':10,'recover':null}}}")]
        public void StaminaIsReadFlatOrWrapped(string json)
        {
            // Even the double stamina wrapper parses, and a null recover reads as no timer.
            dmStamina s = Parsed<dmStamina>(json);
            Assert.Equal(3, s.current);
            Assert.Equal(10, s.max);
            Assert.Null(s.recover);
        }

        [Fact]
        public void StaminaRecoverTimeIsRfc3339AndCountsAreRequired()
        {
            PlayerLoopRunner.Reset();
            dmStamina s = Parsed<dmStamina>("{'current':3,'max':10,'recover':'2030-01-02T03:04:05Z'}");
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime(), s.recover.Value);
            // A missing max fails the parse, and so does this recoverAll value.
            Assert.False(new dmStamina().Parse(J("{'current':3}")));
            Assert.False(new dmStamina().Parse(J("{'current':3,'max':10,'recoverAll':5}")));
        }

        [Fact]
        public void UseSpendsOnlyWhatIsThereAndStartsTheTimer()
        {
            dmStamina s = new dmStamina { current = 2, max = 10 };
            // 3 is more than the 2 held, so nothing is spent and no timer starts.
            Assert.False(s.Use(3));
            Assert.Equal(2, s.current);
            Assert.Null(s.recover);
            DateTime before = DateTime.Now;
            Assert.True(s.Use(2));
            Assert.Equal(0, s.current);
            // Spending down to 0 starts the timer: the next point comes in 300 s and all of them
            // in 10 × 300 = 3000 s.
            Assert.InRange((s.recover.Value - before).TotalSeconds, 299, 301);
            Assert.InRange((s.recoverAll.Value - before).TotalSeconds, 2999, 3001);   // all 10 points below max
        }

        [Fact]
        public void UpdateAddsOnePointPerFiveMinutesUpToMax()
        {
            dmStamina s = new dmStamina { current = 5, max = 10, recover = DateTime.Now.AddMinutes(-12) };
            s.Update();
            Assert.Equal(8, s.current);   // due 12, 7 and 2 minutes ago
            // After the three points the next one is due 3 minutes on, about 180 s from now.
            Assert.InRange((s.recover.Value - DateTime.Now).TotalSeconds, 170, 181);
            s = new dmStamina { current = 9, max = 10, recover = DateTime.Now.AddMinutes(-30) };
            s.Update();
            // The count stops at max, any further due points are dropped, and the timer is
            // cleared.
            Assert.Equal(10, s.current);
            Assert.Null(s.recover);
        }

        [Theory]
        [InlineData("{'maso':1,'stone':2,'pay':3,'free':4,'friend':5}")]
        [InlineData("{'point':{'maso':1,'stone':2,'pay':3,'free':4,'friend':5}}")]
        public void PointIsReadFlatOrUnderPoint(string json)
        {
            dmGamePoint p = Parsed<dmGamePoint>(json);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { p.maso, p.stone, p.pay, p.free, p.friend });
        }

        [Fact]
        public void PointNeedsAllFiveFields()
        {
            PlayerLoopRunner.Reset();
            Assert.False(new dmGamePoint().Parse(J("{'maso':1,'stone':2,'pay':3,'free':4}")));
            // A number under point is not a wrapper object, so the parse fails.
            Assert.False(new dmGamePoint().Parse(J("{'point':5}")));
        }

        // Recovery = floor(max * ratio) + fix; paid stones and item 10 spend stones.
        [Fact]
        public void PaidStoneOptionCountsPaidStonesAndSpendsStones()
        {
            dmPlayer.Instance.point.pay = 42;
            // rest -1 marks the option unlimited and reads back as 1, and number shows the 42 paid
            // stones. For max 121, floor(121 × 0.5) = 60, plus fix 3, gives 63.
            RecoverItem i = Parsed<RecoverItem>("{'no':1,'genre':'PaidStone','unit':10,'ratio':0.5,'fix':3,'rest':-1}");
            Assert.Equal(42, i.number);
            Assert.True(i.isUseStone);
            Assert.True(i.isUnlimited);
            Assert.Equal(1, i.rest);
            Assert.Equal(63, i.CalcRecover(121));
        }

        [Fact]
        public void TwitterOptionHasARestAndSpendsNoStone()
        {
            // rest 0 is limited with none left, and number is 1 without reading stones. For max
            // 10, floor(10 × 0.25) = 2, with no fix.
            RecoverItem i = Parsed<RecoverItem>("{'no':2,'genre':'Twitter','ratio':0.25,'rest':0}");
            Assert.False(i.isUseStone);
            Assert.False(i.isUnlimited);
            Assert.Equal(0, i.rest);
            Assert.Equal(1, i.number);
            Assert.Equal(2, i.CalcRecover(10));
        }

        [Fact]
        public void StoneItemSpendsStonesAndBrokenOptionsAreRejected()
        {
            PlayerLoopRunner.Reset();
            // An Item option for item 10 spends stones, while one for item 700 does not.
            Assert.True(new RecoverItem(3, RecoverItem.Genre.Item, 10, null, 5, 10, 0f, 10, 1, false).isUseStone);
            Assert.False(new RecoverItem(4, RecoverItem.Genre.Item, 700, null, 5, 1, 1f, 0, 1, false).isUseStone);
            // A missing no fails the parse, and so does an unknown genre.
            Assert.False(new RecoverItem().Parse(J("{'genre':'Twitter'}")));
            Assert.False(new RecoverItem().Parse(J("{'no':1,'genre':'Mail'}")));
        }
    }
}
