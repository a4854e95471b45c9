/*
 * Declares the view models for the acknowledgement diagnostics page, the duration statistics list
 * and the AI diagnostics details panel. They carry no logic: callers fill them, mostly with
 * pre-formatted strings, and the page templates read them. String properties default to empty and
 * lists to new instances, so a partly filled model still renders without null checks. The few
 * nullable members, Error and TotalGroups, mark values that may be absent.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Boolean flags here come paired with message strings, such as GroupByUnavailable with
/// GroupByUnavailableMessage and ScanTruncated with ScanTruncatedMessage; the flag and its text are
/// set separately, so a caller must fill both.
/// </summary>
public class AckNakDiagnosticsViewModel
{
    public string Title { get; set; } = string.Empty;
    public string ConfigurationName { get; set; } = string.Empty;
    public string LogViewName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ExperimentalNotice { get; set; } = string.Empty;
    public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();
    public string LogViewIdHref { get; set; } = string.Empty;
    public string LogViewIdHrefQuery { get; set; } = string.Empty;
    public string GroupByFields { get; set; } = string.Empty;
    public string GroupByUnavailableMessage { get; set; } = string.Empty;
    public string PresetTimeIntervalNotice { get; set; } = string.Empty;
    public string Evaluation { get; set; } = string.Empty;
    public string EvaluationIcon { get; set; } = string.Empty;
    public string EvaluationLogText { get; set; } = string.Empty;
    public List<AckNakDiagnosticsGroup> Groups { get; set; } = new();
    /// <summary>
    /// Null means there is no error to show.
    /// </summary>
    public ActionError? Error { get; set; }
    public AckNakDiagnosticsFilter Filter { get; set; } = new();
    public bool GroupByUnavailable { get; set; }
    public bool NoGroupsListed { get; set; }
    public string NoGroupsListedMessage { get; set; } = string.Empty;
    /// <summary>
    /// Written with its full namespace because the Mustache view-model namespace is not imported
    /// here.
    /// </summary>
    public Gallerel.Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel Pagination { get; set; } = new();
    /// <summary>
    /// Nullable, unlike FilteredGroups, so a total that was not determined stays distinguishable
    /// from zero; the two Display strings hold the formatted forms.
    /// </summary>
    public long? TotalGroups { get; set; }
    // Size of the rendered Groups list.
    public long FilteredGroups { get; set; }
    public string TotalGroupsDisplay { get; set; } = string.Empty;
    public string FilteredGroupsDisplay { get; set; } = string.Empty;
    public string GroupCountSummary { get; set; } = string.Empty;
    public List<PageSizeOption> PageSizes { get; set; } = new();
    public bool FilteredGroupsPageOnly { get; set; }
    public bool ShowPaging { get; set; }
    public string FilterPaginationNotice { get; set; } = string.Empty;
    public string ChainFilterUnavailableMessage { get; set; } = string.Empty;
    public bool ScanTruncated { get; set; }
    public string ScanTruncatedMessage { get; set; } = string.Empty;
    public AckNakDiagnosticsSettings Settings { get; set; } = new();
}
/// <summary>
/// Active is stored on its own and is not derived from the three text fields, so a caller that
/// fills them must also set it.
/// </summary>
public class AckNakDiagnosticsFilter
{
    public string MessageType { get; set; } = string.Empty;
    public string EndpointId { get; set; } = string.Empty;
    public string InterchangeId { get; set; } = string.Empty;

    public bool Active { get; set; }

    public bool ShowNonChainGroups { get; set; }
}
/// <summary>
/// IncludedCount and ExcludedCount are set apart from Events and are not computed from it.
/// ServerEventCount is a separate long that can differ from Events.Count.
/// </summary>
public class AckNakDiagnosticsGroup
{
    public int Index { get; set; }
    public string Values { get; set; } = string.Empty;
    public string Fields { get; set; } = string.Empty;
    public int IncludedCount { get; set; }
    public int ExcludedCount { get; set; }
    public List<AckNakDiagnosticsEvent> Events { get; set; } = new();
    public long ServerEventCount { get; set; }
    public bool EventsTruncated { get; set; }
    public string EventsTruncatedMessage { get; set; } = string.Empty;

    public bool ChainNeverStarts { get; set; }
}
public class AckNakDiagnosticsEvent
{
    public bool Included { get; set; }
    public string LogDateTime { get; set; } = string.Empty;
    public string LogDateTimeUTC { get; set; } = string.Empty;
    public string MessageTypeName { get; set; } = string.Empty;
    /// <summary>
    /// Held as an int here but as a string in AckNakDiagnosticsFilter and AckNakDiagnosticsStep, so
    /// matching an event against either needs a conversion.
    /// </summary>
    public int EndpointId { get; set; }
    public string EndpointName { get; set; } = string.Empty;
    public string EndpointUri { get; set; } = string.Empty;
    public string Verdict { get; set; } = string.Empty;
    public string StepLabel { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string RowClass { get; set; } = string.Empty;
}
/// <summary>
/// Thresholds, time spans and window bounds are pre-formatted strings, while the Enabled flags,
/// SearchMaxNumberOfGroups and ScheduleCount stay typed; EndPointMatching keeps both the bool and
/// its display text.
/// </summary>
public class AckNakDiagnosticsSettings
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string AuthenticationMethod { get; set; } = string.Empty;
    public bool EndPointMatching { get; set; }
    public string EndPointMatchingDisplay { get; set; } = string.Empty;
    public string SearchTimeSpan { get; set; } = string.Empty;
    public string WindowFrom { get; set; } = string.Empty;
    public string WindowTo { get; set; } = string.Empty;
    public string ClearDateTimeUTC { get; set; } = string.Empty;
    public string Grace { get; set; } = string.Empty;
    public string DelayedWarningDisplay { get; set; } = string.Empty;
    public string MaxEventsInGroupWarningThreshold { get; set; } = string.Empty;
    public string MaxEventsInGroupErrorThreshold { get; set; } = string.Empty;
    public List<ScheduleViewModel> Schedules { get; set; } = new();
    /// <summary>
    /// Uses the nested EventGroupListResult.IgnoreDate type, not the IgnoreDate class in the Models
    /// namespace.
    /// </summary>
    public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new();
    public List<AckNakDiagnosticsStep> Steps { get; set; } = new();
    public int SearchMaxNumberOfGroups { get; set; }
    public bool DelayedWarningEnabled { get; set; }
    public bool MaxEventsInGroupEnabled { get; set; }
    public bool SchedulingEnabled { get; set; }
    /// <summary>
    /// Stored apart from Schedules and not computed from the list.
    /// </summary>
    public int ScheduleCount { get; set; }
    public bool ServerSideNarrowingConfigured { get; set; }
    public bool ServerSideNarrowingApplied { get; set; }
    public string ServerSideMessageTypes { get; set; } = string.Empty;
    public string ServerSideNarrowingScope { get; set; } = string.Empty;
    public string ServerSideNarrowingOptOut { get; set; } = string.Empty;
}
/// <summary>
/// HasMessageTypes and MessageTypesDisplay are stored alongside MessageTypes rather than derived
/// from it, so all three must be set together.
/// </summary>
public class AckNakDiagnosticsStep
{
    public int Index { get; set; }
    public string Label { get; set; } = string.Empty;
    public bool IsChainStart { get; set; }
    public List<AckNakDiagnosticsMessageType> MessageTypes { get; set; } = new();
    public bool HasMessageTypes { get; set; }
    public string MessageTypesDisplay { get; set; } = string.Empty;
    public string EndPointId { get; set; } = string.Empty;
    public string EndPointNotice { get; set; } = string.Empty;
    public bool EndPointFilterVoided { get; set; }
    public string WarningTimeSpan { get; set; } = string.Empty;
    public string ErrorTimeSpan { get; set; } = string.Empty;
}
/// <summary>
/// Every field, durations and times included, is a ready-made display string, so no sorting or
/// arithmetic can be done on this model.
/// </summary>
public class DurationStatisticViewModel
{
    public string Name { get; set; } = string.Empty;
    public string LastDuration { get; set; } = string.Empty;
    public string MaxDurationTitle { get; set; } = string.Empty;
    public string LastRunTitle { get; set; } = string.Empty;
    public string ScheduleIcon { get; set; } = string.Empty;
    public string LastRun { get; set; } = string.Empty; // Local time string
    public string LastRunUTC { get; set; } = string.Empty; // UTC time string
    public string LastClearDateTime { get; set; } = string.Empty;
    public string LastClearUntilMidnight { get; set; } = string.Empty;
    public string LastClearLabel { get; set; } = string.Empty;
    public string LastClearTitle { get; set; } = string.Empty;
    public string FriendlyDuration { get; set; } = string.Empty;
}
public class AckNakDiagnosticsMessageType
{
    public string Name { get; set; } = string.Empty;
    public bool IsBlank { get; set; }
}
public class ActionError
{
    /// <summary>
    /// Unlike the other string defaults, Title starts as the word Error, so an instance with only
    /// Message set still has a heading.
    /// </summary>
    public string Title { get; set; } = "Error";
    public string Message { get; set; } = string.Empty;
}
/// <summary>
/// LastAnalyzed is the formatted local time while Timestamp keeps the raw DateTime; IsConfigured
/// and HasAnalysis are set independently of whether the four text sections are filled.
/// </summary>
public class AiDiagnosticsDetailsViewModel
{
    /// <summary>
    /// Written with its full namespace because the monitoring DTO namespace is not imported in this
    /// file.
    /// </summary>
    public Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto StatusCode { get; set; }
    public string StatusText { get; set; } = string.Empty;
    public string StatusClass { get; set; } = string.Empty;
    public string StatusIcon { get; set; } = string.Empty;
    public string LastAnalyzed { get; set; } = string.Empty; // Local time string
    public DateTime Timestamp { get; set; }
    public int ScanInterval { get; set; }
        public string WhatWentWrong { get; set; } = string.Empty;
        public string WhyItMatters { get; set; } = string.Empty;
        public string NextSteps { get; set; } = string.Empty;
        public string RawAnalysis { get; set; } = string.Empty;
    public bool IsConfigured { get; set; }
    public bool HasAnalysis { get; set; }
}
