/*
 * Turns correlated flow-search events into ACK/NAK report groups on a resource view model. Each
 * correlation group starts at the first configured matching event. The remaining expected events
 * are then chained, and each deadline is measured from the log time of the previous matched event.
 * ProcessMissingGroups reports a group when its next expected event is absent, while
 * ProcessDelayedGroups reports a group when a present event came after its warning or error
 * deadline. Both paths share TryStartGroup for Clear Time and Ignore Date marking and
 * FinalizeGroupPresentation for icons and tooltips. Both also add to the same EventGroupListResult
 * list and counters.
 */
namespace Gallerel.Agent.NonEvents.Services;

using System.Collections.Generic;
using System.Text;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Microsoft.Extensions.Logging;

/// <summary>
/// Holds no state of its own; every method works on its arguments, and the only things it changes
/// are the passed view model, GroupDetails rows and the ignored-values list.
/// </summary>
internal static class AckNakReportBuilder
{
    /// <summary>
    /// Font Awesome icon classes combined with Bootstrap text colour classes; fa-fw gives every
    /// icon the same width so report rows line up.
    /// </summary>
    private const string IconError = "far fa-fw fa-times-circle text-danger";
    /// <summary>
    /// Used both for the group icon and for individual late-event rows, in the Missing and the
    /// Delayed report alike.
    /// </summary>
    internal const string IconWarning = "far fa-fw fa-triangle-exclamation text-warning";
    /// <summary>
    /// Shown when an expected event is absent but neither its warning nor its error deadline has
    /// passed yet.
    /// </summary>
    private const string IconPending = "far fa-fw fa-hourglass text-primary";

    // Used for groups that are reported yet do not count towards the Resource status,
    // because their first event was logged before the Clear Time or on a day covered by an Ignore Date.
    private const string IconErrorMuted = "far fa-fw fa-times-circle text-muted";
    private const string IconWarningMuted = "far fa-fw fa-triangle-exclamation text-muted";
    private const string IconPendingMuted = "far fa-fw fa-hourglass text-muted";

    /// <summary>
    /// Maps an icon to its muted variant.
    /// </summary>
    /// <param name="icon">The displayed icon.</param>
    /// <returns>The muted icon.</returns>
    private static string ToMutedIcon(string icon) =>
        icon switch
        {
            IconError => IconErrorMuted,
            IconWarning => IconWarningMuted,
            IconPending => IconPendingMuted,
            _ => icon
        };

    /// <summary>
    /// Converts the matching events and timespans into the list stored for a resource and shown as settings.
    /// </summary>
    /// <param name="view">The view with the matching events.</param>
    /// <returns>The matching events as message type and endpoint, followed events also with their warning and error timespans.</returns>
    public static List<object> ConvertSettings(AckNackView view)
    {
        // Each element is an anonymous object, so the shape of an entry depends on where its event
        // sits in MatchingEvents.
        var setting = new List<object>();
        var i = 0;

        foreach (var expectedEvent in view.MatchingEvents)
        {
            // The first matching event starts the chain and has no predecessor to be timed
            // against, so only later entries carry timespans. With three matching events the list
            // holds one entry with MessageType and EndPointId, then two entries that also have
            // readable WarningTimeSpan and ErrorTimeSpan values.
            if (i > 0)
            {
                setting.Add(new
                {
                    MessageType = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
                    expectedEvent.EndPointId,
                    WarningTimeSpan = expectedEvent.WarningTimeSpan.ToReadableString(),
                    ErrorTimeSpan = expectedEvent.ErrorTimeSpan.ToReadableString()
                });
            }
            else
            {
                setting.Add(new
                {
                    MessageType = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
                    expectedEvent.EndPointId
                });
            }

            i++;
        }

        return setting;
    }

    /// <summary>
    /// Builds the message type URL format used to link a correlated event back to its message type.
    /// </summary>
    /// <param name="view">The view with the API URI.</param>
    /// <returns>The message type URL format.</returns>
    public static string BuildMessageTypeUrlFormat(AckNackView view)
    {
        // A null URI becomes empty, so the slice below gets an empty string instead of throwing on
        // null.
        var uri = view.URI ?? string.Empty;

        // The search runs on a lower-cased copy, so "/API/" also matches, but the slice keeps the
        // original casing. The +1 keeps the slash in front of "api": a path such as
        // /app/api/v4/... keeps everything up to /app/. When "/api/" is absent, IndexOf returns
        // -1, the slice becomes [..0], and the format is only the relative
        // "Repository/MessageType/{0}".
        return uri[..(uri.ToLowerInvariant().IndexOf("/api/", StringComparison.Ordinal) + 1)]
               + "Repository/MessageType/{0}";
    }

    /// <summary>
    /// Builds the " | " separated list of group by field names used for correlation.
    /// </summary>
    /// <param name="view">The view with the details URI.</param>
    /// <param name="logView">The hosting Log View.</param>
    /// <param name="displayFields">The Log View's display fields.</param>
    /// <returns>The list of group by field names.</returns>
    public static string GetGroupByFields(AckNackView view, LogView logView, List<DisplayField> displayFields)
    {
        // When the host Log View has a locked, non-empty grouping, no names are derived from the
        // URI and the result is an empty string.
        if (ShouldUseLockedGroupByFields(logView))
        {
            return string.Empty;
        }

        StringBuilder groupByFields = new();
        // The group-by items come from the view's URI, in the order they appear there, and that
        // order sets the order of names in the result.
        var groupByList = FlowSearchHelper.GetGroupBy(view.URI ?? string.Empty);
        // A missing LogViewId appears as 0 in the error text.
        var logViewId = logView.LogViewId ?? 0;
        // Built once and reused for every field, because only the field type and ID change between
        // messages.
        var standardErrorText = BuildStandardErrorText(logViewId, view.Name ?? string.Empty);

        // The separator is added before each item once the builder already holds text. A group by
        // on an event field and then a search field gives, for example, "Order Id | Customer".
        foreach (var groupBy in groupByList)
        {
            AppendSeparatorIfNeeded(groupByFields);
            ProcessGroupByField(groupBy, displayFields, standardErrorText, groupByFields);
        }

        return groupByFields.ToString();
    }

    /// <summary>
    /// Determines whether the host's hand entered grouping must be used.
    /// </summary>
    /// <param name="logView">The hosting Log View.</param>
    /// <returns>True when the host's grouping is locked and non empty.</returns>
    internal static bool ShouldUseLockedGroupByFields(LogView logView) =>
        logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0;

    /// <summary>
    /// Builds the standard exception text for a missing group by field.
    /// </summary>
    /// <param name="logViewId">The hosting Log View ID.</param>
    /// <param name="ackNackViewName">The view name.</param>
    /// <returns>The standard exception text.</returns>
    private static string BuildStandardErrorText(int logViewId, string ackNackViewName) =>
        $"is missing from Log View: {logViewId}. " +
        $"You must add it as a Search Field (default or optional) to the " +
        $"Log View; then, depending on the type of change, you may need to update the Log View API URI " +
        $"in configuration entry: '{ackNackViewName}'.";

    /// <summary>
    /// Appends a separator when the string already contains at least one item.
    /// </summary>
    /// <param name="groupByFields">The string to modify.</param>
    private static void AppendSeparatorIfNeeded(StringBuilder groupByFields)
    {
        if (groupByFields.Length > 0)
        {
            groupByFields.Append(" | ");
        }
    }

    /// <summary>
    /// Processes a single group by field and appends its name to the string.
    /// </summary>
    /// <param name="groupBy">The group by field to process.</param>
    /// <param name="displayFields">The display fields to search in.</param>
    /// <param name="standardErrorText">The standard error text for missing fields.</param>
    /// <param name="groupByFields">The string to append to.</param>
    /// <exception cref="InvalidOperationException">Thrown if the display field is not found.</exception>
    private static void ProcessGroupByField(
        FlowSearchGroupBy groupBy,
        List<DisplayField> displayFields,
        string standardErrorText,
        StringBuilder groupByFields)
    {
        // Only Event and SearchField group-by types add a name; any other filter type adds
        // nothing.
        if (groupBy.Type == FilterType.Event)
        {
            var displayField = DisplayFieldLookup.Find(displayFields, FilterType.Event, groupBy.Id);

            ValidateDisplayField(displayField, groupBy.Id, standardErrorText, "Event Field Type");
            // The null-forgiving operator holds because ValidateDisplayField throws before this
            // line when no display field was found.
            groupByFields.Append(displayField!.EventDetail.DisplayName);
        }
        else if (groupBy.Type == FilterType.SearchField)
        {
            var displayField = DisplayFieldLookup.Find(displayFields, FilterType.SearchField, groupBy.Id);

            ValidateDisplayField(displayField, groupBy.Id, standardErrorText, "Search Field Type");
            // The search field is cast to StandardItem to read its Name; the field's type must
            // allow that cast.
            groupByFields.Append(((StandardItem)displayField!.SearchField).Name);
        }
    }

    /// <summary>
    /// Validates that a display field exists, and throws an exception if it doesn't.
    /// </summary>
    /// <param name="displayField">The display field to validate.</param>
    /// <param name="groupById">The group by ID.</param>
    /// <param name="standardErrorText">The standard error text.</param>
    /// <param name="fieldType">The field type description.</param>
    /// <exception cref="InvalidOperationException">Thrown if the display field is null.</exception>
    private static void ValidateDisplayField(
               DisplayField? displayField,
               int groupById,
               string standardErrorText,
               string fieldType)
    {
        // A group-by field that the Log View does not expose stops the whole field list with an
        // exception rather than leaving that name out.
        if (displayField == null)
        {
            throw new InvalidOperationException(
                $"The Group by field ({fieldType}) with ID: {groupById} {standardErrorText}");
        }
    }

    /// <summary>
    /// Finds the first event that matches the expected event.
    /// </summary>
    /// <param name="events">The events to search through.</param>
    /// <param name="expectedEvent">The expected event to match against.</param>
    /// <param name="endPointMatching">Whether to match based on endpoint.</param>
    /// <returns>The first matching event, or null if no match is found.</returns>
    private static FlowSearchResultEvent? GetMatchedEvent(
        List<FlowSearchResultEvent> events,
        ExpectedEvent expectedEvent,
        bool endPointMatching) => AckNakHelper.GetMatchedEvent<FlowSearchResultEvent>(
            events,
            expectedEvent,
            endPointMatching,
            AckNakHelper.MessageTypeNameOf,
            e => e.EndpointId,
            AckNakHelper.EndpointNameOf);

    /// <summary>
    /// Handles scaling of Date difference.
    /// </summary>
    /// <param name="lastEventDateTime">Last event date and time.</param>
    /// <param name="nextEventDateTime">Next event date and time.</param>
    /// <returns>The scaled difference between the two date times.</returns>
    private static TimeSpan ScaleDateTimeDifference(DateTimeOffset lastEventDateTime, DateTimeOffset nextEventDateTime)
    {
        // Negative when the first time is later than the second, so arguments must be passed in
        // chronological order to get a positive span.
        var difference = nextEventDateTime - lastEventDateTime;

        // Hours and Minutes are the components of the span, not its totals. For 3h 5m 12.345s,
        // Hours 3 > 2 removes the 12 seconds, giving 3h 5m 0.345s. Minutes 5 > 2 then removes the
        // 345 ms, giving 3h 5m. A span of 26h 1m 30s has Hours 2 and Minutes 1, so it is returned
        // unchanged.
        if (difference.Hours > 2)
        {
            difference = difference.Subtract(new TimeSpan(0, 0, 0, difference.Seconds));
        }

        if (difference.Minutes > 2)
        {
            difference = difference.Subtract(new TimeSpan(0, 0, 0, 0, difference.Milliseconds));
        }

        return difference;
    }

    /// <summary>
    /// Creates a new GroupDetails with the start event added.
    /// </summary>
    /// <param name="startEvent">The startEvent</param>
    /// <param name="groupByValues">The groupByValues</param>
    /// <param name="groupByFields">The groupByFields</param>
    /// <param name="messageTypeUrlFormat">The messageTypeUrlFormat</param>
    /// <returns>The group.</returns>
    private static GroupDetails CreateGroupWithStartEvent(
        FlowSearchResultEvent startEvent,
        string groupByValues,
        string groupByFields,
        string messageTypeUrlFormat)
    {
        // The group starts with only its start event; Index stays 0 until a reporting path adds
        // the group to the view model.
        var group = new GroupDetails
        {
            Events = [],
            Values = groupByValues,
            Fields = groupByFields
        };

        // The start event row gets no icon, time difference or note, because there is nothing
        // before it to be late against.
        group.Events.Add(CreateEventDetails(
            startEvent,
            messageTypeUrlFormat,
            groupByValues));

        return group;
    }

    /// <summary>
    /// Creates a new EventDetails instance.
    /// </summary>
    /// <param name="eventItem">The eventItem</param>
    /// <param name="messageTypeUrlFormat">The messageTypeUrlFormat</param>
    /// <param name="groupByValues">The groupByValues</param>
    /// <param name="icon">The icon</param>
    /// <param name="timeDifference">The timeDifference</param>
    /// <param name="note">The note</param>
    /// <returns>An EventDetails instance</returns>
    private static EventDetails CreateEventDetails(
        FlowSearchResultEvent eventItem,
        string messageTypeUrlFormat,
        string groupByValues,
        string? icon = null,
        string? timeDifference = null,
        string? note = null)
    {
        // Round-trip "o" formatting keeps the event's own offset in LogDateTime, while
        // LogDateTimeUTC shows the same moment converted to UTC.
        var details = new EventDetails
        {
            LogDateTime = eventItem.LogDateTime.ToString("o"),
            LogDateTimeUTC = eventItem.LogDateTime.ToUniversalTime().ToString("o"),
            MessageType = new
            {
                eventItem.MessageTypeId,
                Name = AckNakHelper.MessageTypeNameOf(eventItem),
                URL = string.Format(messageTypeUrlFormat, eventItem.MessageTypeId)
            },
            EndPoint = new
            {
                Name = AckNakHelper.EndpointNameOf(eventItem),
                URI = eventItem.EndPoint == null ? eventItem.EndpointUri : eventItem.EndPoint.URI
            },
            SearchFieldValue = groupByValues
        };

        // Optional values are only assigned when supplied, so on-time rows keep whatever defaults
        // EventDetails gives them.
        if (icon != null)
        {
            details.EventIcon = icon;
        }

        if (timeDifference != null)
        {
            details.EventTimeDifference = timeDifference;
            // The tooltip of the icon explains the portion of the delay the icon is based upon.
            details.EventIconTitle = timeDifference;
        }

        if (note != null)
        {
            details.Note = note;
        }

        return details;
    }

    /// <summary>
    /// Handles proccessing entries that represents a "missing NAK/ACK" report.
    /// </summary>
    /// <param name="viewModel">The viewModel representing the resource</param>
    /// <param name="groups">The correlation groups read for the reference endpoint</param>
    /// <param name="view">The view containing the view settings.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="messageTypeUrlFormat">The MessageType URL format.</param>
    /// <param name="groupByFields">The groupByFields.</param>
    public static void ProcessMissingGroups(
        EventGroupListResult viewModel,
        IReadOnlyList<AckNakReportGroup> groups,
        AckNackView view,
        CycleClock clock,
        string messageTypeUrlFormat,
        string groupByFields,
        ILogger logger)
    {
        // Shared by all groups in this pass, so the single log call below can report how many of
        // the total were skipped by Ignore Dates.
        var ignoredGroupValues = new List<string>();

        foreach (var group in groups)
        {
            GetMissingAckNaks(
                group.Events,
                view,
                clock,
                viewModel,
                messageTypeUrlFormat,
                group.Values,
                groupByFields,
                ignoredGroupValues);
        }

        // Logged after every group has been handled, using groups.Count as the total including
        // groups that produced no report rows.
        LogIgnoredGroups(view, clock, "Missing", ignoredGroupValues, groups.Count, logger);
    }

    /// <summary>
    /// Gets an list with missing NAK.ACKs
    /// </summary>
    /// <param name="events">The events to process</param>
    /// <param name="view">The view containing settings</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="viewModel">The current viewModel representing the resource</param>
    /// <param name="messageTypeUrlFormat">The MessageType URL format.</param>
    /// <param name="groupByValues">The value of the groupBy field</param>
    /// <param name="groupByFields">The name of the groupBy fields</param>
    /// <param name="ignoredGroupValues">Receives the group by values of groups no longer accepted, for the diagnostics log.</param>
    private static void GetMissingAckNaks(
        List<FlowSearchResultEvent> events,
        AckNackView view,
        CycleClock clock,
        EventGroupListResult viewModel,
        string messageTypeUrlFormat,
        string groupByValues,
        string groupByFields,
        List<string> ignoredGroupValues)
    {
        // A null group means no event in this correlation group matched the first expected event,
        // so the group adds nothing to the report.
        var group = TryStartGroup(events, view, clock, messageTypeUrlFormat, groupByValues, groupByFields, ignoredGroupValues, out var firstEventDateTime);

        if (group != null)
        {
            // Deadlines are compared with the cycle's UTC time, while the Ignore Date check in
            // TryStartGroup uses local time.
            ProcessMissingAckNaks(events, view, clock.UtcNow, viewModel, messageTypeUrlFormat, groupByValues,
                group, firstEventDateTime);

            // FinalizeGroupPresentation returns straight away for groups that
            // ProcessMissingAckNaks never added, which are those with no missing or pending event.
            FinalizeGroupPresentation(group, $"Group #{group.Index} Overtime: {group.TimeDifference}");
        }
    }

    /// <summary>
    /// Tries to start a new group for a given value of the GroupBy field.
    /// </summary>
    /// <param name="events">A list of FlowSearchResultEvent</param>
    /// <param name="view">AckNackView</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="messageTypeUrlFormat">MessageTypeUrlFormat</param>
    /// <param name="groupByValues">Specific groupByValues</param>
    /// <param name="groupByFields">GroupByFields</param>
    /// <param name="ignoredGroupValues">Receives the group by value when the group is no longer accepted, for the diagnostics log.</param>
    /// <returns>GroupDetails</returns>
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
        firstEventDateTime = default;
        // MatchingEvents must contain at least one entry, because index 0 is read without a check;
        // that entry is the event that starts every group.
        FlowSearchResultEvent? firstEvent = GetMatchedEvent(events, view.MatchingEvents[0], view.EndPointMatching);

        if (firstEvent == null)
        {
            return null;
        }

        firstEventDateTime = firstEvent.LogDateTime;
        var group = CreateGroupWithStartEvent(firstEvent, groupByValues, groupByFields, messageTypeUrlFormat);

        // Both today and the first event are converted to local time before the Ignore Date match.
        // A match does not discard the group: it is still built and only marked, so it can be
        // shown with a muted icon.
        if (NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(firstEventDateTime)) is { } ignoredSpec)
        {
            // Recorded only for the debug log; whether the group counts is decided later from
            // ExcludedByIgnoreDate.
            ignoredGroupValues.Add(groupByValues);
            group.ExcludedByIgnoreDate = NonEventsHelper.DescribeIgnoreDate(ignoredSpec);
        }

        // Groups whose first LogDateTime is earlier than the cleartime should not count towards the AckNak Status for the Resource.
        group.ExcludedByClearTime = view.ClearDateTimeUTC is { } clearTime && firstEvent.LogDateTime < clearTime;

        return group;
    }

    /// <summary>
    /// Logs the diagnostic details about how many correlation groups were skipped because of Ignore Dates.
    /// </summary>
    /// <param name="view">The view containing the Ignore Dates.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="report">The kind of report, either Missing or Delayed.</param>
    /// <param name="ignoredGroupValues">The group by values of the groups no longer accepted.</param>
    /// <param name="groupCount">The total number of groups read.</param>
    /// <param name="logger">The logger.</param>
    private static void LogIgnoredGroups(AckNackView view, CycleClock clock, string report, List<string> ignoredGroupValues, int groupCount, ILogger logger)
    {
        // Without configured Ignore Dates nothing can have been skipped for that reason, so no
        // diagnostics are written.
        if (view.IgnoreDates.Count == 0)
        {
            return;
        }

        // Structured logging placeholders; the Ignore Dates are described relative to the cycle's
        // local now so the log shows the dates that applied on this run.
        logger.LogDebug(
            "ACK/NAK view '{Name}' {Report} report ignore dates: {IgnoreDates}, skipped {IgnoredGroups} of {GroupCount} correlation group(s){ExampleGroups}",
            view.Name,
            report,
            string.Join(", ", view.IgnoreDates.Select(igd => NonEventsHelper.DescribeIgnoreDate(igd, clock.LocalNow))),
            ignoredGroupValues.Count,
            groupCount,
            AckNakHelper.DescribeSkippedGroups(ignoredGroupValues));
    }

    /// <summary>
    /// Processes the AckNaks and adds them to the present group(state)
    /// </summary>
    /// <param name="events">The events.</param>
    /// <param name="view">The view.</param>
    /// <param name="utcTimeNow">The UTC time now.</param>
    /// <param name="viewModel">The viewmodel.</param>
    /// <param name="messageTypeUrlFormat">MessageTypeUrlFormat</param>
    /// <param name="groupByValues">The group by values</param>
    /// <param name="group">The group.</param>
    /// <param name="firstEventDateTime">The first event DateTime</param>
    private static void ProcessMissingAckNaks(List<FlowSearchResultEvent> events, AckNackView view, DateTimeOffset utcTimeNow,
        EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, GroupDetails group, DateTimeOffset firstEventDateTime)
    {
        var isGroupAdded = false;
        // Each expected event's deadlines are measured from the previous matched event in the
        // chain, starting from the first event.
        var lastEventDateTime = firstEventDateTime;
        FlowSearchResultEvent? nextEvent = null;

        // Skip(1) leaves out the start event, which TryStartGroup already matched and added.
        foreach (ExpectedEvent expectedEvent in view.MatchingEvents.Skip(1))
        {
            nextEvent = GetMatchedEvent(events, expectedEvent, view.EndPointMatching);
            // With a 10-minute warning and 30-minute error after a previous event at 12:00, the
            // deadlines are 12:10 and 12:30.
            var warningTime = lastEventDateTime.Add(expectedEvent.WarningTimeSpan);
            var errorTime = lastEventDateTime.Add(expectedEvent.ErrorTimeSpan);

            if (nextEvent == null)
            {
                // True once either deadline has passed. With the deadlines above and now at 12:15,
                // the warning deadline has passed, so the event counts as missing.
                var eventIsMissing = utcTimeNow > errorTime || utcTimeNow > warningTime;

                // A group that has not yet run out of time and started within the view's grace
                // period is still waiting for its next event, so it is not reported yet.
                if (!eventIsMissing
                    && firstEventDateTime > utcTimeNow - view.Grace())
                {
                    break;
                }

                // Reached either when a deadline has passed or when the group started before the
                // grace window, in which case a pending row is reported.
                ProcessMissingEvent(expectedEvent, utcTimeNow, warningTime, errorTime, group, viewModel, ref isGroupAdded);

                // Only the first absent event is reported; later expected events in the chain are
                // not looked at, because their deadlines would depend on the absent one.
                break;
            }

            // Present events are added as rows, late or not, but never add the group to the view
            // model themselves; in this report only a missing or pending event does.
            ProcessExistingEvent(nextEvent, expectedEvent, lastEventDateTime, warningTime, errorTime, messageTypeUrlFormat, groupByValues, group);
            lastEventDateTime = nextEvent.LogDateTime;
        }

        // The total runs from the first event to now, not to the last matched event, and is only
        // set when there is at least one follow-up expected event.
        if (view.MatchingEvents.Count > 1)
        {
            var timeDifference = ScaleDateTimeDifference(firstEventDateTime, utcTimeNow);
            group.TimeDifferenceTotal = timeDifference.ToReadableString();
        }
    }

    /// <summary>
    /// Processes a missing event and adds it to the group.
    /// </summary>
    /// <param name="expectedEvent">The expected event</param>
    /// <param name="utcTimeNow">The UTC time now</param>
    /// <param name="warningTime">The warning time to display on the event.</param>
    /// <param name="errorTime">The error time to display on the event.</param>
    /// <param name="group">The group.</param>
    /// <param name="viewModel">The view model.</param>
    /// <param name="isGroupAdded">Whether a new group has been added.</param>
    private static void ProcessMissingEvent(
        ExpectedEvent expectedEvent,
        DateTimeOffset utcTimeNow,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        GroupDetails group,
        EventGroupListResult viewModel,
        ref bool isGroupAdded)
    {
        // Sets the group icon from the state of this missing event; the new row below copies it.
        SetMissingEventIcon(utcTimeNow, warningTime, errorTime, group);
        var note = CalculateMissingEventNote(utcTimeNow, warningTime, errorTime);

        group.Events.Add(new EventDetails
        {
            EventIcon = group.Icon,
            MessageType = new { Name = AckNakHelper.JoinMessageTypeNames(expectedEvent, " or ") },
            Note = note,
            EventTimeDifference = group.TimeDifference,
            IsMissing = "missing-event"
        });

        // isGroupAdded is shared by reference with the caller's loop, so the group is added to the
        // view model only once. Index is its 1-based position in the report.
        if (!isGroupAdded)
        {
            group.Index = viewModel.Groups.Count + 1;
            viewModel.Groups.Add(group);
            isGroupAdded = true;
        }

        // NumberOfEvents counts every missing or pending row. NumberOfEventsAfterClearTime counts
        // only rows of groups that are not excluded by Clear Time or an Ignore Date.
        viewModel.NumberOfEvents++;
        if (CountsTowardsResourceStatus(group))
        {
            viewModel.NumberOfEventsAfterClearTime++;
        }
    }

    /// <summary>
    /// Marks a correlation group that does not count towards the Resource status.
    /// Groups whose first event is logged before the Clear Time, or on a day covered by an Ignore Date,
    /// are still presented, but with a muted icon and a tooltip explaining why they are ignored.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="countingTitle">The icon tooltip a counting group gets.</param>
    private static void FinalizeGroupPresentation(GroupDetails group, string countingTitle)
    {
        // Index is only assigned to groups that are reported.
        if (group.Index == 0)
        {
            // Groups that were never added to the view model keep Index 0 and are not shown, so
            // their presentation is left alone.
            return;
        }

        // The Ignore Date reason wins over the Clear Time reason.
        if (group.ExcludedByIgnoreDate.Length > 0)
        {
            group.IconTitle = $"Group #{group.Index} does not count towards the Resource status: its first event was logged on the ignored date {group.ExcludedByIgnoreDate}";
            // Only the group icon is muted; row icons keep their colour, but their tooltips are
            // replaced below.
            group.Icon = ToMutedIcon(group.Icon);
            // Replaces every row tooltip, including the time difference tooltip that
            // CreateEventDetails set on late rows.
            ExplainExcludedRows(group, "Ignored: this group's first event was logged on the ignored date " + group.ExcludedByIgnoreDate
                + ", so nothing in the group counts towards the Resource status");
            return;
        }

        if (group.ExcludedByClearTime)
        {
            group.IconTitle = $"Group #{group.Index} does not count towards the Resource status: its first event was logged before the Clear Time";
            group.Icon = ToMutedIcon(group.Icon);
            ExplainExcludedRows(group, "Ignored: this group's first event was logged before the Clear Time, so nothing in the group counts towards the Resource status");
            return;
        }

        // Counting groups get the caller's title, built from the group index and its time
        // difference.
        group.IconTitle = countingTitle;
    }

    /// <summary>
    /// Explains, in the tooltip of each row, why a group does not count towards the Resource status.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="reason">The reason the whole group is excluded.</param>
    private static void ExplainExcludedRows(GroupDetails group, string reason)
    {
        // Covers every row: the start event, on-time rows, late rows and missing rows.
        foreach (var row in group.Events)
        {
            row.EventIconTitle = reason;
        }
    }

    /// <summary>
    /// Decides whether a group counts towards the Resource status (its first event was logged after the Clear Time,
    /// and its first event was not logged on a day covered by an Ignore Date).
    /// </summary>
    /// <param name="group">The group candidate.</param>
    /// <returns>True when the group is part of the AckNak Status for the Resource.</returns>
    private static bool CountsTowardsResourceStatus(GroupDetails group)
    {
        // A group counts only when it started at or after the Clear Time and carries no Ignore
        // Date description.
        return !group.ExcludedByClearTime && group.ExcludedByIgnoreDate.Length == 0;
    }

    /// <summary>
    /// Sets the icon for a missing event.
    /// </summary>
    /// <param name="utcTimeNow">The UTC time now.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <param name="errorTime">The error time.</param>
    /// <param name="group">The group.</param>
    private static void SetMissingEventIcon(
        DateTimeOffset utcTimeNow,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        GroupDetails group)
    {
        // The error deadline is checked first, so an event past both deadlines gets the error
        // icon. With deadlines 12:10 and 12:30, now at 12:40 gives the error icon, 12:20 the
        // warning icon and 12:05 the pending icon.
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
            group.Icon = IconPending;
        }
    }

    /// <summary>
    /// Calculates the note for a missing event.
    /// </summary>
    /// <param name="utcTimeNow">The UTC time now.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <param name="errorTime">The error time.</param>
    /// <returns>The note text.</returns>
    private static string CalculateMissingEventNote(DateTimeOffset utcTimeNow, DateTimeOffset warningTime, DateTimeOffset errorTime)
    {
        // The note only separates past-a-deadline from not-yet: warning and error both read
        // "Missing transaction".
        return (utcTimeNow > errorTime || utcTimeNow > warningTime) ? "Missing transaction" : "Pending transaction";
    }

    /// <summary>
    /// Processes an existing event and adds it to the group.
    /// </summary>
    /// <param name="nextEvent">The next event.</param>
    /// <param name="expectedEvent">The expected event.</param>
    /// <param name="lastEventDateTime">The last event date time.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <param name="errorTime">The error time.</param>
    /// <param name="messageTypeUrlFormat">The MessageType URL format.</param>
    /// <param name="groupByValues">The group by value</param>
    /// <param name="group">The group.</param>
    private static void ProcessExistingEvent(
        FlowSearchResultEvent nextEvent,
        ExpectedEvent expectedEvent,
        DateTimeOffset lastEventDateTime,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        string messageTypeUrlFormat,
        string groupByValues,
        GroupDetails group)
    {
        string? eventIcon = null;
        string? timeDifferenceToDisplay = null;
        string? note = null;

        // A deadline is only exceeded when the event is strictly later; an event exactly at its
        // deadline counts as on time.
        if (nextEvent.LogDateTime > errorTime || nextEvent.LogDateTime > warningTime)
        {
            note = "Event arrived late";
            // A late present event always gets the warning icon in this report, even past the
            // error deadline, and the group icon is not changed.
            eventIcon = IconWarning;

            var timeDifferenceRaw = ScaleDateTimeDifference(lastEventDateTime, nextEvent.LogDateTime);
            // The shown overtime is the gap minus the timespan that was exceeded. After a previous
            // event at 12:00, with 10- and 30-minute timespans, an arrival at 12:40 shows 40 - 30
            // = 10 minutes and one at 12:20 shows 20 - 10 = 10 minutes.
            timeDifferenceRaw = nextEvent.LogDateTime > errorTime
                ? timeDifferenceRaw.Subtract(expectedEvent.ErrorTimeSpan)
                : timeDifferenceRaw.Subtract(expectedEvent.WarningTimeSpan);

            timeDifferenceToDisplay = timeDifferenceRaw.ToReadableString();
        }

        group.Events.Add(CreateEventDetails(
            nextEvent,
            messageTypeUrlFormat,
            groupByValues,
            eventIcon,
            timeDifferenceToDisplay,
            note));
    }

    /// <summary>
    /// Handles proccessing entries that represents a "delayed NAK/ACK" report.
    /// </summary>
    /// <param name="viewModel">The viewModel representing the resource</param>
    /// <param name="groups">The correlation groups read for the reference endpoint</param>
    /// <param name="view">The view containing the view settings.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="messageTypeUrlFormat">The MessageType URL format.</param>
    /// <param name="groupByFields">The groupByfields</param>
    public static void ProcessDelayedGroups(
        EventGroupListResult viewModel,
        IReadOnlyList<AckNakReportGroup> groups,
        AckNackView view,
        CycleClock clock,
        string messageTypeUrlFormat,
        string groupByFields,
        ILogger logger)
    {
        // Mirrors ProcessMissingGroups, but reports groups where a present event came after a
        // deadline instead of groups with an absent event.
        var ignoredGroupValues = new List<string>();

        foreach (var group in groups)
        {
            GetDelayedAckNaks(
                group.Events,
                view,
                clock,
                viewModel,
                messageTypeUrlFormat,
                group.Values,
                groupByFields,
                ignoredGroupValues);
        }

        LogIgnoredGroups(view, clock, "Delayed", ignoredGroupValues, groups.Count, logger);
    }

    /// <summary>
    /// Gets a list with delayed NAK/ACKs.
    /// </summary>
    /// <param name="events">The events to process</param>
    /// <param name="view">The current view model containing the settings.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="viewModel">The current view model representing the resource</param>
    /// <param name="messageTypeUrlFormat">The MessageType URL format.</param>
    /// <param name="groupByValues">The value of the groupBy field</param>
    /// <param name="groupByFields">The name of the groupBy fields</param>
    /// <param name="ignoredGroupValues">Receives the group by values of groups no longer accepted, for the diagnostics log.</param>
    private static void GetDelayedAckNaks(
        List<FlowSearchResultEvent> events,
        AckNackView view,
        CycleClock clock,
        EventGroupListResult viewModel,
        string messageTypeUrlFormat,
        string groupByValues,
        string groupByFields,
        List<string> ignoredGroupValues)
    {
        // Uses the same start and exclusion marking as the Missing report, so both reports skip
        // and mute groups in the same way.
        var group = TryStartGroup(events, view, clock, messageTypeUrlFormat, groupByValues, groupByFields, ignoredGroupValues, out var firstEventDateTime);

        if (group != null)
        {
            // No current time is needed here: the Delayed report only compares the log times of
            // events that are present.
            ProcessDelayedAckNaks(events, view, viewModel, messageTypeUrlFormat, groupByValues, group, firstEventDateTime);

            // Unlike the Missing report, the counting tooltip has no "Overtime:" label.
            FinalizeGroupPresentation(group, $"Group #{group.Index} {group.TimeDifference}");
        }
    }

    /// <summary>
    /// Processes the AckNaks and adds them to the present group(state)
    /// </summary>
    /// <param name="events">The events.</param>
    /// <param name="view">The view.</param>
    /// <param name="viewModel">The viewmodel.</param>
    /// <param name="messageTypeUrlFormat">MessageTypeUrlFormat</param>
    /// <param name="groupByValues">The group by values</param>
    /// <param name="group">The group.</param>
    /// <param name="firstEventDateTime">The first event DateTime</param>
    private static void ProcessDelayedAckNaks(
        List<FlowSearchResultEvent> events,
        AckNackView view,
        EventGroupListResult viewModel,
        string messageTypeUrlFormat,
        string groupByValues,
        GroupDetails group,
        DateTimeOffset firstEventDateTime)
    {
        // Same chain as in the Missing report: each expected event's deadlines are measured from
        // the log time of the previous matched event.
        var isGroupAdded = false;
        var lastEventDateTime = firstEventDateTime;
        FlowSearchResultEvent? nextEvent = null;

        foreach (ExpectedEvent expectedEvent in view.MatchingEvents.Skip(1))
        {
            nextEvent = GetMatchedEvent(events, expectedEvent, view.EndPointMatching);
            DateTimeOffset warningTime = lastEventDateTime.Add(expectedEvent.WarningTimeSpan);
            DateTimeOffset errorTime = lastEventDateTime.Add(expectedEvent.ErrorTimeSpan);

            if (nextEvent == null)
            {
                // An absent event ends the chain without a row; the Delayed report never shows
                // missing or pending events.
                break;
            }

            if (IsEventDelayed(nextEvent, errorTime, warningTime))
            {
                ProcessDelayedEvent(
                    nextEvent,
                    errorTime,
                    warningTime,
                    lastEventDateTime,
                    group,
                    viewModel,
                    messageTypeUrlFormat,
                    groupByValues,
                    ref isGroupAdded);
            }
            else
            {
                // On-time events are added as plain rows, so a reported group still shows its
                // whole chain up to the first gap.
                group.Events.Add(CreateEventDetails(
                    nextEvent,
                    messageTypeUrlFormat,
                    groupByValues));
            }

            // The chain moves on from the actual arrival time, so a late event also moves the
            // deadlines of the next expected event.
            lastEventDateTime = nextEvent.LogDateTime;
        }

        // Set only when there are at least two follow-up expected events. It runs from the first
        // event to the last matched one; after an early stop, that is the last event found before
        // the gap.
        if (view.MatchingEvents.Count > 2)
        {
            var timeDifference = ScaleDateTimeDifference(firstEventDateTime, lastEventDateTime);
            group.TimeDifferenceTotal = timeDifference.ToReadableString();
        }
    }

    /// <summary>
    /// Determines if an event is delayed.
    /// </summary>
    /// <param name="nextEvent">The next event to check.</param>
    /// <param name="errorTime">The error time.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <returns>True if the event is delayed, false otherwise.</returns>
    private static bool IsEventDelayed(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset warningTime)
    {
        // An event exactly at a deadline is not delayed, because both comparisons are strict.
        return nextEvent.LogDateTime > errorTime || nextEvent.LogDateTime > warningTime;
    }

    /// <summary>
    /// Processes a delayed event and adds it to the group.
    /// </summary>
    /// <param name="nextEvent">The delayed event.</param>
    /// <param name="errorTime">The error time.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <param name="lastEventDateTime">The last event date time.</param>
    /// <param name="group">The group to add the event to.</param>
    /// <param name="viewModel">The view model.</param>
    /// <param name="messageTypeUrlFormat">The message type URL format.</param>
    /// <param name="groupByValues">The group by values.</param>
    /// <param name="isGroupAdded">Whether the group has been added yet.</param>
    private static void ProcessDelayedEvent(
        FlowSearchResultEvent nextEvent,
        DateTimeOffset errorTime,
        DateTimeOffset warningTime,
        DateTimeOffset lastEventDateTime,
        GroupDetails group,
        EventGroupListResult viewModel,
        string messageTypeUrlFormat,
        string groupByValues,
        ref bool isGroupAdded)
    {
        // Called only after IsEventDelayed, so one of the two deadline branches in
        // DetermineEventIcon always applies.
        var eventIcon = DetermineEventIcon(nextEvent, errorTime, warningTime, group);
        // The full gap since the previous event is shown here, without subtracting the exceeded
        // timespan as ProcessExistingEvent does in the Missing report.
        var timeDifferenceToDisplay = ScaleDateTimeDifference(lastEventDateTime, nextEvent.LogDateTime);

        if (!isGroupAdded)
        {
            group.Index = viewModel.Groups.Count + 1;
            viewModel.Groups.Add(group);
            isGroupAdded = true;
            // Incremented only when the group is first added, so in this report NumberOfEvents
            // counts delayed groups, not delayed rows.
            viewModel.NumberOfEvents++;
            if (CountsTowardsResourceStatus(group))
            {
                viewModel.NumberOfEventsAfterClearTime++;
            }
        }

        group.Events.Add(CreateEventDetails(
            nextEvent,
            messageTypeUrlFormat,
            groupByValues,
            eventIcon,
            timeDifferenceToDisplay.ToReadableString(),
            "Event arrived late"));
    }

    /// <summary>
    /// Determines the icon to display for a delayed event.
    /// </summary>
    /// <param name="nextEvent">The delayed event.</param>
    /// <param name="errorTime">The error time.</param>
    /// <param name="warningTime">The warning time.</param>
    /// <param name="group">The group to potentially upgrade the icon for.</param>
    /// <returns>The icon string to display.</returns>
    private static string DetermineEventIcon(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset warningTime, GroupDetails group)
    {
        // Error always overrides the group icon, so a group with any event past its error deadline
        // shows the error icon.
        if (nextEvent.LogDateTime > errorTime)
        {
            group.Icon = IconError;
            return IconError;
        }

        if (nextEvent.LogDateTime > warningTime)
        {
            // A warning sets the group icon only when none is set yet, so it never downgrades an
            // error already set by an earlier event.
            if (string.IsNullOrWhiteSpace(group.Icon))
            {
                group.Icon = IconWarning;
            }

            return IconWarning;
        }

        // Reached only when the event missed neither deadline, which ProcessDelayedAckNaks rules
        // out by calling IsEventDelayed first.
        return IconError;
    }
}
