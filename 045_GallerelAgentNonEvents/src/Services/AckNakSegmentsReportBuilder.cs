/*
 * Turns the segmented evaluation of correlation groups into the report's view models. Evaluate
 * runs the evaluator and the classifier once per group. CreateFilters and Selects count and pick
 * groups per tab. CreateEntry builds one group's entry from the classification and evaluation that
 * Evaluate returned, nesting segments, instances and events. At every level the icon follows one
 * rule: a non-green status shows its status icon, a green one with something waiting shows the
 * hourglass, otherwise the check. Events and instances are tracked by reference throughout, so the
 * timeline rows, segment cards and instance marks all point at the same objects.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds the <see cref="SegmentsReportViewModel">Segments Report</see> of an <see cref="AckNackView"/>: one
/// <see cref="SegmentsReportEntry"/> per evaluated group, with the group's segments and its timeline of logged and expected events.
/// </summary>
/// <remarks>
/// Every element repeats the status computed by the evaluation, so the report can never disagree with the verdict the
/// aggregate is built on.
/// </remarks>
internal static class AckNakSegmentsReportBuilder
{
    /// <summary>
    /// Font Awesome class strings with a Bootstrap color class. ToMutedIcon depends on the color
    /// being the only class that starts with "text-".
    /// </summary>
    private const string IconOk = "far fa-fw fa-check-circle text-success";
    private const string IconWarning = "far fa-fw fa-triangle-exclamation text-warning";
    private const string IconError = "far fa-fw fa-times-circle text-danger";
    private const string IconWaiting = "far fa-fw fa-hourglass-half text-black-50";
    private const string IconUnmatched = "far fa-fw fa-circle text-black-50";
    private const string IconBeforeClearTime = "far fa-fw fa-circle text-muted";
    /// <summary>
    /// Appended to status texts when the evaluation still holds an unprocessed or reindexing event.
    /// DescribeGroupStatus uses it in two branches, so both share one wording.
    /// </summary>
    private const string NotFinishedProcessing = "Gallerel has not finished processing every event in this group.";

    /// <summary>
    /// Evaluates one projected group and returns it with its segmented assessment and its
    /// <see cref="AckNakSegmentedGroupClassifier">classification</see>, calling each once.
    /// </summary>
    /// <param name="view">The monitored view.</param>
    /// <param name="projected">The projected group.</param>
    /// <param name="clock">The cycle's worker-local instants.</param>
    public static SegmentsReportGroupResult Evaluate(AckNackView view, AckNakProjectedGroup projected, CycleClock clock)
    {
        (AckNakGroupVerdict verdict, AckNakSegmentedEvaluation evaluation) = AckNakEvaluator.EvaluateSegmentedGroup(view, projected.Group, clock);
        // The classifier receives the verdict and evaluation just computed, so the classification
        // and the later report both rest on this single evaluator call.
        SegmentedGroupClass classification = AckNakSegmentedGroupClassifier.Classify(view, projected.Group, verdict, evaluation, clock, projected.BeyondMonitoredGroups);

        // The evaluation travels with the result so CreateEntry can render it without evaluating
        // the group a second time.
        return new SegmentsReportGroupResult(projected, evaluation, classification);
    }

    /// <summary>
    /// The classification of a group <i>skipped</i> by the monitoring cycle's cache: still complete, within the cycle's
    /// evaluation window and fresh, necessarily healthy enough to be cached. The classification is still computed — just not the
    /// evaluation, which is the expensive part and whose result the cache retains.
    /// </summary>
    public static SegmentedGroupClass CachedHealthyClass() => new() { Status = ResourceStatusCodeDto.OK, Ok = true };

    /// <summary>
    /// Creates the report filters, with a <paramref name="filter"/> active.
    /// </summary>
    /// <param name="classes">The classification of every evaluated group in the report.</param>
    /// <param name="filter">The active <see cref="SegmentsReportFilter.Key">filter key</see>; <b>all</b> when it is not one of them.</param>
    public static List<SegmentsReportFilter> CreateFilters(IReadOnlyList<SegmentedGroupClass> classes, string filter = "all") => [
        CreateFilter("all", "All", "Groups evaluated", "far fa-fw fa-list-check", "Every correlation group this report and the monitoring evaluate: the groups between the Start and End times, up to 'Maximum number of groups to evaluate' — including the grayed-out groups that do not count towards the Resource status.", classes, filter),
        CreateFilter("ok", "OK", "OK groups", IconOk, "Groups that meet every threshold, with nothing waiting for a deadline.", classes, filter),
        CreateFilter("late", "Late", "Groups with a late event", IconWarning, "Groups with an event or a segment that arrived past its deadline — including the grayed-out groups that do not count towards the Resource status.", classes, filter),
        CreateFilter("missing", "Missing", "Groups with a missing event", "far fa-fw fa-map-marker-slash text-danger", "Groups missing an event, a segment or an occurrence past its deadline — including the grayed-out groups that do not count towards the Resource status.", classes, filter),
    ];

    /// <summary>Whether a <paramref name="filter">filter key</paramref> shows an entry with the given <paramref name="classification"/>.</summary>
    public static bool Selects(string filter, SegmentedGroupClass classification) => filter switch
    {
        "ok" => classification.Ok,
        "late" => classification.Late,
        "missing" => classification.Missing,
        _ => true,
    };

    /// <summary>
    /// Tab counts go through Selects, the same predicate used to filter entries, so a tab's number
    /// always equals the rows it shows. A tab is disabled only when it would show nothing and is
    /// not the active one, so the current selection stays selectable.
    /// </summary>
    private static SegmentsReportFilter CreateFilter(string key, string label, string caption, string icon, string description, IReadOnlyList<SegmentedGroupClass> classes, string activeFilter)
    {
        // A group can count under several tabs. Example: three groups classified OK, late, and
        // late plus missing give all 3, ok 1, late 2, missing 1.
        int count = classes.Count(classification => Selects(key, classification));

        // Example: with the active filter "late" and no late group, the late tab has Count 0 but
        // stays enabled because it is active. The missing tab with Count 0 is disabled.
        return new SegmentsReportFilter
        {
            Key = key,
            Label = label,
            Count = count,
            Disabled = count == 0 && key != activeFilter,
            Active = key == activeFilter,
            Caption = caption,
            Description = description,
            Icon = icon,
        };
    }

    /// <summary>
    /// Creates one group's entry of the report, with its timeline.
    /// </summary>
    /// <param name="id">The entry's ordinal, from one.</param>
    /// <param name="view">The monitored view.</param>
    /// <param name="projected">The projected group.</param>
    /// <param name="classification">The classification of the group.</param>
    /// <param name="evaluation">The segmented assessment of the group.</param>
    /// <param name="clock">The cycle's worker-local instants.</param>
    public static SegmentsReportEntry CreateEntry(int id, AckNackView view, AckNakProjectedGroup projected, SegmentedGroupClass classification, AckNakSegmentedEvaluation evaluation, CycleClock clock)
    {
        AckNakCorrelationGroup group = projected.Group;
        // The entry's display name is built from the group's group-by values by AckNakHelper.
        string name = AckNakHelper.GetGroupByValues(group);
        (string statusIcon, string statusWord, string statusText) = DescribeGroupStatus(classification, evaluation, clock);

        // An excluded group keeps its status word and text but gets a gray icon. Its verdict stays
        // readable while the styling shows it does not feed the Resource status.
        if (!classification.Counts)
        {
            statusIcon = ToMutedIcon(statusIcon);
        }

        // Unconsumed are the evaluated events no definition took; the summary reports them beside
        // the total.
        string summary = DescribeEventCount(evaluation.Events.Count, evaluation.Unconsumed.Count);

        // The Log API count can exceed the events evaluated; the gap is stated rather than hidden.
        // Example: EventCount 12 with 10 evaluated appends "The Log API counts 12 in the group."
        if (group.EventCount > evaluation.Events.Count)
        {
            summary += $" The Log API counts {group.EventCount} in the group.";
        }

        if (projected.PreClearEvents.Count > 0)
        {
            int preClearCount = projected.PreClearEvents.Count;

            // The noun comes from PluralizeNoun and the verb agrees with the count. One pre-clear
            // event reads "is not evaluated", two or more read "are not evaluated".
            summary += $" {preClearCount} more {AckNakHelper.PluralizeNoun(preClearCount, "event")} logged before the Clear Time {(preClearCount == 1 ? "is" : "are")} not evaluated.";
        }

        // Taken from the projection's source and its Log API timestamp, not from the evaluation's
        // events list.
        DateTimeOffset? firstEvent = FirstEventOf(projected);
        // Sums instances over all segments; a segment with no instance adds zero, and no segments
        // give 0.
        int segmentInstanceCount = evaluation.Segments.Sum(segment => segment.Instances.Count);
        int matchedEventCount = evaluation.Events.Count;
        // matchedEventCount holds evaluation.Events.Count, the same total the summary reports
        // together with its unmatched share.
        string eventTitle = $"{matchedEventCount} log {AckNakHelper.PluralizeNoun(matchedEventCount, "event")} evaluated";

        // Same Log API comparison as the summary, worded for the hover title.
        if (group.EventCount > matchedEventCount)
        {
            eventTitle += $"; the Log API counts {group.EventCount} in the group";
        }

        // The group's timeline is attached after construction, once its rows are assembled.
        SegmentsReportEntry entry = new()
        {
            Id = id,
            Name = name,
            StatusIcon = statusIcon,
            StatusWord = statusWord,
            Classes = CreateClasses(classification),
            // Why a group that does not count towards the Resource status is grayed out — worded for the hover title.
            ExclusionTitle = classification.Counts ? string.Empty : $"Does not count towards the Resource status: {classification.Exclusion}.",

            Summary = summary,

            SegmentInstanceCount = segmentInstanceCount,
            SegmentInstanceTitle = $"{segmentInstanceCount} {AckNakHelper.PluralizeNoun(segmentInstanceCount, "segment instance")}",

            EventCount = matchedEventCount,
            EventTitle = eventTitle,

            FirstEventTime = FormatOffset(firstEvent),
            FirstEventTimeUTC = FormatUtc(firstEvent),

            Group = new SegmentsReportGroup
            {
                StatusText = statusText,
                Segments = evaluation.Segments.Select(segment => CreateSegment(segment, clock)).ToList(),
            },
        };

        // Row order is display order: rows logged before the Clear Time first, then the evaluated
        // timeline with its expected rows.
        List<SegmentsReportTimelineRow> timeline = [];

        // The events logged before the Clear Time are listed first — shown here for manual evaluation, never passed to the Agent.
        timeline.AddRange(projected.PreClearEvents.Select(logEvent => CreatePreClearRow(view, logEvent)));

        timeline.AddRange(CreateTimeline(view, evaluation, clock));

        entry.Group.Timeline = timeline;

        return entry;
    }

    /// <summary>The oldest point of the group's history: the timestamp the Log API reports, else the oldest event evaluated.</summary>
    private static DateTimeOffset? FirstEventOf(AckNakProjectedGroup projected) => projected.Source.FirstLogDateTime
        // A transport older than the field leaves it null even though the group is full.
        ?? (projected.Source.Events.Count > 0 ? projected.Source.Events.Min(logEvent => ((Event)logEvent).LogDateTime) : (DateTimeOffset?)null);

    /// <summary>Describes how many events the group holds, and how many of them matched by no Event Definition.</summary>
    private static string DescribeEventCount(int events, int unmatched)
    {
        // An empty group returns early, whatever the unmatched count says.
        if (events == 0)
        {
            return "No log events.";
        }

        string matched = $"{events} log {AckNakHelper.PluralizeNoun(events, "event")}";

        // Example: 1 event with none unmatched reads "..., matched to an event definition."; 5
        // read "..., all matched to an event definition."
        if (unmatched == 0)
        {
            return events == 1
                ? matched + ", matched to an event definition."
                : matched + ", all matched to an event definition.";
        }

        // Example: 1 of 1 unmatched reads "..., matched by no event definition."; 5 of 5 read
        // "..., none matched to an event definition."; 2 of 5 read "..., 2 matched by no event
        // definition."
        return unmatched == events
            ? events == 1
                ? matched + ", matched by no event definition."
                : matched + ", none matched to an event definition."
            : $"{matched}, {unmatched} matched by no event definition.";
    }

    /// <summary>Lists the CSS classes the classification renders under.</summary>
    private static string CreateClasses(SegmentedGroupClass classification)
    {
        // The flags are independent, so a group can carry several classes, for example "n-late
        // n-missing n-excluded". A classification with no flag set yields the empty string.
        List<string> classes = [];

        if (classification.Ok)
        {
            classes.Add("n-ok");
        }

        if (classification.Waiting)
        {
            classes.Add("n-waiting");
        }

        if (classification.Late)
        {
            classes.Add("n-late");
        }

        if (classification.Missing)
        {
            classes.Add("n-missing");
        }

        if (classification.TooMany)
        {
            classes.Add("n-toomany");
        }

        // Added for the same condition that mutes the status icon, so class and icon agree.
        if (!classification.Counts)
        {
            classes.Add("n-excluded");
        }

        return string.Join(" ", classes);
    }

    /// <summary>Grays an icon out by replacing its colored classes with <c>text-muted</c>.</summary>
    private static string ToMutedIcon(string icon)
    {
        const string separator = " ";
        // Drops every class starting with "text-" (ordinal, case-sensitive), then appends
        // text-muted. Example: "far fa-fw fa-check-circle text-success" becomes "far fa-fw
        // fa-check-circle text-muted". An icon already muted ends with a single text-muted, and
        // repeated spaces are collapsed.
        List<string> parts = [.. icon.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(part => !part.StartsWith("text-", StringComparison.Ordinal))];

        parts.Add("text-muted");

        return string.Join(separator, parts);
    }

    /// <summary>
    /// A row for an event logged before the Clear Time. It gets no match, note or verdict icon,
    /// only a fixed muted marker, and uses the same label rule as evaluated rows.
    /// </summary>
    private static SegmentsReportTimelineRow CreatePreClearRow(AckNackView view, AckNakCorrelationEvent logEvent) => new()
    {
        LogDateTime = FormatOffset(logEvent.LogDateTime),
        LogDateTimeUTC = FormatUtc(logEvent.LogDateTime),
        Label = EventLabel(logEvent, AckNakSegmentEvaluator.SearchFieldNames(view)),
        ProcessingState = logEvent.ProcessingState.ToString(),
        MatchedTo = "logged before the Clear Time, not evaluated",
        StatusIcon = IconBeforeClearTime,
        Muted = true,
    };

    /// <summary>
    /// Priority order. A non-green classification speaks for itself. Next comes a skip for a
    /// valueless reindexing event. Then the earliest waiting finding. Then pending processing. Only
    /// when none applies is the group plainly OK.
    /// </summary>
    private static (string StatusIcon, string StatusWord, string StatusText) DescribeGroupStatus(SegmentedGroupClass classification, AckNakSegmentedEvaluation evaluation, CycleClock clock)
    {
        if (classification.Status != ResourceStatusCodeDto.OK)
        {
            // Every non-green status other than RED is worded "Warning".
            return (StatusIcon(classification.Status), classification.Status == ResourceStatusCodeDto.ERROR ? "Error" : "Warning", classification.Text);
        }

        // Checked before any deadline, so a group skipped this way never shows a next deadline.
        if (evaluation.SkippedForValuelessReindexingEvent)
        {
            return (IconWaiting, "OK so far", "OK so far — Gallerel has not finished processing every event in this group, so its segments are evaluated once it has.");
        }

        // Gathers waiting findings at segment level and from every definition of every instance,
        // then keeps the earliest. OrderBy puts a null deadline first, so a finding waiting for
        // the group's completion wins. FormatLocalTime then renders its time as empty. OrderBy is
        // stable, so equal deadlines keep collection order.
        SegmentFinding? nextDeadline = evaluation.Segments
            .SelectMany(segment => segment.Waiting.Concat(segment.Instances.SelectMany(instance => instance.Definitions).SelectMany(definition => definition.Waiting)))
            .OrderBy(finding => finding.Deadline) // null — no deadline, waiting for the group's completion — sorts first
            .FirstOrDefault();
        // Either kind of pending event means the verdict may still change. The notice is appended
        // to the deadline text rather than replacing it.
        bool pending = evaluation.HoldsUnprocessedEvent || evaluation.HoldsReindexingEvent;

        if (nextDeadline is not null)
        {
            // The deadline is shown in the cycle's local time to whole seconds, followed by the
            // finding's own text.
            string text = $"OK so far — the next deadline is {FormatLocalTime(nextDeadline.Deadline, clock)}: {nextDeadline.Text}";
            return (IconWaiting, "OK so far", pending ? $"{text} {NotFinishedProcessing}" : text);
        }

        return pending
            ? (IconWaiting, "OK so far", $"OK so far — {NotFinishedProcessing}")
            : (IconOk, "OK", "OK — every threshold is met.");
    }

    /// <summary>
    /// Renders one segment card. The status text prefers the verdict of a non-green segment, then
    /// its earliest waiting deadline, then just the instance count.
    /// </summary>
    private static SegmentsReportSegment CreateSegment(SegmentOutcome segment, CycleClock clock)
    {
        int instanceCount = segment.Instances.Count;
        string countText = $"{instanceCount} {AckNakHelper.PluralizeNoun(instanceCount, "segment instance")}";
        // Marks attach segment-level findings (surplus instances, late start) to the instances
        // that raised them. They are passed to each instance card.
        Dictionary<InstanceOutcome, List<SegmentFinding>> marks = SegmentMarksByInstance(segment);
        // Same earliest-waiting search as for the group, limited to this segment; null deadlines
        // again sort first.
        SegmentFinding? nextDeadline = segment.Waiting
            .Concat(segment.Instances.SelectMany(instance => instance.Definitions).SelectMany(definition => definition.Waiting))
            .OrderBy(finding => finding.Deadline)
            .FirstOrDefault();

        // Every finding carrying the aggregate, so a missing occurrence inside an instance is told by its own verdict rather than by the segment's generic text.
        List<string> verdicts = [.. segment.Findings.Where(finding => finding.Status == segment.Status).Select(finding => finding.Text)];
        // When no segment-level finding shares the segment's status, the text falls back to the
        // first definition finding that does. It stays null when neither exists.
        string? verdictText = verdicts.Count > 0
            ? string.Join(" ", verdicts)
            : segment.Instances.SelectMany(instance => instance.Definitions).SelectMany(definition => definition.Findings).FirstOrDefault(finding => finding.Status == segment.Status)?.Text;
        string statusText;

        // A non-green segment with no verdict text falls through to the waiting or count text,
        // while its icon still shows the non-green status.
        if (segment.Status != ResourceStatusCodeDto.OK && !string.IsNullOrEmpty(verdictText))
        {
            statusText = $"{countText} — {verdictText}";
        }
        else if (nextDeadline is not null)
        {
            statusText = $"{countText} — waiting until {FormatLocalTime(nextDeadline.Deadline, clock)}: {nextDeadline.Text}";
        }
        else
        {
            statusText = countText;
        }

        // The hourglass appears only for a green segment with something waiting. A non-green
        // segment shows its status icon even while it also waits.
        string statusIcon = segment.Status == ResourceStatusCodeDto.OK && nextDeadline is not null
            ? IconWaiting
            : StatusIcon(segment.Status);

        // Headings number from one: Index 0 reads "Segment #1". Instances without marks receive an
        // empty list.
        return new SegmentsReportSegment
        {
            Heading = $"Segment #{segment.Index + 1} — {segment.Name}",
            Repeats = DescribeRepetition(segment.Definition),
            InstancesSummary = DescribeInstanceThresholds(segment),
            StatusIcon = statusIcon,
            StatusText = statusText,

            Instances = segment.Instances.Select(instance => CreateInstance(instance, marks.GetValueOrDefault(instance) ?? [], clock)).ToList(),
        };
    }

    /// <summary>Groups the segment's <see cref="SegmentOutcome.Findings">segment level findings</see> by the instance that raised them.</summary>
    private static Dictionary<InstanceOutcome, List<SegmentFinding>> SegmentMarksByInstance(SegmentOutcome segment)
    {
        // Keyed by reference so two instances that compare equal are still marked separately.
        Dictionary<InstanceOutcome, List<SegmentFinding>> marks = new(ReferenceEqualityComparer.Instance);

        // Only TooManyInstances and LateStart findings are attributed to instances; every other
        // kind contributes no mark.
        foreach (SegmentFinding finding in segment.Findings)
        {
            // A late start is raised by the segment instance that opened late; a surplus is raised once per instance above the ceiling.
            IEnumerable<(InstanceOutcome Instance, SegmentFinding Finding)> raised = finding.Kind switch
            {
                SegmentFindingKind.TooManyInstances => SurplusMarks(segment),
                SegmentFindingKind.LateStart => segment.Instances.Where(instance => OpeningEventOf(instance) is { } opening && ReferenceEquals(opening, finding.Event)).Select(instance => (instance, finding)),
                _ => [],
            };

            // Marks accumulate per instance. The list is created on the first mark, so an instance
            // can gather marks from several findings.
            foreach ((InstanceOutcome instance, SegmentFinding mark) in raised)
            {
                if (!marks.TryGetValue(instance, out List<SegmentFinding>? instanceMarks))
                {
                    marks[instance] = instanceMarks = [];
                }

                instanceMarks.Add(mark);
            }
        }

        // Instances without marks are absent from the dictionary; callers substitute an empty
        // list.
        return marks;

        // The segment findings carry no instance, so the marks are re-derived from the instances against the configured ceiling.
        static IEnumerable<(InstanceOutcome Instance, SegmentFinding Finding)> SurplusMarks(SegmentOutcome segment)
        {
            // Example: InstancesWarningMax 2 and InstancesErrorMax 4 give instances 3 and 4 a
            // YELLOW mark and 5 onwards a RED one. The error ceiling is tested first, so each
            // surplus instance gets one mark, not two. With neither ceiling set, nothing is
            // yielded.
            MatchingSegment definition = segment.Definition;

            foreach (InstanceOutcome instance in segment.Instances)
            {
                if (definition.InstancesErrorMax is { } errorMax && instance.Number > errorMax)
                {
                    yield return (instance, new SegmentFinding(ResourceStatusCodeDto.ERROR, SegmentFindingKind.TooManyInstances, AckNakSegmentEvaluator.TooManySegmentsText(segment.Name, "Error", errorMax)));
                }
                else if (definition.InstancesWarningMax is { } warningMax && instance.Number > warningMax)
                {
                    yield return (instance, new SegmentFinding(ResourceStatusCodeDto.WARNING, SegmentFindingKind.TooManyInstances, AckNakSegmentEvaluator.TooManySegmentsText(segment.Name, "Warning", warningMax)));
                }
            }
        }
    }

    /// <summary>The first Expected Event of the instance — the one opening it — or <c>null</c> when none matched it.</summary>
    private static AckNakCorrelationEvent? OpeningEventOf(InstanceOutcome instance) => instance.Definitions is [{ Matched: [var opening, ..] }, ..] ? opening : null;

    /// <summary>
    /// Renders one instance card. The marks are listed before the definitions' findings in its
    /// text. Marks are passed only to the opening definition (Index 0), matching the timeline,
    /// which attributes them to the opening event.
    /// </summary>
    private static SegmentsReportInstance CreateInstance(InstanceOutcome instance, List<SegmentFinding> marks, CycleClock clock)
    {
        List<SegmentFinding> shown = [.. marks, .. instance.Definitions.SelectMany(definition => definition.Findings)];
        // The card's status combines the instance's own status with its marks' statuses through
        // SegmentOutcome.Worst. A surplus or late-start mark can therefore color an instance the
        // evaluation itself left green.
        ResourceStatusCodeDto ownStatus = SegmentOutcome.Worst([instance.Status, .. marks.Select(finding => finding.Status)]);
        // Only definition-level waiting findings count here; segment-level waiting belongs to the
        // segment card.
        SegmentFinding? nextDeadline = instance.Definitions.SelectMany(definition => definition.Waiting).OrderBy(finding => finding.Deadline).FirstOrDefault();

        // The text shows every finding and mark when there are any. Otherwise it shows the
        // earliest wait, or "complete" when nothing remains.
        return new SegmentsReportInstance
        {
            Heading = $"Segment instance #{instance.Number}",
            Opened = FormatOffset(instance.Opened),
            OpenedUTC = FormatUtc(instance.Opened),
            StatusIcon = ownStatus == ResourceStatusCodeDto.OK && nextDeadline is not null ? IconWaiting : StatusIcon(ownStatus),
            StatusText = shown.Count > 0
                ? string.Join(" ", shown.Select(finding => finding.Text))
                : nextDeadline is not null
                    ? "waiting until " + FormatLocalTime(nextDeadline.Deadline, clock)
                    : "complete",

            Events = instance.Definitions.Select(definition => CreateEvent(definition, definition.Index == 0 ? marks : [], clock)).ToList(),
        };
    }

    /// <summary>
    /// Renders one definition of an instance with its matched events. ownIcon reflects the
    /// definition alone. The shared icon escalates to the combined status only when marks exist and
    /// that status is not green.
    /// </summary>
    private static SegmentsReportEvent CreateEvent(DefinitionOutcome definition, List<SegmentFinding> marks, CycleClock clock)
    {
        int matchedCount = definition.Matched.Count;
        SegmentFinding? nextDeadline = definition.Waiting.OrderBy(finding => finding.Deadline).FirstOrDefault();
        string ownIcon = definition.Status == ResourceStatusCodeDto.OK && nextDeadline is not null ? IconWaiting : StatusIcon(definition.Status);
        ResourceStatusCodeDto effectiveStatus = SegmentOutcome.Worst([definition.Status, .. marks.Select(finding => finding.Status)]);
        string icon = marks.Count > 0 && effectiveStatus != ResourceStatusCodeDto.OK ? StatusIcon(effectiveStatus) : ownIcon;
        string markText = string.Join(" ", marks.Select(finding => finding.Text));
        string verdict;

        // Findings take precedence over waiting. Marks are appended after the definition's own
        // finding texts.
        if (definition.Findings.Count > 0)
        {
            verdict = string.Join(" ", definition.Findings.Select(finding => finding.Text).Concat(marks.Select(finding => finding.Text)));
        }
        else if (nextDeadline is not null)
        {
            // Only the waiting branch omits the mark texts; the icon still reflects the marks.
            verdict = $"{matchedCount} matched — waiting until {FormatLocalTime(nextDeadline.Deadline, clock)}";
        }
        else if (definition.Index == 0)
        {
            // Example: one match reads "opened the segment instance"; three read "3 matched —
            // opened the segment instance". Any marks are appended after a dash.
            verdict = matchedCount == 1 ? "opened the segment instance" : $"{matchedCount} matched — opened the segment instance";

            if (marks.Count > 0)
            {
                verdict += " — " + markText;
            }
        }
        else
        {
            // A later definition with no finding and nothing waiting reports just its match count.
            verdict = $"{matchedCount} matched";
        }

        return new SegmentsReportEvent
        {
            Definition = AckNakSegmentEvaluator.EventIdentification(definition.Definition),
            Thresholds = DescribeEventThresholds(definition.Definition, definition.Index),
            StatusIcon = icon,
            Verdict = verdict,

            Matches = definition.Matched.Select((logEvent, index) =>
            {
                // Only the first match, the event that opened the instance, carries the marks'
                // icon and text. Later matches of the same definition show the definition's own
                // icon.
                bool carriesMark = index == 0 && marks.Count > 0;
                string note = MatchNote(definition, logEvent);

                return new SegmentsReportMatch
                {
                    LogDateTime = FormatOffset(logEvent.LogDateTime),
                    LogDateTimeUTC = FormatUtc(logEvent.LogDateTime),
                    StatusIcon = carriesMark ? icon : ownIcon,
                    Note = carriesMark ? note + " — " + markText : note,
                };
            }).ToList(),
        };
    }

    /// <summary>
    /// Walks the group's <see cref="AckNakSegmentedEvaluation"/> and returns one <see cref="SegmentsReportTimelineRow"/> per log
    /// event, in evaluation order, matching each to its outcome and adding the rows of the expected elements that were never logged.
    /// </summary>
    private static List<SegmentsReportTimelineRow> CreateTimeline(AckNackView view, AckNakSegmentedEvaluation evaluation, CycleClock clock)
    {
        // Maps every matched event to the segment, instance and definition that took it, by
        // reference. If one event sat under two definitions, the later entry would win.
        Dictionary<AckNakCorrelationEvent, (SegmentOutcome Segment, InstanceOutcome Instance, DefinitionOutcome Definition)> matched = new(ReferenceEqualityComparer.Instance);
        // Marks are derived per segment exactly as for the segment cards, so the timeline and the
        // cards attribute them alike.
        Dictionary<InstanceOutcome, List<SegmentFinding>> segmentMarks = new(ReferenceEqualityComparer.Instance);

        foreach (SegmentOutcome segment in evaluation.Segments)
        {
            foreach ((InstanceOutcome instance, List<SegmentFinding> marks) in SegmentMarksByInstance(segment))
            {
                segmentMarks[instance] = marks;
            }

            foreach (InstanceOutcome instance in segment.Instances)
            {
                foreach (DefinitionOutcome definition in instance.Definitions)
                {
                    foreach (AckNakCorrelationEvent logEvent in definition.Matched)
                    {
                        matched[logEvent] = (segment, instance, definition);
                    }
                }
            }
        }

        (Dictionary<AckNakCorrelationEvent, List<SegmentsReportTimelineRow>> observed, List<SegmentsReportTimelineRow> expected) = CreateExpectedRows(evaluation, clock);
        IReadOnlyList<string> searchFieldNames = AckNakSegmentEvaluator.SearchFieldNames(view);
        List<SegmentsReportTimelineRow> timeline = [];

        // One row per evaluated event, in the order the evaluation stores them.
        foreach (AckNakCorrelationEvent logEvent in evaluation.Events)
        {
            SegmentsReportTimelineRow row = new()
            {
                LogDateTime = FormatOffset(logEvent.LogDateTime),
                LogDateTimeUTC = FormatUtc(logEvent.LogDateTime),
                Label = EventLabel(logEvent, searchFieldNames),
                ProcessingState = logEvent.ProcessingState.ToString(),
            };

            if (matched.TryGetValue(logEvent, out (SegmentOutcome Segment, InstanceOutcome Instance, DefinitionOutcome Definition) outcome))
            {
                row.MatchedTo = $"{outcome.Segment.Name} · segment instance #{outcome.Instance.Number} · {AckNakSegmentEvaluator.EventIdentification(outcome.Definition.Definition)}";
                // The hourglass shows when the definition is green but still waiting; otherwise
                // the row shows its status icon.
                row.StatusIcon = outcome.Definition.Status == ResourceStatusCodeDto.OK && outcome.Definition.Waiting.Count > 0
                    ? IconWaiting
                    : StatusIcon(outcome.Definition.Status);
                // Default note: how the event joined its instance. It is replaced below for an
                // instance's opening event that carries marks.
                row.Note = MatchNote(outcome.Definition, logEvent);

                // Only the instance's opening event takes the marks. Its icon becomes the combined
                // status, and its note is replaced by the mark texts instead of "opens the segment
                // instance".
                if (segmentMarks.TryGetValue(outcome.Instance, out List<SegmentFinding>? instanceMarks) && ReferenceEquals(OpeningEventOf(outcome.Instance), logEvent))
                {
                    // The segment level finding is attributed to the event that opens the instance, carrying its wording.
                    row.StatusIcon = StatusIcon(SegmentOutcome.Worst([outcome.Definition.Status, .. instanceMarks.Select(finding => finding.Status)]));
                    row.Note = string.Join(" ", instanceMarks.Select(finding => finding.Text));
                }
            }
            else
            {
                // An event no definition took keeps an empty note and a neutral marker.
                row.MatchedTo = "matched by no event definition";
                row.StatusIcon = IconUnmatched;
            }

            timeline.Add(row);

            // Expected rows anchored to this event follow it directly, so a missing occurrence
            // appears right after the last event its instance logged.
            if (observed.TryGetValue(logEvent, out List<SegmentsReportTimelineRow>? followers))
            {
                timeline.AddRange(followers);
            }
        }

        // Rows with no anchor trail the whole timeline. These are segment-level rows and rows of
        // instances none of whose matched events appear in the evaluation's list.
        timeline.AddRange(expected);

        return timeline;
    }

    /// <summary>
    /// Builds the rows of the expected elements never logged: those positioned after the last observed event of their instance,
    /// and the segment level ones trailing the timeline.
    /// </summary>
    private static (Dictionary<AckNakCorrelationEvent, List<SegmentsReportTimelineRow>> Observed, List<SegmentsReportTimelineRow> Expected) CreateExpectedRows(AckNakSegmentedEvaluation evaluation, CycleClock clock)
    {
        // Maps each evaluated event to its index, so an instance's latest event can be found.
        // Events outside evaluation.Events get no position and cannot become anchors.
        Dictionary<AckNakCorrelationEvent, int> position = new(ReferenceEqualityComparer.Instance);

        for (int index = 0; index < evaluation.Events.Count; index++)
        {
            position[evaluation.Events[index]] = index;
        }

        Dictionary<AckNakCorrelationEvent, List<SegmentsReportTimelineRow>> observed = new(ReferenceEqualityComparer.Instance);
        List<SegmentsReportTimelineRow> segmentLevel = [];

        foreach (SegmentOutcome segment in evaluation.Segments)
        {
            // Only missing-kind findings become rows. Waiting findings are included, so an element
            // still within its deadline appears as expected and waiting.
            List<SegmentFinding> findings = [.. segment.Findings.Concat(segment.Waiting).Where(IsMissingKind)];

            if (findings.Count > 0)
            {
                // The label reads "a" when the segment has no instance yet and "another" when it
                // already has some.
                segmentLevel.Add(CreateExpectedRow(
                    $"Segment '{segment.Name}'",
                    $"{(segment.Instances.Count == 0 ? "a" : "another")} '{segment.Name}' segment instance",
                    findings, segment.Waiting, clock));
            }

            foreach (InstanceOutcome instance in segment.Instances)
            {
                // The anchor is the instance's matched event that comes latest in evaluation
                // order. MaxBy over an empty sequence of references yields null, which sends the
                // instance's rows to the trailing list.
                AckNakCorrelationEvent? anchor = instance.Definitions.SelectMany(definition => definition.Matched).Where(position.ContainsKey).MaxBy(logEvent => position[logEvent]);

                foreach (DefinitionOutcome definition in instance.Definitions)
                {
                    // Same missing-kind filter as at segment level, applied per definition.
                    List<SegmentFinding> definitionFindings = [.. definition.Findings.Concat(definition.Waiting).Where(IsMissingKind)];

                    if (definitionFindings.Count == 0)
                    {
                        continue;
                    }

                    string eventName = AckNakSegmentEvaluator.EventIdentification(definition.Definition);
                    // Row label names segment, instance and definition, in the timeline's
                    // "MatchedTo" wording.
                    SegmentsReportTimelineRow row = CreateExpectedRow(eventName, $"{segment.Name} · segment instance #{instance.Number} · {eventName}", definitionFindings, definition.Waiting, clock);

                    // Unanchored rows go after any segment-level row already added for the same
                    // segment.
                    if (anchor is null)
                    {
                        segmentLevel.Add(row);
                    }
                    else
                    {
                        if (!observed.TryGetValue(anchor, out List<SegmentsReportTimelineRow>? rows))
                        {
                            observed[anchor] = rows = [];
                        }

                        // Several definitions of one instance share the anchor; their rows keep
                        // definition order.
                        rows.Add(row);
                    }
                }
            }
        }

        return (observed, segmentLevel);
    }

    /// <summary>Whether the finding reports a missing element — a missing instance or a missing occurrence.</summary>
    private static bool IsMissingKind(SegmentFinding finding) => finding.Kind is SegmentFindingKind.TooFewInstances or SegmentFindingKind.Missing or SegmentFindingKind.TooFewOccurrences;

    private static SegmentsReportTimelineRow CreateExpectedRow(string label, string expectedBy, List<SegmentFinding> findings, List<SegmentFinding> waitingList, CycleClock clock)
    {
        // A finding not in the waiting list is a settled verdict and takes precedence. Among
        // several, MaxBy keeps the greatest Status value, the first one on ties.
        SegmentFinding? verdict = findings.Where(finding => !waitingList.Contains(finding)).MaxBy(finding => finding.Status);

        SegmentsReportTimelineRow row = new()
        {
            Label = label,
            MatchedTo = "expected: " + expectedBy,
            Expected = true,
        };

        if (verdict is not null)
        {
            row.StatusIcon = StatusIcon(verdict.Status);
            row.Note = "missing — " + verdict.Text;
        }
        else
        {
            // Reached only when every finding is still waiting. Both callers pass a non-empty
            // list, so MinBy returns a finding here.
            SegmentFinding waiting = findings.MinBy(finding => finding.Deadline)!;

            row.StatusIcon = IconWaiting;
            // A finding without a deadline reads "waiting: " with its text, since there is no time
            // to show.
            row.Note = waiting.Deadline is { } deadline ? "waiting until " + FormatLocalTime(deadline, clock) + ": " + waiting.Text : "waiting: " + waiting.Text;
        }

        return row;
    }

    /// <summary>Why the event matched the definition: the opening definition opens the instance, every other one says how it joined it.</summary>
    private static string MatchNote(DefinitionOutcome definition, AckNakCorrelationEvent logEvent)
    {
        // The opening definition's events always read "opens the segment instance", whatever their
        // time.
        if (definition.Index == 0)
        {
            return "opens the segment instance";
        }

        // Without a reference instant no offset can be measured, so the note is empty.
        if (definition.Reference is not { } reference)
        {
            return string.Empty;
        }

        // The offset is signed. Example: a reference 5 minutes before the event gives
        // FormatDuration of 5 minutes then " after the previous event". An event 30 seconds before
        // the reference reads "logged", the duration, then " before the previous event".
        TimeSpan offset = logEvent.LogDateTime - reference;
        // When predecessors are missing, the reference is described as the last event that arrived
        // rather than the previous one.
        string predecessor = definition.MissingPredecessors > 0 ? "the last event that arrived" : "the previous event";

        return offset < TimeSpan.Zero
            ? "logged " + AckNakHelper.FormatDuration(-offset) + " before " + predecessor
            : AckNakHelper.FormatDuration(offset) + " after " + predecessor;
    }

    /// <summary>
    /// The event's display label: its values of the Search Fields named in <paramref name="searchFieldNames"/>,
    /// falling back to the message type name, then a placeholder.
    /// </summary>
    internal static string EventLabel(AckNakCorrelationEvent logEvent, IReadOnlyList<string> searchFieldNames)
    {
        // Search Field names match case-insensitively, and values keep their logged order, not the
        // configured order. Example: configured "id" and a logged value named "ID" with value 7
        // gives "ID: 7".
        List<string> values = [.. logEvent.SearchFieldValues.Where(value => searchFieldNames.Contains(value.Name, StringComparer.OrdinalIgnoreCase)).Select(value => value.Name + ": " + value.Value)];

        if (values.Count > 0)
        {
            return string.Join(", ", values);
        }

        // A blank or whitespace-only message type falls through to the placeholder.
        return !string.IsNullOrWhiteSpace(logEvent.MessageTypeName) ? logEvent.MessageTypeName : "(no Message Type)";
    }

    /// <summary>Describes how often an element may repeat, for example 'at most 12'.</summary>
    private static string DescribeRepetition(MatchingSegment segment)
        => AckNakHelper.SmallerOfConfigured(segment.InstancesWarningMax, segment.InstancesErrorMax) is not { } maximum
            ? "repeats freely"
            : maximum == 1 ? "once" : $"at most {maximum}";

    /// <summary>Describes the count and deadline thresholds a segment instance is judged by; the deadline is to the instance opening, so none applies to the very first segment.</summary>
    private static string DescribeInstanceThresholds(SegmentOutcome segment)
    {
        MatchingSegment definition = segment.Definition;
        List<string> parts = [];

        AddCountThresholds(parts, "at least", definition.InstancesWarningMin, definition.InstancesErrorMin);
        AddCountThresholds(parts, "at most", definition.InstancesWarningMax, definition.InstancesErrorMax);

        // The start time span is shown only for segments after the first.
        if (segment.Index > 0)
        {
            AddTimeSpanThresholds(parts, "starts within", definition.SegmentWarningTimeSpan, definition.SegmentErrorTimeSpan);
        }

        return string.Join(" · ", parts);
    }

    /// <summary>Describes how many occurrences a definition takes and the offset that reads it.</summary>
    private static string DescribeEventThresholds(ExpectedEvent expected, int index)
    {
        List<string> parts = [];

        if (index == 0)
        {
            // The opening definition shows how many instances it can open; a capacity of 1 reads
            // plainly "opens the segment instance".
            int opens = AckNakSegmentEvaluator.OpeningCapacity(expected);
            parts.Add(opens == 1 ? "opens the segment instance" : $"opens the segment instance · up to {opens} per segment instance");
        }
        else
        {
            // Only later definitions have an offset, measured from their reference event.
            AddTimeSpanThresholds(parts, "within", expected.WarningTimeSpan, expected.ErrorTimeSpan);
        }

        AddCountThresholds(parts, "at least", expected.OccurrencesWarningMin, expected.OccurrencesErrorMin);
        AddCountThresholds(parts, "at most", expected.OccurrencesWarningMax, expected.OccurrencesErrorMax);

        return string.Join(" · ", parts);
    }

    private static void AddCountThresholds(List<string> parts, string lead, int? warning, int? error)
    {
        // Equal warning and error thresholds collapse into one error entry. Example: warning 2,
        // error 2 give "at least 2 (error)". Warning 3 and error 1 give "at least 3 (warning)"
        // then "at least 1 (error)". Neither set adds nothing.
        if (warning is { } warningCount && error is { } errorCount && warningCount == errorCount)
        {
            parts.Add($"{lead} {errorCount} (error)");
            return;
        }

        if (warning is { } yellow)
        {
            parts.Add($"{lead} {yellow} (warning)");
        }

        if (error is { } red)
        {
            parts.Add($"{lead} {red} (error)");
        }
    }

    private static void AddTimeSpanThresholds(List<string> parts, string lead, TimeSpan? warning, TimeSpan? error)
    {
        // Zero or negative time spans are treated as unset and left out. The warning entry always
        // comes before the error entry.
        if (warning is { } yellow && yellow > TimeSpan.Zero)
        {
            parts.Add($"{lead} {AckNakHelper.FormatDuration(yellow)} (warning)");
        }

        if (error is { } red && red > TimeSpan.Zero)
        {
            parts.Add($"{lead} {AckNakHelper.FormatDuration(red)} (error)");
        }
    }

    /// <summary>Maps a resource status to the icon the report renders it with.</summary>
    private static string StatusIcon(ResourceStatusCodeDto status) => status switch
    {
        ResourceStatusCodeDto.ERROR => IconError,
        ResourceStatusCodeDto.WARNING => IconWarning,
        _ => IconOk,
    };

    /// <summary>Formats an instant in the cycle's local time, to whole seconds; empty when <c>null</c>.</summary>
    private static string FormatLocalTime(DateTimeOffset? instant, CycleClock clock) => instant is { } value
        ? clock.LocalOf(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
        : string.Empty;

    /// <summary>Formats an instant with its own UTC offset, for machine-readable attributes; empty when <c>null</c>.</summary>
    internal static string FormatOffset(DateTimeOffset? instant) => instant?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>Formats an instant in UTC to milliseconds; empty when <c>null</c>.</summary>
    internal static string FormatUtc(DateTimeOffset? instant) => instant
        ?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture) ?? string.Empty;
}
