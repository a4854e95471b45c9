/*
 * Builds a display model of what an ACK/NAK monitor view's segment settings demand of a group of
 * events. CreateVisualization is the only public entry point. It chooses between the configured
 * segments, used when advanced segmentation is on and at least one segment exists, and a single
 * implied segment built from the flat matching events. It then walks that chain in Order, building
 * one segment entry per segment and one event entry per event, and adds summary widgets for the
 * whole chain. All limits come from nullable Warning/Error pairs: maxima take the smaller set
 * value, minima the larger, and a missing maximum makes any total unbounded.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Translates an ACK/NAK Monitor view's segment settings into the template-neutral visualization
/// model (<see cref="AckNakSegmentsVisualizationViewModel"/>).
/// </summary>
public static class AckNakSegmentsVisualizer
{
    /// <summary>
    /// CSS class lists for the icons. Collapse tells Warning rules from Error rules by comparing
    /// these strings by value, so IconWarning and IconError must stay distinct.
    /// </summary>
    private const string IconInfo = "far fa-fw fa-circle-info text-primary";
    private const string IconWarning = "far fa-fw fa-triangle-exclamation text-warning";
    private const string IconError = "far fa-fw fa-times-circle text-danger";
    private const string IconRepeat = "far fa-fw fa-repeat text-primary";
    private const string IconOnce = "far fa-fw fa-repeat-1 text-primary";
    private const string IconCount = "far fa-fw fa-layer-group text-primary";
    private const string IconSegments = "far fa-fw fa-diagram-subtask text-primary";
    private const string IconClock = "far fa-fw fa-clock text-primary";
    private const string IconStopwatch = "far fa-fw fa-stopwatch text-primary";
    /// <summary>
    /// Fallback text shown by Or wherever a criterion value is null, empty or whitespace.
    /// </summary>
    private const string NotConfigured = "not configured";

    /// <summary>
    /// Requires a non-null view. view.Segments is read only when AdvancedSegmentation is true, and
    /// view.MatchingEvents only when the flat chain is used.
    /// </summary>
    public static AckNakSegmentsVisualizationViewModel CreateVisualization(AckNackView view)
    {
        // An enabled flag with an empty segment list is treated exactly like the flat chain,
        // including the flat headline and texts.
        var segmented = view.AdvancedSegmentation && view.Segments.Count > 0;
        // Segments are sorted by Order, and a segment's position in this list becomes its 1-based
        // number in headings and fallback names. OrderBy is stable, so equal Order values keep
        // their list order.
        var chain = segmented
            ? view.Segments.OrderBy(static s => s.Order).ToList()
            : [CreateImpliedSegment(view)];

        var result = new AckNakSegmentsVisualizationViewModel
        {
            Title = "Visualize advanced segments",
            LogViewName = view.Name ?? string.Empty,
            Description = view.Description ?? string.Empty,
            ModeIcon = segmented ? "far fa-fw fa-diagram-subtask" : "far fa-fw fa-list-ol",
            WindowText = $"Groups are searched over the last {Readable(view.SearchTimeSpan)}.",
            ModeHeadline = segmented
                ? $"Advanced segmentation - {chain.Count} {Plural(chain.Count, "segment")}"
                : "Flat chain - advanced segmentation is off",
            ModeText = segmented
                ? "Preview: the monitoring walk still evaluates the flat chain, so this is what the settings are meant to do, not what they alert on today."
                : "Every event is matched on its Message Type, first match wins - shown below as the single segment the chain corresponds to.",
            MatchingText = (segmented
                ? "Event order is ignored - only which events a group holds, and when. The group takes the worst status any segment produced."
                : "Event order is ignored - only which events a group holds, and when. The group takes the worst status any event produced.")
        };

        for (var index = 0; index < chain.Count; index++)
        {
            // Each segment receives its predecessor, or null for the first, so that start
            // deadlines and minimum rules can be phrased relative to the previous segment's name.
            result.Segments.Add(CreateSegment(chain[index], index, index > 0 ? chain[index - 1] : null, segmented));
        }

        // The chain-wide widgets are computed from the same sorted chain, so their segment names
        // match the headings.
        result.Widgets.AddRange(CreateWidgets(chain, segmented));

        return result;
    }

    /// <summary>
    /// Expresses the flat chain as one segment required exactly once, with every event required
    /// exactly once. Endpoint ids are copied only when EndPointMatching is on, so an Endpoint Id
    /// criterion appears only then. For example, because warning and error minima and maxima are
    /// all 1 and there is no predecessor, the warning and error rules get identical texts and
    /// Collapse keeps only the two Error rules.
    /// </summary>
    private static MatchingSegment CreateImpliedSegment(AckNackView view)
    {
        return new MatchingSegment
        {
            Name = "Chain",
            InstancesWarningMin = 1,
            InstancesWarningMax = 1,
            InstancesErrorMin = 1,
            InstancesErrorMax = 1,
            Events = view.MatchingEvents
                .OrderBy(static e => e.Order)
                .Select(expected => new ExpectedEvent
                {
                    Order = expected.Order,
                    IdentificationType = expected.IdentificationType,
                    MessageTypes = expected.MessageTypes,
                    SearchFieldName = expected.SearchFieldName,
                    ValueSought = expected.ValueSought,
                    EndPointId = view.EndPointMatching ? expected.EndPointId : null,
                    WarningTimeSpan = expected.WarningTimeSpan,
                    ErrorTimeSpan = expected.ErrorTimeSpan,
                    OccurrencesWarningMin = 1,
                    OccurrencesWarningMax = 1,
                    OccurrencesErrorMin = 1,
                    OccurrencesErrorMax = 1
                })
                .ToList()
        };
    }

    /// <summary>
    /// The first event in Order decides what the segment opens on. A segment with no events gets
    /// the "can never start" text and no event entries.
    /// </summary>
    private static SegmentVisualization CreateSegment(MatchingSegment segment, int index, MatchingSegment? previous, bool segmented)
    {
        var events = segment.Events.OrderBy(static e => e.Order).ToList();
        var first = events.FirstOrDefault();
        var name = SegmentName(segment, index);

        var result = new SegmentVisualization
        {
            Heading = $"Segment {index + 1} - {name}",
            Identification = first is null
                ? "No events configured - this segment can never start"
                : $"Opens on {OpensOn(first)}"
        };

        // The predecessor is named with index - 1 so it matches the name it got as its own
        // segment. SegmentName never returns an empty string, so an empty previousName reliably
        // marks the first segment for StartWidget and From.
        result.Widgets.AddRange(CreateSegmentWidgets(segment, events, name, previous is null ? string.Empty : SegmentName(previous, index - 1)));
        result.InstanceRules.AddRange(CreateInstanceRules(segment, name, previous is null ? string.Empty : SegmentName(previous, index - 1)));

        for (var order = 0; order < events.Count; order++)
        {
            // Events are numbered by position after sorting, and each gets its predecessor within
            // the same segment, or null for the opening one.
            result.Events.Add(CreateEvent(events[order], order, order > 0 ? events[order - 1] : null, name, segmented));
        }

        return result;
    }

    /// <summary>
    /// Builds one event entry. The flat chain gets only a fixed note. An opening event in a
    /// segmented chain gets a note about when it opens a new segment. Any later event gets its
    /// occurrence counts as Warning and Error conditions.
    /// </summary>
    private static EventVisualization CreateEvent(ExpectedEvent expected, int order, ExpectedEvent? previous, string segmentName, bool segmented)
    {
        var label = ShortLabel(expected);
        var opening = order == 0;

        var result = new EventVisualization
        {
            Heading = $"Event {order + 1} - {label}",
            Role = opening
                ? $"Opens an instance of the \"{segmentName}\" segment"
                : $"Expected after {ShortLabel(previous!)} in the same segment"
        };

        result.Criteria.AddRange(CreateCriteria(expected));

        if (!segmented)
        {
            result.Notes.Add(new VisualizationRule { Icon = IconInfo, Text = "Exactly 1 per group - the first event that matches" });
        }
        else if (opening)
        {
            // MaxOccurrences never returns null for an opening event and is at least 1. For
            // example, a warning maximum of 3 with no error maximum gives 3, shown as "beyond 3".
            var limit = MaxOccurrences(expected, opensTheInstance: true) ?? 1;
            result.Notes.Add(new VisualizationRule
            {
                Icon = IconInfo,
                Text = limit == 1
                    ? $"Every {label} in the group opens its own segment"
                    : $"Every {label} beyond {limit} opens a new segment"
            });
        }
        else
        {
            // The opening event gets no count conditions in segmented mode; its limit is expressed
            // only through the note above.
            result.Warnings.AddRange(CountConditions(expected.OccurrencesWarningMin, expected.OccurrencesWarningMax));
            result.Errors.AddRange(CountConditions(expected.OccurrencesErrorMin, expected.OccurrencesErrorMax));
        }

        // Deadlines are relative to the preceding event, so the opening event's own warning and
        // error time spans are never shown. Positive drops null, zero and negative spans.
        if (previous is not null)
        {
            var predecessor = ShortLabel(previous);

            if (Positive(expected.WarningTimeSpan) is { } warningDeadline)
            {
                result.Warnings.Add(new VisualizationCondition { Text = $"None within {Readable(warningDeadline)} of {predecessor}" });
            }

            if (Positive(expected.ErrorTimeSpan) is { } errorDeadline)
            {
                result.Errors.Add(new VisualizationCondition { Text = $"None within {Readable(errorDeadline)} of {predecessor}" });
            }
        }

        return result;
    }

    /// <summary>
    /// The search field and value rows appear only for SearchFieldName identification. Message
    /// types and the endpoint id are listed whenever they are set, whatever the identification
    /// type.
    /// </summary>
    private static List<VisualizationCriterion> CreateCriteria(ExpectedEvent expected)
    {
        var result = new List<VisualizationCriterion>();

        if (expected.IdentificationType == EventIdentificationType.SearchFieldName)
        {
            result.Add(new VisualizationCriterion { Label = "Search Field Name:", Value = Or(expected.SearchFieldName, NotConfigured) });
            result.Add(new VisualizationCriterion { Label = "Value:", Value = Or(expected.ValueSought, NotConfigured) });
        }

        // The joined names are tested only by length; an empty result adds no row.
        var messageTypes = AckNakHelper.JoinMessageTypeNames(expected, ", ");
        if (messageTypes.Length > 0)
        {
            result.Add(new VisualizationCriterion { Label = "Message Type:", Value = messageTypes });
        }

        if (!string.IsNullOrWhiteSpace(expected.EndPointId))
        {
            result.Add(new VisualizationCriterion { Label = "Endpoint Id:", Value = expected.EndPointId });
        }

        if (result.Count == 0)
        {
            // This fallback entry has no Label and is the only criterion in the list.
            result.Add(new VisualizationCriterion { Value = "No matching criterion is configured - this event can never match" });
        }

        return result;
    }

    /// <summary>
    /// A minimum of zero or less means no lower bound and is skipped, while any maximum, including
    /// 0, yields a condition. For example, min 2 and max 5 give "Fewer than 2" and "More than 5".
    /// The sequence is lazy and is consumed by AddRange.
    /// </summary>
    private static IEnumerable<VisualizationCondition> CountConditions(int? minimum, int? maximum)
    {
        if (minimum is { } min && min > 0)
        {
            yield return new VisualizationCondition { Text = $"Fewer than {min} per segment" };
        }

        if (maximum is { } max)
        {
            yield return new VisualizationCondition { Text = $"More than {max} per segment" };
        }
    }

    /// <summary>
    /// Minimum rules need a value above zero and get a "from … after" suffix only when a positive
    /// deadline and a predecessor exist. Maximum rules are produced for any set value. Warning
    /// rules whose text equals an Error rule are then dropped.
    /// </summary>
    private static List<VisualizationRule> CreateInstanceRules(MatchingSegment segment, string name, string previousName)
    {
        var result = new List<VisualizationRule>();

        if (segment.InstancesWarningMin is { } warningMin and > 0)
        {
            result.Add(new VisualizationRule
            {
                Icon = IconWarning,
                Text = $"Each group must have at least {warningMin} {Plural(warningMin, $"{name} segment")}{From(segment.SegmentWarningTimeSpan, previousName)}"
            });
        }

        if (segment.InstancesErrorMin is { } errorMin and > 0)
        {
            result.Add(new VisualizationRule
            {
                Icon = IconError,
                Text = $"Each group must have at least {errorMin} {Plural(errorMin, $"{name} segment")}{From(segment.SegmentErrorTimeSpan, previousName)}"
            });
        }

        if (segment.InstancesWarningMax is { } warningMax)
        {
            result.Add(new VisualizationRule
            {
                Icon = IconWarning,
                Text = $"More than {warningMax} {Plural(warningMax, $"{name} segment")} in a group"
            });
        }

        if (segment.InstancesErrorMax is { } errorMax)
        {
            result.Add(new VisualizationRule
            {
                Icon = IconError,
                Text = $"More than {errorMax} {Plural(errorMax, $"{name} segment")} in a group"
            });
        }

        return Collapse(result);
    }

    private static List<VisualizationWidget> CreateWidgets(List<MatchingSegment> segments, bool segmented)
    {
        // A segment contributes its required instances times its minimum events per instance. For
        // example, an error minimum of 2 instances, with an opening event counted once and a
        // second event needing max(3, 1) = 3, gives (1 + 3) × 2 = 8. A segment with no required
        // instances contributes 0 whatever its events demand.
        var minimumEvents = segments.Sum(s => RequiredInstances(s) * MinimumEventsPerInstance(s));
        // Null means some segment or event has no upper limit, and unboundedBy then names the
        // first one found in chain order.
        var maximumEvents = MaximumEvents(segments, out var unboundedBy);
        var unboundedSegments = segments.Count(s => MaxInstances(s) is null);
        var slowestErrorPath = LongestErrorPath(segments);

        return
        [
            new VisualizationWidget
            {
                // A total of 0 is flagged with the warning icon, because then no group is ever
                // required to contain anything.
                Icon = minimumEvents > 0 ? IconCount : IconWarning,
                Label = "Min events",
                Value = minimumEvents.ToString(),
                Caption = minimumEvents > 0
                    ? "before every minimum is satisfied"
                    : "nothing is demanded - a group matching no segment is still OK"
            },
            new VisualizationWidget
            {
                Icon = IconCount,
                Label = "Max events",
                Value = maximumEvents?.ToString() ?? "No limit",
                Caption = maximumEvents is null ? unboundedBy : "more than that is an Error from the count alone"
            },
            new VisualizationWidget
            {
                Icon = IconSegments,
                Label = "Segments",
                Value = segments.Count.ToString(),
                Caption = segmented
                    ? unboundedSegments > 0
                        ? $"{unboundedSegments} of them {(unboundedSegments == 1 ? "repeats" : "repeat")} without a limit"
                        : "every one of them is capped"
                    : "the flat chain, as the one segment it corresponds to"
            },
            new VisualizationWidget
            {
                Icon = IconStopwatch,
                Label = "Slowest Error",
                Value = slowestErrorPath > TimeSpan.Zero ? Readable(slowestErrorPath) : "None",
                Caption = slowestErrorPath > TimeSpan.Zero
                    ? "from the first event of a group until its last Error deadline passes"
                    : "no Error deadline is configured - only the counts decide"
            }
        ];
    }

    /// <summary>
    /// Widgets are added in a fixed order: repeat, then start when one applies, then capacity.
    /// </summary>
    private static List<VisualizationWidget> CreateSegmentWidgets(MatchingSegment segment, List<ExpectedEvent> events, string name, string previousName)
    {
        var result = new List<VisualizationWidget> { RepeatWidget(segment, name) };

        if (StartWidget(segment, previousName) is { } start)
        {
            result.Add(start);
        }

        result.Add(CapacityWidget(segment, events));

        return result;
    }

    private static VisualizationWidget RepeatWidget(MatchingSegment segment, string name)
    {
        // The smaller of the two instance maxima. Null only when neither is set, which is shown as
        // repeating freely.
        var repeats = MaxInstances(segment);

        if (repeats is null)
        {
            return new VisualizationWidget { Icon = IconRepeat, Label = "Repeats", Value = "Freely", Caption = $"no limit to the number of {name} segments" };
        }

        return new VisualizationWidget
        {
            Icon = repeats == 1 ? IconOnce : IconRepeat,
            Label = "Repeats",
            Value = repeats == 1 ? "Once" : $"At most {repeats}",
            Caption = repeats == 1 ? $"only 1 {name} segment per group" : $"at most {repeats} {name} segments per group"
        };
    }

    /// <summary>
    /// Returns null for the first segment and for segments with no positive start deadline. The
    /// value shows the warning deadline when set, otherwise the error deadline, and the caption
    /// adds the error deadline only when both are set.
    /// </summary>
    private static VisualizationWidget? StartWidget(MatchingSegment segment, string previousName)
    {
        if (previousName.Length == 0)
        {
            return null;
        }

        var warning = Positive(segment.SegmentWarningTimeSpan);
        var error = Positive(segment.SegmentErrorTimeSpan);
        if (warning is null && error is null)
        {
            return null;
        }

        return new VisualizationWidget
        {
            Icon = IconClock,
            Label = "Starts",
            Value = $"Within {Readable(warning ?? error!.Value)}",
            Caption = warning is not null && error is not null
                ? $"of {previousName} - error after {Readable(error.Value)}"
                : $"of {previousName}"
        };
    }

    /// <summary>
    /// Sums the per-event maxima, counting the opening event at least once. It stops at the first
    /// later event without a maximum and reports "No limit". For example, an opening event with no
    /// maximum (counted as 1) and a second event with max 2 give up to 3 per segment, or 12 per
    /// group with an instance limit of 4.
    /// </summary>
    private static VisualizationWidget CapacityWidget(MatchingSegment segment, List<ExpectedEvent> events)
    {
        var eventsPerInstance = 0;

        for (var index = 0; index < events.Count; index++)
        {
            var maximum = MaxOccurrences(events[index], opensTheInstance: index == 0);
            if (maximum is null)
            {
                return new VisualizationWidget { Icon = IconCount, Label = "Events", Value = "No limit", Caption = $"{ShortLabel(events[index])} has no maximum per segment" };
            }

            eventsPerInstance += maximum.Value;
        }

        var instances = MaxInstances(segment);

        return new VisualizationWidget
        {
            Icon = IconCount,
            Label = "Events",
            Value = $"Up to {eventsPerInstance}",
            Caption = instances is null
                ? "per segment; no limit per group"
                : $"per segment, {instances.Value * eventsPerInstance} per group"
        };
    }

    /// <summary>
    /// Uses the same per-segment sum as CapacityWidget, multiplied by the instance limit and added
    /// over all segments. A segment's own instance limit is checked before its events, so a segment
    /// unbounded in both ways is reported by its segment limit.
    /// </summary>
    private static int? MaximumEvents(List<MatchingSegment> segments, out string unboundedBy)
    {
        unboundedBy = string.Empty;

        var total = 0;

        for (var index = 0; index < segments.Count; index++)
        {
            var segment = segments[index];
            var name = SegmentName(segment, index);
            var instances = MaxInstances(segment);

            if (instances is null)
            {
                unboundedBy = $"{name} has no segment limit";
                return null;
            }

            var events = segment.Events.OrderBy(static e => e.Order).ToList();
            var eventsPerInstance = 0;

            for (var order = 0; order < events.Count; order++)
            {
                var maximum = MaxOccurrences(events[order], opensTheInstance: order == 0);
                if (maximum is null)
                {
                    unboundedBy = $"{ShortLabel(events[order])} in {name} has no occurrence limit";
                    return null;
                }

                eventsPerInstance += maximum.Value;
            }

            total += instances.Value * eventsPerInstance;
        }

        return total;
    }

    /// <summary>
    /// The worst path is one where every segment starts at its Error deadline and each of its
    /// events arrives right at its own Error deadline; the longest such path is returned.
    /// </summary>
    private static TimeSpan LongestErrorPath(List<MatchingSegment> segments)
    {
        // elapsed carries only segment start deadlines forward, so each segment's event deadlines
        // are added on top of the summed start deadlines up to that segment, not on top of earlier
        // segments' events. For example, segment 1 with events 10m and 5m ends at 15m; segment 2
        // starting at 20m with one 10m event ends at 30m, so 30m is returned.
        var elapsed = TimeSpan.Zero;
        var longest = TimeSpan.Zero;

        foreach (var segment in segments)
        {
            elapsed += Positive(segment.SegmentErrorTimeSpan) ?? TimeSpan.Zero;
            var segmentEnd = elapsed;

            foreach (var expected in segment.Events.OrderBy(static e => e.Order))
            {
                segmentEnd += Positive(expected.ErrorTimeSpan) ?? TimeSpan.Zero;
            }

            if (segmentEnd > longest)
            {
                longest = segmentEnd;
            }
        }

        return longest;
    }

    /// <summary>
    /// Each event needs the larger of its warning and error minima, a missing minimum counting as
    /// 0.
    /// </summary>
    private static int MinimumEventsPerInstance(MatchingSegment segment)
    {
        var events = segment.Events.OrderBy(static e => e.Order).ToList();
        var result = 0;

        for (var order = 0; order < events.Count; order++)
        {
            var required = Math.Max(events[order].OccurrencesWarningMin ?? 0, events[order].OccurrencesErrorMin ?? 0);

            // The opening event must be there at least once, even when no minimum is configured.
            result += order == 0 ? Math.Max(1, required) : required;
        }

        return result;
    }

    /// <summary>
    /// The larger of the two instance minima, with null counting as 0, so 0 means no instance is
    /// required.
    /// </summary>
    private static int RequiredInstances(MatchingSegment segment)
    {
        return Math.Max(segment.InstancesWarningMin ?? 0, segment.InstancesErrorMin ?? 0);
    }

    /// <summary>
    /// Null only when both instance maxima are unset.
    /// </summary>
    private static int? MaxInstances(MatchingSegment segment)
    {
        return Smallest(segment.InstancesWarningMax, segment.InstancesErrorMax);
    }

    /// <summary>
    /// For an opening event the result is never null, and a configured maximum of 0 is lifted to 1.
    /// </summary>
    private static int? MaxOccurrences(ExpectedEvent expected, bool opensTheInstance)
    {
        var maximum = Smallest(expected.OccurrencesWarningMax, expected.OccurrencesErrorMax);
        if (!opensTheInstance)
        {
            return maximum;
        }

        // The opening event is counted at least once.
        return Math.Max(1, maximum ?? 1);
    }

    /// <summary>
    /// Unset values are ignored. For example, (null, 3) gives 3, (2, 3) gives 2, and (null, null)
    /// gives null.
    /// </summary>
    private static int? Smallest(int? first, int? second)
    {
        if (first is null || second is null)
        {
            return first ?? second;
        }

        return Math.Min(first.Value, second.Value);
    }

    /// <summary>
    /// A Warning rule is removed only when an Error rule has exactly the same text, meaning both
    /// the threshold and any "from" suffix are equal. The remaining rules keep their order.
    /// </summary>
    private static List<VisualizationRule> Collapse(List<VisualizationRule> rules)
    {
        // An Error threshold of the same value dominates the Warning one - showing both just adds noise.
        return rules
            .Where(rule => !(rule.Icon == IconWarning && rules.Any(other => other.Icon == IconError && other.Text == rule.Text)))
            .ToList();
    }

    /// <summary>
    /// For SearchFieldName only the sought value is shown, while OpensOn also names the field. Any
    /// identification type other than the two listed falls back to the message type names.
    /// </summary>
    private static string ShortLabel(ExpectedEvent expected)
    {
        return expected.IdentificationType switch
        {
            EventIdentificationType.EndPointId => $"Endpoint {Or(expected.EndPointId, NotConfigured)}",
            EventIdentificationType.SearchFieldName => Or(expected.ValueSought, NotConfigured),
            _ => Or(AckNakHelper.JoinMessageTypeNames(expected, " or "), "Message Type not configured")
        };
    }

    private static string OpensOn(ExpectedEvent expected)
    {
        return expected.IdentificationType switch
        {
            EventIdentificationType.EndPointId => $"Endpoint Id {Or(expected.EndPointId, NotConfigured)}",
            EventIdentificationType.SearchFieldName => $"{Or(expected.SearchFieldName, "Search Field")} = {Or(expected.ValueSought, NotConfigured)}",
            _ => Or(AckNakHelper.JoinMessageTypeNames(expected, " or "), "Message Type not configured")
        };
    }

    private static string SegmentName(MatchingSegment segment, int index)
    {
        // The fallback is lowercase and 1-based, for example "segment 2" at index 1, and is used
        // for null or whitespace names.
        return string.IsNullOrWhiteSpace(segment.Name) ? $"segment {index + 1}" : segment.Name;
    }

    private static string From(TimeSpan? deadline, string previousName)
    {
        // Gives no suffix for the first segment or when the deadline is not positive.
        if (Positive(deadline) is not { } span || previousName.Length == 0)
        {
            return string.Empty;
        }

        return $" - from {Readable(span)} after {previousName}";
    }

    private static TimeSpan? Positive(TimeSpan? span)
    {
        // Zero and negative spans count as not configured, just like null.
        return span is { } value && value > TimeSpan.Zero ? value : null;
    }

    private static string Or(string? value, string fallback)
    {
        // Whitespace-only values count as missing, just like null and empty.
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    private static string Readable(TimeSpan span)
    {
        // Every duration in the model is formatted through this one method.
        return span.ToReadableString();
    }

    private static string Plural(int count, string noun)
    {
        // Only exactly 1 is singular, so 0 reads as plural. The "s" is added to the whole phrase,
        // turning "Chain segment" into "Chain segments".
        return count == 1 ? noun : $"{noun}s";
    }
}
