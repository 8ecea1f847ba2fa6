/*
 * Builds dmConditionData from small JSON texts and checks when Check and isDisplay open. It covers
 * Period windows, weekday masks, monthly and weekly renewal dates, use limits and the fields a
 * parse requires. Cond assembles the full object with every required key. Period formats its
 * bounds through TimeFormatter.LocalTimeString, so the condition reads them back as local times.
 */
using System;
using UnityEngine;
using Xunit;
using static Game.Tests.RuleData;

namespace Game.Tests
{
    // dmConditionData: when missions, summons, banners and events are open.
    [Collection("Engine")]
    public class ConditionRulesTests
    {
        static string Iso(DateTime t) { return TimeFormatter.LocalTimeString(t); }

        /// <summary>
        /// Writes all four top-level keys, since the last test shows that a parse without remove
        /// fails.
        /// </summary>
        static dmConditionData Cond(string conditions, int limit = 0, bool display = false, bool remove = false)
        {
            return Parsed<dmConditionData>("{'conditions':[" + conditions + "],'limit':" + limit
                + ",'display':" + (display ? "true" : "false") + ",'remove':" + (remove ? "true" : "false") + "}");
        }

        static string Period(DateTime? start, DateTime? end, string kind = "Period")
        {
            // Leaves out option1 or option2 when that bound is null, giving an open start or end.
            // kind lets the same shape build Monthly and Weekly conditions.
            return "{'kind':'" + kind + "'" + (start == null ? "" : ",'option1':'" + Iso(start.Value) + "'")
                + (end == null ? "" : ",'option2':'" + Iso(end.Value) + "'") + "}";
        }

        [Fact]
        public void PeriodIsOpenBetweenStartAndEnd()
        {
            DateTime now = DateTime.Now;
            Assert.True(Cond(Period(now.AddDays(-1), now.AddDays(1))).Check());
            // A window starting tomorrow is not open yet, and one that ended yesterday is closed.
            Assert.False(Cond(Period(now.AddDays(1), null)).Check());
            Assert.False(Cond(Period(null, now.AddDays(-1))).Check());
            // endDate comes from option2. Comparing the sortable form to the second ignores the
            // sub-second part that formatting loses.
            Assert.Equal(now.AddDays(1).ToString("s"), Cond(Period(null, now.AddDays(1))).endDate.Value.ToString("s"));
        }

        // Weekday masks: Sunday 1000000, Monday 100000, ... Saturday 1.
        [Fact]
        public void WeekdayMaskMatchesToday()
        {
            // DayOfWeek counts Sunday as 0, so 10 to the power of 6 minus the day gives that day's
            // digit. other is tomorrow's digit, with Saturday wrapping to Sunday.
            int today = (int)Math.Pow(10, 6 - (int)DateTime.Now.DayOfWeek);
            int other = (int)Math.Pow(10, 6 - ((int)DateTime.Now.DayOfWeek + 1) % 7);
            Assert.True(Cond("{'kind':'Weekday','option1':'" + (today + other) + "'}").Check());
            Assert.False(Cond("{'kind':'Weekday','option1':'" + other + "'}").Check());
            // A mask that is not a number matches no day.
            Assert.False(Cond("{'kind':'Weekday','option1':'Mon'}").Check());
            // 10 is Friday's digit, so it matches the Friday date and not the day after.
            Assert.True(dmConditionData.CheckWeekday(new DateTime(2024, 6, 7), 10));   // a Friday
            Assert.False(dmConditionData.CheckWeekday(new DateTime(2024, 6, 8), 10));
        }

        [Fact]
        public void MonthlyAndWeeklyRenewAtMonthStartAndNextSunday()
        {
            DateTime today = DateTime.Today;
            DateTime far = today.AddYears(1);
            // Monthly renews on the first of next month. Weekly renews on the next Sunday, one to
            // seven days away, so on a Sunday it renews a week later.
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(1), Cond(Period(null, far, "Monthly")).renewDate);
            DateTime sunday = Cond(Period(null, far, "Weekly")).renewDate.Value;
            Assert.Equal(DayOfWeek.Sunday, sunday.DayOfWeek);
            Assert.InRange((sunday - today).TotalDays, 1, 7);
        }

        [Fact]
        public void LimitCountsDisplaysAndRemoves()
        {
            // With no conditions only the limit decides: Check takes the count used and is open
            // below 3 and closed at 3.
            dmConditionData c = Cond("", limit: 3);
            Assert.True(c.Check(2));
            Assert.False(c.Check(3));
            Assert.True(c.isDisplay(3));                              // over the limit but still listed
            Assert.False(Cond("", limit: 3, remove: true).isDisplay(3));
            Assert.False(Cond("{'kind':'Quest','option1':'201'}").isDisplay(0));   // not checkable here
            // A Quest condition without an option still lists when display is set.
            Assert.True(Cond("{'kind':'Quest'}", display: true).isDisplay(0));
        }

        [Fact]
        public void ConditionDataNeedsEveryField()
        {
            PlayerLoopRunner.Reset();
            // A missing remove key fails the parse, and so does an unknown kind inside conditions.
            Assert.False(new dmConditionData().Parse(J("{'conditions':[],'limit':0,'display':false}")));
            Assert.False(new dmConditionData().Parse(J("{'conditions':[{'kind':'Sometimes'}],'limit':0,'display':false,'remove':false}")));
        }
    }
}
