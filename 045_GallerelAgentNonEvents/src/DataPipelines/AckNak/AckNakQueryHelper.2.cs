using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Pure helpers behind the ACK/NAK collector's evaluation and its per-group results.
/// </summary>
internal static class AckNakQueryHelper
{
    /// <summary>
    /// Evaluation window lower bound: the SearchTimeSpan window (ADR-026), capped at the view's top-level
    /// ClearDateTimeUTC (ADR-027). Pure date arithmetic - unit tested in AckNakQueryHelperTests.
    /// </summary>
    public static (DateTimeOffset FromLogDateTime, DateTimeOffset ToLogDateTime) CalculateDateRange(
        AckNackView view, DateTimeOffset now)
    {
        // The window ends at now and starts SearchTimeSpan earlier; for example a one-day span
        // evaluated at 10:00 starts at 10:00 the previous day.
        var windowStart = now.Subtract(view.SearchTimeSpan);

        // A clear time later than the window start moves the start forward, so logs from before a
        // clear are never evaluated. A clear time at or before the start leaves the window as it
        // is.
        if (view.ClearDateTimeUTC.HasValue && view.ClearDateTimeUTC.Value > windowStart)
        {
            windowStart = view.ClearDateTimeUTC.Value;
        }

        // When ClearDateTimeUTC is later than now, the start ends up after the end. The window is
        // then inverted, not clamped.
        return (windowStart, now);
    }

    /// <summary>The union of message type names the view's chain steps expect, deduplicated case-insensitively.
    /// Convenience wrapper over <see cref="TryGetMessageTypeFilters"/> for tests and callers that only need the names.</summary>
    public static IReadOnlyList<string> GetMessageTypeFilters(AckNackView view)
    {
        // The opt-out reason and step are discarded here, so a caller cannot tell a blank step
        // from a chain with no steps. Both come back as an empty list.
        TryGetMessageTypeFilters(view, out var messageTypeNames, out _, out _);
        return messageTypeNames;
    }

    /// <summary>
    /// The union of message type names the view's chain steps expect, deduplicated case-insensitively (ADR-086;
    /// malformed-entry guard). When a step has no configured message type,
    /// an empty list, or a blank entry, the SearchJSON cannot express "this correlation" and the
    /// returned <paramref name="optOut"/> identifies the opt-out - the caller fails closed on
    /// <see cref="MessageTypeFilterOptOut.StepHasBlankEntry"/>/<see cref="MessageTypeFilterOptOut.StepNamesNothing"/>
    /// (returns <b>false</b> with <paramref name="optOutStep"/> set, so the blank/missing entry is never a silent
    /// omission that widens the correlation group), and falls back to a time-only query on
    /// <see cref="MessageTypeFilterOptOut.NoChainSteps"/> (returns <b>false</b> with an empty
    /// <paramref name="messageTypeNames"/>). On a clean union
    /// (<see cref="MessageTypeFilterOptOut.None"/>, return <b>true</b>) it returns the non-empty filter set.
    /// </summary>
    public static bool TryGetMessageTypeFilters(
        AckNackView view,
        out IReadOnlyList<string> messageTypeNames,
        out MessageTypeFilterOptOut optOut,
        out int optOutStep)
    {
        // Every exit path assigns all three out values. -1 means no single step is to blame.
        optOutStep = -1;
        messageTypeNames = Array.Empty<string>();
        var names = new List<string>();

        for (var i = 0; i < view.MatchingEvents.Count; i++)
        {
            var step = view.MatchingEvents[i];

            // The check for a missing or empty list comes before enumeration, so such a step is
            // reported as StepNamesNothing and never as a blank entry.
            if (step.MessageTypes is null || step.MessageTypes.Count == 0)
            {
                optOut = MessageTypeFilterOptOut.StepNamesNothing;
                optOutStep = i;
                return false;
            }

            // The first blank name stops the whole union. Names gathered from earlier steps are
            // dropped and the result stays empty.
            foreach (var messageTypeName in AckNakHelper.GetMessageTypeNames(step))
            {
                if (string.IsNullOrEmpty(messageTypeName))
                {
                    optOut = MessageTypeFilterOptOut.StepHasBlankEntry;
                    optOutStep = i;
                    return false;
                }

                // The comparison ignores case, and the first spelling seen is kept. "Ack" and then
                // "ACK" give the single entry "Ack", in order of first appearance.
                if (!names.Contains(messageTypeName, StringComparer.OrdinalIgnoreCase))
                {
                    names.Add(messageTypeName);
                }
            }
        }

        // All steps failing the checks above has already returned, so an empty union here means
        // MatchingEvents had no steps at all.
        if (names.Count == 0)
        {
            optOut = MessageTypeFilterOptOut.NoChainSteps;
            return false;
        }

        messageTypeNames = names;
        optOut = MessageTypeFilterOptOut.None;
        return true;
    }

    /// <summary>
    /// Projection seam (ADR-087, unit-isolatable): maps an already-bounded result set onto the grouped view.
    /// Pure - no HTTP, no agent machinery - so it is unit tested against stub <see cref="FlowSearchResultGroupBy"/>
    /// instances without a live agent. The group's <see cref="FlowSearchResultGroupBy.Values"/> are carried
    /// as the correlation-key values (ADR-076); the event count is the number of projected events.
    /// An empty/no-op selection (<paramref name="groups"/> null, ADR-085 item 4) projects to an empty list.
    /// </summary>
    public static IReadOnlyList<AckNakCorrelationGroup> Project(List<FlowSearchResultGroupBy>? groups)
    {
        if (groups is null)
        {
            // An empty/no-op selection (ADR-085 item 4) is a real, useful case (a chain with no steps):
            // agent model group arrays accept empty collections (ADR-079) - no bogus disabled marker array.
            return Array.Empty<AckNakCorrelationGroup>();
        }

        var projected = new List<AckNakCorrelationGroup>();
        // Each group is projected on its own. Its event count and its first and last times come
        // only from its own events.
        projected.AddRange(groups.Select(group =>
        {
            var events = ProjectEvents(group.Events);

            // A null Values list becomes an empty list, so consumers never see null keys.
            return new AckNakCorrelationGroup
            {
                Values = group.Values ?? new List<string>(),
                Events = events,
                EventCount = events.Count,
                FirstLogDateTime = events.Count > 0 ? events.Min(e => e.LogDateTime) : null,
                LastLogDateTime = events.Count > 0 ? events.Max(e => e.LogDateTime) : null,
            };
        }));

        return projected;
    }

    /// <summary>
    /// Per-cycle observation log for the lazy group-by loop (ADR-087): a Debug-level distribution
    /// of how many events each re-queried correlation group returned this collection cycle.
    /// Does nothing when the logger's Debug level is disabled.
    /// </summary>
    public static void LogGroupEventDistribution(AckNackView view, IReadOnlyList<int> counts, ILogger logger)
    {
        // This check returns before any counts are summed or aggregated when Debug is off.
        if (!logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        // Min, Max and Average throw on an empty list, so an empty cycle logs a separate message.
        if (counts.Count == 0)
        {
            logger.LogDebug("ACK/NAK view '{Name}' lazy group-by: no groups to re-query.", view.Name);
            return;
        }

        // Average prints with one decimal, so counts 1, 2 and 4 log as total 7, min 1, avg 2.3,
        // max 4.
        logger.LogDebug(
            "ACK/NAK view '{Name}' lazy group-by: re-queried {GroupCount} group(s), {EventCount} matching event(s) total (min {MinEvents} / avg {AvgEvents:F1} / max {MaxEvents} per group).",
            view.Name,
            counts.Count,
            counts.Sum(),
            counts.Min(),
            counts.Average(),
            counts.Max());
    }

    /// <summary>
    /// Projects search events onto the API-neutral correlation-event shape, doing the MessageTypeName
    /// key work once at the source (ADR-076) so every consumer shows the identical value (ADR-078).
    /// </summary>
    public static IReadOnlyList<AckNakCorrelationEvent> ProjectEvents(IEnumerable<FlowSearchResultEvent>? events)
    {
        if (events is null)
        {
            // An empty/no-op selection (ADR-085 item 4) can project the Events arrays the same way
            // groups do (ADR-079): real empty collections, no bogus disabled marker arrays.
            return Array.Empty<AckNakCorrelationEvent>();
        }

        // The events are projected into a list right away, so the source sequence is enumerated
        // exactly once.
        var projected = new List<AckNakCorrelationEvent>();
        projected.AddRange(events.Select(e => new AckNakCorrelationEvent
        {
            LogDateTime = e.LogDateTime,
            EndpointId = e.EndpointId,
            MessageTypeName = AckNakHelper.MessageTypeNameOf(e),
        }));

        return projected;
    }
}
