/*
 * Carries pre-formatted strings, counts and flags for a Mustache-rendered report page, so
 * templates only print values and test flags. The root model holds header metadata, filter
 * navigation, paging state and the rows for one snapshot. Each row is a SegmentsReportEntry
 * wrapping its group model.
 */
using System.Collections.Generic;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Root AckNak segments report view model.
/// </summary>
public class AckNakSegmentsReportViewModel
{
    /// <summary>Title shown on the page.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Configured log-view name.</summary>
    public string LogViewName { get; set; } = string.Empty;

    public string EvaluatedAt { get; set; } = string.Empty;

    /// <summary>UTC timestamp of the shared evaluation snapshot.</summary>
    public string EvaluatedAtUTC { get; set; } = string.Empty;

    /// <summary>Empty state such as a missing schedule.</summary>
    public string Notice { get; set; } = string.Empty;

    /// <summary>Unavailable state such as manual-only scheduling or invalid stored selection.</summary>
    public bool Unavailable { get; set; }

    /// <summary>
    /// Mustache has no comparison operators, so a boolean is kept beside the count for templates to
    /// branch on.
    /// </summary>
    public bool HasSchedule { get; set; }
    public int ScheduleCount { get; set; }
    /// <summary>
    /// This has no initializer, unlike most members here, so it stays null until assigned and
    /// templates must allow for that.
    /// </summary>
    public AckNakSegmentsVisualizationViewModel Configuration { get; set; }
    public bool SegmentsMode { get; set; }

    /// <summary>Evaluation time range.</summary>
    public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();
    public string LogViewIdHref { get; set; } = string.Empty;
    public string LogViewIdHrefQuery { get; set; } = string.Empty;

    /// <summary>Groups removed by saved ignore rules.</summary>
    public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = [];
    /// <summary>
    /// Defaults to a new instance, so it is never null even when no setting is applied.
    /// </summary>
    public MaxEventsPerGroupSetting MaxEventsPerGroupSetting { get; set; } = new();
    /// <summary>
    /// Display strings are formatted before rendering because templates cannot format numbers.
    /// </summary>
    public string TotalGroupsDisplay { get; set; } = string.Empty;
    public string ScanTruncatedMessage { get; set; } = string.Empty;

    /// <summary>Entries across every selected filter for this cached snapshot.</summary>
    public List<SegmentsReportEntry> Groups { get; set; } = [];

    public List<SegmentsReportFilter> Filters { get; set; } = [];
    public string ActiveFilter { get; set; } = string.Empty;
    public string ClearDateTimeUTC { get; set; } = string.Empty;
    /// <summary>
    /// A separate flag, because a template cannot derive from Pagination whether paging controls
    /// should appear.
    /// </summary>
    public bool ShowPaging { get; set; }
    public PaginationViewModel Pagination { get; set; } = new();
    public List<PageSizeOption> PageSizes { get; set; } = [];
    public string GroupCountSummary { get; set; } = string.Empty;
    public string EmptyPageMessage { get; set; } = string.Empty;
}

/// <summary>
/// Visible filter navigation segment.
/// </summary>
public class SegmentsReportFilter
{
    /// <summary>Stable route key.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Label containing the count.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Screen-reader caption containing the count.</summary>
    public string Caption { get; set; } = string.Empty;

    /// <summary>Native tooltip text.</summary>
    public string Description { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    /// <summary>
    /// The numeric count is kept apart from Label and Caption, which already embed it as text.
    /// </summary>
    public int Count { get; set; }
    /// <summary>
    /// Disabled and Active are per-segment flags because a template cannot compare Key with the
    /// root ActiveFilter itself.
    /// </summary>
    public bool Disabled { get; set; }
    public bool Active { get; set; }
}

/// <summary>
/// Timeline or segments entry shown in the report.
/// </summary>
public class SegmentsReportEntry
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string StatusIcon { get; set; } = string.Empty;
    public string StatusWord { get; set; } = string.Empty;
    public string Classes { get; set; } = string.Empty;
    public string ExclusionTitle { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    /// <summary>
    /// Each count has a matching title string, so numbers and their wording travel together.
    /// </summary>
    public int SegmentInstanceCount { get; set; }
    public string SegmentInstanceTitle { get; set; } = string.Empty;
    public int EventCount { get; set; }
    public string EventTitle { get; set; } = string.Empty;
    public string FirstEventTime { get; set; } = string.Empty;
    public string FirstEventTimeUTC { get; set; } = string.Empty;
    /// <summary>
    /// Mustache cannot compute row parity, so alternating row styling has to arrive as a per-row
    /// flag.
    /// </summary>
    public bool Striped { get; set; }
    /// <summary>
    /// Defaults to an empty group, so templates never see a null group object.
    /// </summary>
    public SegmentsReportGroup Group { get; set; } = new();
}
