/*
 * Builds the ACK/NAK report view model by checking each correlation group of flow search events
 * against the view's ordered list of expected message types. Each step after the first is judged
 * against warning and error windows counted from the previous event that was found. The Missing
 * flow stops at the first absent step and adds a missing or pending row. The Delayed flow adds
 * rows for events that arrived past their window. In both flows a group is started by
 * TryStartGroup, enters the shared EventGroupListResult only when it gets a counted row, and then
 * gets its final icon and tooltips from FinalizeGroupPresentation.
 */
namespace Gallerel.Agent.NonEvents.Services;

using System.Text;
using Libraries.Common.Generic;
using Libraries.Model.Api.v4.FlowSearch;
using Libraries.Model.Api.v4.FlowSearchResult;
using Libraries.Model.Config;
using Libraries.Model.Log;

using Microsoft.Extensions.Logging;

using Models;
using Models.Settings;
using Models.ViewModels;
using DataPipelines.AckNak;
using Helpers.Mermaid;

internal static class AckNakReportBuilder
{
    /// <summary>
    /// CSS class strings for the row and group severity icons; the last class picks the colour for
    /// error, warning and pending.
    /// </summary>
    private const string IconError = "far fa-fw fa-times-circle text-danger";
    internal const string IconWarning = "far fa-fw fa-triangle-exclamation text-warning";
    private const string IconPending = "far fa-fw fa-hourglass text-primary";

    /// <summary>
    /// Muted twins of the three icons above: same glyph, but the colour class is text-muted, so an
    /// excluded group keeps its severity shape without looking active.
    /// </summary>
    private const string IconErrorMuted = "far fa-fw fa-times-circle text-muted";
    private const string IconWarningMuted = "far fa-fw fa-triangle-exclamation text-muted";
    private const string IconPendingMuted = "far fa-fw fa-hourglass text-muted";

    // A group that does not count towards the Resource status keeps its severity but is muted.
    private static string ToMutedIcon(string icon) => icon switch
    {
        IconError => IconErrorMuted,
        IconWarning => IconWarningMuted,
        IconPending => IconPendingMuted,
        _ => icon
    };

    /// <summary>
    /// Produces one anonymous settings row per expected event, in scenario order, for display. The
    /// first event starts the chain and has no window, so it gets only its message type names and
    /// endpoint. Every later event also carries its warning and error spans, because those spans
    /// are measured from the previous event.
    /// </summary>
    public static List<object> ConvertSettings(AckNackView view)
    {
        var messageTypes = new List<object>();

        var index = 0;
        foreach (var expectedEvent in view.MatchingEvents)
        {
            // Index 0 is the chain start. Every later index gets the timing columns.
            if (index > 0)
            {
                messageTypes.Add(new
                {
                    MessageType = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
                    expectedEvent.EndPointId,
                    WarningTimeSpan = expectedEvent.WarningTimeSpan.ToReadableString(),
                    ErrorTimeSpan = expectedEvent.ErrorTimeSpan.ToReadableString()
                });
            }
            else
            {
                messageTypes.Add(new
                {
                    MessageType = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
                    expectedEvent.EndPointId
                });
            }

            index++;
        }
        return messageTypes;
    }
    
    /// <summary>
    /// Keeps the URI up to and including the slash before the first "/api/" (matched
    /// case-insensitively) and appends the message type repository route with a {0} placeholder for
    /// the id. For example, "/app/API/v4/x" becomes "/app/Repository/MessageType/{0}".
    /// </summary>
    public static string BuildMessageTypeUrlFormat(AckNackView view)
    {
        var uri = view.URI ?? string.Empty;
        // When "/api/" is absent the index is -1, so the slice below is empty and the result is
        // the bare relative route.
        var index = uri.ToLowerInvariant().IndexOf("/api/", StringComparison.Ordinal);
        return string.Concat(uri.AsSpan(0, index + 1), "Repository/MessageType/{0}");
    }

    /// <summary>
    /// Builds the " | "-separated header of group-by field names from the group-bys parsed out of
    /// the view's URI. Each name is resolved through the log view's display fields. It returns an
    /// empty string when the log view's locked group-by fields apply instead.
    /// </summary>
    public static string GetGroupByFields(AckNackView view, LogView logView, List<DisplayField> displayFields)
    {
        if (ShouldUseLockedGroupByFields(logView))
        {
            return string.Empty;
        }

        var groupByFields = new StringBuilder();
        var groupBys = FlowSearchHelper.GetGroupBy(view.URI ?? string.Empty);
        // Built once per call and reused for every group-by that cannot be resolved.
        var standardErrorText = BuildStandardErrorText(logView.LogViewId.GetValueOrDefault(), view.Name ?? string.Empty);

        foreach (var groupBy in groupBys)
        {
            AppendSeparatorIfNeeded(groupByFields);
            ProcessGroupByField(groupBy, displayFields, standardErrorText, groupByFields);
        }

        return groupByFields.ToString();
    }

    /// <summary>
    /// True only when the log view is locked and has at least one group-by field. A null
    /// GroupByFields list makes the comparison false.
    /// </summary>
    internal static bool ShouldUseLockedGroupByFields(LogView logView)
    {
        return logView.LockGroupByFields && logView.GroupByFields?.Count > 0;
    }

    private static string BuildStandardErrorText(int logViewId, string ackNackViewName)
    {
        return $"is missing from Log View: {logViewId}. You must add it as a Search Field (default or optional) to the Log View; then, depending on the type of change, you may need to update the Log View API URI in configuration entry: '{ackNackViewName}'.";
    }

    private static void AppendSeparatorIfNeeded(StringBuilder groupByFields)
    {
        if (groupByFields.Length > 0)
        {
            groupByFields.Append(" | ");
        }
    }

    /// <summary>
    /// Event-field group-bys are looked up by EventDetailId and search-field group-bys by
    /// SearchFieldId; each takes the first display field of the matching kind. Other filter types
    /// append no name.
    /// </summary>
    private static void ProcessGroupByField(FlowSearchGroupBy groupBy, List<DisplayField> displayFields, string standardErrorText, StringBuilder groupByFields)
    {
        if (groupBy.Type == FilterType.EventField)
        {
            var displayField = displayFields
                .FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventField &&
                                     df.EventDetail.EventDetailId == groupBy.Id);
            ValidateDisplayField(displayField, groupBy.Id, standardErrorText, "Event Field Type");
            // ValidateDisplayField throws when no display field matched, so this line is reached
            // only with a match.
            groupByFields.Append(displayField!.EventDetail.DisplayName);
        }
        else if (groupBy.Type == FilterType.SearchField)
        {
            var displayField = displayFields
                .FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.SearchField &&
                                     df.SearchField.SearchFieldId == groupBy.Id);
            ValidateDisplayField(displayField, groupBy.Id, standardErrorText, "Search Field Type");
            groupByFields.Append(displayField!.SearchField.Name);
        }
    }

    private static void ValidateDisplayField(DisplayField? displayField, int groupById, string standardErrorText, string fieldType)
    {
        if (displayField == null)
        {
            throw new InvalidOperationException($"The Group by field ({fieldType}) with ID: {groupById} {standardErrorText}");
        }
    }

    /// <summary>
    /// Binds the shared matcher to this event type, supplying how to read a message type name and
    /// an endpoint id from a result event.
    /// </summary>
    private static FlowSearchResultEvent? GetMatchedEvent(List<FlowSearchResultEvent> events, ExpectedEvent expectedEvent, bool endPointMatching)
    {
        return AckNakHelper.GetMatchedEvent(events, expectedEvent, endPointMatching,
            AckNakHelper.MessageTypeNameOf, e => e.EndpointId);
    }

    /// <summary>
    /// Trims precision from long spans using the TimeSpan components, not the totals. The seconds
    /// are dropped when the hours component is over 2, and the milliseconds when the minutes
    /// component is over 2. Example: 3h 5m 20.4s loses 20s and then 0.4s, giving 3h 5m. A span of 1
    /// day 1 hour has an hours component of 1, so it is not trimmed.
    /// </summary>
    private static TimeSpan ScaleDateTimeDifference(DateTimeOffset lastEventDateTime, DateTimeOffset nextEventDateTime)
    {
        var timeDifference = nextEventDateTime - lastEventDateTime;
        if (timeDifference.Hours > 2)
        {
            timeDifference = timeDifference.Subtract(new TimeSpan(0, 0, 0, timeDifference.Seconds));
        }

        if (timeDifference.Minutes > 2)
        {
            timeDifference = timeDifference.Subtract(new TimeSpan(0, 0, 0, 0, timeDifference.Milliseconds));
        }

        return timeDifference;
    }

    /// <summary>
    /// The start event's row passes no icon, time difference or note, so EventDetails keeps its
    /// defaults for those.
    /// </summary>
    private static GroupDetails CreateGroupWithStartEvent(FlowSearchResultEvent startEvent, string groupByValues,
        string groupByFields, string messageTypeUrlFormat)
    {
        var group = new GroupDetails
        {
            Events = [],
            Values = groupByValues,
            Fields = groupByFields
        };

        group.Events.Add(CreateEventDetails(startEvent, messageTypeUrlFormat, groupByValues, null, null, null));
        return group;
    }

    /// <summary>
    /// Maps a found event to a report row. Times are written in the round-trip "o" format, both as
    /// logged and in UTC. The message type link is filled from the format built by
    /// BuildMessageTypeUrlFormat. The endpoint name and URI come from the nested EndPoint object
    /// when it is present, and otherwise from the flat endpoint fields.
    /// </summary>
    private static EventDetails CreateEventDetails(FlowSearchResultEvent eventItem, string messageTypeUrlFormat,
        string groupByValues, string? icon, string? timeDifference, string? note)
    {
        var details = new EventDetails
        {
            LogDateTime = eventItem.LogDateTime.ToString("o"),
            LogDateTimeUTC = eventItem.LogDateTime.ToUniversalTime().ToString("o"),
            MessageType = new
            {
                Id = eventItem.MessageTypeId,
                Name = AckNakHelper.MessageTypeNameOf(eventItem),
                Uri = string.Format(messageTypeUrlFormat, eventItem.MessageTypeId)
            },
            EndPoint = new
            {
                Name = eventItem.EndPoint == null ? eventItem.EndpointName : eventItem.EndPoint.Name,
                URI = eventItem.EndPoint == null ? eventItem.EndpointUri : eventItem.EndPoint.URI
            },
            SearchFieldValue = groupByValues
        };

        // Only assign if value is not null to preserve property definition default
        if (icon != null) details.EventIcon = icon;
        // The time difference also becomes the icon tooltip, so hovering the row's icon shows the
        // overtime.
        if (timeDifference != null)
        {
            details.EventTimeDifference = timeDifference;
            details.EventIconTitle = timeDifference;
        }
        if (note != null) details.Note = note;

        return details;
    }

    /// <summary>
    /// Runs the Missing report over every correlation group. Groups skipped for an ignore date are
    /// collected, and they are logged once after the loop.
    /// </summary>
    public static void ProcessMissingGroups(EventGroupListResult viewModel,
        IReadOnlyList<AckNakReportGroup> groups, AckNackView view, CycleClock clock, string messageTypeUrlFormat,
        string groupByFields, Microsoft.Extensions.Logging.ILogger logger)
    {
        var ignoredGroupValues = new List<string>();

        foreach (var group in groups)
        {
            GetMissingAckNaks(group.Events, view, clock, viewModel, messageTypeUrlFormat, group.Values, groupByFields, ignoredGroupValues);
        }

        // groups.Count is the total number of correlation groups seen, not the number added to the
        // view model.
        LogIgnoredGroups(view, clock, "Missing", ignoredGroupValues, groups.Count, logger);
    }

    private static void GetMissingAckNaks(List<FlowSearchResultEvent> events, AckNackView view, CycleClock clock,
        EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, string groupByFields,
        List<string> ignoredGroupValues)
    {
        // A null result means no event matched the first expected step, so the group produces
        // nothing at all.
        var group = TryStartGroup(events, view, clock, messageTypeUrlFormat, groupByValues, groupByFields, ignoredGroupValues, out var firstEventDateTime);
        if (group != null)
        {
            // The cycle's UTC time is the single "now" used for every window comparison and for
            // the diagram in this group.
            ProcessMissingAckNaks(events, view, new DateTimeOffset(clock.Utc), viewModel, messageTypeUrlFormat,
                groupByValues, group, firstEventDateTime);

            // Label only groups that actually add to the NumberOfEvents total.
            FinalizeGroupPresentation(group, $"Group #{group.Index} Overtime: {group.TimeDifference}");
        }
    }

    /// <summary>
    /// Tries to start a correlation group from its first event.
    /// Returns the populated <see cref="GroupDetails"/>, or <c>null</c> when no event
    /// matches the scenario&apos;s first step.
    /// The group is added to the view model only once it has a counted row, so that
    /// <see cref="EventGroupListResult.NumberOfEvents"/> and the rendered group count always agree.
    /// </summary>
    private static GroupDetails? TryStartGroup(
        List<FlowSearchResultEvent> events,
        AckNackView view,
        CycleClock clock,
        string messageTypeUrlFormat,
        string groupByValues,
        string groupByFields,
        List<string> ignoredGroupValues,
        out DateTimeOffset firstEventDateTime)
    {
        // The out parameter must be assigned on the early-return path too; callers use it only
        // when a group was returned.
        firstEventDateTime = default;
        // The first expected event anchors the chain, and all later windows are derived from its
        // log time.
        var startEvent = GetMatchedEvent(events, view.MatchingEvents[0], view.EndPointMatching);
        if (startEvent == null)
        {
            return null;
        }

        firstEventDateTime = startEvent.LogDateTime;
        var group = CreateGroupWithStartEvent(startEvent, groupByValues, groupByFields, messageTypeUrlFormat);

        // Both the ignore dates and the Clear Time are judged against the group's first event.
        if (NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(firstEventDateTime))
            is { } ignoreDate)
        {
            // The group is still returned, so it can be shown muted rather than dropped; only its
            // grouping values are recorded for the debug log.
            ignoredGroupValues.Add(groupByValues);
            group.ExcludedByIgnoreDate = NonEventsHelper.DescribeIgnoreDate(ignoreDate);
        }

        // False when no Clear Time is configured. An event logged exactly at the Clear Time is not
        // excluded.
        group.ExcludedByClearTime = view.ClearDateTimeUTC is { } clearTime && startEvent.LogDateTime < clearTime;

        return group;
    }

    private static void LogIgnoredGroups(AckNackView view, CycleClock clock, string report,
        List<string> ignoredGroupValues, int groupCount, Microsoft.Extensions.Logging.ILogger logger)
    {
        // Nothing is logged for views without ignore dates, even if groups were processed.
        if (!view.IgnoreDates.Any())
        {
            return;
        }

        logger.LogDebug(
            "ACK/NAK view '{Name}' {Report} report ignore dates: {IgnoreDates}, skipped {IgnoredGroups} of {GroupCount} correlation group(s){ExampleGroups}",
            view.Name, report,
            string.Join(", ", view.IgnoreDates.Select(igd => NonEventsHelper.DescribeIgnoreDate(igd, clock.LocalNow))),
            ignoredGroupValues.Count, groupCount, AckNakHelper.DescribeSkippedGroups(ignoredGroupValues));
    }

    // Walks the remaining scenario steps and adds them to the group: a missing event turns
    // the group into a (pending) missing-event row, found events that arrived too late become
    // late rows, and on time events are added as regular rows.
    private static void ProcessMissingAckNaks(List<FlowSearchResultEvent> events, AckNackView view,
        DateTimeOffset utcTimeNow, EventGroupListResult viewModel, string messageTypeUrlFormat,
        string groupByValues, GroupDetails group, DateTimeOffset firstEventDateTime)
    {
        // Becomes true once the group has been put into viewModel.Groups; it guards against adding
        // the same group twice.
        var isGroupAdded = false;
        var lastEventDateTime = firstEventDateTime;
        FlowSearchResultEvent? nextEvent = null;
        var steps = new DiagramSteps(view, firstEventDateTime);

        foreach (var expectedEvent in view.MatchingEvents.Skip(1))
        {
            nextEvent = GetMatchedEvent(events, expectedEvent, view.EndPointMatching);
            // Windows count from the last found event. Example: previous event at 10:00 with a 5m
            // warning and a 15m error span gives a warning time of 10:05 and an error time of
            // 10:15.
            var warningTime = lastEventDateTime.Add(expectedEvent.WarningTimeSpan);
            var errorTime = lastEventDateTime.Add(expectedEvent.ErrorTimeSpan);
            // Recorded before the missing check, so the absent step still appears in the diagram
            // as unresolved.
            steps.Add(nextEvent?.LogDateTime);

            if (nextEvent == null)
            {
                ProcessMissingEvent(expectedEvent, utcTimeNow, warningTime, errorTime, group, viewModel, ref isGroupAdded);
                break; // The chain ends when an expected event is missing
            }

            ProcessExistingEvent(nextEvent, expectedEvent, lastEventDateTime, warningTime, errorTime, messageTypeUrlFormat, groupByValues, group);
            // The next step's windows are measured from this event's arrival.
            lastEventDateTime = nextEvent.LogDateTime;
        }

        // A group whose steps were all found is never added, so it gets no diagram.
        if (isGroupAdded)
        {
            group.Diagram = steps.CreateDiagram(utcTimeNow);
        }

        // The running total is measured from the chain start to now, because in this report the
        // chain is either incomplete or being checked as of now.
        if (view.MatchingEvents.Count > 1)
        {
            var altTimeDifference = ScaleDateTimeDifference(firstEventDateTime, utcTimeNow);
            group.TimeDifferenceTotal = altTimeDifference.ToReadableString();
        }
    }

    private static void ProcessMissingEvent(
        ExpectedEvent expectedEvent,
        DateTimeOffset utcTimeNow,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        GroupDetails group,
        EventGroupListResult viewModel,
        ref bool isGroupAdded)
    {
        // Sets the group's icon from how far now is past the windows; the missing row then reuses
        // that icon.
        SetMissingEventIcon(utcTimeNow, warningTime, errorTime, group);

        // Past either window reads as missing; inside the warning window it is still pending.
        var note = CalculateMissingEventNote(utcTimeNow, warningTime, errorTime);

        group.Events.Add(new EventDetails
        {
            EventIcon = group.Icon,
            MessageType = new
            {
                Name = AckNakHelper.JoinMessageTypeNames(expectedEvent, " or ")
            },
            Note = note,
            EventTimeDifference = group.TimeDifference,
            IsMissing = "missing-event"
        });
        // The index is 1-based and follows the order in which groups are added. A value of 0 later
        // tells FinalizeGroupPresentation that the group was never added.
        if (!isGroupAdded)
        {
            group.Index = viewModel.Groups.Count + 1;
            viewModel.Groups.Add(group);
            isGroupAdded = true;
        }

        // Every missing row adds to NumberOfEvents; only groups not excluded by Clear Time or
        // ignore date add to NumberOfEventsAfterClearTime.
        viewModel.NumberOfEvents++;
        if (CountsTowardsResourceStatus(group))
        {
            viewModel.NumberOfEventsAfterClearTime++;
        }
    }

    /// <summary>
    /// Replaces a group's severity icon and tooltip based on why it may not count towards
    /// <see cref="EventGroupListResult.NumberOfEvents"/>/<see cref="EventGroupListResult.NumberOfEventsAfterClearTime"/>
    /// (its first event was logged on an ignored date, or before the Clear Time),
    /// so every group the page renders either shows a count-based icon (with an explanatory tooltip)
    /// or, when excluded, a muted icon with a tooltip explaining why it is shown.
    /// </summary>
    private static void FinalizeGroupPresentation(GroupDetails group, string countingTitle)
    {
        if (group.Index == 0)
        {
            // Never added to the groups rendered by the page; no NumberOfEvents contribution either.
            return;
        }

        // The ignore-date check comes first, so a group excluded for both reasons shows the
        // ignore-date explanation.
        if (group.ExcludedByIgnoreDate.Length > 0)
        {
            group.IconTitle = $"Group #{group.Index} does not count towards the Resource status: " +
                              $"its first event was logged on the ignored date {group.ExcludedByIgnoreDate}";
            group.Icon = ToMutedIcon(group.Icon);
            ExplainExcludedRows(group, "Ignored: this group's first event was logged on the ignored date " +
                                       $"{group.ExcludedByIgnoreDate}, so nothing in the group counts towards the Resource status");
            return;
        }

        if (group.ExcludedByClearTime)
        {
            group.IconTitle = $"Group #{group.Index} does not count towards the Resource status: " +
                              "its first event was logged before the Clear Time";
            group.Icon = ToMutedIcon(group.Icon);
            ExplainExcludedRows(group, "Ignored: this group's first event was logged before the Clear Time, " +
                                       "so nothing in the group counts towards the Resource status");
            return;
        }

        // Only counted groups keep their severity icon and get the caller's counting title.
        group.IconTitle = countingTitle;
    }

    // An excluded group is not counted at all, so all of its rows say so rather than misleading.
    private static void ExplainExcludedRows(GroupDetails group, string reason)
    {
        // Overwrites any per-row tooltip, including overtime text set by CreateEventDetails.
        foreach (var row in group.Events)
        {
            row.EventIconTitle = reason;
        }
    }

    /// <summary>
    /// True when the group counts towards <see cref="EventGroupListResult.NumberOfEvents"/> and
    /// <see cref="EventGroupListResult.NumberOfEventsAfterClearTime"/>: outside the
    /// <see cref="AckNackView"/>.ClearDateTimeUTC cutoff and not starting on an ignored date.
    /// </summary>
    private static bool CountsTowardsResourceStatus(GroupDetails group)
    {
        // An empty ExcludedByIgnoreDate string means no ignore date matched in TryStartGroup.
        return !group.ExcludedByClearTime && group.ExcludedByIgnoreDate.Length == 0;
    }

    // Most severe (error) wins; pending transactions stay informational blue.
    private static void SetMissingEventIcon(DateTimeOffset utcTimeNow, DateTimeOffset warningTime, DateTimeOffset errorTime, GroupDetails group)
    {
        // The error time is checked first so the most severe state wins. Example: with a warning
        // at 10:05 and an error at 10:15, now 10:20 gives error, 10:10 gives warning and 10:03
        // gives pending.
        if (utcTimeNow > errorTime)
        {
            group.Icon = IconError;
        }
        else if (utcTimeNow > warningTime)
        {
            group.Icon = IconWarning;
        }
        else
        {
            // Transaction is pending.
            group.Icon = IconPending;
        }
    }

    private static string CalculateMissingEventNote(DateTimeOffset utcTimeNow, DateTimeOffset warningTime, DateTimeOffset errorTime)
    {
        // Because the error window is checked in the same test, any time past either window yields
        // "Missing transaction".
        return utcTimeNow > errorTime || utcTimeNow > warningTime ? "Missing transaction" : "Pending transaction";
    }

    private static void ProcessExistingEvent(FlowSearchResultEvent nextEvent, ExpectedEvent expectedEvent,
        DateTimeOffset lastEventDateTime,
        DateTimeOffset warningTime, DateTimeOffset errorTime, string messageTypeUrlFormat,
        string groupByValues, GroupDetails group)
    {
        string? icon = null;
        string? missing = null;
        string? timeDifference = null;
        // A found event later than either window is marked late with the warning icon. The group
        // icon is left unchanged here.
        if (nextEvent.LogDateTime > errorTime || nextEvent.LogDateTime > warningTime)
        {
            missing = "Event arrived late";
            icon = IconWarning;

            // Overtime for arrived late event.
            var timeDifferenceTimeSpan = ScaleDateTimeDifference(lastEventDateTime, nextEvent.LogDateTime);
            // The overtime is the elapsed time minus the window that was breached. Example:
            // previous event 10:00, this one 10:20, spans 5m and 15m: past the error time, so 20m
            // minus 15m gives 5m. At 10:10 the result would be 10m minus 5m, giving 5m.
            timeDifferenceTimeSpan = nextEvent.LogDateTime > errorTime ? timeDifferenceTimeSpan.Subtract(expectedEvent.ErrorTimeSpan) : timeDifferenceTimeSpan.Subtract(expectedEvent.WarningTimeSpan);

            timeDifference = timeDifferenceTimeSpan.ToReadableString();
        }

        // On-time events reach here with all-null extras and become plain rows.
        group.Events.Add(CreateEventDetails(nextEvent, messageTypeUrlFormat, groupByValues, icon, timeDifference, missing));
    }

    /// <summary>
    /// Runs the Delayed report over every correlation group, mirroring ProcessMissingGroups, but
    /// groups are raised by late arrivals instead of absent steps.
    /// </summary>
    public static void ProcessDelayedGroups(EventGroupListResult viewModel,
        IReadOnlyList<AckNakReportGroup> groups, AckNackView view, CycleClock clock, string messageTypeUrlFormat,
        string groupByFields, Microsoft.Extensions.Logging.ILogger logger)
    {
        var ignoredGroupValues = new List<string>();

        foreach (var group in groups)
        {
            GetDelayedAckNaks(group.Events, view, clock, viewModel, messageTypeUrlFormat, group.Values, groupByFields, ignoredGroupValues);
        }

        LogIgnoredGroups(view, clock, "Delayed", ignoredGroupValues, groups.Count, logger);
    }

    private static void GetDelayedAckNaks(List<FlowSearchResultEvent> events, AckNackView view, CycleClock clock,
        EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, string groupByFields,
        List<string> ignoredGroupValues)
    {
        var group = TryStartGroup(events, view, clock, messageTypeUrlFormat, groupByValues, groupByFields, ignoredGroupValues, out var firstEventDateTime);
        if (group != null)
        {
            // Unlike the Missing report, "now" is used here only for the diagram; the windows are
            // compared with event log times.
            ProcessDelayedAckNaks(events, view, viewModel, messageTypeUrlFormat, groupByValues, group, firstEventDateTime, new DateTimeOffset(clock.Utc));

            FinalizeGroupPresentation(group, $"Group #{group.Index} {group.TimeDifference}");
        }
    }

    // Walks the remaining scenario steps and adds the group with any events that arrived
    // beyond their warning/error window; on time events never raise the group on their own.
    private static void ProcessDelayedAckNaks(List<FlowSearchResultEvent> events, AckNackView view,
        EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, GroupDetails group, DateTimeOffset firstEventDateTime,
        DateTimeOffset utcTimeNow)
    {
        // Set once the first delayed event puts the group into viewModel.Groups.
        var isGroupAdded = false;
        var lastEventDateTime = firstEventDateTime;
        FlowSearchResultEvent? nextEvent = null;
        var steps = new DiagramSteps(view, firstEventDateTime);

        foreach (var expectedEvent in view.MatchingEvents.Skip(1))
        {
            nextEvent = GetMatchedEvent(events, expectedEvent, view.EndPointMatching);
            // Windows count from the last found event, as in the Missing report.
            var warningTime = lastEventDateTime.Add(expectedEvent.WarningTimeSpan);
            var errorTime = lastEventDateTime.Add(expectedEvent.ErrorTimeSpan);
            steps.Add(nextEvent?.LogDateTime);

            // An absent step is skipped without ending the loop. Because lastEventDateTime is not
            // advanced, the next step's window is still measured from the last found event.
            if (nextEvent != null)
            {
                if (IsEventDelayed(nextEvent, errorTime, warningTime))
                {
                    ProcessDelayedEvent(nextEvent, errorTime, warningTime, lastEventDateTime, group, viewModel, messageTypeUrlFormat, groupByValues, ref isGroupAdded);
                }
                else
                {
                    // On-time events are listed for context but add nothing to the counters.
                    group.Events.Add(CreateEventDetails(nextEvent, messageTypeUrlFormat, groupByValues, null, null, null));
                }

                lastEventDateTime = nextEvent.LogDateTime;
            }
        }

        // The total is reported only when there are more than two expected events. It runs from
        // the chain start to the last event found, not to now.
        if (view.MatchingEvents.Count > 2)
        {
            var altTimeDifference = ScaleDateTimeDifference(firstEventDateTime, lastEventDateTime);
            group.TimeDifferenceTotal = altTimeDifference.ToReadableString();
        }

        // The diagram is only drawn for groups that were added to the view model.
        if (isGroupAdded)
        {
            group.Diagram = steps.CreateDiagram(utcTimeNow);
        }
    }

    private static bool IsEventDelayed(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset warningTime)
    {
        // Since the error window is included, this is true whenever the event is later than either
        // window.
        return nextEvent.LogDateTime > errorTime || nextEvent.LogDateTime > warningTime;
    }

    private static void ProcessDelayedEvent(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset warningTime,
        DateTimeOffset lastEventDateTime, GroupDetails group, EventGroupListResult viewModel,
        string messageTypeUrlFormat, string groupByValues, ref bool isGroupAdded)
    {
        // This may also raise the group's own icon; see DetermineEventIcon.
        var icon = DetermineEventIcon(nextEvent, errorTime, warningTime, group);
        // The full elapsed time since the previous found event is shown, without subtracting the
        // window.
        var timeDifference = ScaleDateTimeDifference(lastEventDateTime, nextEvent.LogDateTime);
        // The group is added on its first delayed event, with its 1-based index taken from the
        // current group count.
        if (!isGroupAdded)
        {
            group.Index = viewModel.Groups.Count + 1;
            viewModel.Groups.Add(group);
            isGroupAdded = true;
        }
        group.Events.Add(CreateEventDetails(nextEvent, messageTypeUrlFormat, groupByValues, icon, timeDifference.ToReadableString(), "Event arrived late"));
        // Each delayed row adds one to NumberOfEvents. The after-Clear-Time count rises only for
        // groups that are not excluded.
        viewModel.NumberOfEvents++;
        if (CountsTowardsResourceStatus(group))
        {
            viewModel.NumberOfEventsAfterClearTime++;
        }
    }

    private static string? DetermineEventIcon(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset warningTime, GroupDetails group)
    {
        // An error always sets the group icon to error, so one late-past-error event makes the
        // whole group an error.
        if (nextEvent.LogDateTime > errorTime)
        {
            group.Icon = IconError;
            return IconError;
        }

        if (nextEvent.LogDateTime > warningTime)
        {
            // A warning only fills an empty group icon, so an earlier error is never downgraded to
            // a warning.
            if (string.IsNullOrWhiteSpace(group.Icon))
            {
                group.Icon = IconWarning;
            }

            return IconWarning;
        }

        return IconError;
    }

    // Collects the arrival time each scenario step resolved to, together with the index of the
    // last step that was found before it, so a group's Mermaid diagram can draw the chain later.
    // The first entry is the chain start; steps that were never walked are drawn as unresolved.
    private sealed class DiagramSteps
    {
        private readonly AckNackView _view;
        /// <summary>
        /// Index 0 is the chain start. Each later entry is one walked step: its arrival time, or
        /// null when missing, and the index of the last found entry before it.
        /// </summary>
        private readonly List<(DateTimeOffset? LogDateTime, int? CarriedFromIndex)> _resolved = [];

        /// <summary>
        /// Index into _resolved of the most recent found step; it starts at 0, the chain start.
        /// </summary>
        private int _lastResolved;

        /// <summary>
        /// The chain start is always entry 0 and has nothing carried into it.
        /// </summary>
        public DiagramSteps(AckNackView view, DateTimeOffset chainStart)
        {
            _view = view;
            _resolved.Add((chainStart, null));
        }

        // Must be called once per walked step with the step's arrival time (null = missing).
        public void Add(DateTimeOffset? logDateTime)
        {
            // Example: start, then found, missing, found, gives carried indexes null, 0, 1, 1. The
            // missing step keeps pointing at entry 1, and so does the step after it.
            _resolved.Add((logDateTime, _lastResolved));

            if (logDateTime is not null)
            {
                // Only found steps move the anchor, so later steps carry from the last real
                // arrival.
                _lastResolved = _resolved.Count - 1;
            }
        }

        public MermaidDiagram CreateDiagram(DateTimeOffset utcNow)
        {
            var steps = new List<AckNakSequenceStep>();
            // Iterates over every configured step, not just the walked ones, so the diagram always
            // shows the full scenario.
            for (var index = 0; index < _view.MatchingEvents.Count; index++)
            {
                var expectedEvent = _view.MatchingEvents[index];
                // Steps after a break in the Missing report were never walked and are drawn with
                // no time and no carried index.
                var (resolvedLogDateTime, carriedFromIndex) = index < _resolved.Count ? _resolved[index] : (null, null);

                steps.Add(new AckNakSequenceStep(
                    AckNakSequenceDiagram.DescribeStep(expectedEvent, _view.EndPointMatching),
                    resolvedLogDateTime,
                    carriedFromIndex,
                    expectedEvent.WarningTimeSpan,
                    expectedEvent.ErrorTimeSpan));
            }

            // The same "now" used for the report is passed on, so open windows are drawn relative
            // to it.
            return AckNakSequenceDiagram.Create(steps, utcNow);
        }
    }
}
