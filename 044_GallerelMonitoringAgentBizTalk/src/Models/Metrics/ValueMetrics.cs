/*
 * Turns raw health samples into three rolling histories: one-minute averages for the past hour,
 * quarter-hour values for the past day and two-hour values for the past week. PushData cascades
 * into PushHourData, then PushDayData, then PushWeekData. Raw samples feed PastHour, PastHour
 * feeds PastDay, and PastDay feeds PastWeek. Before each new value is queued, AddMissingValues
 * fills the slots skipped since the newest stored entry, so each queue stays evenly spaced after
 * pauses or restarts. Throttling states keep the most frequent value, spool and tracking counts
 * keep the mean, and empty windows give NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;

using Interfaces = Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Metrics
{
    public class ValueMetrics
    {
        /// <summary>
        /// Time of the last stored minute value. It starts at DateTime.MinValue so the first
        /// PushData call always tries to aggregate; after that PushData only aggregates once now is
        /// more than one minute past it.
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Entries are stamped at whole minutes, one minute before the now that produced them.
        /// </summary>
        public FixedSizedQueue<Data.Interfaces.IStatistic> PastHour { get; set; }

        /// <summary>
        /// Entries are stamped at quarter hours (:00, :15, :30, :45) and are built from PastHour.
        /// </summary>
        public FixedSizedQueue<Data.Interfaces.IStatistic> PastDay { get; set; }

        /// <summary>
        /// Entries are stamped at even hours and are built from PastDay.
        /// </summary>
        public FixedSizedQueue<Data.Interfaces.IStatistic> PastWeek { get; set; }


        public ValueMetrics()
        {
            Init();
        }


        /// <summary>
        /// Restores state from a persisted throttling snapshot; the chained this() call creates the
        /// empty queues first, so the stored entries have somewhere to go.
        /// </summary>
        public ValueMetrics(ThrottlingMetricsInFile throttling) : this()
        {
            LastUpdated = throttling.LastUpdated;

            AddPastHour(throttling.PastHour.Cast<Data.Interfaces.IStatistic>());
            AddPastDay(throttling.PastDay.Cast<Data.Interfaces.IStatistic>());
            AddPastWeek(throttling.PastWeek.Cast<Data.Interfaces.IStatistic>());
        }

        /// <summary>
        /// Same restore path for a persisted spool snapshot.
        /// </summary>
        public ValueMetrics(SpoolMetricsInFile spool) : this()
        {
            LastUpdated = spool.LastUpdated;

            AddPastHour(spool.PastHour.Cast<Data.Interfaces.IStatistic>());
            AddPastDay(spool.PastDay.Cast<Data.Interfaces.IStatistic>());
            AddPastWeek(spool.PastWeek.Cast<Data.Interfaces.IStatistic>());
        }

        /// <summary>
        /// Same restore path for a persisted tracking-data snapshot.
        /// </summary>
        public ValueMetrics(TrackingDataMetricsInFile trackingData) : this()
        {
            LastUpdated = trackingData.LastUpdated;

            AddPastHour(trackingData.PastHour.Cast<Data.Interfaces.IStatistic>());
            AddPastDay(trackingData.PastDay.Cast<Data.Interfaces.IStatistic>());
            AddPastWeek(trackingData.PastWeek.Cast<Data.Interfaces.IStatistic>());
        }




        /// <summary>
        /// Each capacity is one slot more than its span needs: 60 minutes, 96 quarter hours and 84
        /// two-hour slots, each plus one.
        /// </summary>
        private void Init()
        {
            LastUpdated = DateTime.MinValue;
            PastHour = new FixedSizedQueue<Data.Interfaces.IStatistic>(61);  // 1 min data, 61 min of data history
            PastDay = new FixedSizedQueue<Data.Interfaces.IStatistic>(97); // 15 mim data, 15 min of 24 hours of data history
            PastWeek = new FixedSizedQueue<Data.Interfaces.IStatistic>(85); // 2 hour data, 2 hours of a week of data (and a little of the one before for search window)
        }

        /// <summary>
        /// Materialises the sequence so the Cast is enumerated once; null and empty input leave
        /// PastHour unchanged.
        /// </summary>
        private void AddPastHour(IEnumerable<Data.Interfaces.IStatistic> data)
        {
            if (data is null)
            {
                return;
            }

            var temp = new List<Data.Interfaces.IStatistic>();
            foreach (var item in data)
            {
                temp.Add(item);
            }

            if (temp.Count > 0)
            {
                PastHour.Enqueue(temp);
            }
        }

        /// <summary>
        /// Same as AddPastHour, but for PastDay.
        /// </summary>
        private void AddPastDay(IEnumerable<Data.Interfaces.IStatistic> data)
        {
            if (data is null)
            {
                return;
            }

            var temp = new List<Data.Interfaces.IStatistic>();
            foreach (var item in data)
            {
                temp.Add(item);
            }

            if (temp.Count > 0)
            {
                PastDay.Enqueue(temp);
            }
        }

        /// <summary>
        /// Same as AddPastHour, but for PastWeek.
        /// </summary>
        private void AddPastWeek(IEnumerable<Data.Interfaces.IStatistic> data)
        {
            if (data is null)
            {
                return;
            }

            var temp = new List<Data.Interfaces.IStatistic>();
            foreach (var item in data)
            {
                temp.Add(item);
            }

            if (temp.Count > 0)
            {
                PastWeek.Enqueue(temp);
            }
        }


        /// <summary>
        /// Drops the remainder of the ticks modulo the span, e.g. 10:30:00.0004 with a one-second
        /// span becomes 10:30:00. A zero span is returned unchanged because the modulo would divide
        /// by zero.
        /// </summary>
        private static DateTime Truncate(DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero)
            {
                return dateTime; 
            }

            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }

        /// <summary>
        /// Entry point, called with the raw sample history, which is expected to hold samples.
        /// Example: with LastUpdated at 10:30, a call at 10:31:40 truncates now to 10:31, which is
        /// not later than 10:31, so nothing happens until now reaches 10:32.
        /// </summary>
        public void PushData(FixedSizedQueue<Data.Interfaces.IStatistic> history, DateTime now)
        {
            // take away seconds and milliseconds
            now = now.Subtract(new TimeSpan(0, 0, 0, now.Second, now.Millisecond));
            // Subtracting Second and Millisecond leaves sub-millisecond ticks behind; truncating
            // to whole seconds clears them, so now lands exactly on the minute.
            now = Truncate(now, TimeSpan.FromSeconds(1));

            if (LastUpdated.AddMinutes(1) < now)
            {
                var data = history.GetData();

                PushHourData(now, data);
            }
        }

        /// <summary>
        /// Averages the raw samples in the window (now-90 s, now-30 s] into one value stamped now
        /// minus one minute. Example: now 10:30 gives the window 10:28:30 to 10:29:30 and the stamp
        /// 10:29. Nothing is stored until the newest sample reaches the window end. If the window
        /// holds no usable samples, the minute is skipped here and filled by AddMissingValues on a
        /// later successful call.
        /// </summary>
        private void PushHourData(DateTime now, List<Data.Interfaces.IStatistic> data)
        {
            // 30 before (sample intervall 5 s) and 30 after (to include some extra)
            var fromTime = now.AddSeconds(-90);
            var toTime = now.AddSeconds(-30);

            // if not min 30 seconds after "toTime" => no data, break.
            if (data[data.Count - 1].LogDateTime >= toTime)
            {
                if (TryCalculateSumBetween(now.AddMinutes(-1), data, fromTime, toTime, out Data.Interfaces.IStatistic sum))
                {
                    var newest = PastHour.GetLastOrDefault();

                    // First (or after crash)
                    DateTime minuteIndex = newest != null ? newest.LogDateTime.AddMinutes(1) : now.AddMinutes(-60);

                    // Replace eventual missing values with NaN
                    AddMissingValues(PastType.Hour, data, fromTime, minuteIndex, 1);

                    // The gap slots are queued before this value so the queue stays in time order.
                    PastHour.Enqueue(sum);

                    // If 15 min dataset is too old, update that as well.
                    PushDayData(now);

                    // LastUpdated is set only after a value is stored, so a failed attempt is
                    // retried on the next call.
                    LastUpdated = now;
                }
            }
        }

        /// <summary>
        /// Closes a quarter hour once PastHour can supply it. new15Min is the latest minute 8, 23,
        /// 38 or 53. The window (new15Min-15.5 min, new15Min-30 s] holds the fifteen minute
        /// entries, and the result is stamped new15Min-8 min. Example: now 10:30 gives new15Min
        /// 10:23, the window 10:07:30 to 10:22:30, minute entries 10:08 to 10:22, and the stamp
        /// 10:15. Comparing against the newest entry plus 15 minutes keeps a quarter from being
        /// stored twice.
        /// </summary>
        public void PushDayData(DateTime now)
        {
            var newest = PastDay.GetLastOrDefault();
            var new15Min = GetEach15Min(now);

            if (newest is null || newest.LogDateTime.AddMinutes(15) < new15Min)
            {
                var fromTime = new15Min.AddSeconds(-930);
                var toTime = new15Min.AddSeconds(-30);

                var hourData = PastHour.GetData();

                // Waits until PastHour reaches the window end, so the quarter is complete.
                if (hourData[hourData.Count - 1].LogDateTime >= toTime)
                {
                    if (TryCalculateSumBetween(new15Min.AddMinutes(-8), hourData, fromTime, toTime, out Data.Interfaces.IStatistic sum))
                    {
                        var newestPastDay15Min = PastDay.GetLastOrDefault();

                        // On an empty PastDay, the gap fill starts one day before the new stamp.
                        var startFrom = newestPastDay15Min != null ? newestPastDay15Min.LogDateTime.AddMinutes(15) : new15Min.AddMinutes(-8).AddDays(-1);

                        // Replace eventual missing values with NaN
                        AddMissingValues(PastType.Day, hourData, fromTime, startFrom, 15);

                        // Start with archiving the latest minute data.
                        PastDay.Enqueue(sum);

                        // PushWeekData is given new15Min, not now, so two-hour slots follow the
                        // quarter-hour grid.
                        PushWeekData(new15Min);
                    }
                }
            }
        }

        /// <summary>
        /// Moves now back to the most recent minute 8, 23, 38 or 53. Example: for 10:30, (30-8)%15
        /// = 7, so the result is 10:23.
        /// </summary>
        public static DateTime GetEach15Min(DateTime now)
        {
            return now.AddMinutes(-((((now.Minute - 8) % 15) + 15) % 15));
        }

        /// <summary>
        /// Clears the minutes and rounds an odd hour up to the next even one: 13:45 becomes 14:00,
        /// and 14:20 stays 14:00. Seconds and smaller units are left as they are.
        /// </summary>
        public static DateTime GetEach2Hour(DateTime now)
        {
            now = now.AddMinutes(-(now.Minute));
            return now.AddHours(now.Hour % 2);
        }

        /// <summary>
        /// Closes a two-hour slot from PastDay. The stamp is the even hour two hours before
        /// GetEach2Hour(now), and the window (stamp-1 h, stamp+1 h] collects the eight quarter-hour
        /// entries around it. Example: now 14:08 gives 14:00, the stamp 12:00 and the window 11:00
        /// to 13:00, so the slot waits until PastDay holds the 13:00 entry.
        /// </summary>
        public void PushWeekData(DateTime now)
        {
            var newest = PastWeek.GetLastOrDefault();

            var new2Hour = GetEach2Hour(now);

            // -2 means one hour for "every 2 hour", and one hour for "last hour".
            new2Hour = new2Hour.AddHours(-2);

            if (newest is null || newest.LogDateTime.AddHours(2) < new2Hour)
            {
                var fromTime = new2Hour.AddHours(-1);
                var toTime = new2Hour.AddHours(1);

                var dayData = PastDay.GetData();

                if (dayData[dayData.Count - 1].LogDateTime >= toTime)
                {
                    if (TryCalculateSumBetween(new2Hour, dayData, fromTime, toTime, out Data.Interfaces.IStatistic sum))
                    {
                        var newestPastWeek = PastWeek.GetLastOrDefault();

                        // On an empty PastWeek, the gap fill starts seven days before the new
                        // stamp.
                        var startFrom = newestPastWeek != null ? newestPastWeek.LogDateTime.AddHours(2) : new2Hour.AddDays(-7);

                        // Replace eventual missing values with NaN
                        AddMissingValues(PastType.Week, dayData, fromTime, startFrom, 120);

                        // Finally, lets add the actual data.
                        PastWeek.Enqueue(sum);
                    }
                }
            }
        }

        /// <summary>
        /// Replace missing values with NaN to have a stright line between last and new sum
        /// </summary>
        private void AddMissingValues(PastType forType, List<Data.Interfaces.IStatistic> data, DateTime minStart, DateTime newest, int dataIntervalMinutes)
        {
            // half intervall, half a minute
            var thirtySeconds = dataIntervalMinutes * 30;

            // Steps from the next expected slot up to, but not including, the current window
            // start, one interval at a time. For each slot it aggregates a window of half an
            // interval on each side: ±30 s for minutes, ±450 s for quarters. The result is queued
            // even when the try fails, so a slot with samples gets their aggregate and an empty
            // slot gets the NaN placeholder. Example: newest 10:25 and minStart 10:28:30 queue
            // 10:25, 10:26, 10:27 and 10:28. If newest is already at or past minStart, nothing is
            // queued.
            for (; newest < minStart; newest = newest.AddMinutes(dataIntervalMinutes))
            {
                _ = TryCalculateSumBetween(newest, data, newest.AddSeconds(-thirtySeconds), newest.AddSeconds(thirtySeconds), out Data.Interfaces.IStatistic missingValue);

                if (forType == PastType.Hour)
                {
                    PastHour.Enqueue(missingValue);
                }
                else if (forType == PastType.Day)
                {
                    PastDay.Enqueue(missingValue);
                }
                else if (forType == PastType.Week)
                {
                    PastWeek.Enqueue(missingValue);
                }
            }
        }

        /// <summary>
        /// Chooses the aggregation from the exact runtime type of the first element and casts every
        /// element to that type, so the list must be non-empty and hold a single statistic type.
        /// </summary>
        private static bool TryCalculateSumBetween(DateTime logDateTime, List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime, out Data.Interfaces.IStatistic sumToEnqueue)
        {
            var type = data[0].GetType();

            if (type == typeof(Data.Interfaces.ThrottlingStatistic))
            {
                return TryCalculateThrottlingSum(logDateTime, data, startDateTime, endDateTime, out sumToEnqueue);
            }
            else if (type == typeof(SpoolStatistic))
            {
                return TryCalculateSpoolSum(logDateTime, data, startDateTime, endDateTime, out sumToEnqueue);
            }
            else if (type == typeof(TrackingDataStatistic))
            {
                return TryCalculateTrackingDataSum(logDateTime, data, startDateTime, endDateTime, out sumToEnqueue);
            }

            // Shouldn't happen
            sumToEnqueue = null;
            return false;
        }

        /// <summary>
        /// Returns true whenever at least one sample falls in the window, even if all of its states
        /// were NaN; in that case the result's states are NaN as well.
        /// </summary>
        private static bool TryCalculateThrottlingSum(DateTime logDateTime, List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime, out Data.Interfaces.IStatistic sumToEnqueue)
        {
            var (statisticsCount, deliveryStateGroups, publishingStateGroups) = ProcessThrottlingStatistics(data, startDateTime, endDateTime);
            
            if (statisticsCount > 0)
            {
                sumToEnqueue = CreateThrottlingResult(logDateTime, (statisticsCount, deliveryStateGroups, publishingStateGroups));
                return true;
            }

            sumToEnqueue = CreateEmptyThrottlingStatistic(logDateTime);
            return false;
        }

        /// <summary>
        /// Counts the samples in (start, end] and tallies how often each delivery state and each
        /// publishing state occurs. NaN states still count as samples but are not tallied.
        /// </summary>
        private static (int statisticsCount, Dictionary<double, int> deliveryStateGroups, Dictionary<double, int> publishingStateGroups) 
            ProcessThrottlingStatistics(List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime)
        {
            var statisticsCount = 0;
            var deliveryStateGroups = new Dictionary<double, int>();
            var publishingStateGroups = new Dictionary<double, int>();
            
            for (int i = 0; i < data.Count; i++)
            {
                var item = (Data.Interfaces.ThrottlingStatistic)data[i];

                if (item.LogDateTime > startDateTime && item.LogDateTime <= endDateTime)
                {
                    statisticsCount++;
                    UpdateStateGroup(deliveryStateGroups, item.MessageDeliveryThrottlingState);
                    UpdateStateGroup(publishingStateGroups, item.MessagePublishingThrottlingState);
                }
            }
            
            return (statisticsCount, deliveryStateGroups, publishingStateGroups);
        }

        private static void UpdateStateGroup(Dictionary<double, int> stateGroups, double state)
        {
            // Skipping NaN keeps missing readings from winning the vote.
            if (!double.IsNaN(state))
            {
                if (stateGroups.ContainsKey(state))
                {
                    stateGroups[state]++;
                }
                else
                {
                    stateGroups[state] = 1;
                }
            }
        }

        private static Data.Interfaces.ThrottlingStatistic CreateThrottlingResult(DateTime logDateTime, 
            (int statisticsCount, Dictionary<double, int> deliveryStateGroups, Dictionary<double, int> publishingStateGroups) stateGroups)
        {
            var result = CreateEmptyThrottlingStatistic(logDateTime);
            result.MessageDeliveryThrottlingState = GetMostFrequentState(stateGroups.deliveryStateGroups);
            result.MessagePublishingThrottlingState = GetMostFrequentState(stateGroups.publishingStateGroups);
            return result;
        }

        /// <summary>
        /// Returns the state with the highest tally; on a tie the state enumerated first wins,
        /// because only a strictly larger count replaces it. Example: tallies {0: 5, 2: 3} give 0.
        /// An empty dictionary gives NaN.
        /// </summary>
        private static double GetMostFrequentState(Dictionary<double, int> stateGroups)
        {
            if (stateGroups.Count == 0)
            {
                return double.NaN;
            }

            var mostFrequentState = double.NaN;
            var maxLength = 0;
            
            foreach (var group in stateGroups)
            {
                if (group.Value > maxLength)
                {
                    maxLength = group.Value;
                    mostFrequentState = group.Key;
                }
            }
            
            return mostFrequentState;
        }

        /// <summary>
        /// Aggregated entries always carry NaN durations; only the two states are carried over.
        /// </summary>
        private static Data.Interfaces.ThrottlingStatistic CreateEmptyThrottlingStatistic(DateTime logDateTime)
        {
            return new Data.Interfaces.ThrottlingStatistic()
            {
                LogDateTime = logDateTime,
                MessageDeliveryThrottlingState = double.NaN,
                MessageDeliveryThrottlingStateDuration = double.NaN,
                MessagePublishingThrottlingState = double.NaN,
                MessagePublishingThrottlingStateDuration = double.NaN
            };
        }

        /// <summary>
        /// Mean spool count of the non-NaN samples in (start, end]; for example 10, 20 and NaN give
        /// 15. With no such samples it returns false together with an entry holding NaN.
        /// </summary>
        private static bool TryCalculateSpoolSum(DateTime logDateTime, List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime, out Data.Interfaces.IStatistic sumToEnqueue)
        {
            var (sum, count) = CalculateSpoolAggregates(data, startDateTime, endDateTime);
            
            if (count > 0)
            {
                sumToEnqueue = new SpoolStatistic()
                {
                    LogDateTime = logDateTime,
                    SpoolCount = sum / count
                };
                return true;
            }

            sumToEnqueue = new SpoolStatistic()
            {
                LogDateTime = logDateTime,
                SpoolCount = double.NaN
            };
            return false;
        }

        private static (double sum, int count) CalculateSpoolAggregates(List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime)
        {
            double sum = 0;
            var count = 0;
            
            for (int i = 0; i < data.Count; i++)
            {
                var item = (SpoolStatistic)data[i];
                
                if (!double.IsNaN(item.SpoolCount))
                {
                    // Shorter than one minute => add
                    if (item.LogDateTime > startDateTime && item.LogDateTime <= endDateTime)
                    {
                        sum += item.SpoolCount;
                        count++;
                    }
                }
            }
            
            return (sum, count);
        }

        /// <summary>
        /// Mean tracking-data count of the non-NaN samples in (start, end]; for example 4, 8 and
        /// NaN give 6. With no such samples it returns false together with an entry holding NaN.
        /// </summary>
        private static bool TryCalculateTrackingDataSum(DateTime logDateTime, List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime, out Data.Interfaces.IStatistic sumToEnqueue)
        {
            var (sum, count) = CalculateTrackingDataAggregates(data, startDateTime, endDateTime);
            
            if (count > 0)
            {
                sumToEnqueue = new TrackingDataStatistic()
                {
                    LogDateTime = logDateTime,
                    TrackingDataCount = sum / count
                };
                return true;
            }

            sumToEnqueue = new TrackingDataStatistic()
            {
                LogDateTime = logDateTime,
                TrackingDataCount = double.NaN
            };
            return false;
        }

        private static (double sum, int count) CalculateTrackingDataAggregates(List<Data.Interfaces.IStatistic> data, DateTime startDateTime, DateTime endDateTime)
        {
            double sum = 0;
            var count = 0;
            
            for (int i = 0; i < data.Count; i++)
            {
                var item = (TrackingDataStatistic)data[i];

                if (!double.IsNaN(item.TrackingDataCount))
                {
                    // Shorter than one minute => add
                    if (item.LogDateTime > startDateTime && item.LogDateTime <= endDateTime)
                    {
                        sum += item.TrackingDataCount;
                        count++;
                    }
                }
            }
            
            return (sum, count);
        }
    }
}
