/*
 * Turns buffered correlation groups into one resource status for an ACK/NAK view. EvaluateGroups
 * walks the groups in order and asks EvaluateGroup for each group's verdict, which is computed on
 * a fresh scratch Resource. It folds each verdict into the shared resource through ApplyVerdict
 * and UpdateLogTextIfNeeded, and stops at the first Error. For each group, EvaluateEvents runs the
 * event-count flood check, looks for the chain's start event, skips groups that start on an ignore
 * date, and walks the expected responses, setting a status for missing or late ones. Skipped
 * groups are counted during the loop and reported to the logger after it.
 */
namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak; 

using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Log;

using TimeSpan = System.TimeSpan;

/// <summary>
/// The outcome of evaluating a single correlation group.
/// </summary>
internal enum AckNakGroupOutcome
    {
    /// <summary>The group was evaluated and found healthy.</summary>
    Healthy = 1,

    /// <summary>The group was evaluated and contributes a warning or an error.</summary>
    Unhealthy = 2,

    /// <summary>The chain's start event was not found in the group.</summary>
    NoStartEvent = 3,

    /// <summary>The chain's start event is on an ignored date.</summary>
    IgnoredByDate = 4,
}

/// <summary>
/// The verdict reached for a single correlation group. The engine is a pure producer of this record: it
/// never writes to the <see cref="Resource"/> itself.
/// </summary>
/// <param name="Outcome">Whether the group was evaluated or skipped (no start event / ignore date).</param>
/// <param name="TooManyEventsWarning">True when the group was flagged with the MaxEventsInGroup warning only.</param>
/// <param name="StatusCode">The group's status contribution; ignored when <see cref="LogText"/> is null.</param>
/// <param name="LogText">The group's status log text, or null when it contributes the default Healthy status.</param>
/// <param name="DelayedLogText">The "late response" text written to the resource log when the resource is otherwise healthy.</param>
internal readonly record struct AckNakGroupVerdict(
    AckNakGroupOutcome Outcome,
    bool TooManyEventsWarning,
    ResourceStatusCodeDto StatusCode,
    string LogText,
    string DelayedLogText)
    {
    /// <summary>
    /// True for an evaluated group verdict that may be cached as-is. Groups flagged with the MaxEventsInGroup warning
    /// depend on a per-cycle threshold and are deliberately excluded.
    /// </summary>
    public bool IsCacheable
        => this.Outcome is AckNakGroupOutcome.Healthy or AckNakGroupOutcome.Unhealthy
            && !this.TooManyEventsWarning;
    }

/// <summary>
/// The Ack/Nak state machine: evaluates buffered correlation groups against an <see cref="AckNackView"/> and resolves
/// each group into the resource status. Pure evaluation code — one method per failure scenario, no I/O.
/// </summary>
internal static class AckNakEvaluator
    {
    /// <summary>
    /// Evaluates every (correlation) group (e.g. order) in the buffered response events according to the view rules.
    /// Mutates <paramref name="resource"/>, recomputing its status from the group list; stops at the first error.
    /// </summary>
    public static void EvaluateGroups(
        AckNackView view,
        IReadOnlyList<AckNakCorrelationGroup> groups,
        CycleClock clock,
        Resource resource,
        ILogger logger)
        {
        // Counts every group visited, and the log messages below report this figure; because the
        // loop breaks on the first Error, groups after that one are neither evaluated nor counted.
        var evaluatedGroupCount = 0;
        var entireGroupIgnoredCount = 0;
        // Group-by texts of skipped groups, kept only so DescribeSkippedGroups can put a short
        // sample of them into the log messages.
        var ignoredGroupValues = new List<string>();
        var noStartEventGroupValues = new List<string>();

        foreach (var group in groups)
        {
            evaluatedGroupCount++;

            // Each verdict is computed on its own scratch resource, so one group's status never
            // carries into another group's evaluation; only ApplyVerdict touches the shared
            // resource.
            var verdict = EvaluateGroup(view, group, clock);

            if (verdict.Outcome == AckNakGroupOutcome.NoStartEvent)
                noStartEventGroupValues.Add(AckNakHelper.GetGroupByValues(group));

            if (verdict.Outcome == AckNakGroupOutcome.IgnoredByDate)
                {
                ignoredGroupValues.Add(AckNakHelper.GetGroupByValues(group));

                // A date-ignored group counts as wholly ignored when its first and last logged
                // events resolve to the same ignore date; otherwise only its start event fell on
                // it, which the debug log reports as the second figure.
                if (AckNakEvaluator.IgnoreDateCoveringBothEnds(view, clock, group.FirstLogDateTime, group.LastLogDateTime).HasValue)
                    entireGroupIgnoredCount++;
                }

            // Verdicts are folded in group order, so a later group's text replaces an earlier
            // one's, while a text-less verdict can only raise the resource to Warning.
            AckNakEvaluator.ApplyVerdict(resource, verdict);

            // An Error cannot get worse, so evaluation stops here and the shared resource keeps
            // this group's error text.
            if (resource.StatusCode == ResourceStatusCodeDto.Error)
                break;

            // Runs after every non-error group, so a late-response text reaches the resource only
            // while the resource still has no status text of its own.
            AckNakEvaluator.UpdateLogTextIfNeeded(view, resource, verdict.DelayedLogText);
            }

        if (ignoredGroupValues.Count > 0)
            logger.LogDebug(
                "ACK/NAK view '{Name}' ignore dates: {IgnoreDates}, skipped {IgnoredGroups} of {EvaluatedGroups} evaluated correlation group(s) — {WholeGroupGroups} with the whole group on the ignored date, {StartEventOnlyGroups} on the chain's start event alone{ExampleGroups}",
                view.Name,
                String.Join(", ", view.IgnoreDates.Select(ignoreDate => NonEventsHelper.DescribeIgnoreDate(ignoreDate, clock.LocalNow))),
                ignoredGroupValues.Count,
                evaluatedGroupCount,
                entireGroupIgnoredCount,
                ignoredGroupValues.Count - entireGroupIgnoredCount,
                AckNakHelper.DescribeSkippedGroups(ignoredGroupValues));

        // MatchingEvents[0] exists here, because EvaluateEvents returns NoStartEvent only after
        // checking that the chain is not empty.
        if (noStartEventGroupValues.Count > 0)
            logger.LogWarning(
                "ACK/NAK view '{Name}' has no start event (message type(s): {StartMessageTypes}) in {NoStartEventGroups} of {EvaluatedGroups} evaluated correlation group(s), some example(s){ExampleGroups}",
                view.Name,
                String.Join(", ", AckNakHelper.GetMessageTypeNames(view.MatchingEvents[0]).Select(name => $"'{name}'")),
                noStartEventGroupValues.Count,
                evaluatedGroupCount,
                AckNakHelper.DescribeSkippedGroups(noStartEventGroupValues));
        }

    /// <summary>
    /// Evaluates one correlation group in isolation and returns its verdict. Pure function of its inputs —
    /// it works on its own scratch resource and touches no shared state.
    /// </summary>
    public static AckNakGroupVerdict EvaluateGroup(
        AckNackView view,
        AckNakCorrelationGroup group,
        CycleClock clock)
        {
        // Starts Healthy with an empty text, so a group that raises nothing yields a text-less
        // Healthy verdict, which ApplyVerdict leaves without effect.
        var groupResource = new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Healthy, LogText = string.Empty };
        var delayedLogText = string.Empty;

        // The group's display values are built once here and used only in the flood-check texts.
        var outcome = AckNakEvaluator.EvaluateEvents(group.Events, group.EventCount, view, clock, AckNakHelper.GetGroupByValues(group), groupResource, ref delayedLogText, out var tooManyEventsWarning);

        // A null LogText is turned into an empty string, so ApplyVerdict only has to test for an
        // empty text.
        return new AckNakGroupVerdict(outcome, tooManyEventsWarning, groupResource.StatusCode, groupResource.LogText ?? string.Empty, delayedLogText);
        }

    /// <summary>
    /// Applies one group's verdict to the (worst-case) status of the resource. A text-less verdict only
    /// raises the status to a warning; it never overwrites an existing text.
    /// </summary>
    private static void ApplyVerdict(Resource resource, AckNakGroupVerdict verdict)
        {
        // A verdict with text carries its own status and replaces both the status and the text of
        // the resource, even when an earlier group had left a Warning.
        if (!String.IsNullOrEmpty(verdict.LogText))
            {
            resource.StatusCode = verdict.StatusCode;
            resource.LogText = verdict.LogText;
            }
        else if (verdict.StatusCode == ResourceStatusCodeDto.Warning && resource.StatusCode != ResourceStatusCodeDto.Warning)
            {
            // A text-less Warning comes from a late response whose text travels separately in
            // DelayedLogText; it raises the status and keeps whatever text the resource already
            // has.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            }
        }

    /// <summary>
    /// The group's verdict on the flat chain together with its evaluation by the view's segments, for
    /// the segments report.
    /// </summary>
    public static (AckNakGroupVerdict Verdict, AckNakSegmentedEvaluation Evaluation) EvaluateSegmentedGroup(
        AckNackView view,
        AckNakCorrelationGroup group,
        CycleClock clock)
        => (EvaluateGroup(view, group, clock), AckNakSegmentEvaluator.EvaluateGroupSegments(view, group, clock.UtcNow));

    /// <summary>
    /// The status and log text the view's MaxEventsInGroup thresholds give a group of
    /// <paramref name="eventCount"/> events: Ok with no text when no threshold is exceeded.
    /// </summary>
    public static (ResourceStatusCodeDto Status, string LogText) EvaluateMaxEventsInGroup(AckNackView view, long eventCount, string groupByValues)
        {
        var resource = new Resource { Name = string.Empty, StatusCode = ResourceStatusCodeDto.Ok, LogText = string.Empty };
        CheckMaxEventsInGroup(eventCount, view, groupByValues, resource, out _);
        return (resource.StatusCode, resource.LogText ?? string.Empty);
        }

    /// <summary>
    /// Checks whether a correlation group has too many events (flooding)
    /// </summary>
    /// <param name="view">The ACK/NAK view containing the configured <see cref="AckNackView.MaxEventsInGroupErrorThreshold"/>.</param>
    /// <param name="eventCount">The number of events found in the group.</param>
    /// <returns>True when the check is enabled, <see cref="AckNackView.MaxEventsInGroupErrorThreshold"/> is 2 or greater and the group contains more events than that threshold.</returns>
    public static bool ExceedsMaxEventsError(AckNackView view, long eventCount)
        => view.MaxEventsInGroupEnabled
            && view.MaxEventsInGroupErrorThreshold is int errorThreshold
            && errorThreshold >= 2
            && eventCount > errorThreshold;

    /// <summary>
    /// Resolves whether an ignore date covers an entire correlation group — its first and its last
    /// event, matched independently against the ignored dates.
    /// </summary>
    /// <returns>The ignore date for a fully-ignored group, or null when no ignore dates are configured, a max-events threshold is exceeded, or the first and last event do not resolve to the same ignore date.</returns>
    /// <remarks>Groups above either MaxEventsInGroup threshold are never treated as ignored.</remarks>
    public static IgnoreDateMatch? IgnoreDateCoveringWholeGroup(AckNackView view, CycleClock clock, long eventCount, DateTimeOffset firstLogDateTime, DateTimeOffset lastLogDateTime)
        => view.IgnoreDates.Count > 0
            && !ExceedsMaxEventsError(view, eventCount)
            && !CanExceedMaxEventsWarning(view, eventCount)
            ? AckNakEvaluator.IgnoreDateCoveringBothEnds(view, clock, firstLogDateTime, lastLogDateTime)
            : null;

    /// <summary>
    /// Resolves the ignore date covering BOTH moments — the group's first and its newest event — provided
    /// both resolve to the same ignore date.
    /// </summary>
    private static IgnoreDateMatch? IgnoreDateCoveringBothEnds(AckNackView view, CycleClock clock, DateTimeOffset? firstLogDateTime, DateTimeOffset? lastLogDateTime)
        {
        // Without both timestamps the group cannot be shown to be covered end to end.
        if (!firstLogDateTime.HasValue || !lastLogDateTime.HasValue)
            return null;

        // Both ends are converted to local time through the clock and matched against the same
        // LocalNow, so the two lookups share one reference point.
        var first = NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(firstLogDateTime.Value));
        // When the first event is on no ignore date, the last event is never looked up.
        if (!first.HasValue)
            return null;

        var last = NonEventsHelper.MatchIgnoredDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(lastLogDateTime.Value));

        // A group whose first event falls on one ignore date and whose last event falls on another
        // one, or on none, yields null.
        return last.HasValue && last.Value.Resolved == first.Value.Resolved
            ? first
            : null;
        }

    /// <summary>True when the check is enabled, the warning threshold is 2 or greater and the event count exceeds it.</summary>
    private static bool CanExceedMaxEventsWarning(AckNackView view, long eventCount)
        => view.MaxEventsInGroupEnabled
            && view.MaxEventsInGroupWarningThreshold is int warningThreshold
            && warningThreshold >= 2
            && eventCount > warningThreshold;

    /// <summary>
    /// Applies the event-count flood check. Returns false (and sets an error) when the verdict
    /// MUST be decided by the threshold alone — above the error threshold — so no chain evaluation runs.
    /// Sets <paramref name="warningRaised"/> when the count merely exceeds the configured warning threshold.
    /// </summary>
    private static bool CheckMaxEventsInGroup(long eventCount, AckNackView view, string groupByValues, Resource resource, out bool warningRaised)
        {
        // Assigned first because an out parameter must be set on every return path, including the
        // disabled one below.
        warningRaised = false;

        if (!view.MaxEventsInGroupEnabled)
            return true;

        // With an error threshold of 10, a group of 11 events fails here and no chain evaluation
        // runs; a group of 10 events passes on to the warning check.
        if (AckNakEvaluator.ExceedsMaxEventsError(view, eventCount))
            {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"Too many logged events exist for this group according to the current error threshold. The first group with too many events (>{view.MaxEventsInGroupErrorThreshold}) has the following 'Group by' values: '{groupByValues}'.";
            // False makes EvaluateEvents return Unhealthy at once, carrying this error status and
            // text.
            return false;
            }

        // Same rule as CanExceedMaxEventsWarning; with a warning threshold of 5 and an error
        // threshold of 10, a group of 7 events gets this warning but its chain is still evaluated,
        // so a missing-response status and text can replace this one.
        if (view.MaxEventsInGroupWarningThreshold is int warningThreshold && warningThreshold >= 2 && eventCount > warningThreshold)
            {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Too many logged events exist for this group according to the current warning threshold. The first group with too many events (>{warningThreshold}) has the following 'Group by' values: '{groupByValues}'.";
            // The flag keeps this verdict out of the cache through IsCacheable, since the result
            // depends on the per-cycle threshold.
            warningRaised = true;
            }

        return true;
        }

    /// <summary>
    /// Evaluates a buffered group of events. The group starts at an initial event (an event carrying
    /// one of the configured message types of the first <see cref="AckNackView.MatchingEvents"/> entry and, when
    /// endpoint matching is enabled, the configured endpoint); the subsequent expected responses are matched
    /// against the events of the group.
    /// - A missed response past its warning/error time results in a warning/error.
    /// - A response logged after its warning/error time results in a warning when delayed warnings are enabled.
    /// Sets <paramref name="tooManyEventsWarning"/> when the event count exceeds the configured warning threshold but not the error threshold.
    /// </summary>
    private static AckNakGroupOutcome EvaluateEvents(
        IReadOnlyList<AckNakCorrelationEvent> events,
        long eventCount,
        AckNackView view,
        CycleClock clock,
        string groupByValues,
        Resource resource,
        ref string delayedLogText,
        out bool tooManyEventsWarning)
        {
        // Flooding is decided before the start event is searched, so a flooded group is reported
        // even when it lacks a start event or starts on an ignore date.
        if (!AckNakEvaluator.CheckMaxEventsInGroup(eventCount, view, groupByValues, resource, out tooManyEventsWarning))
            return AckNakGroupOutcome.Unhealthy;

        // An empty chain returns Unhealthy while the scratch resource keeps its Healthy status and
        // empty text, unless the flood warning above set them, so the shared resource is otherwise
        // left unchanged.
        if (view.MatchingEvents.Count == 0)
            return AckNakGroupOutcome.Unhealthy;

        // The start event is the first event, in list order, that matches the first chain entry.
        var mainEvent = AckNakHelper.GetMatchedEvent(events, view.MatchingEvents[0], view.EndPointMatching);

        if (mainEvent is null)
            return AckNakGroupOutcome.NoStartEvent;   // No start event in this group — it cannot be judged

        var mainEventDateTime = mainEvent.LogDateTime;

        // Only the start event's date decides the skip; the whole-group ignore-date check in
        // EvaluateGroups feeds the log alone.
        if (NonEventsHelper.SkipIfStartsOnThisDate(view.IgnoreDates, clock.LocalNow, clock.LocalOf(mainEventDateTime)))
            return AckNakGroupOutcome.IgnoredByDate;  // The chain's start event is on an ignore date

        // Evaluate the remaining expected events relative to the initial event.

        if (!AckNakEvaluator.EvaluateResponseChain(events, view, view.MatchingEvents.Skip(1), clock.UtcNow, mainEventDateTime, resource, ref delayedLogText))
            return AckNakGroupOutcome.Unhealthy;

        // Returned when every expected response was found and, with delayed warnings on, none was
        // late; a flood warning set earlier stays on the scratch resource alongside this outcome.
        return AckNakGroupOutcome.Healthy;
        }

    /// <summary>Evaluates the expected response chain (after the initial event) against the events logged in the group.</summary>
    private static bool EvaluateResponseChain(
        IReadOnlyList<AckNakCorrelationEvent> events,
        AckNackView view,
        IEnumerable<ExpectedEvent> responseChain,
        DateTimeOffset nowUtc,
        DateTimeOffset firstEventDateTime,
        Resource resource,
        ref string delayedLogText)
        {
        // Each step's deadlines are measured from the previous matched response, not from the
        // start event.
        var previousDateTime = firstEventDateTime;
        var chainComplete = true;

        foreach (var expectedEvent in responseChain)
            {
            var nextEvent = AckNakHelper.GetMatchedEvent(events, expectedEvent, view.EndPointMatching);

            // With the previous event at 10:00, a warning span of 5 minutes and an error span of
            // 15 minutes, the deadlines are 10:05 and 10:15.
            var expectedTime = previousDateTime.Add(expectedEvent.WarningTimeSpan);
            var errorTime = previousDateTime.Add(expectedEvent.ErrorTimeSpan);   // setting is the error threshold, not a warning

            // A missing response ends the walk, since the later steps then have no moment to
            // measure their deadlines from.
            if (nextEvent == null)
                {
                // Before either deadline has passed, nothing is set and the group is only pending,
                // although the chain still counts as incomplete.
                HandleMissingEvent(nowUtc, expectedEvent, expectedTime, errorTime, resource);
                chainComplete = false;
                break; // Exit if missing event is found
                }

            // The response exists, but a late response is flagged as a warning —
            // the missing-response case above is the one that raises an error.
            if (view.DelayedWarningEnabled && HandleDelayedEvent(expectedEvent, nextEvent, expectedTime, errorTime, resource, ref delayedLogText))
                chainComplete = false;

            // In the example above, a response logged at 10:07 moves the next step's deadlines to
            // 10:12 and 10:22.
            previousDateTime = nextEvent.LogDateTime;
            }

        return chainComplete;
        }

    private static void HandleMissingEvent(
        DateTimeOffset nowUtc,
        ExpectedEvent expectedEvent,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        Resource resource)
        {
        // The error deadline is checked first, so a response overdue past both deadlines reports
        // the error threshold rather than the warning threshold.
        if (nowUtc > errorTime)
            {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"Events found that have not yet received a response. The Error threshold is {expectedEvent.ErrorTimeSpan.ToReadableString(1)}.";
            }
        else if (nowUtc > warningTime)
            {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Events found that have not yet received a response. The Warning threshold is {expectedEvent.WarningTimeSpan.ToReadableString(1)}.";
            }
        }

    private static bool HandleDelayedEvent(
        ExpectedEvent expectedEvent,
        AckNakCorrelationEvent nextEvent,
        DateTimeOffset warningTime,
        DateTimeOffset errorTime,
        Resource resource,
        ref string delayedLogText)
        {
        // Being later than either deadline counts as late, so the lower of the two spans decides;
        // GetDelayThreshold reports that same lower span.
        var delayed = nextEvent.LogDateTime > warningTime || nextEvent.LogDateTime > errorTime;

        // Flag the first late response as a warning. The text is only used when no other
        // status text was produced (see UpdateLogTextIfNeeded).
        if (delayed && resource.StatusCode != ResourceStatusCodeDto.Warning)
            {
            // Only a late response met while the status is not yet Warning writes the text; a
            // flood warning or an earlier late response therefore suppresses any further text.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            delayedLogText = $"Events found that have a late response. The threshold is {AckNakHelper.GetDelayThreshold(expectedEvent)}.";
            }

        // Returns the delay even when no text was written, so every late response marks the chain
        // incomplete.
        return delayed;
        }

    private static void UpdateLogTextIfNeeded(
        AckNackView view,
        Resource resource,
        string delayedLogText)
        {
        // Appends only into an empty text, so a missing-response or flood text from any group wins
        // over the late-response text.
        if (view.DelayedWarningEnabled && String.IsNullOrEmpty(resource.LogText) && !String.IsNullOrWhiteSpace(delayedLogText))
            resource.LogText += delayedLogText;
        }
    }
