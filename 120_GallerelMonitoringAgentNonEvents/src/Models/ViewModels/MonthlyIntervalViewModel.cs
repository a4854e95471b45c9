/*
 * View model for one monthly interval: thresholds and log texts as strings, links, an event count,
 * the search window, schedules and a clear time. ClearTime turns ClearDateTime into round-trip ISO
 * 8601 text, and ClearTimeUTC adds a label in front.
 */
using System.Collections.Generic;
namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class MonthlyIntervalViewModel
    {
        public MonthlyIntervalViewModel()
        {
            Schedules = new List<ScheduleViewModel>();
        }

        public System.DateTime ClearDateTime { get; set; }

        public string ClearTime
        {
            get
            {
                // MinValue means no clear time and yields an empty string, so ClearTimeUTC then
                // reads just "UTC: ".
                if (this.ClearDateTime == System.DateTime.MinValue)
                {
                    return string.Empty;
                }

                // The round-trip format writes seven fractional digits and reflects the DateTime
                // kind: Z for Utc, an offset for Local and nothing for Unspecified.
                return this.ClearDateTime.ToString("o");
            }
        }

        public string ClearTimeUTC => "UTC: " + ClearTime;

        public string Description { get; set; }
        
        public string ErrorLogText { get; set; }
        
        public string ErrorThresholdMax { get; set; }
        
        public string ErrorThresholdMin { get; set; }
        
        public bool HasSchedule { get; set; }
        
        public bool InsideInterval { get; set; }

        /// <summary>
        /// href
        /// </summary>
        public string LogViewIdHref { get; set; }

        public string LogViewIdHrefQuery { get; set; }

        public long NumberOfEvents { get; set; }
        
        /// <summary>
        /// ResourceName can be set only inside this assembly.
        /// </summary>
        public string ResourceName { get; internal set; }
        public int ScheduleCount { get; set; }
        
        public List<ScheduleViewModel> Schedules { get; set; }

        public SearchTimeSpanViewModel SearchTimeSpan { get; set; }
        
        public bool SuppressAlertsInPeriod { get; set; }

        /// <summary>
        /// Expecting hh:mm:ss
        /// </summary>
        public string TimeSpan { get; set; }

        public string TimeSpanToolTip { get; set; }

        public string Title { get; set; }
        
        public string AuthenticationMethod { get; set; }
        
        public string WarningLogText { get; set; }
        
        public string WarningThresholdMax { get; set; }
        
        public string WarningThresholdMin { get; set; }
    }
}
