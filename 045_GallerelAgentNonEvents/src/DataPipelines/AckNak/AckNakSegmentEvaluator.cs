/*
 * Matches the events of one correlation group to a configured chain of segments and expected
 * events, and turns the result into Error or Warning findings. EvaluateGroupSegments first sorts
 * the group into a fixed walk order. It then visits the segments in turn and assigns
 * still-unconsumed events to instances through one shared consumed array, so earlier segments and
 * earlier expected events take precedence over later ones. Each segment and each of its instances
 * is then judged. Every timed finding passes through one deadline gate, which adds it, parks it
 * among the waiting findings and marks the group pending, or drops it. Events still unconsumed
 * after the last segment are returned with the findings.
 */
using System.Globalization;

using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Log;

using TimeSpanDisplayFormat = Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Walks the expected-event chain of a segmented ack-nak setting over the events of one correlation
/// group and reports the processing state of every matching segment instance.
/// </summary>
/// <remarks>
/// Every segment is first assigned the group's events, one expected event after another: the
/// matches of the opening event are split into instances by the opening event's capacity, and the
/// matches of every following event are shared out over those instances, each instance first
/// getting its minimum and then up to its maximum. The last event of the last segment takes what is
/// left over. Each segment is then evaluated against its instance counts and start thresholds, and
/// every instance against the occurrence counts and time thresholds of its expected events. A
/// finding whose deadline has not passed yet waits and keeps the group pending. Events no segment
/// took are surfaced for the monitor view too.
/// </remarks>
internal static class AckNakSegmentEvaluator
{
    /// <summary>
    /// How long findings may wait for more group events, counted from the group's first log time,
    /// when the group holds an unprocessed event.
    /// </summary>
    private static readonly TimeSpan MaximumProcessingWait = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The group's events in log time, with ties broken by message type, endpoint, search field
    /// values and finally their position in the group, so the walk comes out the same whichever
    /// order the group holds them in.
    /// </summary>
    private static List<AckNakCorrelationEvent> OrderedForTheWalk(IReadOnlyList<AckNakCorrelationEvent> events, IReadOnlyList<string> searchFieldNames)
    {
        // Search field names are sorted case-insensitively, so the fingerprint does not depend on
        // the order the settings list them in. With no names, every key is empty and ties fall
        // through to the position.
        var names = searchFieldNames.Order(StringComparer.OrdinalIgnoreCase).ToList();

        // The group position is captured before sorting and used as the last key, so two events
        // equal on every other key keep their group order.
        return events
            .Select((logEvent, position) => (Event: logEvent, Position: position))
            .OrderBy(pair => pair.Event.LogDateTime)
            .ThenBy(pair => pair.Event.MessageTypeName ?? string.Empty, StringComparer.Ordinal)
            .ThenBy(pair => pair.Event.EndpointId)
            .ThenBy(pair => SearchFieldSortKey(pair.Event, names), OrdinalSequenceComparer.Instance)
            .ThenBy(pair => pair.Position)
            .Select(pair => pair.Event)
            .ToList();
    }

    /// <summary>
    /// A sortable fingerprint of an event's own search field values: for each search field name in
    /// a fixed order, the number of values the event holds for it, then those values in order.
    /// </summary>
    private static string[] SearchFieldSortKey(AckNakCorrelationEvent logEvent, List<string> names)
    {
        // Each name adds its value count followed by its values. Names [A, B], with A holding x
        // and B holding nothing, give ["1", "x", "0"]. The count marks where one field's values
        // end and the next field's begin.
        var key = new List<string>();

        foreach (var name in names)
        {
            // Names match case-insensitively, null values become empty strings, and values are
            // sorted ordinally, so the order an event lists them in does not matter.
            var values = logEvent.SearchFieldValues
                .Where(value => string.Equals(value.Name, name, StringComparison.OrdinalIgnoreCase))
                .Select(value => value.Value ?? string.Empty)
                .Order(StringComparer.Ordinal)
                .ToList();

            // The count is formatted with the invariant culture so the key does not change with
            // the host culture. As a string it is compared ordinally, so a count of 10 sorts
            // before a count of 2.
            key.Add(values.Count.ToString(CultureInfo.InvariantCulture));
            key.AddRange(values);
        }

        return key.ToArray();
    }

    /// <summary>
    /// Compares two fingerprints field by field, ordinally.
    /// </summary>
    private sealed class OrdinalSequenceComparer : IComparer<string[]>
    {
        /// <summary>
        /// The comparer holds no state, so one shared instance serves every sort.
        /// </summary>
        public static readonly OrdinalSequenceComparer Instance = new();

        public int Compare(string[]? x, string[]? y)
        {
            if (x is null || y is null)
            {
                // A null fingerprint sorts before any non-null one, and two nulls are equal.
                // SearchFieldSortKey never returns null, so this branch only keeps the comparison
                // total.
                return x is null ? (y is null ? 0 : -1) : 1;
            }

            // Positions are compared until the shorter array ends. For example, ["1","a"] against
            // ["1","b"] stops at the second entry with a negative result.
            for (var position = 0; position < Math.Min(x.Length, y.Length); position++)
            {
                var comparison = string.CompareOrdinal(x[position], y[position]);

                if (comparison != 0)
                {
                    return comparison;
                }
            }

            // When one array is a prefix of the other, the shorter sorts first, so ["1","a"] comes
            // before ["1","a","x"].
            return x.Length.CompareTo(y.Length);
        }
    }

    /// <summary>
    /// Findings, waiting-for findings, and evaluation, gathered in one place so the findings and the
    /// deadlines that defer them are always added together.
    /// </summary>
    private readonly record struct FindingTarget(List<SegmentFinding> Findings, List<SegmentFinding> Waiting, AckNakSegmentedEvaluation Evaluation, DateTimeOffset NowUtc, DateTimeOffset? ProcessingLimit);

    /// <summary>
    /// Evaluates one correlation group against its segmented settings view.
    /// </summary>
    public static AckNakSegmentedEvaluation EvaluateGroupSegments(AckNackView view, AckNakCorrelationGroup group, DateTimeOffset nowUtc)
    {
        var segments = OrderedSegments(view);
        var searchFieldNames = SearchFieldNames(view);
        // Every consumed flag and every position below refers to this sorted list, not to
        // group.Events.
        var events = OrderedForTheWalk(group.Events, searchFieldNames);

        // A group holding more events than the segments' maximums allow cannot be judged -
        // which always ends in a report.
        var maximumEvents = CalculateEventLimit(segments).Maximum;

        // All three flags need at least one search field name configured. HoldsUnprocessedEvent is
        // only set when no Pending event exists, so HoldsReindexingEvent and HoldsUnprocessedEvent
        // are never both true.
        var evaluation = new AckNakSegmentedEvaluation
        {
            Events = events,
            MaximumEvents = maximumEvents,
            HoldsReindexingEvent = searchFieldNames.Count > 0 && events.Any(logEvent => logEvent.ProcessingState == ProcessingState.Reindexing),

            // A Pending event whose search fields cannot be read waits for reindexing whatever the
            // rest of the group holds.
            SkippedForValuelessReindexingEvent = searchFieldNames.Count > 0 && events.Any(logEvent => logEvent.ProcessingState == ProcessingState.Reindexing && logEvent.SearchFieldValues.Count == 0),
            HoldsUnprocessedEvent = searchFieldNames.Count > 0 && !events.Any(logEvent => logEvent.ProcessingState == ProcessingState.Reindexing) && events.Any(logEvent => logEvent.ProcessingState == ProcessingState.Unprocessed)
        };

        // Pending starts from the event states. AddFindingOnceDeadlinePassed can switch it on
        // later when a finding has to wait, but nothing here switches it off.
        evaluation.Pending = evaluation.HoldsReindexingEvent || evaluation.HoldsUnprocessedEvent;

        // Only a group holding an unprocessed event gets a limit on how long findings without a
        // deadline of their own may wait for more group events.
        var processingLimit = evaluation.HoldsUnprocessedEvent ? CalculateProcessingLimit(group, events) : (DateTimeOffset?)null;

        // The check uses the group's EventCount, and the report does not stop the evaluation: the
        // segments are still walked below. A null maximum means some segment or event lacks a
        // maximum, and then no count is too many.
        if (maximumEvents is long maximum && group.EventCount > maximum)
        {
            evaluation.Findings.Add(new SegmentFinding(ResourceStatusCodeDto.Error, SegmentFindingKind.TooManyEvents, $"Too many logged events exist for this group according to the segment configuration. A group may hold at most {maximum} events."));
        }

        // There is one flag per walk position, shared by every segment and expected event, so each
        // event is taken by at most one instance definition.
        var consumed = new bool[events.Count];
        // The first segment counts its start thresholds from the earliest walked event, or from
        // the group's first log time when the group holds no events.
        var reference = events.Count > 0 ? events[0].LogDateTime : group.FirstLogDateTime;
        // Holds the latest instance opening of the most recent segment that opened any instance. A
        // segment without instances leaves it unchanged, so the next segment counts from further
        // back.
        DateTimeOffset? lastProcessingTime = null;

        for (var index = 0; index < segments.Count; index++)
        {
            var definition = segments[index];

            // Later segments count from the previous opening. If segment 1 opened instances at
            // 12:00 and 12:03, segment 2's start thresholds count from 12:03.
            var outcome = new SegmentOutcome
            {
                Definition = definition,
                Index = index,
                Name = SegmentName(definition, index),
                Events = OrderedEvents(definition),
                Reference = index == 0 ? reference : lastProcessingTime ?? reference
            };

            // Assignment runs even when evaluation is skipped, so instances and consumed events
            // are still reported. closesChain lets only the last segment's last event take
            // left-over matches.
            AssignEventsToInstances(outcome, events, consumed, index == segments.Count - 1);

            // When a pending event holds no search field values yet, the segments are not
            // evaluated - nothing is judged against what could not be read.
            if (!evaluation.SkippedForValuelessReindexingEvent)
            {
                // The segment's own findings are added before its instances' findings, which sets
                // their order in evaluation.Findings.
                EvaluateSegment(outcome, nowUtc, processingLimit, evaluation);
                EvaluateInstances(outcome, nowUtc, processingLimit, evaluation);
            }

            evaluation.Segments.Add(outcome);

            if (outcome.Instances.Count > 0)
            {
                // With events in log-time order, instances open in ascending time, so this maximum
                // is the last instance's opening time.
                lastProcessingTime = outcome.Instances.Max(instance => instance.Opened);
            }
        }

        // Whatever no expected event of any segment took is kept in walk order.
        for (var position = 0; position < events.Count; position++)
        {
            if (!consumed[position])
            {
                evaluation.Unconsumed.Add(events[position]);
            }
        }

        // Min over nullable values yields null for an empty sequence, so with no instance
        // anywhere, Start falls back to the reference.
        evaluation.Start = evaluation.Segments.SelectMany(segment => segment.Instances).Select(instance => (DateTimeOffset?)instance.Opened).Min() ?? reference;

        return evaluation;
    }

    /// <summary>
    /// Whether a segmented setting's segments exceed their maximums for a group holding this many of
    /// their events - a group of such a setting is reported instead of evaluated.
    /// </summary>
    public static bool ExceedsSegmentEventMaximum(AckNackView view, long eventCount)
    {
        // Returns false when the setting is not segmented, or when any segment or event lacks a
        // maximum and CalculateEventLimit therefore gives no total.
        if (view.IsSegmented() && CalculateEventLimit(OrderedSegments(view)) is { Maximum: { } maximum})
        {
            return eventCount > maximum;
        }

        return false;
    }

    /// <summary>
    /// How many of a group's events its segments are allowed to hold between them - the sum of every
    /// segment's maximum number of instances times the number of events each instance allows - or,
    /// when a maximum is not configured, the segment and event lacking it.
    /// </summary>
    public static EventLimit CalculateEventLimit(IReadOnlyList<MatchingSegment> segments)
    {
        // The total is held as a long: the int instance maximum is widened when it is multiplied
        // by the long per-instance sum.
        long total = 0;

        // Example: segment A has InstancesErrorMax 3, an opening capacity of 1 and a second event
        // with OccurrencesErrorMax 2. Segment B has InstancesErrorMax 1 and a single opening of
        // capacity 4. The total is 3 × (1 + 2) + 1 × 4 = 13.
        for (var index = 0; index < segments.Count; index++)
        {
            var segment = segments[index];

            // The first segment without an Error instance maximum ends the count, reporting its
            // index and no event.
            if (segment.InstancesErrorMax is not { } maximumInstances)
            {
                return new EventLimit(null, index, null);
            }

            var events = OrderedEvents(segment);
            long perInstance = 0;

            for (var position = 0; position < events.Count; position++)
            {
                // The opening's capacity comes from OpeningCapacity, which is never null and at
                // least one. So only a following event without OccurrencesErrorMax can stop the
                // count, and following events use their Error maximum alone, not the Warning one.
                var capacity = position == 0 ? OpeningCapacity(events[position]) : events[position].OccurrencesErrorMax;

                if (capacity is not { } maximumOccurrences)
                {
                    return new EventLimit(null, index, events[position]);
                }

                // Negative maximums count as zero here and in the instance product below.
                perInstance += Math.Max(0, maximumOccurrences);
            }

            total += Math.Max(0, maximumInstances) * perInstance;
        }

        // When every maximum is configured, the total is returned with no segment or event named.
        return new EventLimit(total, null, null);
    }

    /// <summary>
    /// The number of matched opening events one instance holds - at least one.
    /// </summary>
    public static int OpeningCapacity(ExpectedEvent opening)
    {
        // When SmallerOfConfigured yields a value for the two maximums, that value is used. When
        // it yields null, the larger of the two minimums is used, so Warning minimum 2 and Error
        // minimum 3 give 3. The outer Math.Max keeps the result at one or more, which the
        // instance-opening loop needs in order to advance.
        return Math.Max(1, AckNakHelper.SmallerOfConfigured(opening.OccurrencesWarningMax, opening.OccurrencesErrorMax) ?? Math.Max(opening.OccurrencesWarningMin ?? 0, opening.OccurrencesErrorMin ?? 0));
    }

    /// <summary>
    /// The highest number of matched events within one segment instance that is allowed - null when
    /// the event has no maximum of its own.
    /// </summary>
    public static int? OccurrenceCapacity(ExpectedEvent expected)
    {
        var maximum = AckNakHelper.SmallerOfConfigured(expected.OccurrencesWarningMax, expected.OccurrencesErrorMax);
        // A negative value is treated as zero.
        return maximum is null ? null : Math.Max(0, maximum.Value);
    }

    /// <summary>
    /// Whether the expected event identifies this logged event. Every configured identification must
    /// match, and at least one must be configured.
    /// </summary>
    public static bool MatchesExpectedEvent(ExpectedEvent expected, AckNakCorrelationEvent logEvent)
    {
        // identified records whether any identification is configured. Each configured one must
        // pass, and the first that fails returns false at once.
        var identified = false;

        // The search field check applies only to SearchFieldName events with a non-blank field
        // name. A blank ValueSought accepts any value of that field.
        if (expected.IdentificationType == EventIdentificationType.SearchFieldName && !string.IsNullOrWhiteSpace(expected.SearchFieldName))
        {
            identified = true;

            if (!CarriesSearchFieldValue(logEvent, expected.SearchFieldName.Trim(), expected.ValueSought))
            {
                return false;
            }
        }

        // Message type names are checked whatever the identification type is.
        if (MessageTypeNames(expected).Count > 0)
        {
            identified = true;

            if (!AckNakHelper.MatchByMessageType(expected, logEvent.MessageTypeName))
            {
                return false;
            }
        }

        // Endpoint ids are checked for every non-default identification type, SearchFieldName
        // included, whenever TryParseEndpointIds succeeds. When it fails, no endpoint check is
        // added.
        if (expected.IdentificationType != default(EventIdentificationType) && AckNakHelper.TryParseEndpointIds(expected.EndPointId, out var endpointIds))
        {
            identified = true;

            if (!endpointIds.Contains(logEvent.EndpointId))
            {
                return false;
            }
        }

        // An expected event with no identification configured matches nothing, so it never
        // consumes an event.
        return identified;
    }

    /// <summary>
    /// The matching segments of a setting in the order the chain walks them.
    /// </summary>
    public static List<MatchingSegment> OrderedSegments(AckNackView view)
    {
        // Null segments are dropped. OrderBy is stable, so segments sharing an Order keep their
        // configured sequence.
        return (view.Segments ?? []).Where(segment => segment is not null).OrderBy(segment => segment.Order).ToList();
    }

    /// <summary>
    /// The expected events of one segment in the order the chain walks them.
    /// </summary>
    public static List<ExpectedEvent> OrderedEvents(MatchingSegment segment)
    {
        // A null events list gives an empty chain, which AssignEventsToInstances skips, so such a
        // segment opens no instances.
        return (segment.Events ?? []).Where(expected => expected is not null).OrderBy(expected => expected.Order).ToList();
    }

    /// <summary>
    /// A segment's name - or its position in the chain when it holds none.
    /// </summary>
    public static string SegmentName(MatchingSegment segment, int index)
    {
        // Positions are shown one-based: index 0 becomes "segment 1".
        return string.IsNullOrWhiteSpace(segment.Name) ? $"segment {index + 1}" : segment.Name.Trim();
    }

    /// <summary>
    /// Short human readable label of an expected event, by the way it is identified.
    /// </summary>
    public static string EventLabel(ExpectedEvent expected)
    {
        // Only the value of the event's own identification type is shown, even where
        // MatchesExpectedEvent checks more. EventIdentification lists them all.
        return expected.IdentificationType switch
        {
            EventIdentificationType.EndPointId => "Endpoint " + AckNakHelper.TrimmedOrFallback(expected.EndPointId, "not configured"),
            EventIdentificationType.SearchFieldName => AckNakHelper.TrimmedOrFallback(expected.ValueSought, "not configured"),
            _ => AckNakHelper.TrimmedOrFallback(AckNakHelper.JoinMessageTypeNames(expected, " or "), "Message Type not configured")
        };
    }

    /// <summary>
    /// Every way an expected event may be identified, joined for display.
    /// </summary>
    public static string EventIdentification(ExpectedEvent expected)
    {
        // Parts follow the order in which MatchesExpectedEvent checks them: search field, message
        // types, endpoint. When none is configured, a fixed placeholder is returned.
        var parts = new List<string>();

        if (expected.IdentificationType == EventIdentificationType.SearchFieldName && !string.IsNullOrWhiteSpace(expected.SearchFieldName))
        {
            parts.Add(expected.SearchFieldName.Trim() + ": " + expected.ValueSought);
        }

        var messageTypeNames = AckNakHelper.JoinMessageTypeNames(expected, " or ");

        if (messageTypeNames.Length > 0)
        {
            parts.Add(messageTypeNames);
        }

        // Any non-blank EndPointId is shown as written, without being parsed.
        if (expected.IdentificationType != default(EventIdentificationType) && !string.IsNullOrWhiteSpace(expected.EndPointId))
        {
            parts.Add("Endpoint " + expected.EndPointId.Trim());
        }

        return parts.Count > 0 ? string.Join(", ", parts) : "(not identified)";
    }

    /// <summary>
    /// The search field names the segmented setting identifies events by, in the order configured.
    /// </summary>
    public static IReadOnlyList<string> SearchFieldNames(AckNackView view)
    {
        var names = new List<string>();

        // Names come in segment and event walk order. Distinct keeps the first spelling of names
        // that differ only in case, so "Id" followed by "ID" yields just "Id".
        names.AddRange(OrderedSegments(view)
            .SelectMany(OrderedEvents)
            .Where(expected => expected.IdentificationType == EventIdentificationType.SearchFieldName && !string.IsNullOrWhiteSpace(expected.SearchFieldName))
            .Select(expected => expected.SearchFieldName.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase));

        return names;
    }

    /// <summary>
    /// The message type names configured for an expected event, without blanks.
    /// </summary>
    public static IReadOnlyList<string> MessageTypeNames(ExpectedEvent expected)
    {
        var names = new List<string>();
        // Blank names are dropped, so an empty entry does not count as a configured identification
        // in MatchesExpectedEvent.
        names.AddRange(AckNakHelper.GetMessageTypeNames(expected).Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name));
        return names;
    }

    /// <summary>
    /// Assigns the group's events to the segment's instances: the matches of the opening event open
    /// instances of the opening capacity each, and the matches of every following expected event are
    /// shared out over those instances in order. Matches nothing can take stay unconsumed, unless the
    /// segment closes the chain, where its last event's instance takes them.
    /// </summary>
    private static void AssignEventsToInstances(SegmentOutcome outcome, List<AckNakCorrelationEvent> events, bool[] consumed, bool closesChain)
    {
        // A segment with no expected events opens no instances and consumes nothing.
        if (outcome.Events.Count == 0)
        {
            return;
        }

        var opening = outcome.Events[0];
        var openingCapacity = OpeningCapacity(opening);
        var openings = FindUnconsumedMatches(opening, events, consumed);

        // Openings are grouped in walk order into batches of openingCapacity. Five matches with
        // capacity 2 open three instances holding 2, 2 and 1 openings; the short last batch still
        // opens an instance.
        for (var position = 0; position < openings.Count; position += openingCapacity)
        {
            // Instance numbers are one-based, and an instance opens at the log time of the first
            // opening in its batch.
            var instance = new InstanceOutcome { Number = outcome.Instances.Count + 1, Opened = events[openings[position]].LogDateTime };
            var definition = new DefinitionOutcome { Definition = opening, Index = 0 };

            foreach (var matched in openings.Skip(position).Take(openingCapacity))
            {
                ConsumeEvent(definition, matched, events, consumed);
            }

            instance.Definitions.Add(definition);
            outcome.Instances.Add(instance);
        }

        // Each following event searches the unconsumed events afresh, so it can only take an
        // occurrence no earlier segment or earlier expected event took. Matches are taken by walk
        // position alone, not by whether they were logged after their instance opened.
        for (var definitionIndex = 1; definitionIndex < outcome.Events.Count; definitionIndex++)
        {
            var expected = outcome.Events[definitionIndex];
            // The minimum per instance is the larger configured minimum, at least one even when
            // none is configured, and never above the capacity. Minimums 2 and 3 with a capacity
            // of 2 give 2.
            var minimumOccurrences = Math.Max(1, Math.Max(expected.OccurrencesWarningMin ?? 0, expected.OccurrencesErrorMin ?? 0));

            var capacity = OccurrenceCapacity(expected);
            minimumOccurrences = capacity is null ? minimumOccurrences : Math.Min(minimumOccurrences, capacity.Value);

            // The occurrences of one event are walked in instance order, each instance taking its
            // occurrences up to its maximum. Occurrences nothing can take stay unconsumed.
            var definitions = new List<DefinitionOutcome>();

            // Every instance gets an entry for every expected event, matched or not. So each
            // instance's Definitions list the whole chain in order, with the opening at index 0,
            // which EvaluateInstances relies on.
            foreach (var preceding in outcome.Instances)
            {
                var match = new DefinitionOutcome { Definition = expected, Index = definitionIndex };
                preceding.Definitions.Add(match);
                definitions.Add(match);
            }

            var occurrences = FindUnconsumedMatches(expected, events, consumed);
            // remaining is the next unassigned index into occurrences and only grows, so each
            // instance's Matched stays in walk order.
            var remaining = 0;

            // Every instance first gets its minimum of occurrences - a chain that narrowed means the
            // later instances went without - before any instance takes the occurrences a bigger
            // maximum allows.
            foreach (var match in definitions)
            {
                // With three instances, minimum 1, capacity 2 and four occurrences, this pass
                // gives each instance one. The next pass gives the fourth occurrence to the first
                // instance, for 2, 1, 1. With only two occurrences, the third instance gets none.
                while (match.Matched.Count < minimumOccurrences && remaining < occurrences.Count)
                {
                    ConsumeEvent(match, occurrences[remaining++], events, consumed);
                }
            }

            foreach (var match in definitions)
            {
                // Without a configured capacity, an instance stops at its minimum, and extra
                // occurrences stay unconsumed unless the chain closes here.
                while (match.Matched.Count < (capacity ?? minimumOccurrences) && remaining < occurrences.Count)
                {
                    ConsumeEvent(match, occurrences[remaining++], events, consumed);
                }
            }

            // The last event of the last segment takes the occurrences left over - the chain's
            // trailing activity belongs to the last instance it got to.
            if (closesChain && definitionIndex == outcome.Events.Count - 1 && definitions.Count > 0)
            {
                // Every leftover goes to the last instance, even past its capacity, and the
                // maximum check in EvaluateInstances then sees the larger count.
                while (remaining < occurrences.Count)
                {
                    ConsumeEvent(definitions[^1], occurrences[remaining++], events, consumed);
                }
            }
        }
    }

    /// <summary>
    /// Evaluates the expected events of every instance against their occurrence counts and time
    /// thresholds, each counted from the last matched event before it - an unmatched event pushes
    /// the thresholds of the events behind it by its own time span.
    /// </summary>
    private static void EvaluateInstances(SegmentOutcome outcome, DateTimeOffset nowUtc, DateTimeOffset? processingLimit, AckNakSegmentedEvaluation evaluation)
    {
        foreach (var instance in outcome.Instances)
        {
            // This is null only while the opening is handled. The opening always holds at least
            // one matched event, so every following expected event gets a reference.
            DateTimeOffset? instanceProcessingTime = null;

            // How many expected events in a row have gone unmatched since the last matched one, and
            // how far their time spans push the thresholds of the next.
            var missingPredecessors = 0;
            var missingPredecessorSpan = TimeSpan.Zero;

            // Definitions are in chain order, and the running reference and missing-predecessor
            // values below depend on that.
            foreach (var match in instance.Definitions)
            {
                var expected = match.Definition;
                var label = EventLabel(expected);
                var matched = match.Matched.Count;
                var prefix = $"Segment '{outcome.Name}': ";
                // Findings go to this expected event's own lists. Added findings are copied to the
                // evaluation below; waiting findings are not.
                var target = new FindingTarget(match.Findings, match.Waiting, evaluation, nowUtc, processingLimit);

                if (match.Index > 0)
                {
                    // Reference and predecessor data are recorded for following events only, since
                    // the opening has no predecessor within the instance.
                    match.Reference = instanceProcessingTime;
                    match.MissingPredecessors = missingPredecessors;
                    match.MissingPredecessorSpan = missingPredecessorSpan;
                }

                if (match.Index > 0)
                {
                    // Only following events are checked against their maximums. The opening's
                    // count is bounded by its batch size.
                    AddFindingIfOverMaximum(match.Findings, matched, (expected.OccurrencesErrorMax, expected.OccurrencesWarningMax), SegmentFindingKind.TooManyOccurrences, (status, maximum) => $"{prefix}more '{label}' events than the {status} maximum of {maximum} per segment.");
                }

                if (match.Index == 0)
                {
                    // The opening has no time thresholds, so its under-minimum finding waits only
                    // on the processing limit, or is added at once when there is none.
                    AddOrDeferFindingIfUnderMinimum(target, matched, (expected.OccurrencesErrorMin, expected.OccurrencesWarningMin), (null, null), SegmentFindingKind.TooFewOccurrences, (status, minimum) => $"{prefix}fewer '{label}' events than the {status} minimum of {minimum} per segment.");
                }
                else if (match.Reference is DateTimeOffset referenceTime)
                {
                    // The thresholds count from when the chain would have got here, had the missing
                    // predecessors arrived.
                    var expectedStart = referenceTime + missingPredecessorSpan;

                    // Example: reference 12:00, one missing predecessor with a 10-minute Error
                    // span, and this event's Error span of 5 minutes. The expected start is 12:10
                    // and the Error deadline 12:15.
                    var validTo = CalculateDeadline(expectedStart, expected.ErrorTimeSpan);
                    var latest = CalculateDeadline(expectedStart, expected.WarningTimeSpan);

                    // Behind missing predecessors, a minimum without a threshold of its own waits
                    // until the expected start.
                    var stretched =
                    missingPredecessorSpan > TimeSpan.Zero
                    ? (DateTimeOffset?)expectedStart
                    : null;

                    if (matched == 0)
                    {
                        // The Error finding is tried first, and the Warning finding only when the
                        // Error one is not added. With Error 10 minutes, Warning 5, expected start
                        // 12:00 and now 12:07, the Error finding waits and the Warning one is
                        // added. With neither span configured, no missing finding arises.
                        if (!AddFindingOnceDeadlinePassed(target, validTo, new SegmentFinding(ResourceStatusCodeDto.Error, SegmentFindingKind.Missing, $"{prefix}an expected '{label}' event has not arrived. The Error threshold is {expected.ErrorTimeSpan.ToReadableString(1, default(TimeSpanDisplayFormat))}.")))
                        {
                            AddFindingOnceDeadlinePassed(target, latest, new SegmentFinding(ResourceStatusCodeDto.Warning, SegmentFindingKind.Missing, $"{prefix}an expected '{label}' event has not arrived. The Warning threshold is {expected.WarningTimeSpan.ToReadableString(1, default(TimeSpanDisplayFormat))}."));
                        }
                    }
                    else
                    {
                        // Lateness is judged by the earliest matched occurrence.
                        var actual = match.Matched[0].LogDateTime;

                        // Error lateness takes precedence, so at most one late finding arises per
                        // expected event. Late findings are added at once and never wait.
                        if (validTo is { } deadline && actual > deadline)
                        {
                            match.Findings.Add(new SegmentFinding(ResourceStatusCodeDto.Error, SegmentFindingKind.Late, $"{prefix}a '{label}' event arrived late. The Error threshold is {expected.ErrorTimeSpan.ToReadableString(1, default(TimeSpanDisplayFormat))}.", deadline, match.Matched[0]));
                        }
                        else if (latest is { } warningDeadline && actual > warningDeadline)
                        {
                            match.Findings.Add(new SegmentFinding(ResourceStatusCodeDto.Warning, SegmentFindingKind.Late, $"{prefix}a '{label}' event arrived late. The Warning threshold is {expected.WarningTimeSpan.ToReadableString(1, default(TimeSpanDisplayFormat))}.", warningDeadline, match.Matched[0]));
                        }
                    }

                    // Without a matched event, a minimum whose threshold is configured is already
                    // covered by the not-arrived finding above.
                    AddOrDeferFindingIfUnderMinimum(target, matched, (matched != 0 || validTo is null ? expected.OccurrencesErrorMin : null, matched != 0 || latest is null ? expected.OccurrencesWarningMin : null), (validTo ?? stretched, latest ?? stretched), SegmentFindingKind.TooFewOccurrences, (status, minimum) => $"{prefix}fewer '{label}' events than the {status} minimum of {minimum} per segment.");
                }

                // These lists also hold any over-maximum finding added earlier in this iteration.
                foreach (var finding in match.Findings)
                {
                    evaluation.Findings.Add(finding);
                }

                // The reference the next event counts from - only a matched event moves it, so a
                // missing event delays everything behind it by the wait for it.
                if (matched > 0)
                {
                    // The next event counts from this event's last occurrence, since Matched is in
                    // walk order.
                    instanceProcessingTime = match.Matched[^1].LogDateTime;
                    missingPredecessors = 0;
                    missingPredecessorSpan = TimeSpan.Zero;
                }
                else
                {
                    // Each unmatched event adds its own span. Two missing events with Error spans
                    // of 10 and 5 minutes push the next event's thresholds back by 15 minutes.
                    missingPredecessors++;
                    missingPredecessorSpan += MissingEventSpan(expected);
                }
            }
        }
    }

    /// <summary>
    /// Evaluates a segment's number of instances and the time its first instance started.
    /// </summary>
    private static void EvaluateSegment(SegmentOutcome outcome, DateTimeOffset nowUtc, DateTimeOffset? processingLimit, AckNakSegmentedEvaluation evaluation)
    {
        var definition = outcome.Definition;
        var instances = outcome.Instances.Count;
        var name = outcome.Name;
        var findings = new List<SegmentFinding>();

        // Instance counts above a maximum are reported at once, without any deadline.
        AddFindingIfOverMaximum(findings, instances, (definition.InstancesErrorMax, definition.InstancesWarningMax), SegmentFindingKind.TooManyInstances, (status, maximum) => TooManySegmentsText(name, status, maximum));

        // Segment start thresholds count from outcome.Reference. Without a reference or a positive
        // span, the deadline is null.
        var validTo = outcome.Reference is { } errorReference ? CalculateDeadline(errorReference, definition.SegmentErrorTimeSpan) : null;
        var latest = outcome.Reference is { } warningReference ? CalculateDeadline(warningReference, definition.SegmentWarningTimeSpan) : null;

        // Too few instances wait on the segment's own deadlines, or on the processing limit when a
        // level has none. Waiting findings go to the segment outcome only.
        AddOrDeferFindingIfUnderMinimum(new FindingTarget(findings, outcome.Waiting, evaluation, nowUtc, processingLimit), instances, (definition.InstancesErrorMin, definition.InstancesWarningMin), (validTo, latest), SegmentFindingKind.TooFewInstances, (status, minimum) => $"Fewer '{name}' segments in a group than the {status} minimum of {minimum}.");

        if (instances > 0)
        {
            // The segment's start is the first instance's first opening event; every instance
            // holds at least one.
            var started = outcome.Instances[0].Definitions[0].Matched[0];

            // validTo is only set when SegmentErrorTimeSpan holds a positive value, and the text
            // below dereferences that value. The same holds for latest and the Warning span.
            if (validTo is { } deadline && started.LogDateTime > deadline)
            {
                findings.Add(new SegmentFinding(ResourceStatusCodeDto.Error, SegmentFindingKind.Late, $"The '{name}' segment started late. The Error threshold is {definition.SegmentErrorTimeSpan!.Value.ToReadableString(1, default(TimeSpanDisplayFormat))}.", deadline, started));
            }
            else if (latest is { } warningDeadline && started.LogDateTime > warningDeadline)
            {
                findings.Add(new SegmentFinding(ResourceStatusCodeDto.Warning, SegmentFindingKind.Late, $"The '{name}' segment started late. The Warning threshold is {definition.SegmentWarningTimeSpan!.Value.ToReadableString(1, default(TimeSpanDisplayFormat))}.", warningDeadline, started));
            }
        }

        // Findings go to both places: the segment outcome for its own view, and the evaluation for
        // the group total.
        outcome.Findings.AddRange(findings);
        evaluation.Findings.AddRange(findings);
    }

    /// <summary>
    /// Finding text for a group holding more instances of a segment than its maximum allows.
    /// </summary>
    internal static string TooManySegmentsText(string name, string status, int maximum)
    {
        // status is the level name, "Error" or "Warning", as AddFindingIfOverMaximum passes it.
        return $"More '{name}' segments in a group than the {status} maximum of {maximum}.";
    }

    /// <summary>
    /// Adds one finding naming the count, when it exceeds the Error maximum, or else the Warning
    /// maximum.
    /// </summary>
    private static void AddFindingIfOverMaximum(List<SegmentFinding> findings, int count, (int? Error, int? Warning) maximum, SegmentFindingKind kind, Func<string, int, string> text)
    {
        // The comparison is strictly greater, so a count equal to the maximum passes. Count 5 with
        // Error maximum 4 and Warning maximum 2 gives one Error finding; count 3 gives one
        // Warning.
        if (maximum.Error is { } maximumError && count > maximumError)
        {
            findings.Add(new SegmentFinding(ResourceStatusCodeDto.Error, kind, text("Error", maximumError)));
        }
        else if (maximum.Warning is { } maximumWarning && count > maximumWarning)
        {
            findings.Add(new SegmentFinding(ResourceStatusCodeDto.Warning, kind, text("Warning", maximumWarning)));
        }
    }

    /// <summary>
    /// Adds one finding naming the count, when the count fell under the Error or Warning minimum and
    /// the level's deadline - or else the processing limit - has passed. A finding whose deadline is
    /// still ahead waits meanwhile; one without any deadline is added at once.
    /// </summary>
    private static void AddOrDeferFindingIfUnderMinimum(FindingTarget target, int count, (int? Error, int? Warning) minimum, (DateTimeOffset? Error, DateTimeOffset? Warning) deadline, SegmentFindingKind kind, Func<string, int, string> text)
    {
        // immediate is true, so a level with neither its own deadline nor a processing limit is
        // reported at once. A deferred Error finding does not return here.
        if (minimum.Error is { } minimumError && count < minimumError &&
            AddFindingOnceDeadlinePassed(target, deadline.Error ?? target.ProcessingLimit, new SegmentFinding(ResourceStatusCodeDto.Error, kind, text("Error", minimumError)), true))
        {
            return;
        }

        // The Warning minimum is only looked at when no Error finding has been added.
        if (minimum.Warning is { } minimumWarning && count < minimumWarning)
        {
            // Example: count 1 against Error minimum 3 and Warning minimum 2, with the Error
            // deadline ahead and the Warning deadline passed. The Warning finding is added while
            // the Error finding waits.
            AddFindingOnceDeadlinePassed(target, deadline.Warning ?? target.ProcessingLimit, new SegmentFinding(ResourceStatusCodeDto.Warning, kind, text("Warning", minimumWarning)), true);
        }
    }

    /// <summary>
    /// Adds the finding when its deadline has passed, or keeps it waiting - and the group pending -
    /// while the deadline is ahead. Without a deadline the finding is only added when immediate.
    /// Returns whether the finding was added.
    /// </summary>
    private static bool AddFindingOnceDeadlinePassed(FindingTarget target, DateTimeOffset? deadline, SegmentFinding finding, bool immediate = false)
    {
        // Without a deadline, nothing waits and the group is not made pending.
        if (deadline is null)
        {
            if (immediate)
            {
                target.Findings.Add(finding);
            }

            return immediate;
        }

        // The comparison is strict: at exactly the deadline, the finding still waits.
        if (target.NowUtc > deadline)
        {
            // with copies the record and stamps the deadline it was judged against.
            target.Findings.Add(finding with { Deadline = deadline });
            return true;
        }

        target.Waiting.Add(finding with { Deadline = deadline });
        // One waiting finding marks the whole evaluation pending, whichever segment or instance it
        // came from.
        target.Evaluation.Pending = true;
        return false;
    }

    /// <summary>
    /// When the wait for more group events runs out: the maximum processing wait after the earlier
    /// of the group's first log time and its first event.
    /// </summary>
    private static DateTimeOffset CalculateProcessingLimit(AckNakCorrelationGroup group, List<AckNakCorrelationEvent> events)
    {
        // events[0] exists here, because the limit is only computed when HoldsUnprocessedEvent
        // found an Unset event.
        var groupStart = events[0].LogDateTime;
        var first = group.FirstLogDateTime is { } logged && logged < groupStart ? logged : groupStart;
        // Example: a first log time of 12:00 and a first event at 12:02 give a limit of 12:05.
        return first + MaximumProcessingWait;
    }

    /// <summary>
    /// How long one missing event delays the event behind it - its Error time span, or else its
    /// Warning time span.
    /// </summary>
    private static TimeSpan MissingEventSpan(ExpectedEvent expected)
    {
        // Non-positive spans count as unset. Error 0 and Warning 5 minutes give 5 minutes; when
        // neither is positive, the result is zero and nothing is pushed back.
        var error = expected.ErrorTimeSpan;

        if (error > TimeSpan.Zero)
        {
            return error;
        }

        var warning = expected.WarningTimeSpan;

        if (warning > TimeSpan.Zero)
        {
            return warning;
        }

        return TimeSpan.Zero;
    }

    /// <summary>
    /// The time a processing step must be met within - null when the window is not configured.
    /// </summary>
    private static DateTimeOffset? CalculateDeadline(DateTimeOffset from, TimeSpan? span)
    {
        // A zero or negative span disables the threshold rather than making it already due.
        return span is not null && span.Value > TimeSpan.Zero ? from + span.Value : null;
    }

    /// <summary>
    /// Finds the positions of the events, not yet taken by an earlier expected event, that identify
    /// the expected event, in walk order.
    /// </summary>
    private static List<int> FindUnconsumedMatches(ExpectedEvent expected, List<AckNakCorrelationEvent> events, bool[] consumed)
    {
        var matches = new List<int>();

        // Positions are collected in ascending order, so matches come in walk order.
        for (var position = 0; position < events.Count; position++)
        {
            if (!consumed[position] && MatchesExpectedEvent(expected, events[position]))
            {
                matches.Add(position);
            }
        }

        return matches;
    }

    /// <summary>
    /// Takes an event for a segment instance, in the order the chain logged it.
    /// </summary>
    private static void ConsumeEvent(DefinitionOutcome match, int position, List<AckNakCorrelationEvent> events, bool[] consumed)
    {
        // Marking the flag here keeps every later FindUnconsumedMatches call, in this segment or a
        // later one, from taking the event again.
        consumed[position] = true;
        match.Matched.Add(events[position]);
    }

    /// <summary>
    /// Whether the event carries the search field the expected event names, with the value sought
    /// when one is configured - any value matches when none is.
    /// </summary>
    private static bool CarriesSearchFieldValue(AckNakCorrelationEvent logEvent, string searchFieldName, string? valueSought)
    {
        // An event may hold several values for the name; it matches when any one of them does.
        foreach (var searchFieldValue in logEvent.SearchFieldValues)
        {
            if (!string.Equals(searchFieldValue.Name, searchFieldName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Name and value both compare case-insensitively, and the value is trimmed on both
            // sides before comparing.
            if (string.IsNullOrWhiteSpace(valueSought) || string.Equals(searchFieldValue.Value?.Trim(), valueSought.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        // Reached when the event has no field of that name, or none with the value sought.
        return false;
    }
}
