/*
 * Page model for a grouped event list: header and description text, grace and schedule display,
 * event counts, group limits, ignore dates and the groups themselves, each holding its events.
 * Every list and nested object starts as an empty instance, so none is null unless a caller sets
 * it. IgnoreDate and MaxEventsPerGroupSetting are the small nested pieces of this model.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class EventGroupListResult
{
    public string ClearDateTimeUTC { get; set; } = string.Empty;
    public int ColSpan { get; set; }
    public string Description { get; set; } = string.Empty;
    public string GraceIcon { get; set; } = string.Empty;
    public string GraceDisplay { get; set; } = string.Empty;
    public string GraceTitle { get; set; } = string.Empty;
    /// <summary>
    /// HasSchedule and ScheduleCount have internal setters, so only code in this assembly can set
    /// them; every other property here is publicly settable.
    /// </summary>
    public bool HasSchedule { get; internal set; }

    public List<GroupDetails> Groups { get; set; } = new();
    public List<IgnoreDate> IgnoreDates { get; set; } = new();
    public string LogViewIdHref { get; set; } = string.Empty;
    public string LogViewIdHrefQuery { get; set; } = string.Empty;
    public string LogViewName { get; set; } = string.Empty;
    public MaxEventsPerGroupSetting MaxEventsPerGroupSetting { get; set; } = new();
    public int MaxNumberOfGroups { get; set; }
    public int NumberOfEvents { get; set; }
    public int NumberOfEventsAfterClearTime { get; set; }
    public int ScheduleCount { get; internal set; }
    public List<ScheduleViewModel> Schedules { get; set; } = new();
    public string SearchFieldName { get; set; } = string.Empty;
    public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();
    /// <summary>
    /// Settings holds untyped objects, so whoever reads it must know their runtime types.
    /// </summary>
    public List<object> Settings { get; set; } = new();
    public bool ShowEndPoint { get; set; }
    public bool ShowInfoMessage { get; set; }

    public string Title { get; set; } = string.Empty;
    public string AuthenticationMethod { get; set; } = string.Empty;

    /// <summary>
    /// Nested type that the edit and full-interval models reuse as EventGroupListResult.IgnoreDate;
    /// Index and Date are kept together per entry.
    /// </summary>
    public class IgnoreDate
    {
        public int Index { get; set; }
        public string Date { get; set; } = string.Empty;
    }
}

/// <summary>
/// One Enabled flag with separate error and warning counts.
/// </summary>
public class MaxEventsPerGroupSetting
{
    public bool Enabled { get; set; }
    public int ErrorCount { get; set; }
    public int WarningCount { get; set; }
}
