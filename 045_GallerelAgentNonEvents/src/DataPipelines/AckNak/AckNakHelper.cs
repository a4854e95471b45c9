/*
 * Shared matching and formatting helpers for the ACK/NAK pipeline. GetMatchedEvent resolves an
 * expected chain step to the first event, in list order, whose message type matches. When endpoint
 * matching is on and the step's endpoint parses to a non-empty filter, the event's endpoint must
 * match as well. The generic overloads let other event shapes reuse the same predicate through
 * accessor delegates. The remaining members turn configuration and groups into text for status
 * messages and logs: group-by values, message type names, delay thresholds and samples of skipped
 * groups.
 */
namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using System.Data;
using System.Text.Json;

internal static class AckNakHelper
{
    /// <summary>
    /// Limits how many skipped groups are named in one log line.
    /// </summary>
    private const int SkippedGroupSampleSize = 3;

    /// <summary>
    /// Condenses the values of the groups that were skipped while evaluating one view (e.g. by Ignore Date)
    /// into a short sample for the log — naming every group could flood the log.
    /// </summary>
    public static string DescribeSkippedGroups(IReadOnlyList<string> skippedGroupValues)
    {
        // An empty list yields no suffix, so the log template ends right after its last field.
        if (skippedGroupValues.Count == 0)
            return string.Empty;

        var sample = string.Join(", ",
            skippedGroupValues.Take(SkippedGroupSampleSize).Select(v => $"'{v}'"));

        // With five skipped groups 'A' to 'E' this gives ": 'A', 'B', 'C' and 2 more"; with three
        // or fewer the remainder is not positive, and only the sample is shown.
        var remainder = skippedGroupValues.Count - SkippedGroupSampleSize;

        return remainder > 0 ? $": {sample} and {remainder} more" : $": {sample}";
    }

    /// <summary>
    /// Finds an event matching the expected event for both the configured MessageType and Endpoint predicates.
    /// </summary>
    public static AckNakCorrelationEvent? GetMatchedEvent(IReadOnlyList<AckNakCorrelationEvent> events, ExpectedEvent expectedEvent, bool endPointMatching)
        => AckNakHelper.GetMatchedEvent(events, expectedEvent, endPointMatching,
            e => e.MessageTypeName, e => e.EndpointId, e => e.EndpointName);

    /// <summary>Same predicate as <see cref="GetMatchedEvent(IReadOnlyList{AckNakCorrelationEvent}, ExpectedEvent, bool)"/>, over any event shape.</summary>
    public static TEvent? GetMatchedEvent<TEvent>(
        IReadOnlyList<TEvent> events,
        ExpectedEvent expectedEvent,
        bool endPointMatching,
        Func<TEvent, string> messageTypeName,
        Func<TEvent, int> endpointId,
        Func<TEvent, string> endpointName)
        where TEvent : class
        => AckNakHelper.GetMatchedEvent(events, expectedEvent,
            AckNakHelper.GetEndpointFilter(expectedEvent, endPointMatching), messageTypeName, endpointId, endpointName);

    /// <summary>
    /// Same predicate as <see cref="GetMatchedEvent{TEvent}(IReadOnlyList{TEvent}, ExpectedEvent, bool, Func{TEvent, string}, Func{TEvent, int}, Func{TEvent, string})"/>,
    /// with the parsed endpoint filter precomputed once per chain step instead of re-parsing the configured
    /// endpoint for every event checked.
    /// </summary>
    public static TEvent? GetMatchedEvent<TEvent>(
        IReadOnlyList<TEvent> events,
        ExpectedEvent expectedEvent,
        EndpointReferences? endpoints,
        Func<TEvent, string> messageTypeName,
        Func<TEvent, int> endpointId,
        Func<TEvent, string> endpointName)
        where TEvent : class
        => endpoints is not null
            ? events.FirstOrDefault(e => endpoints.Matches(endpointId(e), endpointName(e))
                && AckNakHelper.MatchByMessageType(expectedEvent, messageTypeName(e)))
            : events.FirstOrDefault(e => AckNakHelper.MatchByMessageType(expectedEvent, messageTypeName(e)));

    /// <summary>The parsed endpoint filter for an expected-event step, or null when endpoint matching is off.</summary>
    public static EndpointReferences? GetEndpointFilter(ExpectedEvent expectedEvent, bool endPointMatching)
    {
        // With endpoint matching off, events are matched by message type alone.
        if (!endPointMatching)
            return null;

        // The configured endpoint is parsed on each call; an empty parse result also drops the
        // endpoint condition rather than rejecting every event.
        var endpoints = EndpointReferences.Parse(expectedEvent.EndPointId);
        return endpoints.IsEmpty ? null : endpoints;
    }

    /// <summary>The endpoint name a log row carries: its endpoint's name, or else the logged endpoint name.</summary>
    public static string EndpointNameOf(FlowSearchResultEvent logEvent)
        => logEvent.EndPoint?.Name ?? logEvent.EndpointName;

    /// <summary>The message type a log row carries: its message type's name, or else the original logged name.</summary>
    public static string? MessageTypeNameOf(FlowSearchResultEvent logEvent)
        => logEvent.MessageType is not null
            ? logEvent.MessageType.Name
            : logEvent.OriginalMessageTypeName;

    /// <summary>
    /// Gets the configured MessageType names for an expected event.
    /// </summary>
    public static IEnumerable<string> GetMessageTypeNames(ExpectedEvent expectedEvent)
    {
        var messageTypes = expectedEvent.MessageTypes;
        // A null entry in the list yields a null name, which JoinMessageTypeNames filters out and
        // the start-event warning shows as empty quotes.
        return messageTypes is not null && messageTypes.Count > 0
            ? messageTypes.Select(messageType => messageType?.Name)
            : [];
    }

    /// <summary>
    /// Checks whether the event MessageType name matches any configured MessageType for the expected event.
    /// </summary>
    public static bool MatchByMessageType(ExpectedEvent expectedEvent, string? messageTypeName)
    {
        var messageTypes = expectedEvent.MessageTypes;
        // With no configured types, only an event without a message type name matches, so such a
        // step never matches a named event.
        if (messageTypes is null || messageTypes.Count <= 0)
            return messageTypeName is null;

        foreach (var messageType in messageTypes)
        {
            // The comparison is ordinal and case-insensitive; a null configured name matches only
            // a null event name.
            if (string.Equals(messageTypeName, messageType?.Name, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Joins the configured, non-blank MessageType names for event descriptions and diagnostic output.
    /// </summary>
    public static string JoinMessageTypeNames(ExpectedEvent expectedEvent, string separator)
        => String.Join(separator, AckNakHelper.GetMessageTypeNames(expectedEvent).Where(name => !String.IsNullOrWhiteSpace(name)));

    /// <summary>
    /// Gets a given Correlation Group LogText component.
    /// Empty values are represented as 'Missing'.
    /// </summary>
    public static string GetGroupByValues(AckNakCorrelationGroup group)
        => AckNakHelper.GetGroupByValues(group.Values);

    /// <summary>
    /// Gets the correlation group values as displayed (and logged) for a group.
    /// Empty values are represented as 'Missing'.
    /// </summary>
    public static string GetGroupByValues(IReadOnlyList<string> values)
    {
        // A null or empty value list shows as 'Missing'; the values '42' and 'EU' give '42 | EU'.
        if (values is null || values.Count <= 0)
            return "Missing";

        return string.Join(" | ", values);
    }

    /// <summary>
    /// Gets the readable delay threshold (the lower of the warning and error time spans) for a late response.
    /// </summary>
    public static string GetDelayThreshold(ExpectedEvent expectedEvent)
        => (expectedEvent.WarningTimeSpan < expectedEvent.ErrorTimeSpan ? expectedEvent.WarningTimeSpan : expectedEvent.ErrorTimeSpan).ToReadableString(1);

    /// <summary>
    /// Parses the comma-separated EndPointId list into int ids. Returns false if any value isn't a valid integer.
    /// </summary>
    public static bool TryParseEndpointIds(string? endPointId, out List<int> endpointIds)
    {
        endpointIds = new List<int>();

        // A null or blank config returns false with an empty list.
        if (string.IsNullOrWhiteSpace(endPointId))
        {
            return false;
        }

        var endpointValues = endPointId.Split(',');

        foreach (var endpointValue in endpointValues)
        {
            // Values are trimmed before parsing, so " 1, 2" parses to [1, 2]. Any bad value,
            // including an empty item from "1,,2", rejects the whole list.
            if (int.TryParse(endpointValue.Trim(), out var parsedId))
            {
                endpointIds.Add(parsedId);
                continue;
            }

            // The partial list is discarded, so a caller never sees a half-parsed id set.
            endpointIds = new List<int>();
            return false;
        }

        return endpointIds.Count > 0;
    }

    /// <summary>The smaller of two optional limits; null only when neither is configured.</summary>
    public static int? SmallerOfConfigured(int? first, int? second)
        => first is { } a && second is { } b ? Math.Min(a, b) : first ?? second;

    /// <summary>The trimmed value, or <paramref name="fallback"/> when it is null or blank.</summary>
    public static string TrimmedOrFallback(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();

    /// <summary>The noun as is for a count of one, otherwise with a trailing "s".</summary>
    public static string PluralizeNoun(int count, string noun) => count == 1 ? noun : noun + "s";

    /// <summary>A duration in words, for example "2 min 10 s".</summary>
    public static string FormatDuration(TimeSpan duration) => duration.ToReadableString(1);
}
