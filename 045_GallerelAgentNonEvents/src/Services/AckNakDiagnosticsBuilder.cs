/*
 * Turns one group of logged events and an ACK/NAK configuration into a diagnostic view model, and
 * turns the configuration into a settings summary. CreateGroup resolves each expected step's
 * endpoint filter and walks the steps in order. It records the first event each step takes and
 * stops at the first step that nothing satisfies. CreateEvent then labels each event as included,
 * when a step took that very event, or as excluded, and MarkExcluded explains which rule kept it
 * out. Every match goes through MatchStep, and every step name comes from StepLabel.
 */
using System.Globalization;

using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

using Event = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds the per-group diagnostic view models for the ACK/NAK replay page.
/// </summary>
public static class AckNakDiagnosticsBuilder
{
    // FontAwesome classes rendered into the markup. The server writes an include/exclude decision straight into
    // markup, so these are controlled constants - nothing free-text is interpolated into the fragment.
    private const string IconIncluded = "far fa-fw fa-circle-check text-success";
    private const string IconExcluded = "far fa-fw fa-filter-circle-xmark text-muted";
    private const string ExcludedRowClass = "text-muted";

    /// <summary>
    /// Used in excluded-event reasons when the event's Message Type is null or empty, so the
    /// sentence names the gap instead of quoting an empty name.
    /// </summary>
    private const string NoMessageType = "(no Message Type)";

    /// <summary>
    /// Builds one group's report. The order of the events list matters, because each step takes the
    /// first event in that order that satisfies it. serverSideNarrowingApplied only changes the
    /// wording for events that no step names. A non-null filledPageSize marks the group as possibly
    /// truncated even when the server count does not exceed the listed events.
    /// </summary>
    public static AckNakDiagnosticsGroup CreateGroup(
        AckNackView view,
        int index,
        string values,
        string fields,
        IReadOnlyList<Event> events,
        long serverEventCount,
        bool serverSideNarrowingApplied,
        int? filledPageSize = null)
    {
        // Resolve every step's endpoint references once up front - they are invariant across the events in a group,
        // so doing this inside the per-event loop per matched step would re-derive the same set up to (events * steps) times.
        EndpointReferences[] endpointFilters = new EndpointReferences[view.MatchingEvents.Count];
        for (int step = 0; step < view.MatchingEvents.Count; step++)
        {
            endpointFilters[step] = AckNakHelper.GetEndpointFilter(view.MatchingEvents[step], view.EndPointMatching);
        }

        // How far the chain walk gets over this group's short event list, computed once. Every event below is then
        // marked with the step the agent would stop at, rather than a headline walk that never ran.
        Event[] matched = new Event[view.MatchingEvents.Count];
        // Defaults to the step count, which means every step resolved; a smaller value is the
        // index of the first step with no match. Example: with three steps, step 0 takes an event
        // and step 1 finds none, so walkStoppedAt is 1 and matched is [event, null, null].
        int walkStoppedAt = view.MatchingEvents.Count;
        for (int step = 0; step < view.MatchingEvents.Count; step++)
        {
            // Each step searches the whole group list, not only the events after the previous
            // step's match, so two steps naming the same Message Type resolve to the same event.
            matched[step] = MatchStep(events, view, step, endpointFilters[step]);
            if (matched[step] == null)
            {
                walkStoppedAt = step;
                // Breaking leaves the later entries of matched null, so no event can be marked as
                // resolved by a step the walk never reached.
                break;
            }
        }

        // ChainNeverStarts is set only when there is at least one step and step 0 found nothing.
        // With no steps, matched is empty and indexing it would throw, which is why the count is
        // checked first.
        AckNakDiagnosticsGroup group = new()
        {
            Index = index,
            Values = values,
            Fields = fields,
            ServerEventCount = serverEventCount,
            ChainNeverStarts = view.MatchingEvents.Count > 0 && matched[0] == null
        };

        foreach (Event logEvent in events)
        {
            // Each event gets exactly one row, and every row counts toward either IncludedCount or
            // ExcludedCount, so the two counts always sum to events.Count.
            AckNakDiagnosticsEvent row = CreateEvent(view, logEvent, matched, endpointFilters, walkStoppedAt, serverSideNarrowingApplied);
            group.Events.Add(row);

            if (row.Included)
            {
                group.IncludedCount++;
            }
            else
            {
                group.ExcludedCount++;
            }
        }

        // A group is flagged truncated when the Web API counted MORE events than it returned - the only signal it
        // gives that it could not return them all in one response - or when the returned page is full.
        if (serverEventCount > events.Count)
        {
            // Example: a server count of 1200 with 500 events returned gives a message saying that
            // 500 are listed here.
            group.EventsTruncated = true;
            group.EventsTruncatedMessage = $"The Web API counted {serverEventCount} event(s) in this group but returns them one capped page at a time, so {events.Count} are listed here. Narrow the search time span to see the rest.";
        }
        else if (filledPageSize.HasValue)
        {
            // Reached only when the server count does not exceed the returned events. Any non-null
            // filledPageSize flags truncation, and its value is only quoted in the message.
            group.EventsTruncated = true;
            group.EventsTruncatedMessage = $"This group fills the Web API's page of {filledPageSize.Value} event(s), so it may hold more than are listed here. Narrow the search time span to see the rest.";
        }

        return group;
    }

    /// <summary>
    /// Summarises the configuration for the settings panel. fromDate and toDate are only formatted,
    /// never checked. lazyGroupBy decides whether the Message Type narrowing reported by the query
    /// helper counts as applied.
    /// </summary>
    public static AckNakDiagnosticsSettings CreateSettings(AckNackView view, DateTimeOffset fromDate, DateTimeOffset toDate, bool lazyGroupBy)
    {
        // Ask the query helper itself what the agent will narrow the Web API query by, rather than re-deriving it here.
        AckNakQueryHelper.TryGetMessageTypeFilters(view, out IReadOnlyList<string> serverSideMessageTypes, out MessageTypeFilterOptOut optOut, out int stepIndex);

        // Only the out values of TryGetMessageTypeFilters are used: an empty type list marks
        // narrowing as not configured and not applied. Dates use the round-trip format with the
        // invariant culture, an unset ClearDateTimeUTC becomes an empty string, and ScheduleCount
        // is 0 whenever scheduling is disabled, even if intervals exist.
        AckNakDiagnosticsSettings settings = new()
        {
            Name = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            AuthenticationMethod = NonEventsViewModelService.GetAuthenticationMethodName(view.AuthenticationType),
            EndPointMatching = view.EndPointMatching,
            EndPointMatchingDisplay = view.EndPointMatching ? "On - an event must also arrive on an Endpoint the step lists, by Endpoint Id or name" : "Off - the Endpoint is not compared, only the Message Type",
            SearchTimeSpan = view.SearchTimeSpan.ToReadableString(),
            WindowFrom = fromDate.ToString("o", CultureInfo.InvariantCulture),
            WindowTo = toDate.ToString("o", CultureInfo.InvariantCulture),
            SearchMaxNumberOfGroups = view.SearchMaxNumberOfGroups,
            ClearDateTimeUTC = view.ClearDateTimeUTC?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
            Grace = view.Grace().ToReadableString(),
            DelayedWarningEnabled = view.DelayedWarningEnabled,
            DelayedWarningDisplay = view.DelayedWarningEnabled ? "Enabled" : "Disabled",
            MaxEventsInGroupEnabled = view.MaxEventsInGroupEnabled,
            MaxEventsInGroupWarningThreshold = DescribeThreshold(view.MaxEventsInGroupWarningThreshold),
            MaxEventsInGroupErrorThreshold = DescribeThreshold(view.MaxEventsInGroupErrorThreshold),
            SchedulingEnabled = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            ServerSideMessageTypes = string.Join(", ", serverSideMessageTypes),
            ServerSideNarrowingConfigured = serverSideMessageTypes.Count > 0,
            ServerSideNarrowingApplied = serverSideMessageTypes.Count > 0 && lazyGroupBy,
            ServerSideNarrowingScope = lazyGroupBy
                ? "This Log View lazy-loads each group's events, so the agent asks the Web API for the expected events' Message Types only."
                : "This Log View returns each group's events inline with the groups, so the agent receives the whole group and matches locally.",
            ServerSideNarrowingOptOut = DescribeNarrowingOptOut(optOut, stepIndex),
            IgnoreDates = NonEventsViewModelService.GetIgnoreDates(view.IgnoreDates)
        };

        // One settings step per expected event, in chain order; CreateStep numbers them from 1.
        for (int step = 0; step < view.MatchingEvents.Count; step++)
        {
            settings.Steps.Add(CreateStep(view, step));
        }

        return settings;
    }

    /// <summary>
    /// The step label the agent writes into a group's EventsMatchedText - kept here so the diagnostics report and the
    /// log line can never disagree about what a step is called.
    /// </summary>
    public static string StepLabel(int stepIndex) => $"Message #{stepIndex + 1}";

    /// <summary>
    /// The per-preset log text used when preview hits <see cref="FlowSearchFailureReason.PresetTimeInterval"/>.
    /// </summary>
    public static string PresetTimeIntervalLogText() => EvaluationErrorText.Compose(
        "One or more errors occurred while evaluating the ACK/NAK resource",
        "See the agent diagnostics for details.",
        FlowSearchFailureReason.PresetTimeInterval,
        null);

    /// <summary>
    /// Describes one expected step. Blank Message Type entries are kept and flagged with IsBlank
    /// rather than dropped, so a blank entry stays visible in the report.
    /// </summary>
    private static AckNakDiagnosticsStep CreateStep(AckNackView view, int stepIndex)
    {
        ExpectedEvent expectedEvent = view.MatchingEvents[stepIndex];

        AckNakDiagnosticsStep step = new()
        {
            Index = stepIndex + 1,
            Label = StepLabel(stepIndex),
            IsChainStart = stepIndex == 0,
            MessageTypesDisplay = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
            EndPointId = expectedEvent.EndPointId ?? string.Empty,
            WarningTimeSpan = expectedEvent.WarningTimeSpan.ToReadableString(),
            ErrorTimeSpan = expectedEvent.ErrorTimeSpan.ToReadableString()
        };

        foreach (string messageTypeName in AckNakHelper.GetMessageTypeNames(expectedEvent))
        {
            step.MessageTypes.Add(new AckNakDiagnosticsMessageType
            {
                Name = messageTypeName ?? string.Empty,
                IsBlank = string.IsNullOrEmpty(messageTypeName)
            });
        }

        // Blank entries count here too, so a step whose only entry is blank still reports
        // HasMessageTypes as true.
        step.HasMessageTypes = step.MessageTypes.Count > 0;
        // The notice and the voided flag come from one call, so they always describe the same
        // filter decision.
        step.EndPointNotice = DescribeEndpointFilter(view, expectedEvent, out bool voided);
        step.EndPointFilterVoided = voided;
        return step;
    }

    /// <summary>
    /// Explains how a step's Endpoint list is applied. voided is true only when endpoint matching
    /// is on and the helper returns no filter for the step. With matching off, a notice appears
    /// only if the step lists Endpoints at all.
    /// </summary>
    private static string DescribeEndpointFilter(AckNackView view, ExpectedEvent expectedEvent, out bool voided)
    {
        voided = false;

        if (!view.EndPointMatching)
        {
            return string.IsNullOrWhiteSpace(expectedEvent.EndPointId)
                ? string.Empty
                : "Endpoint matching is off for this configuration, so this list is not compared.";
        }

        EndpointReferences references = AckNakHelper.GetEndpointFilter(expectedEvent, true);

        if (references == null)
        {
            voided = true;
            return "This step names no usable Endpoint, so the endpoint filter is voided and the step matches on Message Type alone.";
        }

        List<string> accepted = [];

        if (references.Ids.Count > 0)
        {
            accepted.Add("one of the Endpoint Ids " + string.Join(", ", references.Ids) + " (the endpoint's database id)");
        }
        if (references.Names.Count > 0)
        {
            accepted.Add("an Endpoint named " + string.Join(" or ", references.Names.Select(name => "'" + name + "'")) + " (ignoring case)");
        }

        // Example: Ids 12 and 40 plus the name Gateway give "An event must arrive on one of the
        // Endpoint Ids 12, 40 (the endpoint's database id), or on an Endpoint named 'Gateway'
        // (ignoring case)."
        string message = "An event must arrive on " + string.Join(", or on ", accepted) + ".";

        // Out-of-range entries are appended after the accepted list, so the report shows
        // configured ids that no event can match.
        if (references.OutOfRangeIds.Count > 0)
        {
            message += " " + string.Join(", ", references.OutOfRangeIds) + " is too large to be an Endpoint Id, so no event can match it.";
        }

        return message;
    }

    /// <summary>
    /// Maps the opt-out reason to a sentence. stepIndex is used only by the two per-step reasons,
    /// and any other value gives an empty string.
    /// </summary>
    private static string DescribeNarrowingOptOut(MessageTypeFilterOptOut optOut, int stepIndex)
    {
        return optOut switch
        {
            MessageTypeFilterOptOut.StepNamesNothing => $"{StepLabel(stepIndex)} names no Message Type, so the whole configuration opts out of narrowing the Web API query and every event in a group is fetched.",
            MessageTypeFilterOptOut.StepHasBlankEntry => $"{StepLabel(stepIndex)} has a blank Message Type entry, so the whole configuration opts out of narrowing the Web API query and every event in a group is fetched.",
            MessageTypeFilterOptOut.NoChainSteps => "This configuration has no expected events, so there is nothing to narrow the Web API query by.",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Example: 250 renders as "250" and null as "not set"; the invariant culture keeps the output
    /// independent of server culture.
    /// </summary>
    private static string DescribeThreshold(int? threshold) => threshold?.ToString(CultureInfo.InvariantCulture) ?? "not set";

    /// <summary>
    /// The FIRST event a step could match, in the order the Web API returned it. The gate (endpoint filter, then
    /// Message Type) is deliberately the same method as the agent's resolution pass, so the two cannot disagree about
    /// which event a step takes. The endpoint filter is resolved once and passed in, rather than re-derived per event.
    /// </summary>
    private static Event MatchStep(IReadOnlyList<Event> events, AckNackView view, int stepIndex, EndpointReferences endpoints)
    {
        // The Message Type and endpoint name come from helper accessors and the endpoint id
        // straight from the event. MarkExcluded reuses this call on a one-event list to test a
        // single event against a step.
        return AckNakHelper.GetMatchedEvent<Event>(
            events,
            view.MatchingEvents[stepIndex],
            endpoints,
            AckNakHelper.MessageTypeNameOf,
            item => item.EndpointId,
            AckNakHelper.EndpointNameOf);
    }

    /// <summary>
    /// One event, marked against every step of the chain. <paramref name="walkStoppedAt"/> is the first step the agent's
    /// walk could not resolve - it ends the walk - so an event the walk never reaches is said so plainly rather than
    /// reported with a verdict the walk never produced.
    /// </summary>
    private static AckNakDiagnosticsEvent CreateEvent(AckNackView view, Event logEvent, Event[] matched, EndpointReferences[] endpointFilters, int walkStoppedAt, bool serverSideNarrowingApplied)
    {
        // Read once, then reused for the row and passed to MarkExcluded, which quotes it in its
        // reasons.
        string messageTypeName = AckNakHelper.MessageTypeNameOf(logEvent);

        // EndpointUri prefers the attached EndPoint object's URI. When EndPoint is present but its
        // URI is null, the row shows an empty string rather than the event's own EndpointUri.
        AckNakDiagnosticsEvent row = new()
        {
            LogDateTime = logEvent.LogDateTime.ToString("o", CultureInfo.InvariantCulture),
            LogDateTimeUTC = logEvent.LogDateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            MessageTypeName = messageTypeName ?? string.Empty,
            EndpointId = logEvent.EndpointId,
            EndpointName = AckNakHelper.EndpointNameOf(logEvent) ?? string.Empty,
            EndpointUri = logEvent.EndPoint != null ? logEvent.EndPoint.URI ?? string.Empty : logEvent.EndpointUri ?? string.Empty
        };

        List<int> resolvedSteps = [];
        for (int stepIndex = 0; stepIndex < matched.Length; stepIndex++)
        {
            // Reference identity means a step resolved this row only if it took this very event
            // object, so two events with identical fields are still told apart.
            if (ReferenceEquals(matched[stepIndex], logEvent))
            {
                resolvedSteps.Add(stepIndex);
            }
        }

        // An event can resolve several steps at once, and any one of them is enough for it to
        // count as included.
        if (resolvedSteps.Count > 0)
        {
            MarkIncluded(view, row, resolvedSteps);
        }
        else
        {
            MarkExcluded(view, row, logEvent, messageTypeName, endpointFilters, walkStoppedAt, serverSideNarrowingApplied);
        }

        return row;
    }

    /// <summary>
    /// Example: steps 0 and 2 both took this event, so StepLabel reads "Message #1 and Message #3"
    /// and the shared-Message-Type reason is used.
    /// </summary>
    private static void MarkIncluded(AckNackView view, AckNakDiagnosticsEvent row, List<int> resolvedSteps)
    {
        row.Included = true;
        row.Verdict = "Included";
        row.Icon = IconIncluded;
        row.StepLabel = string.Join(" and ", resolvedSteps.Select(StepLabel));

        if (resolvedSteps.Count > 1)
        {
            row.Reason = $"This event resolves {row.StepLabel} at once - they share a Message Type, so the later step's deadline is measured against this same event and can never be missed.";
        }
        else
        {
            row.Reason = $"{row.StepLabel} matches this event.";
        }

        // The endpoint note describes only the first step the event resolved, even when several
        // did.
        row.Note = DescribeEndpointHandling(view, resolvedSteps[0]);
    }

    /// <summary>
    /// Returns text only for a step that lists Endpoints, and only in two cases: matching is off,
    /// or the helper returns no filter so the filter was voided. A step whose filter applied gets
    /// an empty note.
    /// </summary>
    private static string DescribeEndpointHandling(AckNackView view, int stepIndex)
    {
        ExpectedEvent expectedEvent = view.MatchingEvents[stepIndex];

        if (string.IsNullOrWhiteSpace(expectedEvent.EndPointId))
        {
            return string.Empty;
        }

        if (!view.EndPointMatching)
        {
            return $"Endpoint matching is off, so {StepLabel(stepIndex)}'s Endpoint list was not compared.";
        }

        // The step lists Endpoints, so say why its filter stopped filtering - silence here reads as the filter having applied.
        if (AckNakHelper.GetEndpointFilter(expectedEvent, true) == null)
        {
            return $"{StepLabel(stepIndex)} names no usable Endpoint, so the endpoint filter was voided and only the Message Type was compared.";
        }

        return string.Empty;
    }

    /// <summary>
    /// Explains an excluded event by testing these cases in order. First, no step names its Message
    /// Type. Second, every naming step's endpoint filter rejects it. Third, the first naming step
    /// it passes lies at or beyond where the walk stopped. Otherwise, that step already took
    /// another event.
    /// </summary>
    private static void MarkExcluded(AckNackView view, AckNakDiagnosticsEvent row, Event logEvent, string messageTypeName, EndpointReferences[] endpointFilters, int walkStoppedAt, bool serverSideNarrowingApplied)
    {
        row.Included = false;
        row.Icon = IconExcluded;
        row.RowClass = ExcludedRowClass;

        string shown = string.IsNullOrEmpty(messageTypeName) ? NoMessageType : $"'{messageTypeName}'";

        // Which steps would have taken this event had the walk reached them, whatever the endpoint filter says.
        List<int> namedBySteps = [];
        // Only the Message Type is tested here, over every step regardless of walkStoppedAt, so
        // the later branches can tell a filtered event from an unreached one.
        for (int stepIndex = 0; stepIndex < view.MatchingEvents.Count; stepIndex++)
        {
            if (AckNakHelper.MatchByMessageType(view.MatchingEvents[stepIndex], messageTypeName))
            {
                namedBySteps.Add(stepIndex);
            }
        }

        if (namedBySteps.Count == 0)
        {
            // The two verdicts differ only in whether the caller reported server-side narrowing as
            // applied to this group's fetch.
            if (serverSideNarrowingApplied)
            {
                row.Verdict = "RemovedByServerSideNarrowing";
                row.Reason = $"Message Type {shown} is not named by any expected event, and the agent narrows its own Web API query to the expected events' Message Types - so this event is removed before the agent ever receives it.";
            }
            else
            {
                row.Verdict = "MessageTypeNotConfigured";
                row.Reason = $"Message Type {shown} is not named by any expected event, so nothing can match it.";
            }
            return;
        }

        // A step named this Message Type but the endpoint filter rejected it - say exactly which Endpoints were accepted.
        List<int> endpointBlocked = namedBySteps.Where(step => MatchStep([logEvent], view, step, endpointFilters[step]) == null).ToList();

        // Testing a step against a one-event list isolates this event, and a null result is
        // treated as the endpoint filter rejecting it. When every naming step is blocked, the
        // verdict is EndpointIdNotMatched.
        if (endpointBlocked.Count == namedBySteps.Count)
        {
            row.Verdict = "EndpointIdNotMatched";
            row.StepLabel = string.Join(" and ", endpointBlocked.Select(StepLabel));
            // Quotes each blocked step's raw EndPointId setting, joined by " / ", not the resolved
            // Ids and Names.
            string accepted = string.Join(" / ", endpointBlocked.Select(step => view.MatchingEvents[step].EndPointId));
            row.Reason = string.IsNullOrEmpty(row.EndpointName)
                ? $"{row.StepLabel} names Message Type {shown}, but endpoint matching is on and this event's Endpoint Id {row.EndpointId} is not in the configured list ({accepted})."
                : $"{row.StepLabel} names Message Type {shown}, but endpoint matching is on and this event's Endpoint Id {row.EndpointId} is not in the configured list ({accepted}), and neither is its Endpoint name '{row.EndpointName}'.";
            return;
        }

        // Past the first step the agent could not reach, this event is simply not looked at by the walk. Attributing it to the step the walk has already finished with would misdiagnose it.
        int reachableStep = namedBySteps.Find(step => !endpointBlocked.Contains(step));
        // Find returns the first naming step that the endpoint filter lets through, in ascending
        // step order; one exists because not every step was blocked. Example: walkStoppedAt 1 and
        // reachableStep 2 give StepNeverReached, citing Message #2 as where the walk stopped. When
        // every step resolved, walkStoppedAt equals the step count and this branch never fires.
        if (reachableStep >= walkStoppedAt)
        {
            row.Verdict = "StepNeverReached";
            row.StepLabel = StepLabel(reachableStep);
            row.Reason = $"{StepLabel(walkStoppedAt)} has no event in this group, so the agent stopped there and {row.StepLabel} was never matched.";
            return;
        }

        // Every step that reaches the walk has already resolved to some other event.
        row.Verdict = "StepTakenByAnotherEvent";
        // reachableStep is below walkStoppedAt here, so that step took some event, and not this
        // one, or the row would be included. Example: steps 0 and 1 both accept ACK and the group
        // holds two ACK events. Both steps take the first one, so the second lands here with
        // Message #1.
        row.StepLabel = StepLabel(reachableStep);
        row.Reason = $"{row.StepLabel} accepts this event's Message Type but already resolved to another event in this group - a step takes the FIRST event that satisfies it, in the order the Web API returned them.";
    }
}
