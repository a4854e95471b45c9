/*
 * Carries one page of grouped events for a view, together with the settings that produced it. Each
 * GroupDetails holds its EventDetails rows, and the result adds paging, page-size options,
 * schedules, ignore dates and the log search description. Collections and nested settings start as
 * empty instances, so a template can iterate them without null checks. LogApiSearch is the
 * exception: it is declared non-null but starts unset, so the builder must assign it before
 * rendering. HasSchedule and ScheduleCount can only be set from inside the assembly.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class EventGroupListResult
    {
        public string ClearDateTimeUTC { get; set; } = string.Empty;
        public string ClearDateTimeUntilMidnight { get; set; } = string.Empty;
        public int ColSpan { get; set; }
        public string Description { get; set; } = string.Empty;
        public string GraceIcon { get; set; } = string.Empty;
        public string GraceDisplay { get; set; } = string.Empty;
        public string GraceTitle { get; set; } = string.Empty;
        public bool HasSchedule { get; internal set; }
        public List<GroupDetails> Groups { get; set; } = new List<GroupDetails>();
        public List<IgnoreDate> IgnoreDates { get; set; } = new List<IgnoreDate>();
        public string LogViewIdHref { get; set; } = string.Empty;
        public string LogViewIdHrefQuery { get; set; } = string.Empty;
        public LogApiSearchViewModel LogApiSearch { get; set; } = null!;
        public string LogViewName { get; set; } = string.Empty;
        public int MaxNumberOfGroups { get; set; }
        public MaxEventsPerGroupSetting MaxEventsPerGroupSetting { get; set; } = new MaxEventsPerGroupSetting();
        public int NumberOfEvents { get; set; }
        public int NumberOfEventsAfterClearTime { get; set; }
        public List<ScheduleViewModel> Schedules { get; set; } = new List<ScheduleViewModel>();
        public int ScheduleCount { get; internal set; }
        public string SearchFieldName { get; set; } = string.Empty;
        public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new SearchTimeSpanViewModel();
        public List<object> Settings { get; set; } = new List<object>();
        public bool ShowEndPoint { get; set; }
        public bool ShowInfoMessage { get; set; }
        public bool ShowPaging { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so a missing total stays distinct from a count of zero.
        /// </summary>
        public long? TotalGroups { get; set; }
        public string AuthenticationMethod { get; set; } = string.Empty;
        public PaginationViewModel Pagination { get; set; } = new PaginationViewModel();
        public List<PageSizeOption> PageSizes { get; set; } = new List<PageSizeOption>();
        public string TotalGroupsDisplay { get; set; } = string.Empty;
        public string GroupCountSummary { get; set; } = string.Empty;
        public string EmptyPageMessage { get; set; } = string.Empty;
        public string ScanTruncatedMessage { get; set; } = string.Empty;
        public bool CountsCoverThisPageOnly { get; set; }
        public bool ScanTruncated { get; set; }

        /// <summary>
        /// Position and text of one ignore date. The full and partial interval edit and view models
        /// reuse this nested type for their own ignore-date lists.
        /// </summary>
        public class IgnoreDate
        {
            public int Index { get; set; }
            public string Date { get; set; } = string.Empty;
        }
    }

    /// <summary>
    /// A plain copy of the group cap's shape. It starts disabled, with both counts zero.
    /// </summary>
    public class MaxEventsPerGroupSetting
    {
        public bool Enabled { get; set; }
        public int ErrorCount { get; set; }
        public int WarningCount { get; set; }
    }
}
