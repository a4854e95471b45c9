/*
 * Holds settings for one monthly alert window: day range, warning and error thresholds, and an
 * optional clear date. The computed property reports whether alerts are suppressed because that
 * clear date falls within a month of the current window's start.
 */
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Newtonsoft.Json;
using System;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class MonthlyInterval
    {
        public string ClearDateTime { get; set; }
        public string Description { get; set; }
        public int EndDay { get; set; }
        public MinMax Error { get; set; }
        public string NameFromView { get; set; }
        public int StartDay { get; set; }
        public MinMax Warning { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Computed on each read, so it is kept out of serialized settings.
        /// </summary>
        [JsonIgnore]
        public bool SuppressAlertsInPeriod
        {
            get
            {
                var dt = SourceManager.GetDatesForMonthlyInterval(DateTime.UtcNow, this);

                if (!string.IsNullOrWhiteSpace(this.ClearDateTime)
                    && NonEventsHelper.TryParseDate(this.ClearDateTime, out DateTime clearDateTime))
                {
                    // Both bounds are strict, so a clear date exactly at Start or Start plus one
                    // month does not suppress.
                    return (clearDateTime > dt.Start && clearDateTime < dt.Start.AddMonths(1));
                }

                // A missing or unparseable clear date never suppresses alerts.
                return false;
            }
        }
    }
}
