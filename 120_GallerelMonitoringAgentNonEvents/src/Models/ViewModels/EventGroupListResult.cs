/*
 * View model for one event-group listing: view text, links, grouped results, the search window,
 * schedules and indexed ignore dates. A separate MaxEventsPerGroupSetting class holds the
 * per-group warning and error counts.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class EventGroupListResult
    {
        /// <summary>
        /// Ignore dates, the group-limit setting and schedules start non-null, while Groups and
        /// Settings stay null until assigned.
        /// </summary>
        public EventGroupListResult()
        {
            IgnoreDates = new List<IgnoreDate>();
            this.MaxEventsPerGroupSetting = new MaxEventsPerGroupSetting();
            Schedules = new List<ScheduleViewModel>();
        }

        public string ClearDateTimeUTC { get; set; }
        public int ColSpan { get; set; }
        public string Description { get; set; }
        public string GraceInfo { get; set; }
        public string GraceTimeSpan { get; set; }
        public List<GroupDetails> Groups { get; set; }
        /// <summary>
        /// HasSchedule and ScheduleCount can be set only inside this assembly.
        /// </summary>
        public bool HasSchedule { get; internal set; }

        public List<IgnoreDate> IgnoreDates { get; set; }

        public string LogViewIdHref { get; set; }
        public string LogViewIdHrefQuery { get; set; }
        public string LogViewName { get; set; }

        public MaxEventsPerGroupSetting MaxEventsPerGroupSetting { get; set; }

        public int MaxNumberOfGroups { get; set; }

        public int NumberOfEvents { get; set; }

        public int ScheduleCount { get; internal set; }

        public List<ScheduleViewModel> Schedules { get; set; }

        public string SearchFieldName { get; set; }

        public SearchTimeSpanViewModel SearchTimeSpan { get; set; }

        public List<object> Settings { get; set; }

        public bool ShowEndPoint { get; set; }

        public bool ShowInfoMessage { get; set; }
        
        public string Title { get; set; }
        
        public string AuthenticationMethod { get; set; }

        /// <summary>
        /// This nested IgnoreDate adds an Index and is not the Models.IgnoreDate type; inside this
        /// class the short name refers to the nested one.
        /// </summary>
        public class IgnoreDate
        {
            public string Date { get; set; }

            public int Index { get; set; }
        }
    }

    /// <summary>
    /// Starts disabled with zero counts.
    /// </summary>
    public class MaxEventsPerGroupSetting
    {
        public bool Enabled { get; set; }

        public int ErrorCount { get; set; }

        public int WarningCount { get; set; }
    }
}
