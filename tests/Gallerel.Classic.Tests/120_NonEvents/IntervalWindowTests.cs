/*
 * Pins the dates SourceManager derives for non-event searches: the monthly period it picks for a
 * given day, including periods that wrap into the next month, negative days counted back from the
 * month's end and end days cut to a short month, and where a two-hour sliding window lands for a
 * moment inside, before or after its Monday 08:00–17:00 period.
 */
using System;
using Gallerel.MonitoringAgent.NonEvents;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.Classic.Tests.NonEvents
{
    /// <summary>
    /// The windows SourceManager searches: monthly periods that wrap or count from the month's end,
    /// and sliding windows inside, before and after their period.
    /// </summary>
    public class IntervalWindowTests
    {
        /// <summary>
        /// Negative days count back from the month's end, so -3..-1 covers 26–28 February but 29–31
        /// March. On 30 March the expected period is still February's, and on 31 March it is
        /// March's own.
        /// </summary>
        [Theory]
        [InlineData(25, 5, "2026-03-10", "2026-02-25", "2026-03-05")]
        [InlineData(20, 28, "2026-03-10", "2026-02-20", "2026-02-28")]
        [InlineData(-3, -1, "2026-03-30", "2026-02-26", "2026-02-28")]
        [InlineData(-3, -1, "2026-03-31", "2026-03-29", "2026-03-31")]
        [InlineData(1, 31, "2026-02-10", "2026-02-01", "2026-02-28")]
        public void MonthlyPeriodIsTheCurrentOrLastOne(int startDay, int endDay, string today, string from, string to)
        {
            var interval = SourceManager.GetDatesForMonthlyInterval(DateTime.Parse(today).AddHours(12), new MonthlyInterval { StartDay = startDay, EndDay = endDay });

            Assert.Equal(DateTime.Parse(from), interval.Start.DateTime);
            // The expected end is the last tick of the to day, e.g. 2026-03-05 23:59:59.9999999,
            // so the whole end day lies inside the period.
            Assert.Equal(DateTime.Parse(to).AddDays(1).AddTicks(-1), interval.End.DateTime);
        }

        [Theory]
        [InlineData("2026-03-09 11:00", false, "2026-03-09 09:00", "2026-03-09 11:00")]
        [InlineData("2026-03-09 08:30", false, "2026-03-09 08:00", "2026-03-09 10:00")]
        [InlineData("2026-03-09 18:00", false, "2026-03-09 15:00", "2026-03-09 17:00")]
        [InlineData("2026-03-09 07:00", true, "2026-03-09 08:00", "2026-03-09 17:00")]
        public void SlidingWindowFollowsNowWithinItsPeriod(string now, bool outside, string from, string to)
        {
            var interval = new PartialInterval
            {
                Type = PartialIntervalType.SlidingWindow,
                FloatingTimeSpan = "02:00:00",
                Start = new DayTime { DayOfWeek = DayOfWeek.Monday, Time = "08:00:00" },
                End = new DayTime { DayOfWeek = DayOfWeek.Monday, Time = "17:00:00" }
            };

            // 9 March 2026 is a Monday. At 11:00 the window is the two hours up to now. At 08:30
            // and 18:00 it is held inside 08:00–17:00. At 07:00 OutSideInterval is set and the
            // whole period is returned.
            var window = SourceManager.CreatePartialIntervalSearchData(DateTime.Parse(now), interval, new DateTime(2026, 3, 9));

            Assert.Equal(outside, window.OutSideInterval);
            Assert.Equal(DateTime.Parse(from), window.StartInterval);
            Assert.Equal(DateTime.Parse(to), window.EndInterval);
        }
    }
}
