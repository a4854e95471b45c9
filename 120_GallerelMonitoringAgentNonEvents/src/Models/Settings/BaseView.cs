/*
 * Shared settings for non-event and ack/nak views, plus the bookkeeping that records each run's
 * duration into a DurationStatistics object. SetHighWaterMark picks the NonEvents or the AckNaks
 * list by the isNonEvent flag and looks for the entry whose Name matches this view's Name. It then
 * either appends a new entry or updates the found one in place. One UtcNow value stamps the entry,
 * and HasSchedule is recomputed on every call from SchedulingEnabled and the interval count.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public abstract class BaseView : IBaseView
    {
        public int AuthenticationType { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public List<IgnoreDate> IgnoreDates { get; set; }

        public Impersonation Impersonation { get; set; }

        public OAuthSettings OAuthSettings { get; set; }

        /// <summary>
        /// JsonIgnore keeps this id out of both serialized output and deserialized input.
        /// </summary>
        [JsonIgnore]
        public string LogViewId { get; set; }

        public string Name { get; set; }

        public bool SchedulingEnabled { get; set; }

        /// <summary>
        /// Starts as an empty list so the Count checks in the statistics methods work on a new
        /// view; if it is set to null, those checks throw.
        /// </summary>
        public List<ScheduleInterval> SchedulingIntervals { get; set; } = new List<ScheduleInterval>();

        public string URI { get; set; }

        /// <summary>
        /// Duration is stored as given, with no unit conversion, and the statistics display reads
        /// MaxDuration as milliseconds. The three interval flags matter only on the non-event path
        /// and default to false. The caller's durationStatistics object is changed in place, and a
        /// null one throws.
        /// </summary>
        internal void SetHighWaterMark(long duration, DurationStatistics durationStatistics, bool isNonEvent, bool isFullInterval = false, bool hasPartialIntervals = false, bool hasMonthlyIntervals = false)
        {
            DateTime now = DateTime.UtcNow;

            if (isNonEvent)
            {
                UpdateNonEventStatistics(duration, durationStatistics, now, isFullInterval, hasPartialIntervals, hasMonthlyIntervals);                
            }
            else
            {
                UpdateAckNakStatistics(duration, durationStatistics, now);                
            }
        }

        private void UpdateNonEventStatistics(long duration, DurationStatistics durationStatistics, DateTime now, bool isFullInterval, bool hasPartialIntervals, bool hasMonthlyIntervals)
        {
            // Check if any existing statistics are available for this view
            var item = durationStatistics.NonEvents.FirstOrDefault(n => n.Name == this.Name);

            // No existing statistics found, create a new one
            if (item == null)
            {
                durationStatistics.NonEvents.Add(CreateNonEventStatistic(duration, now, isFullInterval, hasPartialIntervals, hasMonthlyIntervals));

                return;
            }

            // Existing statistics found, update the entry
            UpdateExistingNonEventStatistic(item, duration, now, isFullInterval, hasPartialIntervals, hasMonthlyIntervals);
        }

        private void UpdateAckNakStatistics(long duration, DurationStatistics durationStatistics, DateTime now)
        {
            // Check if any existing statistics are available for this view
            var item = durationStatistics.AckNaks.FirstOrDefault(n => n.Name == this.Name);

            // No existing statistics found, create a new one
            if (item == null)
            {
                durationStatistics.AckNaks.Add(CreateAckNakStatistic(duration, now));

                return;
            }

            // Existing statistics found, update the entry
            UpdateExistingAckNakStatistic(item, duration, now);
        }

        /// <summary>
        /// Max and last duration both start at this first run's value, so a view's first run is its
        /// own high-water mark.
        /// </summary>
        private DurationStatistic CreateNonEventStatistic(long duration, DateTime now, bool isFullInterval, bool hasPartialIntervals, bool hasMonthlyIntervals)
        {
            // Create a new statistic entry
            var item = new DurationStatistic
            {
                Name = this.Name,
                MaxDuration = duration,
                LastDuration = duration,
                HasSchedule = this.SchedulingEnabled && this.SchedulingIntervals.Count > 0,
                LastRunAt = now,
                IsFullInterval = isFullInterval,
                HasPartialIntervals = hasPartialIntervals,
                HasMonthlyIntervals = hasMonthlyIntervals
            };

            return item;
        }

        /// <summary>
        /// The three interval flags stay false, so ack/nak entries show no interval icons.
        /// </summary>
        private DurationStatistic CreateAckNakStatistic(long duration, DateTime now)
        {
            // Create a new statistic entry
            var item = new DurationStatistic
            {
                Name = this.Name,
                MaxDuration = duration,
                HasSchedule = this.SchedulingEnabled && this.SchedulingIntervals.Count > 0,
                LastRunAt = now,
                LastDuration = duration
            };

            return item;
        }

        /// <summary>
        /// If MaxDuration is 5000 and a run takes 3000, max stays 5000 and LastDuration becomes
        /// 3000; a run of 8000 raises max to 8000. Max never goes down.
        /// </summary>
        private void UpdateExistingNonEventStatistic(DurationStatistic item, long duration, DateTime now, bool isFullInterval, bool hasPartialIntervals, bool hasMonthlyIntervals)
        {
            // Current run took longer then previous
            if (duration > item.MaxDuration)
            {
                item.MaxDuration = duration;
            }

            item.LastDuration = duration;
            item.HasSchedule = this.SchedulingEnabled && this.SchedulingIntervals.Count > 0;
            item.LastRunAt = now;
            // The interval flags are overwritten rather than combined, so they describe only the
            // latest run.
            item.IsFullInterval = isFullInterval;
            item.HasPartialIntervals = hasPartialIntervals;
            item.HasMonthlyIntervals = hasMonthlyIntervals;
        }

        /// <summary>
        /// Follows the same high-water rule as the non-event path but leaves the entry's interval
        /// flags untouched.
        /// </summary>
        private void UpdateExistingAckNakStatistic(DurationStatistic item, long duration, DateTime now)
        {
            // Current run took longer then previous
            if (duration > item.MaxDuration)
            {
                item.MaxDuration = duration;
            }

            item.HasSchedule = this.SchedulingEnabled && this.SchedulingIntervals.Count > 0;
            item.LastRunAt = now;
            item.LastDuration = duration;
        }
    }
}
