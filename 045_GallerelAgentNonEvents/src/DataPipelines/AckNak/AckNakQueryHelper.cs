/*
 * Prepares the inputs of an ACK/NAK Log View search and reduces its grouped response.
 * CalculateDateRange sets the search window. TryGetMessageTypeFilters, and GetMessageTypeFilters
 * which wraps it, decide whether the queue filters on the chain steps' message types or opts out,
 * and report why. Project and ProjectEvents map each response group onto a small correlation group
 * with its event count and first and last log times already computed. LogGroupEventDistribution
 * summarizes the per-group row counts at debug level. The class keeps no state, so the methods can
 * be called in any order.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Distils a Log View search into the lightweight <see cref="AckNakCorrelationGroup"/> projection the agent keeps per view.
/// </summary>
/// <remarks>
/// The Log View already returns its results grouped by its configured 'Group by' columns, so this helper only maps the
/// response groups onto plain CLR shapes that cost a fraction of the full <see cref="FlowSearchResult"/> graph
/// (which carries a <see cref="FlowSearchResultEvent"/> per log row, including its full ClaimCheck message body) to keep.
/// </remarks>
internal static class AckNakQueryHelper
{
    /// <summary>
    /// Calculates the start/end date tokens for the custom date-time period.
    /// </summary>
    /// <param name="view">The ACK/NAK view.</param>
    /// <param name="now">The current point in time.</param>
    /// <returns>The start and end <see cref="DateTimeOffset"/> tokens.</returns>
    public static (DateTimeOffset Start, DateTimeOffset End) CalculateDateRange(AckNackView view, DateTimeOffset now)
    {
        // The window reaches SearchTimeSpan back from now; with a span of 1.00:00:00 the start is
        // 24 hours before now.
        var start = now.Subtract(view.SearchTimeSpan);

        // A clear time only narrows the window. With a 24-hour span and a clear time 2 hours ago,
        // the start moves to 2 hours ago; a clear time older than the computed start is ignored.
        if (view.ClearDateTimeUTC is DateTimeOffset clear && clear > start)
        {
            start = clear;
        }

        // The end is always the supplied now, so consecutive polls with the same span slide the
        // window forward.
        return (start, now);
    }

    /// <summary>
    /// Builds the message-type names the view's chain steps can correlate on.
    /// </summary>
    /// <param name="view">The ACK/NAK view.</param>
    /// <returns>The distinct message type names across every <see cref="ExpectedEvent"/> step.</returns>
    /// <remarks>
    /// An empty list disables the flow search queue's 'Expected Message Type' member filter.
    /// Callers that need to tell the opt-out apart from a real list should use <see cref="TryGetMessageTypeFilters"/> instead.
    /// </remarks>
    public static IReadOnlyList<string> GetMessageTypeFilters(AckNackView view)
    {
        // The reason and the step index are discarded; any opt-out comes back as an empty list,
        // because the out list stays at its initial empty value.
        TryGetMessageTypeFilters(view, out var messageTypeNames, out _, out _);

        return messageTypeNames;
    }

    /// <summary>
    /// Builds the distinct, non-empty message type names the view's chain steps can correlate on.
    /// </summary>
    /// <param name="view">The ACK/NAK view.</param>
    /// <param name="messageTypeNames">The distinct message type names across every <see cref="ExpectedEvent"/> step; empty when the queue filter must be opted out.</param>
    /// <param name="optOut">The reason the filter must be opted out; <see cref="MessageTypeFilterOptOut.None"/> when it should be applied.</param>
    /// <param name="optOutStep">The zero-based index of the chain step behind a message-type opt-out; -1 for <see cref="MessageTypeFilterOptOut.NoChainSteps"/> or not opted out.</param>
    /// <returns><see langword="true"/> when the FlowSearch queue should filter on the view's <see cref="ExpectedEvent.MessageTypes"/> names; <see langword="false"/> when it must be opted out.</returns>
    /// <remarks>
    /// Two reasons opt out. Every <see cref="ExpectedEvent"/> must declare at least one message type, and a message-type name must not be empty, because
    /// the queue filter joins these names with commas and the flow search protocol splits the search string on commas, so an empty entry adds a
    /// member the protocol cannot represent and makes the clause invalid.
    /// </remarks>
    public static bool TryGetMessageTypeFilters(AckNackView view, out IReadOnlyList<string> messageTypeNames, out MessageTypeFilterOptOut optOut, out int optOutStep)
    {
        // Both defaults are set first, so every early return leaves an empty name list and, unless
        // overwritten, a step index of -1.
        optOutStep = -1;
        messageTypeNames = [];

        var distinct = new List<string>();

        // Steps are scanned in order and the first failing step ends the scan. If step 1 has no
        // message types and step 2 has a blank entry, the result is StepNamesNothing for step 1.
        for (var stepIndex = 0; stepIndex < view.MatchingEvents.Count; stepIndex++)
        {
            var step = view.MatchingEvents[stepIndex];

            // A null list and an empty one both count as a step that names nothing.
            if (step.MessageTypes is not { Count: > 0 })
            {
                optOut = MessageTypeFilterOptOut.StepNamesNothing;
                optOutStep = stepIndex;
                return false;
            }

            foreach (var messageTypeName in AckNakHelper.GetMessageTypeNames(step))
            {
                // A blank entry turns the queue filter into an invalid member clause.
                if (string.IsNullOrEmpty(messageTypeName))
                {
                    optOut = MessageTypeFilterOptOut.StepHasBlankEntry;
                    optOutStep = stepIndex;
                    return false;
                }

                // De-duplication ignores case and keeps the first spelling seen, so "ACK" in step
                // 0 and "ack" in step 1 yield only "ACK".
                if (!distinct.Contains(messageTypeName, StringComparer.OrdinalIgnoreCase))
                {
                    distinct.Add(messageTypeName);
                }
            }
        }

        // With no chain steps the loop never runs, so this is where NoChainSteps is reported and
        // optOutStep stays -1.
        if (distinct.Count == 0)
        {
            optOut = MessageTypeFilterOptOut.NoChainSteps;
            return false;
        }

        // The collected list is published only on success; on every false return the caller sees
        // the empty default.
        messageTypeNames = distinct;
        optOut = MessageTypeFilterOptOut.None;
        return true;
    }

    /// <summary>
    /// Projects the Log View's grouped search-results onto the lightweight correlation groups the agent keeps per view.
    /// </summary>
    /// <param name="groups">The 'Group by' results the queue search returned.</param>
    /// <returns>One <see cref="AckNakCorrelationGroup"/> per Log View result group, empty when the query returned none.</returns>
    public static IReadOnlyList<AckNakCorrelationGroup> Project(List<FlowSearchResultGroupBy>? groups)
    {
        // A missing group list gives an empty projection, not null, so callers can iterate the
        // result without a check.
        if (groups is null)
        {
            return [];
        }

        // The output keeps the response order, one correlation group per response group, and is
        // materialized at once; a null Values becomes an empty list.
        return [.. groups.Select(group =>
        {
            // The events are projected once into a list, so EventCount, Min and Max below all read
            // the same materialized rows.
            var events = ProjectEvents(group.Events);

            // For rows logged at 10:00, 10:05 and 10:02, EventCount is 3, FirstLogDateTime is
            // 10:00 and LastLogDateTime is 10:05; a group with no rows gets 0 and two nulls.
            return new AckNakCorrelationGroup
            {
                Values = group.Values ?? [],
                Events = events,
                EventCount = events.Count,
                FirstLogDateTime = events.Count > 0 ? events.Min(e => e.LogDateTime) : null,
                LastLogDateTime = events.Count > 0 ? events.Max(e => e.LogDateTime) : null
            };
        })];
    }

    /// <summary>
    /// Logs how many matching log rows backed each correlation group's full event set once the lazy re-query had run.
    /// </summary>
    /// <param name="view">The ACK/NAK view the query ran for.</param>
    /// <param name="counts">The row count of each group's re-queried event set, one entry per group.</param>
    /// <param name="logger">The logger the summary is written to.</param>
    /// <remarks>
    /// The summary is gated on <see cref="ILogger.IsEnabled"/> so the <see cref="Enumerable.Sum(IEnumerable{int})"/> work never runs below the configured log level.
    /// </remarks>
    public static void LogGroupEventDistribution(AckNackView view, IReadOnlyList<int> counts, ILogger logger)
    {
        // Returning here below Debug skips the aggregate work entirely, not just the log write.
        if (!logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        // This guard is required, because Min, Max and Average throw InvalidOperationException on
        // an empty sequence.
        if (counts.Count == 0)
        {
            logger.LogDebug("ACK/NAK view '{Name}' lazy group-by: no groups to re-query.", view.Name);

            return;
        }

        // For counts [2, 3, 7] this logs 3 groups and 12 events, with min 2, avg 4.0 and max 7.
        logger.LogDebug(
            "ACK/NAK view '{Name}' lazy group-by: re-queried {GroupCount} group(s), {EventCount} matching event(s) total (min {MinEvents} / avg {AvgEvents:F1} / max {MaxEvents} per group).",
            view.Name, counts.Count, counts.Sum(), counts.Min(), counts.Average(), counts.Max());
    }

    /// <summary>
    /// Projects the event set returned for one group onto the lightweight
    /// <see cref="AckNakCorrelationEvent"/> the agent needs per log row.
    /// </summary>
    /// <param name="events">The log rows the queue search returned for the group, or <see langword="null"/> when it returned none.</param>
    /// <returns>One <see cref="AckNakCorrelationEvent"/> per log row; empty when <paramref name="events"/> is <see langword="null"/>.</returns>
    /// <param name="searchFieldNames">Search Field names by id, for the values the Log API returned without a name.</param>
    public static IReadOnlyList<AckNakCorrelationEvent> ProjectEvents(IEnumerable<FlowSearchResultEvent>? events, IReadOnlyDictionary<int, string>? searchFieldNames = null)
    {
        // A null event set projects to an empty list, which Project turns into a group with
        // EventCount 0.
        if (events is null)
        {
            return [];
        }

        // Each row keeps only its log time, endpoint id, and the endpoint and message-type names
        // that AckNakHelper reads from it; the list is built eagerly so no deferred query over the
        // response survives.
        return [.. events.Select(e => new AckNakCorrelationEvent
        {
            LogDateTime = e.LogDateTime,
            EndpointId = e.EndpointId,
            EndpointName = AckNakHelper.EndpointNameOf(e),
            MessageTypeName = AckNakHelper.MessageTypeNameOf(e),
            ProcessingState = e.ProcessingState,
            SearchFieldValues = [.. (e.SearchFieldValues ?? []).Select(value => string.IsNullOrEmpty(value.Name) && searchFieldNames?.GetValueOrDefault(value.SearchFieldId) is { } name
                ? new SearchFieldValue { SearchFieldValueId = value.SearchFieldValueId, SearchFieldId = value.SearchFieldId, Name = name, Value = value.Value }
                : value)]
        })];
    }
}
