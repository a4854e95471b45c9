using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Evaluates AckNak correlation groups against a view's A/B/C rules. Pure in-memory logic — no HTTP, no cache.
/// Extracted from <see cref="AckNakPipeline"/> (NON-102) so both the Sequential and PipelinedPipelines share it.
/// </summary>
internal static class AckNakEvaluator
{
    /// <summary>The lowest 'Max events in group' threshold that is treated as active.</summary>
    private const int ThresholdActiveLowerBound = 2;

    /// <summary>
    /// Evaluates the supplied correlation groups against the view's A/B/C rules, folding the worst verdict into <paramref name="resource"/>.
    /// A failing group sets ERROR / WARNING. A group whose first event falls on an ignored date is skipped and reported in a debug log,
    /// which also counts how many of those groups fall on the ignored date as a whole.
    /// </summary>
    public static void EvaluateGroups(
        AckNackView view,
        IReadOnlyList<AckNakCorrelationGroup> groups,
        CycleClock clock,
        Resource resource,
        ILogger logger)
    {
        // Counts every group the loop reaches, the skipped ones included, so the debug line can
        // report "skipped X of Y". An ERROR break leaves later groups out of Y.
        var groupsEvaluated = 0;
        // Counts the skipped groups whose first and last events both resolve to the same ignore
        // date. The remaining skipped groups matched on the start event alone.
        var wholeGroupGroups = 0;
        var ignoredGroupValues = new List<string>();

        foreach (var group in groups)
        {
            groupsEvaluated++;

            // Each group is judged against a fresh resource of its own, so one group's status
            // never leaks into the next group's checks. ApplyVerdict does the folding afterwards.
            var verdict = EvaluateGroup(view, group, clock);
            if (verdict.Outcome == AckNakGroupOutcome.IgnoredByDate)
            {
                ignoredGroupValues.Add(AckNakHelper.GetGroupByValues(group));

                // This calls the both-ends check directly, not IgnoreDateCoveringWholeGroup. A
                // group reaching here already passed the max-events checks, since a tripped
                // threshold returns before the date skip.
                if (IgnoreDateCoveringBothEnds(view, clock, group.FirstLogDateTime, group.LastLogDateTime).HasValue)
                {
                    wholeGroupGroups++;
                }
            }

            // Ignored groups also pass through here. Their verdict carries OK with empty log
            // texts, so ApplyVerdict leaves the resource unchanged.
            ApplyVerdict(resource, verdict);

            // --- Stop the evaluation loop early when results per Group triggers an ERROR threshold. ---
            if (resource.StatusCode == ResourceStatusCodeDto.ERROR)
            {
                // The break comes before the delayed-text update, so an ERROR log text is never
                // followed by appended late-response text. Groups after the first ERROR are not
                // evaluated at all.
                break;
            }

            // --- Save latest Warning Log Text. ---
            UpdateLogTextIfNeeded(view, resource, verdict.DelayedLogText);
        }

        // The debug line is only written when at least one group was skipped. Start-event-only
        // count = skipped minus whole-group, e.g. 5 skipped, 2 whole-group gives 3.
        if (ignoredGroupValues.Count > 0)
        {
            logger.LogDebug(
                "ACK/NAK view '{Name}' ignore dates: {IgnoreDates}, skipped {IgnoredGroups} of {EvaluatedGroups} evaluated correlation group(s) — {WholeGroupGroups} with the whole group on the ignored date, {StartEventOnlyGroups} on the chain's start event alone{ExampleGroups}",
                view.Name,
                string.Join(", ", view.IgnoreDates.Select(igd => NonEventsHelper.DescribeIgnoreDate(igd, clock.LocalNow))),
                ignoredGroupValues.Count,
                groupsEvaluated,
                wholeGroupGroups,
                ignoredGroupValues.Count - wholeGroupGroups,
                AckNakHelper.DescribeSkippedGroups(ignoredGroupValues));
        }
    }

    /// <summary>
    /// Evaluates a single correlation group against the view's ACK/NAK rules.
    /// Returns a self-contained verdict: the outcome, the resource status code, any full log text, and any delayed-response log text.
    /// </summary>
    public static AckNakGroupVerdict EvaluateGroup(AckNackView view, AckNakCorrelationGroup group, CycleClock clock)
    {
        var resource = new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.OK, LogText = string.Empty };
        var delayedLogText = string.Empty;

        // The last argument reports whether only the WARNING threshold of 'Max events in group'
        // tripped. It ends up in the verdict and keeps the verdict from being cached.
        var outcome = EvaluateEvents(group.Events, group.EventCount, view, clock, AckNakHelper.GetGroupByValues(group), resource, ref delayedLogText, out var tooManyEventsWarning);

        // LogText falls back to empty so the verdict never carries null. ApplyVerdict relies on an
        // empty text to mean "delayed warning only".
        return new AckNakGroupVerdict(outcome, tooManyEventsWarning, resource.StatusCode, resource.LogText ?? string.Empty, delayedLogText);
    }

    /// <summary>Writes a group's verdict into the accumulated <paramref name="resource"/>: its full log text and status code, or a delayed-response warning.</summary>
    private static void ApplyVerdict(Resource resource, AckNakGroupVerdict verdict)
    {
        // A non-empty log text overwrites both status and text. A later WARNING group with text
        // can therefore replace an earlier WARNING text; ERROR never reaches this point twice
        // because the caller breaks.
        if (!string.IsNullOrEmpty(verdict.LogText))
        {
            resource.StatusCode = verdict.StatusCode;
            resource.LogText = verdict.LogText;
            return;
        }

        // A verdict without log text but with WARNING can only come from a late response. It
        // raises the status without touching the text, and UpdateLogTextIfNeeded supplies the text
        // later.
        if (verdict.StatusCode == ResourceStatusCodeDto.WARNING && resource.StatusCode != ResourceStatusCodeDto.WARNING)
        {
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
        }
    }

    /// <summary>
    /// Evaluates correlation group events against the view's A/B/C rules.
    /// Shared by the Sequential and the Pipelined strategies so both use the exact same logic.
    /// Sets <paramref name="resource"/> status code/log text as it discovers errors and warnings; the first
    /// matching <paramref name="delayedLogText"/> captured from a late response is returned via the <c>ref</c>.
    /// Reads <see cref="AckNakCorrelationEvent.LogDateTime"/> for timing.
    ///
    /// Returns <see cref="AckNakGroupOutcome.IgnoredByDate"/> when the group's first event falls on one of
    /// the view's ignored dates; the caller leaves such a group out of its health metrics.
    /// </summary>
    private static AckNakGroupOutcome EvaluateEvents(
        IReadOnlyList<AckNakCorrelationEvent> events,
        long eventCount, // Total number of events in group — may exceed events.Count when MaxBatchSize was reached.
        AckNackView view,
        CycleClock clock,
        string groupByValues,
        Resource resource,
        ref string delayedLogText,
        out bool tooManyEventsWarning) // True when the WARNING threshold tripped only (ERROR did not) — keep the failure out of the cache.
    {
        // This check runs before the date skip, so an over-threshold group is reported even when
        // it starts on an ignored date.
        if (!CheckMaxEventsInGroup(eventCount, view, groupByValues, resource, out tooManyEventsWarning))
        {
            return AckNakGroupOutcome.Unhealthy;
        }

        // With no configured A event nothing can be matched, so the group is reported Unhealthy
        // with status still OK and no text.
        if (view.MatchingEvents.Count == 0)
        {
            return AckNakGroupOutcome.Unhealthy;
        }

        // --- Resolve matching events. ---
        var firstExpected = view.MatchingEvents[0];
        var firstEvent = AckNakHelper.GetMatchedEvent(events, firstExpected, view.EndPointMatching);
        if (firstEvent == null)
        {
            // If no start (A) event is found, there is nothing to time responses from. The group
            // counts as Unhealthy but adds no status.
            return AckNakGroupOutcome.Unhealthy;
        }

        var firstEventDateTime = firstEvent.LogDateTime;

        // --- Skip groups whose first event falls on an ignored date. ---
        if (NonEventsHelper.SkipIfStartsOnThisDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(firstEventDateTime)))
        {
            return AckNakGroupOutcome.IgnoredByDate;
        }

        // Thresholds for each response are measured from the previous matched event, starting at
        // the A event. The current UTC instant is used to judge responses that are still missing.
        if (!EvaluateResponseChain(events, view, view.MatchingEvents.Skip(1), new DateTimeOffset(clock.Utc, TimeSpan.Zero), firstEventDateTime, resource, ref delayedLogText))
        {
            return AckNakGroupOutcome.Unhealthy;
        }

        return AckNakGroupOutcome.Healthy;
    }

    /// <summary>
    /// Whether the group's event count exceeds the configured ERROR threshold for the "Max events in group" safeguard.
    /// Always <see langword="false"/> when the safeguard is off or no ERROR threshold is set
    /// (warning-only threshold, or neither). The same condition <see cref="EvaluateEvents"/> reports as ERROR.
    /// </summary>
    /// <param name="view">The ACK/NAK view whose threshold config is read.</param>
    /// <param name="eventCount">The group's total event count; may exceed the number of events held in memory when MaxBatchSize was reached.</param>
    public static bool ExceedsMaxEventsError(AckNackView view, long eventCount) =>
        view is { MaxEventsInGroupEnabled: true, MaxEventsInGroupErrorThreshold: >= ThresholdActiveLowerBound }
        && eventCount > view.MaxEventsInGroupErrorThreshold.Value;

    /// <summary>
    /// Whether the two edge events of a single correlation group — first and last by log time — fall on an
    /// ignored date, returning the match for the ignore date covering both ends; <see langword="null"/> otherwise.
    /// Also <see langword="null"/> when the view has no ignore dates, or when the group exceeds the 'Max events in group'
    /// ERROR or WARNING threshold (<paramref name="eventCount"/>, the group's full count).
    /// </summary>
    /// <param name="view">The ACK/NAK view whose ignore dates and 'Max events in group' thresholds are read.</param>
    /// <param name="clock">The per-cycle clock; <see cref="CycleClock.LocalNow"/> resolves the ignore dates, <see cref="CycleClock.LocalOf"/> projects each endpoint into the schedule zone.</param>
    /// <param name="eventCount">The group's total event count.</param>
    /// <param name="firstLogDateTime">The log timestamp of the group's earliest event.</param>
    /// <param name="lastLogDateTime">The log timestamp of the group's latest event.</param>
    public static IgnoreDateMatch? IgnoreDateCoveringWholeGroup(
        AckNackView view, CycleClock clock, long eventCount, DateTimeOffset firstLogDateTime, DateTimeOffset lastLogDateTime)
    {
        // A group that trips either threshold is never treated as fully ignored, matching
        // EvaluateEvents, where the threshold check precedes the date skip.
        if (view.IgnoreDates.Count == 0
            || ExceedsMaxEventsError(view, eventCount)
            || CanExceedMaxEventsWarning(view, eventCount))
        {
            return null;
        }

        return IgnoreDateCoveringBothEnds(view, clock, firstLogDateTime, lastLogDateTime);
    }

    private static IgnoreDateMatch? IgnoreDateCoveringBothEnds(
        AckNackView view, CycleClock clock, DateTimeOffset? firstLogDateTime, DateTimeOffset? lastLogDateTime)
    {
        // Both ends must resolve to the same ignore date. If they hit two different ignored dates,
        // or only one end is ignored, the result is null.
        return firstLogDateTime.HasValue
               && lastLogDateTime.HasValue
               && NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(firstLogDateTime.Value)) is { } firstMatch
               && NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(lastLogDateTime.Value)) is { } lastMatch
               && firstMatch.Resolved == lastMatch.Resolved
            ? firstMatch
            : null;
    }

    /// <summary>
    /// Whether the group's event count exceeds the configured WARNING threshold — separate from the ERROR threshold
    /// and independent of it. Mirrors <see cref="ExceedsMaxEventsError"/>.
    /// </summary>
    private static bool CanExceedMaxEventsWarning(AckNackView view, long eventCount) =>
        view is { MaxEventsInGroupEnabled: true, MaxEventsInGroupWarningThreshold: >= ThresholdActiveLowerBound }
        && eventCount > view.MaxEventsInGroupWarningThreshold.Value;

    /// <summary>
    /// Evaluates the 'Max events in group' safeguard. Returns false when the ERROR threshold is configured and exceeded
    /// — the caller must stop evaluating (single-pass short-circuit). Otherwise sets WARNING and reports the groups-file warning when
    /// the (independent) WARNING threshold is set and exceeded; the warning is orthogonal to batch mode. The message quotes
    /// only the values this group was grouped by, not the full group-by config — the groups file lists just the values there.
    /// </summary>
    private static bool CheckMaxEventsInGroup(
        long eventCount, AckNackView view, string groupByValues, Resource resource, out bool warningRaised)
    {
        warningRaised = false;

        if (!view.MaxEventsInGroupEnabled)
        {
            return true;
        }

        if (ExceedsMaxEventsError(view, eventCount))
        {
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            // The ERROR text names this group's values. The evaluator stops at the first ERROR, so
            // it really is the first such group.
            resource.LogText = $"Too many logged events exist for this group according to the current error threshold. The first group with too many events (>{view.MaxEventsInGroupErrorThreshold}) has the following 'Group by' values: '{groupByValues}'.";
            return false;
        }

        // The WARNING check only runs when ERROR did not trip. With warning 10 and error 20, a
        // count of 15 warns and a count of 25 errors.
        if (CanExceedMaxEventsWarning(view, eventCount))
        {
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
            resource.LogText = $"Too many logged events exist for this group according to the current warning threshold. The first group with too many events (>{view.MaxEventsInGroupWarningThreshold}) has the following 'Group by' values: '{groupByValues}'.";
            warningRaised = true;
        }

        return true;
    }

    /// <summary>
    /// Walks the configured response chain (B, C, ...) against the correlation group's events.
    /// For empty chains, this is a no-op (A-rule with no B/C only).
    /// </summary>
    private static bool EvaluateResponseChain(
        IReadOnlyList<AckNakCorrelationEvent> events,
        AckNackView view,
        IEnumerable<ExpectedEvent> responseChain,
        DateTimeOffset nowUtc,
        DateTimeOffset firstEventDateTime,
        Resource resource,
        ref string delayedLogText)
    {
        var previousDateTime = firstEventDateTime;
        var isAllRulesMatching = true;

        foreach (var expectedEvent in responseChain)
        {
            var matchedNextEvent = AckNakHelper.GetMatchedEvent(events, expectedEvent, view.EndPointMatching);
            // Both limits count from the previous event's log time. For example, with a previous
            // event at 10:00 and a 5-minute warning span, the warning time is 10:05.
            var warningTime = previousDateTime.Add(expectedEvent.WarningTimeSpan);
            var errorTime = previousDateTime.Add(expectedEvent.ErrorTimeSpan);

            if (matchedNextEvent == null)
            {
                // Before the warning time a missing response is still within limits. The status
                // stays OK, yet the group is still not Healthy.
                HandleMissingEvent(nowUtc, expectedEvent, warningTime, errorTime, resource);
                isAllRulesMatching = false;
                // The chain stops at the first missing response. Later steps have no anchor time
                // to measure from.
                break;
            }

            if (view.DelayedWarningEnabled)
            {
                if (HandleDelayedEvent(expectedEvent, matchedNextEvent, warningTime, errorTime, resource, ref delayedLogText))
                {
                    isAllRulesMatching = false;
                }
            }

            // The next step's limits count from this response, even when it arrived late.
            previousDateTime = matchedNextEvent.LogDateTime;
        }

        return isAllRulesMatching;
    }

    /// <summary>Reports a missing-response violation as ERROR (past the error threshold) or WARNING.</summary>
    private static void HandleMissingEvent(
        DateTimeOffset nowUtc,
        ExpectedEvent expectedEvent,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        Resource resource)
    {
        if (nowUtc > errorTime)
        {
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = "Events found that have not yet received a response. The Error threshold is " + TimeSpans.ToReadableString(expectedEvent.ErrorTimeSpan) + ".";
            return;
        }

        if (nowUtc > warningTime)
        {
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
            resource.LogText = "Events found that have not yet received a response. The Warning threshold is " + TimeSpans.ToReadableString(expectedEvent.WarningTimeSpan) + ".";
        }
    }

    /// <summary>
    /// Records a late, but ultimately present, response as a non-terminal WARNING. Returns whether the
    /// group should be treated as not-all-matching (which short-circuits the "Healthy" outcome).
    /// </summary>
    private static bool HandleDelayedEvent(
        ExpectedEvent expectedEvent,
        AckNakCorrelationEvent nextEvent,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        Resource resource,
        ref string delayedLogText)
    {
        // Being later than either limit counts as delayed, so the smaller of the two spans
        // decides. GetDelayThreshold reports that same smaller span.
        var isDelayed = nextEvent.LogDateTime > warningTime || nextEvent.LogDateTime > errorTime;

        // Only the first late response in a group sets the text. Later delays within the same
        // group keep it.
        if (isDelayed && resource.StatusCode != ResourceStatusCodeDto.WARNING)
        {
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
            delayedLogText = "Events found that have a late response. The threshold is " + AckNakHelper.GetDelayThreshold(expectedEvent) + ".";
        }

        return isDelayed;
    }

    /// <summary>Appends the accumulated delayed-response warning to the resource log text when nothing else was reported.</summary>
    private static void UpdateLogTextIfNeeded(AckNackView view, Resource resource, string delayedLogText)
    {
        if (view.DelayedWarningEnabled
            && string.IsNullOrEmpty(resource.LogText)
            && !string.IsNullOrWhiteSpace(delayedLogText))
        {
            // The delayed text is added only when the resource has no text yet, so an earlier
            // missing-response or threshold text is kept.
            resource.LogText += delayedLogText;
        }
    }
}
