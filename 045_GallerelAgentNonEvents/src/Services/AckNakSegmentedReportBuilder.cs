/*
 * Turns the evaluation of each segmented group into one report group on the shared view model, for
 * either the missing report or the late report. Each entry point runs Evaluate, which calls the
 * evaluator and then the classifier, and decides from the classification whether the group belongs
 * in its report. If it does, CreateGroup appends the group, rows from CreateEventRows (plus
 * CreateMissingRows for missing groups) are added, and Finish updates the counters and titles. The
 * view model's Groups list and counters are mutated in place. CreateGroup must come before the
 * rows, and Finish after them, because Finish can overwrite every row's title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds the AckNak report for segmented groups. A segmented group can be only *partly* missing:
/// some segments took their transaction while another never did, so a report row also lists the EXPECTED
/// transactions that did not happen (<see cref="CreateMissingRows"/>).
/// </summary>
internal static class AckNakSegmentedReportBuilder
{
    /// <summary>
    /// Set as IsMissing on every row built by CreateMissingRow, which separates rows for expected
    /// transactions from rows for logged ones.
    /// </summary>
    private const string MissingEventMarker = "missing-event";
    private const string PreClearNote = "Logged before the Clear Time, not evaluated";

    /// <summary>
    /// Adds a group (and one row per observation) for every missing group.
    /// </summary>
    public static void ProcessMissingGroups(
        EventGroupListResult viewModel,
        AckNackView view,
        IReadOnlyList<AckNakProjectedGroup> groups,
        CycleClock clock,
        string messageTypeUrlFormat,
        string groupByFields)
    {
        // Groups are appended in input order, so each one's Index follows its position among the
        // groups reported so far.
        foreach (var projected in groups)
        {
            var (evaluation, classification) = Evaluate(view, projected, clock);

            // A group with no missing transaction has nothing to report here.
            var missingRows = CreateMissingRows(classification, clock);
            // Missing rows come only from TooFewInstances, Missing and TooFewOccurrences findings,
            // so a group with only late findings, or none, is left out of this report.
            if (missingRows.Count == 0)
            {
                continue;
            }

            // A default Status means the classifier raised no alarm, and every absent transaction
            // is still waiting. The group then gets the hourglass icon and a not-yet-due title
            // instead of the classification text.
            var alarm = classification.Status != default;
            var group = CreateGroup(
                viewModel,
                projected,
                groupByFields,
                alarm ? StatusIcon(classification.Status) : "far fa-fw fa-hourglass text-primary");

            group.Events.AddRange(CreateEventRows(view, projected, evaluation, classification, clock, messageTypeUrlFormat));
            // Missing rows go after the logged rows, so within a group the transactions that
            // arrived are listed before the expected ones.
            group.Events.AddRange(missingRows);

            Finish(viewModel, group, classification, alarm ? classification.Text : "an expected event is not yet due");
        }
    }

    /// <summary>
    /// Adds a group (and one row per observation) for every late group.
    /// </summary>
    public static void ProcessDelayedGroups(
        EventGroupListResult viewModel,
        AckNackView view,
        IReadOnlyList<AckNakProjectedGroup> groups,
        CycleClock clock,
        string messageTypeUrlFormat,
        string groupByFields)
    {
        foreach (var projected in groups)
        {
            var (evaluation, classification) = Evaluate(view, projected, clock);
            if (!classification.Late)
            {
                continue;
            }

            // The late item with the highest Status value decides the group: its status picks the
            // group icon and its text becomes the counting title.
            var decisive = LateItems(classification).MaxBy(item => item.Finding.Status).Finding;
            var group = CreateGroup(viewModel, projected, groupByFields, StatusIcon(decisive.Status));
            group.Events.AddRange(CreateEventRows(view, projected, evaluation, classification, clock, messageTypeUrlFormat));
            Finish(viewModel, group, classification, decisive.Text);
        }
    }

    /// <summary>
    /// The evaluation is returned with the classification because the rows need its segment
    /// outcomes and its list of evaluated events. BeyondMonitoredGroups is passed to the
    /// classifier, which decides whether the group counts.
    /// </summary>
    private static (AckNakSegmentedEvaluation evaluation, SegmentedGroupClass classification) Evaluate(
        AckNackView view,
        AckNakProjectedGroup projected,
        CycleClock clock)
    {
        var (verdict, evaluation) = AckNakEvaluator.EvaluateSegmentedGroup(view, projected.Group, clock);
        var classification = AckNakSegmentedGroupClassifier.Classify(view, projected.Group, verdict, evaluation, clock, projected.BeyondMonitoredGroups);
        return (evaluation, classification);
    }

    private static GroupDetails CreateGroup(EventGroupListResult viewModel, AckNakProjectedGroup projected, string groupByFields, string icon)
    {
        // Index is 1-based and one past the current count, so the third group added gets 3. Finish
        // writes that number into the icon titles.
        var group = new GroupDetails
        {
            Index = viewModel.Groups.Count + 1,
            Values = projected.Source.Values,
            Fields = groupByFields,
            Icon = icon,
        };

        viewModel.Groups.Add(group);
        return group;
    }

    private static void Finish(EventGroupListResult viewModel, GroupDetails group, SegmentedGroupClass classification, string countingTitle)
    {
        // NumberOfEvents counts reported groups, not rows. Only groups that count also raise
        // NumberOfEventsAfterClearTime.
        viewModel.NumberOfEvents++;

        if (classification.Counts)
        {
            viewModel.NumberOfEventsAfterClearTime++;
            group.IconTitle = $"Group #{group.Index}: {countingTitle}";
            return;
        }

        // A non-counting group keeps its rows but gets a muted icon, and every row's title is
        // replaced, including titles set on late and missing rows.
        group.Icon = AckNakReportBuilder.ToMutedIcon(group.Icon);
        group.IconTitle = $"Group #{group.Index} does not count towards the Resource status: {classification.Exclusion}";

        foreach (var details in group.Events)
        {
            details.EventIconTitle = "Ignored: " + classification.Exclusion + ", so nothing in the group counts towards the Resource status";
        }
    }

    /// <summary>
    /// One row per logged transaction in the group. Pre-clear rows come first with a "logged before the
    /// Clear Time, not evaluated" note; otherwise the row says which segment the transaction counted for.
    /// </summary>
    private static List<EventDetails> CreateEventRows(
        AckNackView view,
        AckNakProjectedGroup projected,
        AckNakSegmentedEvaluation evaluation,
        SegmentedGroupClass classification,
        CycleClock clock,
        string messageTypeUrlFormat)
    {
        var groupByValues = projected.Source.Values;
        var searchFieldNames = AckNakSegmentEvaluator.SearchFieldNames(view);

        // Each transaction that counts is labelled with the segment it counts for and with the
        // identification of the definition it matched, so the row says WHICH transactions the segment counted.
        var countedBy = new Dictionary<AckNakCorrelationEvent, (SegmentOutcome segment, DefinitionOutcome definition)>(ReferenceEqualityComparer.Instance);

        // Every matched observation is mapped to its segment and definition. If one observation
        // matched in several places, the last one visited wins. Reference equality keeps two
        // events with equal values apart.
        foreach (var segmentOutcome in evaluation.Segments)
        {
            foreach (var definitionOutcome in segmentOutcome.Instances.SelectMany(instance => instance.Definitions))
            {
                foreach (var observation in definitionOutcome.Matched)
                {
                    countedBy[observation] = (segmentOutcome, definitionOutcome);
                }
            }
        }

        // LateItems only yields items with a non-null Event, so every key here is a real logged
        // event.
        var findings = new Dictionary<AckNakCorrelationEvent, SegmentFinding>(ReferenceEqualityComparer.Instance);

        foreach (var item in LateItems(classification))
        {
            findings[item.Finding.Event] = item.Finding;
        }

        // Pre-clear rows have no icon or time difference and are labelled by the view's search
        // fields, because they were never evaluated.
        var rows = projected.PreClearEvents
            .Select(logEvent => AckNakReportBuilder.CreateEventDetails(projected.SourceOf(logEvent), messageTypeUrlFormat, groupByValues, null, null, PreClearNote, AckNakSegmentsReportBuilder.EventLabel(logEvent, searchFieldNames)))
            .ToList();

        foreach (var logEvent in evaluation.Events)
        {
            // An evaluated event that no definition matched gets no row.
            if (!countedBy.TryGetValue(logEvent, out var counted))
            {
                continue;
            }

            var segmentLabel = $"Segment '{counted.segment.Name}' · {AckNakSegmentEvaluator.EventIdentification(counted.definition.Definition)}";

            string eventIcon = null;
            string eventTimeDifference = null;
            string note = null;

            if (findings.TryGetValue(logEvent, out var finding))
            {
                eventIcon = StatusIcon(finding.Status);
                // The time difference runs from the deadline to the log time. For example, a 10:07
                // log against a 10:00 deadline gives a span of about seven minutes. With no
                // deadline, it is left null.
                note = finding.Kind == SegmentFindingKind.LateStart ? "Segment started late" : "Event arrived late";
                eventTimeDifference = finding.Deadline is { } deadline ? Elapsed(deadline, logEvent.LogDateTime) : null;
            }

            rows.Add(AckNakReportBuilder.CreateEventDetails(projected.SourceOf(logEvent), messageTypeUrlFormat, groupByValues, eventIcon, eventTimeDifference, note, segmentLabel));
        }

        return rows;
    }

    /// <summary>
    /// One row per EXPECTED transaction that did not happen - so the report shows, at event level, what is
    /// still expected instead of only saying the group is missing or late. Transactions that did land are on
    /// rows of their own (<see cref="CreateEventRows"/>).
    /// </summary>
    private static List<EventDetails> CreateMissingRows(SegmentedGroupClass classification, CycleClock clock)
    {
        // Grouped by the definition, not by its identification text: two definitions can read identically yet
        // be unrelated. A segment with no definitions keys by the segment itself.
        var places = new List<object>();
        var byPlace = new Dictionary<object, List<SegmentedGroupItem>>(ReferenceEqualityComparer.Instance);

        // Only kinds that mean a transaction is absent make a missing row; late findings are shown
        // on the logged rows instead.
        foreach (var item in classification.Items.Where(item => item.Finding.Kind is SegmentFindingKind.TooFewInstances or SegmentFindingKind.Missing or SegmentFindingKind.TooFewOccurrences))
        {
            // An item without a definition is keyed by its segment. The places list keeps
            // first-seen order, so rows follow the classifier's item order.
            var place = (object)item.Definition ?? item.Segment;

            if (!byPlace.TryGetValue(place, out var items))
            {
                byPlace[place] = items = [];
                places.Add(place);
            }

            items.Add(item);
        }

        // Each place yields exactly one row, however many items it holds.
        return places.Select(place => CreateMissingRow(byPlace[place], clock)).ToList();
    }

    private static EventDetails CreateMissingRow(List<SegmentedGroupItem> items, CycleClock clock)
    {
        // A waiting place does not drive the group's verdict, so its status is not rendered on the row.
        var decisive = items.Where(item => !item.IsWaiting).MaxBy(item => item.Finding.Status);
        // All items of one place share a definition or segment, so the first item gives the label
        // for the whole row.
        var representative = items[0];

        var segmentLabel = representative.Definition is null
            ? $"Segment '{representative.SegmentName}'"
            : $"Segment '{representative.SegmentName}' · {representative.EventIdentification}";

        // If any item is not waiting, the row shows alarm status. The elapsed time runs from that
        // item's deadline to the clock's current time, or is an empty string when there is no
        // deadline.
        if (decisive is not null)
        {
            return new EventDetails
            {
                EventIcon = StatusIcon(decisive.Finding.Status),
                EventIconTitle = decisive.Finding.Text,
                MessageType = new Translatable<string>(segmentLabel),
                Note = "Missing transaction",
                EventTimeDifference = decisive.Finding.Deadline is { } deadline ? Elapsed(deadline, clock.UtcNow) : string.Empty,
                IsMissing = MissingEventMarker,
            };
        }

        // Every place is still waiting: the row says what is due next.
        var earliest = items.MinBy(item => item.Finding.Deadline).Finding;
        // MinBy on the nullable deadline ranks an item with no deadline before any dated one. In
        // that case the title falls back to the finding text alone, without a due time.
        return new EventDetails
        {
            EventIcon = "far fa-fw fa-hourglass text-primary",
            EventIconTitle = earliest.Deadline is { } due ? $"Due {clock.LocalOf(due):yyyy-MM-dd HH:mm:ss}: {earliest.Text}" : earliest.Text,
            MessageType = new Translatable<string>(segmentLabel),
            Note = "Pending transaction",
            IsMissing = MissingEventMarker,
        };
    }

    /// <summary>
    /// Waiting items are excluded, as are late findings with no logged event, since those have no
    /// row to mark.
    /// </summary>
    private static IEnumerable<SegmentedGroupItem> LateItems(SegmentedGroupClass classification)
        => classification.Items.Where(item => !item.IsWaiting && item.Finding.Kind is SegmentFindingKind.LateStart or SegmentFindingKind.Late && item.Finding.Event is not null);

    private static string Elapsed(DateTimeOffset from, DateTimeOffset to)
        => AckNakReportBuilder.ScaleDateTimeDifference(from, to).ToReadableString();

    /// <summary>
    /// Critical gets the red cross icon; every other status gets the warning triangle.
    /// </summary>
    private static string StatusIcon(ResourceStatusCodeDto status)
        => status == ResourceStatusCodeDto.Critical ? "far fa-fw fa-times-circle text-danger" : "far fa-fw fa-triangle-exclamation text-warning";
}
