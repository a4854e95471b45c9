using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Helpers.Mermaid;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4;
using System.Globalization;
using FlowSearchResultEvent = Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>The ack/nak configuration and what it resolved the events of one group to.</summary>
/// <seealso cref="AckNakGroupDiagnosticsStore"/>
/// <seealso cref="Models.ViewModels.AckNakDiagnosticsGroup"/>
public static class AckNakDiagnosticsBuilder
{
    private const string IconIncluded = "far fa-fw fa-circle-check text-success";
    private const string IconExcluded = "far fa-fw fa-filter-circle-xmark text-muted";
    private const string ExcludedRowClass = "text-muted";
    private const string NoMessageType = "(no Message Type)";

    /// <summary>
    /// Resolve each step to the FIRST event of the group that satisfies it - the same walk
    /// <see cref="AckNakHelper.ControlExists"/> runs - then classify every event against that walk.
    /// </summary>
    /// <param name="events">The group's events.</param>
    /// <param name="serverEventCount">What the Log API counted for the group, for the truncation notice.</param>
    /// <param name="serverSideNarrowingApplied">Whether <see cref="AckNakQueryHelper.BuildExtendedQueryString"/> actually narrowed the Log API query.</param>
    /// <param name="utcNow">The instant the waiting segment is measured up to; defaulted, injected by the tests so the diagram is deterministic.</param>
    public static AckNakDiagnosticsGroup CreateGroup(AckNackView view, int index, string? values, string? fields,
        IReadOnlyList<FlowSearchResultEvent> events, long serverEventCount, bool serverSideNarrowingApplied,
        DateTimeOffset? utcNow = null)
    {
        // One endpoint filter per step, computed once and shared by the chain walk and by every
        // excluded event's endpoint check, so both judge a step against the same list.
        var endpointFilters = new List<int>?[view.MatchingEvents.Count];

        for (var i = 0; i < view.MatchingEvents.Count; i++)
            endpointFilters[i] = AckNakHelper.GetEndpointFilter(view.MatchingEvents[i], view.EndPointMatching);

        // walkStoppedAt = the first step NO event satisfied: the agent stops there
        var matched = new FlowSearchResultEvent?[view.MatchingEvents.Count];
        // Starts at the step count, meaning "every step resolved"; with no expected events it
        // stays 0 and nothing is walked.
        var walkStoppedAt = view.MatchingEvents.Count;

        // The walk stops at the first unresolved step, so every slot from walkStoppedAt on stays
        // null even if a later step has a matching event; CreateDiagram and MarkExcluded both rely
        // on that.
        for (var i = 0; i < view.MatchingEvents.Count; i++)
        {
            // Each step searches the whole group independently, so two steps that accept the same
            // Message Type can resolve to the same event instance.
            matched[i] = MatchStep(events, view, i, endpointFilters[i]);

            if (matched[i] is null)
            {
                walkStoppedAt = i;
                break;
            }
        }

        var group = new AckNakDiagnosticsGroup
        {
            Index = index,
            Values = values,
            Fields = fields,
            ServerEventCount = serverEventCount,
            ChainNeverStarts = view.MatchingEvents.Count > 0 && matched[0] is null,
            Diagram = CreateDiagram(view, matched, walkStoppedAt, utcNow)
        };

        foreach (var logEvent in events)
        {
            var row = CreateEvent(view, logEvent, matched, endpointFilters, walkStoppedAt, serverSideNarrowingApplied);
            group.Events.Add(row);

            if (row.Included)
                group.IncludedCount++;
            else
                group.ExcludedCount++;
        }

        // The group only holds the page that was fetched; when the server counted more, the
        // included and excluded counts cover the listed events only.
        if (serverEventCount > events.Count)
        {
            group.EventsTruncated = true;
            group.EventsTruncatedMessage = $"The Log API counted {serverEventCount} event(s) in this group but returns them one capped page at a time, so {events.Count} are listed here. Narrow the search time span to see the rest.";
        }

        return group;
    }

    /// <summary>
    /// The configuration panel - the view, the time window the agent ACTUALLY ran over, the
    /// thresholds and what the Log API query was narrowed by, i.e. everything that decides
    /// whether an event is "taken into account".
    /// </summary>
    /// <param name="lazyGroupBy">Whether the Log View lazy-loads each group's events, which is what lets the agent narrow the query at all.</param>
    public static AckNakDiagnosticsSettings CreateSettings(AckNackView view, DateTimeOffset fromDate, DateTimeOffset toDate, bool lazyGroupBy)
    {
        // When any step has no Message Type or a blank entry, the whole configuration opts out of
        // narrowing; messageTypes comes back empty and optOutStepIndex names the step.
        AckNakQueryHelper.TryGetMessageTypeFilters(view, out var messageTypes, out var optOut, out var optOutStepIndex);

        var settings = new AckNakDiagnosticsSettings
        {
            Name = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            AuthenticationMethod = NonEventsViewModelService.GetAuthenticationMethodName(view.AuthenticationType),
            EndPointMatching = view.EndPointMatching,
            EndPointMatchingDisplay = view.EndPointMatching ? "On - an event must also carry an Endpoint Id the step lists" : "Off - the Endpoint Id is not compared, only the Message Type",
            SearchTimeSpan = view.SearchTimeSpan.ToReadableString(0, TimeSpans.DisplayFormat.Humanized),
            WindowFrom = fromDate.ToString("o", CultureInfo.InvariantCulture),
            WindowTo = toDate.ToString("o", CultureInfo.InvariantCulture),
            ClearDateTimeUTC = view.ClearDateTimeUTC?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
            Grace = view.Grace().ToReadableString(0, TimeSpans.DisplayFormat.Humanized),
            DelayedWarningEnabled = view.DelayedWarningEnabled,
            DelayedWarningDisplay = view.DelayedWarningEnabled ? "Enabled" : "Disabled",
            SearchMaxNumberOfGroups = view.SearchMaxNumberOfGroups,
            MaxEventsInGroupEnabled = view.MaxEventsInGroupEnabled,
            MaxEventsInGroupWarningThreshold = DescribeThreshold(view.MaxEventsInGroupWarningThreshold),
            MaxEventsInGroupErrorThreshold = DescribeThreshold(view.MaxEventsInGroupErrorThreshold),
            SchedulingEnabled = view.SchedulingEnabled,
            ScheduleCount = view.SchedulingEnabled ? view.SchedulingIntervals.Count : 0,
            ServerSideMessageTypes = string.Join(", ", messageTypes),
            ServerSideNarrowingConfigured = messageTypes.Count > 0,
            ServerSideNarrowingApplied = messageTypes.Count > 0 && lazyGroupBy,
            ServerSideNarrowingScope = lazyGroupBy
                ? "This Log View lazy-loads each group's events, so the agent asks the Log API for the expected events' Message Types only."
                : "This Log View returns each group's events inline with the groups, so the agent receives the whole group and matches locally.",
            ServerSideNarrowingOptOut = DescribeNarrowingOptOut(optOut, optOutStepIndex),
            IgnoreDates = NonEventsViewModelService.GetIgnoreDates(view.IgnoreDates)
        };

        for (var i = 0; i < view.MatchingEvents.Count; i++)
            settings.Steps.Add(CreateStep(view, i));

        return settings;
    }

    /// <summary>
    /// One timeline per event the Ack/Nak chain walk resolved - the same answer the agent
    /// bases its ack/nak/ok decision on, where a missing event is simply drawn as what it was:
    /// a message that did not arrive in time.
    /// </summary>
    private static MermaidDiagram CreateDiagram(AckNackView view, FlowSearchResultEvent?[] matched, int walkStoppedAt, DateTimeOffset? utcNow)
    {
        var steps = new List<AckNakSequenceStep>();

        for (var i = 0; i < view.MatchingEvents.Count; i++)
        {
            var expected = view.MatchingEvents[i];
            // The stopping step counts as resolved too, so its null timestamp is drawn as the
            // missing message; steps past it get no time and no chain link.
            var resolved = i <= walkStoppedAt;

            steps.Add(new AckNakSequenceStep(
                Label: AckNakDiagnosticsBuilder.StepLabel(i) + ": " + AckNakSequenceDiagram.DescribeStep(expected, view.EndPointMatching),
                LogDateTimeUTC: resolved ? matched[i]?.LogDateTime : null,
                ChainStep: resolved && i > 0 ? i - 1 : null,
                WarningTimeSpan: expected.WarningTimeSpan,
                ErrorTimeSpan: expected.ErrorTimeSpan));
        }

        return AckNakSequenceDiagram.Create(steps, utcNow);
    }

    /// <summary>"Message #1" ... - one word for the diagram, the step tables and the event verdicts, so a message is referred to the same way everywhere on the page.</summary>
    public static string StepLabel(int stepIndex) => $"Message #{stepIndex + 1}";

    private static AckNakDiagnosticsStep CreateStep(AckNackView view, int stepIndex)
    {
        var expectedEvent = view.MatchingEvents[stepIndex];
        var step = new AckNakDiagnosticsStep
        {
            Index = stepIndex + 1,
            Label = AckNakDiagnosticsBuilder.StepLabel(stepIndex),
            IsChainStart = stepIndex == 0,
            MessageTypesDisplay = AckNakHelper.JoinMessageTypeNames(expectedEvent, ", "),
            EndPointId = expectedEvent.EndPointId ?? string.Empty,
            WarningTimeSpan = expectedEvent.WarningTimeSpan.ToReadableString(0, TimeSpans.DisplayFormat.Humanized),
            ErrorTimeSpan = expectedEvent.ErrorTimeSpan.ToReadableString(0, TimeSpans.DisplayFormat.Humanized)
        };

        foreach (var name in AckNakHelper.GetMessageTypeNames(expectedEvent))
            step.MessageTypes.Add(new AckNakDiagnosticsMessageType { Name = name ?? string.Empty, IsBlank = string.IsNullOrEmpty(name) });

        step.HasMessageTypes = step.MessageTypes.Count > 0;
        step.EndPointNotice = DescribeEndpointFilter(view, expectedEvent, out var filterVoided);
        step.EndPointFilterVoided = filterVoided;

        return step;
    }

    /// <summary>The step's Endpoint Id list - every row names the Ids it was actually compared against.</summary>
    private static string DescribeEndpointFilter(AckNackView view, ExpectedEvent expectedEvent, out bool voided)
    {
        voided = false;

        if (!view.EndPointMatching)
        {
            return string.IsNullOrWhiteSpace(expectedEvent.EndPointId)
                ? string.Empty
                : "Endpoint matching is off for this configuration, so this list is not compared.";
        }

        if (string.IsNullOrWhiteSpace(expectedEvent.EndPointId))
        {
            voided = true;

            return "This step has no Endpoint Id list, so the endpoint filter is voided and the step matches on Message Type alone.";
        }

        // A list that does not parse voids the filter rather than matching nothing, so the step
        // falls back to Message Type alone.
        if (AckNakHelper.TryParseEndpointIds(expectedEvent.EndPointId, out var endpointIds))
            return "An event must carry one of the Endpoint Ids " + string.Join(", ", endpointIds!) + " - the endpoint's DATABASE id, not the Endpoint Name the event was written with.";

        voided = true;

        return "This list is not a comma-separated list of integers, so the endpoint filter is voided and the step matches on Message Type alone.";
    }

    /// <summary>Why the Log API query is NOT narrowed - matters whenever a group has far more events than the view ever needs.</summary>
    private static string DescribeNarrowingOptOut(MessageTypeFilterOptOut optOut, int stepIndex)
    {
        return optOut switch
        {
            MessageTypeFilterOptOut.StepNamesNothing =>
                AckNakDiagnosticsBuilder.StepLabel(stepIndex) + " names no Message Type, so the whole configuration opts out of narrowing the Log API query and every event in a group is fetched.",

            MessageTypeFilterOptOut.StepHasBlankEntry =>
                AckNakDiagnosticsBuilder.StepLabel(stepIndex) + " has a blank Message Type entry, so the whole configuration opts out of narrowing the Log API query and every event in a group is fetched.",

            MessageTypeFilterOptOut.NoChainSteps =>
                "This configuration has no expected events, so there is nothing to narrow the Log API query by.",

            _ => string.Empty
        };
    }

    private static string DescribeThreshold(int? threshold) => threshold?.ToString(CultureInfo.InvariantCulture) ?? "not set";

    /// <summary>Resolve a step to the first event that satisfies it - the walk <see cref="AckNakHelper.ControlExists"/> runs.</summary>
    private static FlowSearchResultEvent? MatchStep(IReadOnlyList<FlowSearchResultEvent> events, AckNackView view, int stepIndex, List<int>? endpointIds) =>
        AckNakHelper.GetMatchedEvent(events, view.MatchingEvents[stepIndex], endpointIds, AckNakHelper.MessageTypeNameOf, logEvent => logEvent.EndpointId);

    /// <summary>Classify one event of the group: does any step's walk resolve to it, or - the interesting case - why not?</summary>
    private static AckNakDiagnosticsEvent CreateEvent(AckNackView view, FlowSearchResultEvent logEvent,
        FlowSearchResultEvent?[] matched, List<int>?[] endpointFilters, int walkStoppedAt, bool serverSideNarrowingApplied)
    {
        var messageTypeName = AckNakHelper.MessageTypeNameOf(logEvent);

        var row = new AckNakDiagnosticsEvent
        {
            LogDateTime = logEvent.LogDateTime.ToString("o", CultureInfo.InvariantCulture),
            LogDateTimeUTC = logEvent.LogDateTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            MessageTypeName = messageTypeName ?? string.Empty,
            EndpointId = logEvent.EndpointId,
            EndpointName = logEvent.EndPoint is not null ? logEvent.EndPoint.Name ?? string.Empty : logEvent.EndpointName ?? string.Empty,
            EndpointUri = logEvent.EndPoint is not null ? logEvent.EndPoint.URI ?? string.Empty : logEvent.EndpointUri ?? string.Empty
        };

        var resolvedSteps = new List<int>();

        for (var i = 0; i < matched.Length; i++)
        {
            // reference equality: the same event instance, not an equal one
            if (ReferenceEquals(matched[i], logEvent))
                resolvedSteps.Add(i);
        }

        if (resolvedSteps.Count > 0)
            AckNakDiagnosticsBuilder.MarkIncluded(view, row, resolvedSteps);
        else
            AckNakDiagnosticsBuilder.MarkExcluded(view, row, logEvent, messageTypeName, endpointFilters, walkStoppedAt, serverSideNarrowingApplied);

        return row;
    }

    /// <summary>The event resolved a step - name it, and show the Endpoint Id it matched as when that check was on.</summary>
    private static void MarkIncluded(AckNackView view, AckNakDiagnosticsEvent row, List<int> resolvedSteps)
    {
        row.Included = true;
        row.Verdict = "Included";
        row.Icon = AckNakDiagnosticsBuilder.IconIncluded;
        row.StepLabel = string.Join(" and ", resolvedSteps.Select(AckNakDiagnosticsBuilder.StepLabel));

        // With more than one step on one event, the later step's deadline gap is zero, which is
        // why it can never be missed.
        row.Reason = resolvedSteps.Count > 1
            ? "This event resolves " + row.StepLabel + " at once - they share a Message Type, so the later step's deadline is measured against this same event and can never be missed."
            : row.StepLabel + " matches this event.";

        // Only the first resolved step's endpoint handling is described, even when several steps
        // share this event.
        row.Note = AckNakDiagnosticsBuilder.DescribeEndpointHandling(view, resolvedSteps[0]);
    }

    private static string DescribeEndpointHandling(AckNackView view, int stepIndex)
    {
        var expectedEvent = view.MatchingEvents[stepIndex];

        if (string.IsNullOrWhiteSpace(expectedEvent.EndPointId))
            return string.Empty;

        if (!view.EndPointMatching)
            return "Endpoint matching is off, so " + AckNakDiagnosticsBuilder.StepLabel(stepIndex) + "'s Endpoint Id list was not compared.";

        return AckNakHelper.TryParseEndpointIds(expectedEvent.EndPointId, out _)
            ? string.Empty
            : AckNakDiagnosticsBuilder.StepLabel(stepIndex) + "'s Endpoint Id list is not a list of integers, so the endpoint filter was voided and only the Message Type was compared.";
    }

    /// <summary>
    /// Why no step of the walk resolved to the event.
    /// </summary>
    private static void MarkExcluded(AckNackView view, AckNakDiagnosticsEvent row, FlowSearchResultEvent logEvent, string? messageTypeName,
        List<int>?[] endpointFilters, int walkStoppedAt, bool serverSideNarrowingApplied)
    {
        row.Included = false;
        row.Icon = AckNakDiagnosticsBuilder.IconExcluded;
        row.RowClass = AckNakDiagnosticsBuilder.ExcludedRowClass;

        var messageTypeLabel = string.IsNullOrEmpty(messageTypeName)
            ? AckNakDiagnosticsBuilder.NoMessageType
            : "'" + messageTypeName + "'";

        // every step whose Message Type accepts the event - ignoring the Endpoint Id list, which is judged separately below
        var messageTypeSteps = new List<int>();

        for (var i = 0; i < view.MatchingEvents.Count; i++)
        {
            if (AckNakHelper.MatchByMessageType(view.MatchingEvents[i], messageTypeName))
                messageTypeSteps.Add(i);
        }

        // Order matters here: the Message Type check runs before the endpoint and walk checks, so
        // a type no step names is never reported as an endpoint or ordering problem.
        if (messageTypeSteps.Count == 0)
        {
            // the verdict hinges on WHY the query was narrowed, not on Message Type presence alone: a
            // configuration whose narrowing was OPTED OUT (a step with no/blank Message Type) fetched every
            // event, so a Message Type no step names is a genuine mismatch - NOT removed upstream
            if (serverSideNarrowingApplied)
            {
                row.Verdict = "RemovedByServerSideNarrowing";
                row.Reason = "Message Type " + messageTypeLabel + " is not named by any expected event, and the agent narrows its own Log API query to the expected events' Message Types - so this event is removed before the agent ever receives it.";
            }
            else
            {
                row.Verdict = "MessageTypeNotConfigured";
                row.Reason = "Message Type " + messageTypeLabel + " is not named by any expected event, so nothing can match it.";
            }

            return;
        }

        // Runs the real step matcher on this one event alone, so the endpoint verdict uses the
        // same rules as the walk, including a voided filter that lets everything through.
        var endpointBlocked = messageTypeSteps.Where(step => AckNakDiagnosticsBuilder.MatchStep(new[] { logEvent }, view, step, endpointFilters[step]) is null).ToList();

        // Only when every Message Type match is blocked by its endpoint list is the endpoint the
        // reason; if any step accepts both, the cause is further down.
        if (endpointBlocked.Count == messageTypeSteps.Count)
        {
            row.Verdict = "EndpointIdNotMatched";
            row.StepLabel = string.Join(" and ", endpointBlocked.Select(AckNakDiagnosticsBuilder.StepLabel));
            row.Reason = row.StepLabel + " names Message Type " + messageTypeLabel + ", but endpoint matching is on and this event's Endpoint Id " + row.EndpointId + " is not in the configured list ("
                + string.Join(" / ", endpointBlocked.Select(step => view.MatchingEvents[step].EndPointId)) + ").";
            return;
        }

        // the first step that accepts both the event's Message Type and its Endpoint Id
        var candidateStep = messageTypeSteps.Find(step => !endpointBlocked.Contains(step));

        // the agent stopped at walkStoppedAt, so a step at or past it was never resolved at all
        if (candidateStep >= walkStoppedAt)
        {
            row.Verdict = "StepNeverReached";
            row.StepLabel = AckNakDiagnosticsBuilder.StepLabel(candidateStep);
            row.Reason = AckNakDiagnosticsBuilder.StepLabel(walkStoppedAt) + " has no event in this group, so the agent stopped there and " + row.StepLabel + " was never matched.";
            return;
        }

        // the step was resolved, but to an earlier event of the group: the "other" event won
        row.Verdict = "StepTakenByAnotherEvent";
        row.StepLabel = AckNakDiagnosticsBuilder.StepLabel(candidateStep);
        row.Reason = row.StepLabel + " accepts this event's Message Type but already resolved to another event in this group - a step takes the FIRST event that satisfies it, in the order the Log API returned them.";
    }
}
