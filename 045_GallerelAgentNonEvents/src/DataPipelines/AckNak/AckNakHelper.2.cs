using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

internal static class AckNakHelper
{
    private const int SkippedGroupSampleSize = 3;

    /// <summary>
    /// Describes the group values of the correlation groups that were skipped because their start event fell on an Ignored Date, sample-capped so a heavily
    /// evaluated window keeps its debug line readable. Empty when nothing was skipped.
    /// </summary>
    public static string DescribeSkippedGroups(IReadOnlyList<string> skippedGroupValues)
    {
        if (skippedGroupValues.Count == 0)
        {
            return string.Empty;
        }

        var sample = string.Join(", ", skippedGroupValues
            .Take(SkippedGroupSampleSize)
            .Select(v => $"'{v}'"));

        // For example, 5 skipped values give three quoted samples followed by "and 2 more".
        var more = skippedGroupValues.Count - SkippedGroupSampleSize;
        return more > 0
            ? $": {sample} and {more} more"
            : $": {sample}";
    }

    /// <summary>Correlation-event convenience overload of the generic <see cref="GetMatchedEvent"/>: source order and first match win.</summary>
    public static AckNakCorrelationEvent? GetMatchedEvent(IReadOnlyList<AckNakCorrelationEvent> events, ExpectedEvent expectedEvent, bool endPointMatching) =>
        GetMatchedEvent(events, expectedEvent, endPointMatching, e => e.MessageTypeName, e => e.EndpointId);

    /// <summary>
    /// Picks the first event whose endpoint (honouring the view's endpoint matching config) and message type match the expected event.
    /// Source order is preserved — the first match wins. Generic over the event type so different event sources
    /// resolve the endpoint match identically.
    /// </summary>
    public static TEvent? GetMatchedEvent<TEvent>(
        IReadOnlyList<TEvent> events,
        ExpectedEvent expectedEvent,
        bool endPointMatching,
        Func<TEvent, string?> messageTypeName,
        Func<TEvent, int> endpointId) where TEvent : class =>
        GetMatchedEvent(events, expectedEvent, GetEndpointFilter(expectedEvent, endPointMatching), messageTypeName, endpointId);

    /// <summary>
    /// Event-source variant — the hot paths parse the expected endpoint once per Data Pipeline cycle and pass the id set
    /// (<c>null</c> = no endpoint constraint, e.g. when endpoint matching is off).
    /// </summary>
    public static TEvent? GetMatchedEvent<TEvent>(
        IReadOnlyList<TEvent> events,
        ExpectedEvent expectedEvent,
        List<int>? endpointIds,
        Func<TEvent, string?> messageTypeName,
        Func<TEvent, int> endpointId) where TEvent : class =>
        endpointIds is null
            ? events.FirstOrDefault(e => MatchByMessageType(expectedEvent, messageTypeName(e)))
            : events.FirstOrDefault(e => endpointIds.Contains(endpointId(e)) && MatchByMessageType(expectedEvent, messageTypeName(e)));

    /// <summary>The endpoint ids the view's endpoint matching constrains to — <c>null</c> when endpoint matching is off or the 'End Point Id' config is not a parseable id list.</summary>
    public static List<int>? GetEndpointFilter(ExpectedEvent expectedEvent, bool endPointMatching) =>
        endPointMatching && TryParseEndpointIds(expectedEvent.EndPointId, out var endpointIds) ? endpointIds : null;

    /// <summary>The 'MessageType' core of a FlowSearch-result event: the resolved message type name, raw name when unresolved.</summary>
    public static string? MessageTypeNameOf(FlowSearchResultEvent logEvent) =>
        logEvent.MessageType is null
            ? logEvent.OriginalMessageTypeName
            : logEvent.MessageType.Name;

    /// <summary>
    /// Returns the expected message type names (empty when no message types are configured).
    /// </summary>
    public static IEnumerable<string?> GetMessageTypeNames(ExpectedEvent expectedEvent)
    {
        // Unconfigured message types give an empty sequence, so joins produce an empty string.
        if (expectedEvent.MessageTypes is not { Count: > 0 })
        {
            return Array.Empty<string?>();
        }

        return expectedEvent.MessageTypes
            .Select(messageType => messageType?.Name);
    }

    /// <summary>
    /// Returns true if the supplied message type name matches one of the configured names (or "any" when none configured).
    /// </summary>
    public static bool MatchByMessageType(ExpectedEvent expectedEvent, string? messageTypeName)
    {
        // This is not a wildcard: with no configured message types, only events without a message
        // type name match.
        if (expectedEvent.MessageTypes is not { Count: > 0 })
        {
            return messageTypeName is null;
        }

        foreach (var configuredName in expectedEvent.MessageTypes)
        {
            // Comparison ignores case. A null configured entry matches an event whose name is
            // null.
            if (string.Equals(messageTypeName, configuredName?.Name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Joins the expected message type names with the given separator, dropping null/empty entries.</summary>
    public static string JoinMessageTypeNames(ExpectedEvent expectedEvent, string separator) =>
        string.Join(separator, GetMessageTypeNames(expectedEvent).Where(name => !string.IsNullOrWhiteSpace(name)));

    /// <summary>Joins a correlation group's group-by values into the log text used for per-group error reporting.</summary>
    public static string GetGroupByValues(AckNakCorrelationGroup group) => GetGroupByValues(group.Values);

    /// <summary>
    /// Joins group-by values into the log text used for per-group error reporting; the values base of
    /// <see cref="GetGroupByValues(AckNakCorrelationGroup)"/>, so a caller holding only a group's values can name the group.
    /// </summary>
    public static string GetGroupByValues(IReadOnlyList<string>? values) =>
        values is { Count: > 0 }
            ? string.Join(" | ", values)
            : "Missing";

    /// <summary>Returns the smaller of the warning and error spans, used in the late-response warning text.</summary>
    public static string GetDelayThreshold(ExpectedEvent expectedEvent)
    {
        var thresholdTimeSpan = expectedEvent.WarningTimeSpan < expectedEvent.ErrorTimeSpan
            ? expectedEvent.WarningTimeSpan
            : expectedEvent.ErrorTimeSpan;

        return TimeSpans.ToReadableString(thresholdTimeSpan);
    }
}
