/*
 * Keeps rolling response-time history at three resolutions: one averaged sample per minute in
 * PastHour, per quarter hour in PastDay and per two hours in PastWeek. PushData is the entry
 * point. It averages the newest raw samples into PastHour, then cascades into PushDayData and
 * PushWeekData, and each of these averages the recent entries of the next finer queue. Before each
 * new average, AddMissingValues back-fills the slots skipped since that queue's last entry.
 * TryCalculateSumBetween does all averaging over (start, end] windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WebServices.Models.Data;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using ResponseTimeStatistic = Gallerel.MonitoringAgent.WebServices.Models.Data.ResponseTimeStatistic;

namespace Gallerel.MonitoringAgent.WebServices.Models.Metrics
{
    public class ValueMetrics
    {
        /// <summary>
        /// Minute of the last hour average that was enqueued. DateTime.MinValue lets the first
        /// PushData call through.
        /// </summary>
        public DateTime LastUpdated { get; set; }

        public FixedSizedQueue<IStatistic> PastHour { get; set; }
        public FixedSizedQueue<IStatistic> PastDay { get; set; }
        public FixedSizedQueue<IStatistic> PastWeek { get; set; }

        public ValueMetrics()
        {
            Init();
        }

        private void Init()
        {
            LastUpdated = DateTime.MinValue;
            // At one slot per minute, 61 entries span 60 minutes from first to last. In the same
            // way, 97 quarter-hour slots span 24 hours and 85 two-hour slots span 7 days.
            PastHour = new FixedSizedQueue<IStatistic>(61);
            PastDay = new FixedSizedQueue<IStatistic>(97);
            PastWeek = new FixedSizedQueue<IStatistic>(85);
        }

        /// <summary>
        /// Rebuilds the queues from a saved ResponseTimeMetricsInFile and upcasts each stored
        /// sample to IStatistic. An empty list leaves its queue as Init created it.
        /// </summary>
        public ValueMetrics(ResponseTimeMetricsInFile memory)
        {
            Init();
            LastUpdated = memory.LastUpdated;
            AddPastHour(memory.PastHour.Select(d => (IStatistic)d));
            AddPastDay(memory.PastDay.Select(d => (IStatistic)d));
            AddPastWeek(memory.PastWeek.Select(d => (IStatistic)d));
        }

        private void AddPastHour(IEnumerable<IStatistic> data)
        {
            if (data != null && data.Count() > 0)
                PastHour.Enqueue(data.ToList());
        }
        private void AddPastDay(IEnumerable<IStatistic> data)
        {
            if (data != null && data.Count() > 0)
                PastDay.Enqueue(data.ToList());
        }
        private void AddPastWeek(IEnumerable<IStatistic> data)
        {
            if (data != null && data.Count() > 0)
                PastWeek.Enqueue(data.ToList());
        }

        public void PushData(FixedSizedQueue<IStatistic> history, DateTime now)
        {
            // Truncates to the whole minute, so 10:31:42.500 becomes 10:31:00 and all slot labels
            // fall on minute marks.
            now = now.Subtract(new TimeSpan(0, 0, 0, now.Second, now.Millisecond));

            // Proceeds only when now is more than a minute after LastUpdated. With LastUpdated at
            // 10:31, a call at 10:32 is skipped and one at 10:33 proceeds, and AddMissingValues
            // then back-fills the skipped minute.
            if (LastUpdated.AddMinutes(1) < now)
            {
                // history must hold at least one sample, because Last and First are called on this
                // list.
                var data = history.GetData();
                PushHourData(now, data);
            }
        }

        private void PushHourData(DateTime now, System.Collections.Generic.List<IStatistic> data)
        {
            // For now = 10:31 the window is (10:29:30, 10:30:30] and the average is labelled
            // 10:30.
            var startDiffTime = now.AddSeconds(-1.5 * 60);
            var endDiffTime = now.AddSeconds(-0.5 * 60);

            // Averages a minute only once the newest raw sample has reached the end of its window.
            if (data.Last().LogDateTime >= endDiffTime)
            {
                if (TryCalculateSumBetween(now.AddMinutes(-1), data, startDiffTime, endDiffTime, out var sumToEnqueue))
                {
                    var nextStart = PastHour.GetLastOrDefault();
                    // Back-filling starts one minute after the last hour entry, or 60 minutes back
                    // when PastHour is empty.
                    DateTime startDateTime =
                        nextStart != null
                            ? nextStart.LogDateTime.AddMinutes(1)
                            : now.AddMinutes(-60);

                    // Example: with a last entry at 10:27 and a window start of 10:29:30, this
                    // enqueues 10:28 and 10:29 and leaves 10:30 to the enqueue below.
                    AddMissingValues(PastType.Hour, data, startDiffTime, startDateTime, 1);

                    // The new minute must be in PastHour before PushDayData reads it, because the
                    // day step checks PastHour's newest entry against its own window end.
                    PastHour.Enqueue(sumToEnqueue);
                    PushDayData(now);
                    LastUpdated = now;
                }
            }
        }

        public void PushDayData(DateTime now)
        {
            var previous = PastDay.GetLastOrDefault();

            // For now = 10:31, startTime is 10:23, the window is (10:07:30, 10:22:30] and the
            // average is labelled 10:15.
            var startTime = GetEach15Min(now);

            // A 10:15 entry blocks startTime 10:23, since 10:30 is not earlier, but lets 10:38
            // through.
            if (previous == null || previous.LogDateTime.AddMinutes(15) < startTime)
            {
                var startDiffTime = startTime.AddSeconds(-15.5 * 60);
                var endDiffTime = startTime.AddSeconds(-0.5 * 60);

                var data = PastHour.GetData();

                if (data.Last().LogDateTime >= endDiffTime)
                {
                    if (TryCalculateSumBetween(startTime.AddMinutes(-8), data, startDiffTime, endDiffTime, out var sumToEnqueue))
                    {
                        var nextStart = PastDay.GetLastOrDefault();
                        DateTime startDateTime;
                        if (nextStart != null)
                        {
                            startDateTime = nextStart.LogDateTime.AddMinutes(15);
                        }
                        else
                        {
                            // With PastDay empty, back-filling starts a day before the first
                            // label, for example at 10:15 the day before.
                            startDateTime = startTime.AddMinutes(-8);
                            startDateTime = startDateTime.AddDays(-1);
                        }
                        // Steps 15 minutes at a time with ±450-second windows over PastHour's
                        // entries. A slot with no hour entries in its window gets a NaN
                        // placeholder.
                        AddMissingValues(PastType.Day, data, startDiffTime, startDateTime, 15);
                        PastDay.Enqueue(sumToEnqueue);

                        // The week step works from the quarter-hour startTime, not from the raw
                        // minute.
                        PushWeekData(startTime);
                    }
                }
            }
        }

        /// <summary>
        /// Moves back to the nearest minute that is 8 past a quarter hour, for example 10:31
        /// becomes 10:23 and 10:05 becomes 09:53.
        /// </summary>
        public static DateTime GetEach15Min(DateTime now)
        {
            return now.AddMinutes(-((((now.Minute - 8) % 15) + 15) % 15));
        }

        public static DateTime GetEach2Hour(DateTime now)
        {
            // Example: 13:45 becomes 13:00, and the odd hour adds one to give 14:00, while 12:45
            // becomes 12:00 and stays there. Seconds and milliseconds are kept as they are.
            now = now.AddMinutes(-now.Minute);

            return now.AddHours(now.Hour % 2);
        }

        public void PushWeekData(DateTime now)
        {
            var previous = PastWeek.GetLastOrDefault();

            var startTime = GetEach2Hour(now);
            // Example: for 11:08, rounding gives 12:00 and the slot is 10:00, averaged over
            // PastDay entries in (09:00, 11:00].
            startTime = startTime.AddHours(-2);

            // An entry at 10:00 lets startTime 14:00 through but blocks 12:00, because the
            // comparison is strict.
            if (previous == null || previous.LogDateTime.AddHours(2) < startTime)
            {
                var startDiffTime = startTime.AddHours(-1);
                var endDiffTime = startTime.AddHours(1);

                var data = PastDay.GetData();

                if (data.Last().LogDateTime >= endDiffTime)
                {
                    if (TryCalculateSumBetween(startTime, data, startDiffTime, endDiffTime, out var sumToEnqueue))
                    {
                        var nextStart = PastWeek.GetLastOrDefault();
                        DateTime startDateTime;
                        if (nextStart != null)
                        {
                            startDateTime = nextStart.LogDateTime.AddHours(2);
                        }
                        else
                        {
                            // With PastWeek empty, back-filling starts seven days before the slot.
                            startDateTime = startTime.AddDays(-7);
                        }
                        // Steps two hours at a time with ±3600-second windows over PastDay
                        // entries.
                        AddMissingValues(PastType.Week, data, startDiffTime, startDateTime, 2 * 60);
                        PastWeek.Enqueue(sumToEnqueue);
                    }
                }
            }
        }

        private void AddMissingValues(PastType forType, System.Collections.Generic.List<IStatistic> data, DateTime minStart, DateTime newest, int dataIntervalMinutes)
        {
            // Half the interval in seconds: 30 for minutes, 450 for quarter hours and 3600 for two
            // hours, so neighbouring windows meet without overlapping.
            int changeInSeconds = dataIntervalMinutes * 30;

            while (newest < minStart)
            {
                // The success flag is ignored. For response-time data an empty window still
                // enqueues a timestamped NaN entry, so the skipped slot keeps its place.
                TryCalculateSumBetween(newest, data, newest.AddSeconds(-changeInSeconds), newest.AddSeconds(changeInSeconds),
                    out var sumToEnqueue);

                switch (forType)
                {
                    case PastType.Hour:
                        PastHour.Enqueue(sumToEnqueue);
                        break;
                    case PastType.Day:
                        PastDay.Enqueue(sumToEnqueue);
                        break;
                    case PastType.Week:
                        PastWeek.Enqueue(sumToEnqueue);
                        break;
                }

                newest = newest.AddMinutes(dataIntervalMinutes);
            }
        }

        private static bool TryCalculateSumBetween(DateTime logDateTime, System.Collections.Generic.List<IStatistic> data, DateTime startDateTime, DateTime endDateTime, out IStatistic sumToEnqueue)
        {
            // Exact runtime-type check on the first entry, which needs data to be non-empty. Only
            // ResponseTimeStatistic lists are averaged, and any other type yields null and false.
            if (data.First().GetType() == typeof(ResponseTimeStatistic))
            {
                // NaN placeholders are left out, so earlier gaps do not spoil later averages.
                var dataWithinTimes = data.Where(d => !double.IsNaN(((ResponseTimeStatistic)d).Milliseconds) && d.LogDateTime > startDateTime && d.LogDateTime <= endDateTime);

                double cnt = dataWithinTimes.Count();
                if (cnt > 0)
                {
                    var stat = new ResponseTimeStatistic
                    {
                        LogDateTime = logDateTime,
                    };

                    // Dividing each value by the count before summing gives the mean. For example,
                    // 100, 200 and a NaN give cnt 2 and 50 + 100 = 150.
                    stat.Milliseconds = dataWithinTimes.Sum(d =>
                    {
                        return ((ResponseTimeStatistic)d).Milliseconds / cnt;
                    });

                    sumToEnqueue = stat;
                    return true;
                }
                sumToEnqueue = new ResponseTimeStatistic
                {
                    LogDateTime = logDateTime,
                    Milliseconds = double.NaN
                };
                return false;
            }
            else
            {
                sumToEnqueue = null;
                return false;
            }
        }
    }
}
