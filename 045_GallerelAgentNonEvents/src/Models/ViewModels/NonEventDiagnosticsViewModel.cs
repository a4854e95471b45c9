/*
 * Builds the data behind the diagnostics page: the window and verdict texts, then a Timeline in
 * which each entry pairs a Marker with a Block that lists its events. Settings, ignore dates and
 * schedules sit beside the timeline, and RowsPerBlockOptions lists the choices for RowsPerBlock.
 * Every text and every list starts empty, so a partly filled model still renders.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    // The preview Diagnostics page: a timeline of the search window around one collection run, with the matching
    // events listed in the blocks they fall in, each explained by the gate the agent gave it.
    public class NonEventDiagnosticsViewModel
    {
        public SearchTimeSpanViewModel Window { get; set; } = new SearchTimeSpanViewModel();
        /// <summary>
        /// Kept apart from Window, which is never null, so the page can tell an unset window from a
        /// real one.
        /// </summary>
        public bool HasWindow { get; set; }
        public string Title { get; set; } = string.Empty;
        public string ExperimentalNotice { get; set; } = string.Empty;
        public string ConfigurationName { get; set; } = string.Empty;
        public string ViewName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public string LogViewName { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to "Interval" when the caller sets no span name.
        /// </summary>
        public string SpanName { get; set; } = "Interval";

        // The host's UTC offset where the agent runs. Empty leaves the label off.
        public string HostTimeZone { get; set; } = string.Empty;

        // "events" for an uncategorized view, "sessions" for a categorized one - the noun between the verdict's count and
        // the coverage line's, so the two are never misread as events when the unit is whole sessions.
        public string CountUnit { get; set; } = "events";
        public string AgentCountDisplay { get; set; } = string.Empty;
        public string Evaluation { get; set; } = string.Empty;
        public string EvaluationIcon { get; set; } = string.Empty;
        public string EvaluationLogText { get; set; } = string.Empty;
        public string WarningThresholdDisplay { get; set; } = string.Empty;
        public string ErrorThresholdDisplay { get; set; } = string.Empty;
        public bool SchedulingEnabled { get; set; }
        public string GateMessage { get; set; } = string.Empty;
        public string WindowOpenNotice { get; set; } = string.Empty;
        /// <summary>
        /// Zero unless set; the selectable values come from RowsPerBlockOptions.
        /// </summary>
        public int RowsPerBlock { get; set; }
        public string PresetTimeIntervalNotice { get; set; } = string.Empty;
        public string PresetEventsNotice { get; set; } = string.Empty;
        public string GroupedNotice { get; set; } = string.Empty;
        public List<ScheduleViewModel> Schedules { get; set; } = new List<ScheduleViewModel>();
        public string LastQueryUtc { get; set; } = string.Empty;
        public string ScheduleNotice { get; set; } = string.Empty;
        public List<NonEventDiagnosticsTimelineEntry> Timeline { get; set; } = new List<NonEventDiagnosticsTimelineEntry>();
        public List<NonEventDiagnosticsSetting> Settings { get; set; } = new List<NonEventDiagnosticsSetting>();
        public List<NonEventDiagnosticsIgnoreDate> IgnoreDates { get; set; } = new List<NonEventDiagnosticsIgnoreDate>();
        /// <summary>
        /// Starts true, unlike the other flags here, which start false.
        /// </summary>
        public bool IgnoreDatesApply { get; set; } = true;
        public List<PageSizeOption> RowsPerBlockOptions { get; set; } = new List<PageSizeOption>();
    }

    /// <summary>
    /// One timeline step. Both parts are declared non-null but start unset, so the builder must
    /// fill each one before the template reads it.
    /// </summary>
    public class NonEventDiagnosticsTimelineEntry
    {
        public NonEventDiagnosticsMarker Marker { get; set; } = null!;
        public NonEventDiagnosticsBlock Block { get; set; } = null!;
    }

    /// <summary>
    /// A point on the timeline, with its time as local and UTC text and an explanation that goes
    /// with the label.
    /// </summary>
    public class NonEventDiagnosticsMarker
    {
        public string Label { get; set; } = string.Empty;
        public string Explanation { get; set; } = string.Empty;
        public string Time { get; set; } = string.Empty;
        public string TimeUtc { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
    }

    /// <summary>
    /// Counted and HasEvents are set by the builder and are not derived from Count or Events, so
    /// they must be kept in step with those values.
    /// </summary>
    public class NonEventDiagnosticsBlock
    {
        public bool Counted { get; set; }
        public long Count { get; set; }
        public bool HasEvents { get; set; }
        public string VerdictLabel { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string CountDisplay { get; set; } = string.Empty;
        public string MoreNotice { get; set; } = string.Empty;
        public List<NonEventDiagnosticsEvent> Events { get; set; } = new List<NonEventDiagnosticsEvent>();
        public string LogViewIdHrefQuery { get; set; } = string.Empty;
        public string LogViewIdHref { get; set; } = string.Empty;
    }

    /// <summary>
    /// One matching event as display text: local and UTC times, message type, endpoint name and
    /// address, agent name and interchange id.
    /// </summary>
    public class NonEventDiagnosticsEvent
    {
        public string LogDateTime { get; set; } = string.Empty;
        public string LogDateTimeUtc { get; set; } = string.Empty;
        public string MessageTypeName { get; set; } = string.Empty;
        public string EndpointName { get; set; } = string.Empty;
        public string EndpointUri { get; set; } = string.Empty;
        public string LogAgentName { get; set; } = string.Empty;
        public string ApplicationInterchangeId { get; set; } = string.Empty;
    }

    /// <summary>
    /// A label and value pair for the settings table.
    /// </summary>
    public class NonEventDiagnosticsSetting
    {
        public string Label { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Matched flags this date for the page; the builder decides how it is set.
    /// </summary>
    public class NonEventDiagnosticsIgnoreDate
    {
        public int Index { get; set; }
        public string Date { get; set; } = string.Empty;
        public bool Matched { get; set; }
    }

    /// <summary>
    /// One choice in a page-size selector, with Selected marking the current choice.
    /// EventGroupListResult.PageSizes and RowsPerBlockOptions both use it.
    /// </summary>
    public class PageSizeOption
    {
        public int Value { get; set; }
        public bool Selected { get; set; }
    }
}
