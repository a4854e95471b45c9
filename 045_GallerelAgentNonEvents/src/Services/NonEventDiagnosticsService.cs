/*
 * Assembles a read-only diagnostic report for one monitored resource by resolving its
 * configuration, planning the span the agent would count, and querying the Log View without
 * recording any result. BuildNonEventDiagnosticsAsync first resolves a DiagnosticsUnit (view,
 * interval, window plan, thresholds and settings rows) from the category name. It then fetches the
 * Log View to learn whether the view's API URI selects a preset time interval, or whether the Log
 * View refuses the agent's window. An open window is counted once to produce a verdict. The
 * timeline blocks are then built by one search per block, by one shared search split into blocks,
 * or with no search at all, and are interleaved with the timeline's markers.
 */
using System.Globalization;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Agent.NonEvents.Exceptions;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
///     Runs what the agent's next query would run, for one resource, without recording a single agent result.
/// </summary>
public class NonEventDiagnosticsService(IOptionsSnapshot<AgentSettingsModel> settings,
    IFlowSearchService flowSearch,
    ILogViewService logViewService,
    TimeProvider? timeProvider = null) : INonEventDiagnosticsService
{
    /// <summary>
    /// A snapshot, so each report reads the settings current for its scope rather than a value
    /// fixed at startup.
    /// </summary>
    private readonly IOptionsSnapshot<AgentSettingsModel> _settings = settings;

    private readonly IFlowSearchService _flowSearch = flowSearch;

    private readonly ILogViewService _logViewService = logViewService;

    /// <summary>
    /// Falls back to the system clock; passing a TimeProvider fixes both "now" and the host time
    /// zone for the whole report.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    /// <summary>
    ///     Builds the report for one resource: every setting, the span and gate decision the agent would apply, the
    ///     Log View's count for the counted window, and the blocks of the span chain as links into the Log View.
    /// </summary>
    public async Task<NonEventDiagnosticsViewModel> BuildNonEventDiagnosticsAsync(string resourceName,
        string categoryName, string applicationName, int rowsPerBlock, DurationStatistics statistics,
        CancellationToken cancellationToken = default)
    {
        // The requested rows per block are clamped before use, so every later list search and the
        // page-size options see the same bounded value.
        var rows = NonEventDiagnosticsBuilder.ClampRowsPerBlock(rowsPerBlock);
        var utcNow = _timeProvider.GetUtcNow();

        // One clock built from a single UTC reading serves the window plan, the evaluation and the
        // marker times, so they all agree on the same instant.
        var clock = CycleClock.FromUtc(utcNow.UtcDateTime, _timeProvider.LocalTimeZone);

        var now = clock.UtcNow;

        // Throws NonEventsConfigurationException (or FlowSearchRequestException for an invalid
        // monthly day) before any Log View call is made.
        var unit = ResolveDiagnosticsUnit(resourceName, categoryName, applicationName, clock);

        var view = unit.View;
        var plan = unit.Plan;

        // The Log View may come back null; every later use goes through ?. and falls back to the
        // view's own name or to no preset configuration.
        var logView = await _logViewService.GetLogView(view, cancellationToken).ConfigureAwait(false);

        // A grouping Log View changes the unit counted everywhere in the report, and it suppresses
        // event rows in the per-block search.
        var grouped = FlowSearchHelper.IsGroupBy(view.URI ?? string.Empty);
        var unitName = grouped ? "group(s)" : "event(s)";

        var timeIntervalId = FlowSearchHelper.GetTimeIntervalId(view.URI ?? string.Empty);
        // Both preset flags come from the URI's time interval id and the Log View's interval
        // configuration; where both hold, "refused" wins in every branch below.
        var presetSelected = PresetTimeIntervalGuardHelper.SelectsPreset(timeIntervalId, logView?.TimeIntervalConfig);
        var presetRefused = PresetTimeIntervalGuardHelper.RefusesAgentWindow(timeIntervalId, logView?.TimeIntervalConfig);

        // Only ignore dates are marked as applying for Full and Partial intervals; a Monthly
        // Interval never lists them.
        var model = new NonEventDiagnosticsViewModel
        {
            Title = "Diagnose Log Events (experimental)",
            ConfigurationName = resourceName,
            ViewName = view.Name ?? string.Empty,
            CategoryName = categoryName,
            LogViewName = logView?.Name ?? view.Name ?? string.Empty,
            ExperimentalNotice = "This report is a diagnostic aid, not part of the monitoring itself, and its layout may still change.",
            HostTimeZone = $"{clock.Zone.DisplayName} (UTC{clock.LocalNow:zzz} now)",
            SpanName = NonEventDiagnosticsBuilder.CountedSpanName(unit.Interval),
            CountUnit = unitName,
            WarningThresholdDisplay = NonEventDiagnosticsBuilder.ThresholdDisplay(unit.Warning),
            ErrorThresholdDisplay = NonEventDiagnosticsBuilder.ThresholdDisplay(unit.Error),
            GateMessage = NonEventDiagnosticsBuilder.GateMessage(unit.Family, plan, unit.Interval,
                view.TimeConfiguration?.TimeSpan, clock.LocalNow),
            PresetTimeIntervalNotice =
                NonEventDiagnosticsBuilder.PresetTimeIntervalNotice(timeIntervalId, logView?.TimeIntervalConfig),
            SchedulingEnabled = view.SchedulingEnabled,
            RowsPerBlock = rows,
            RowsPerBlockOptions = NonEventsViewModelService.BuildPageSizeOptions(NonEventDiagnosticsBuilder.RowsPerBlockOptions,
                rows),
            IgnoreDatesApply = unit.Family != NonEventDiagnosticsFamily.MonthlyInterval,
            Settings = unit.Settings
        };

        // Set only for a grouping Log View, so the view can show it conditionally.
        if (grouped)
            model.GroupedNotice = "This Log View groups its events, so the agent counts GROUPS, not events: every count in this report is a " +
                                  "number of groups, and a group counts once however many of its events fall inside the counted span. " +
                                  "The events themselves are not listed here; open a block in the Log View to see them.";

        // For a Monthly Interval the sequence is empty, matching IgnoreDatesApply being false; a
        // missing TimeConfiguration or IgnoreDates list also yields no rows.
        foreach (var ignoreDate in unit.Family != NonEventDiagnosticsFamily.MonthlyInterval
                     ? view.TimeConfiguration?.IgnoreDates ?? []
                     : [])
        {
            // Index is taken from the count before the add, so rows are numbered from 1: the third
            // ignore date gets Index 3.
            model.IgnoreDates.Add(new NonEventDiagnosticsIgnoreDate
            {
                Index = model.IgnoreDates.Count + 1,
                Date = ignoreDate.Date ?? string.Empty,

                /*The ignore date the plan matched, compared by its template.*/
                Matched = plan.IgnoredDate is { Template: var template }
                          && string.Equals(template, ignoreDate.Date, StringComparison.Ordinal)
            });
        }

        // Schedules are copied whether or not scheduling is enabled; ScheduleNotice is only set
        // when it is.
        NonEventsViewModelService.PopulateSchedules(model.Schedules, view);

        // Statistics may be null; the first non-event statistic whose name equals the view's name
        // is used.
        var statistic = statistics?.NonEvents.FirstOrDefault(s => s.Name == view.Name);

        // LastRunAt is relabelled as UTC with SpecifyKind, not converted, and only when the
        // statistic was actually measured; it is written in round-trip "o" format.
        if (statistic is { Measured: true })
            model.LastQueryUtc = new DateTimeOffset(DateTime.SpecifyKind(statistic.LastRunAt, DateTimeKind.Utc))
                .ToString("o", CultureInfo.InvariantCulture);

        if (view.SchedulingEnabled)
            model.ScheduleNotice = "Scheduling is on: the agent queries this view only inside its scheduling intervals, and between " +
                                   "queries the Resource keeps the state of its last one. A schedule never decides WHICH events are counted " +
                                   "— the next query counts every event inside the counted span, including those logged while no query ran.";

        // A window is reported only when the plan has both bounds and its gate is Evaluate; any other
        // gate leaves HasWindow false and no count is made.
        if (plan?.WindowFrom is { } windowFrom && plan.WindowTo is { } windowTo && plan.Gate == NonEventWindowGate.Evaluate)
        {
            model.HasWindow = true;

            model.Window = new()
            {
                FromDateTime = windowFrom.UtcDateTime,
                ToDateTime = windowTo.UtcDateTime
            };

            // With a preset in play the agent's count is not searched, and the verdict is fixed at
            // Error instead of being computed from a count.
            if (presetSelected || presetRefused)
            {
                model.AgentCountDisplay = presetRefused
                    ? "not searched: the Log View's time interval configuration does not allow detailed time search"
                    : "not searched: the Log View API URI selects a preset time interval";

                // Error is also what drives the icon, so the preset case looks the same as a
                // threshold breach in the header.
                model.Evaluation = ResourceStatusCodeDto.Error.ToString();
                model.EvaluationIcon = NonEventDiagnosticsBuilder.EvaluationIcon(ResourceStatusCodeDto.Error);

                // The log text depends only on the family here, not on the plan or the thresholds.
                model.EvaluationLogText = NonEventDiagnosticsBuilder.PresetTimeIntervalLogText(unit.Family);
            }
            else
            {
                /*The same URI the agent would run for the counted span, counted by the Log View.*/

                var counted = await _flowSearch.DoFlowSearchCount(view, FlowSearchHelper.FixUri(view, windowFrom, windowTo, 1, 1),
                    cancellationToken).ConfigureAwait(false);

                // The verdict uses the same window end and "now" as the agent would, so a window
                // that ends in the future can be judged differently from a closed one.
                var (evaluation, evaluationLogText) = NonEventDiagnosticsBuilder.Evaluate(counted, unit.Warning, unit.Error, windowTo, now);

                // The count is formatted invariantly and followed by "group(s)" or "event(s)", for
                // example "12 event(s)".
                model.AgentCountDisplay = $"{counted.ToString(CultureInfo.InvariantCulture)} {unitName}";

                model.Evaluation = evaluation.ToString();
                model.EvaluationIcon = NonEventDiagnosticsBuilder.EvaluationIcon(evaluation);
                model.EvaluationLogText = evaluationLogText;

                // The notice uses the plural forms "groups"/"events" rather than unitName, and
                // receives the same count, thresholds and times as the evaluation.
                model.WindowOpenNotice = NonEventDiagnosticsBuilder.WindowOpenNotice(model.SpanName, grouped ? "groups" : "events", counted,
                    unit.Warning, unit.Error, windowTo, now);
            }
        }
        else
        {
            // A closed or missing window gets a neutral icon and a log text built from the gate,
            // the view and the interval instead of a count.
            model.Evaluation = "Not evaluated";
            model.EvaluationIcon = "far fa-fw fa-circle-minus text-muted";
            model.EvaluationLogText = NonEventDiagnosticsBuilder.GateLogText(unit.Family, plan, view, unit.Interval);
        }

        /*The span chain the agent would walk: each block answers a search in it, unless the Log View refuses the
          agent's window, in which case no block is searched.*/

        var timeline = NonEventDiagnosticsBuilder.CreateTimeline(unit.Family, plan, now, unit.ClearTime, unit.MonthStart, model.SpanName);

        // Each branch yields exactly one entry per timeline block (null for a hidden block), which
        // the loop below relies on when indexing by b.
        List<NonEventDiagnosticsBlock?> blocks;

        if (presetRefused)
        {
            // A refusing Log View is not searched at all, so every block that has begun shows a
            // count of 0 and "not searched".
            blocks = UnsearchedBlocks(view, timeline);
            model.PresetEventsNotice = "The blocks below are not searched: Gallerel refuses a search for any of them, as it refuses the agent's. " +
                                       "A block marked Counted shows what the agent would count once detailed time search is allowed; until " +
                                       "then it counts nothing.";
        }
        else if (presetSelected)
        {
            (blocks, model.PresetEventsNotice) =
                await BuildPresetBlocksAsync(view, timeline, rows, grouped, unitName, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // The normal path: each block is counted over its own span and, unless grouped, listed
            // at the clamped row count.
            blocks = await BuildDiagnosticsBlocksAsync(view, timeline, rows, grouped, unitName, cancellationToken).ConfigureAwait(false);
        }

        // Each block is followed by the marker with the same index; a null block is skipped but
        // its marker is still added, and markers beyond the last block are ignored.
        for (var b = 0; b < timeline.Blocks.Count; b++)
        {
            var block = blocks[b];

            if (block is not null)
                model.Timeline.Add(new()
                {
                    Block = block
                });

            if (b >= timeline.Markers.Count)
                continue;

            // A marker's time is shown twice: in host local time in "o" format and in UTC in "u"
            // format.
            var marker = timeline.Markers[b];

            model.Timeline.Add(new()
            {
                Marker = new()
                {
                    Label = marker.Label,
                    Explanation = marker.Explanation,
                    Time = clock.LocalOf(marker.At).ToString("o", CultureInfo.InvariantCulture),
                    TimeUtc = marker.At.UtcDateTime.ToString("u", CultureInfo.InvariantCulture),
                    Icon = marker.Icon
                }
            });
        }

        return model;
    }

    /// <summary>
    ///     The chain's blocks, each counted over its exact agent span and, unless the Log View groups its events, listed
    ///     at <paramref name="rows" /> rows.
    /// </summary>
    private async Task<List<NonEventDiagnosticsBlock?>> BuildDiagnosticsBlocksAsync(NonEventView view,
        NonEventDiagnosticsBuilder.Timeline timeline, int rows, bool grouped, string unitName, CancellationToken cancellationToken)
    {
        // One entry per timeline block, in timeline order, so the caller can index it alongside
        // the markers.
        var blocks = new List<NonEventDiagnosticsBlock?>();

        // One set is shared by every block of the chain, so whatever CreateRows records in it
        // carries over from one block to the next.
        var listed = new HashSet<Guid>();

        // Blocks are awaited one at a time, never in parallel, so the shared set is updated in
        // chain order.
        foreach (var block in timeline.Blocks)
            blocks.Add(await BuildDiagnosticsBlockAsync(view, block, rows, grouped, unitName, listed, cancellationToken).ConfigureAwait(false));

        return blocks;
    }

    /// <summary>
    /// Counts one block over its exact span, hides an empty block that has not begun, and, for a
    /// non-grouping Log View with hits, lists up to the given number of rows and notes how many
    /// were left out.
    /// </summary>
    private async Task<NonEventDiagnosticsBlock?> BuildDiagnosticsBlockAsync(NonEventView view,
        NonEventDiagnosticsBuilder.Block block, int rows, bool grouped, string unitName, HashSet<Guid> listed,
        CancellationToken cancellationToken)
    {
        // Two Log View calls per block at most: this count, and a list search only when there is
        // something to list.
        var exactUri = FlowSearchHelper.FixUri(view, block.From, block.To, 0, 1); // counts only

        var count = await _flowSearch.DoFlowSearchCount(view, exactUri, cancellationToken).ConfigureAwait(false);

        // A future tail with hits is still shown, so events already logged inside a span that has
        // not yet begun remain visible.
        if (block.IsFutureTail && count == 0)
            return null; // a span that has not begun and holds nothing is not shown

        var result = CreateBlock(view, block, count, $"{count.ToString(CultureInfo.InvariantCulture)} {unitName}");

        /*Events are listed only for a Log View that does not group them.*/

        if (!grouped && count > 0)
        {
            // Same span as the count, but the list search asks for the clamped number of rows
            // where the count search passes 0.
            var listUri = FlowSearchHelper.FixUri(view, block.From, block.To, rows, 1);

            var outcome = await _flowSearch.DoFlowSearch(view, listUri, false, true, cancellationToken).ConfigureAwait(false);

            // A null event list is treated as empty, which leaves the block with no rows and
            // HasEvents false.
            var events = outcome.Events ?? [];

            // Rows are built from the fetched events together with the set shared across blocks,
            // so result.Events can hold fewer entries than were fetched.
            result.Events = NonEventDiagnosticsBuilder.CreateRows(events, listed);
            result.HasEvents = result.Events.Count > 0;

            // Worked example: a block counts 250 events, 100 are fetched and 97 become rows; then
            // MoreNotice receives 250, 97 and 3 (the fetched events that did not become rows).
            if (count > result.Events.Count)
                result.MoreNotice = NonEventDiagnosticsBuilder.MoreNotice(count, result.Events.Count, events.Count - result.Events.Count);
        }

        return result;
    }

    /// <summary>
    ///     The chain's blocks for a Log View whose API URI selects a preset time interval: ONE search over the whole chain,
    ///     and every block shows the events that fall into it. A grouping Log View leaves every block unsearched.
    /// </summary>
    private async Task<(List<NonEventDiagnosticsBlock?> Blocks, string PresetEventsNotice)> BuildPresetBlocksAsync(NonEventView view,
        NonEventDiagnosticsBuilder.Timeline timeline, int rows, bool grouped, string unitName, CancellationToken cancellationToken)
    {
        // For a grouping Log View no search is made at all, matching the refused case, but with
        // its own explanatory notice.
        if (grouped)
            return (UnsearchedBlocks(view, timeline),
                "The blocks below are not searched: with the preset, every search returns the preset's groups whichever block it asks for, " +
                "and a group cannot be placed in a block by its log time. A block marked Counted shows what the agent would count once the " +
                "API URI no longer selects a preset; until then it counts nothing.");

        // Relies on the chain holding at least one block, and on newest-first order: the search
        // runs from the last block's start to the first block's end, fixed at 100 rows.
        var outcome = await _flowSearch.DoFlowSearch(view, FlowSearchHelper.FixUri(view, timeline.Blocks[^1].From, timeline.Blocks[0].To,
            100, 1), false, true, cancellationToken).ConfigureAwait(false);

        // Every block below is filled from this one result list, split by log time, so no block
        // issues a search of its own.
        var categories = outcome.Events ?? [];

        // Running total of results placed into some block; compared with the fetched count in the
        // notice, it shows how many results fell outside every block.
        var examined = 0;

        List<NonEventDiagnosticsBlock?> blocks = [];

        foreach (var block in timeline.Blocks)
        {
            var inBlock = NonEventDiagnosticsBuilder.EventsInBlock(categories, block);

            examined += inBlock.Count;

            // As in the per-block path, a future tail with nothing in it is hidden, but it still
            // takes its slot in the list.
            if (block.IsFutureTail && inBlock.Count == 0)
            {
                blocks.Add(null);
                continue;
            }

            // The count shown is how many fetched results fall into the block, not a count
            // searched over its span, so it is capped by what the single search returned.
            var result = CreateBlock(view, block, inBlock.Count,
                $"{inBlock.Count.ToString(CultureInfo.InvariantCulture)} {unitName}");

            // Each block gets a fresh set here, so nothing carries over between blocks, and at
            // most the clamped number of rows is taken.
            result.Events = NonEventDiagnosticsBuilder.CreateRows(inBlock.Take(rows), new HashSet<Guid>());
            result.HasEvents = result.Events.Count > 0;

            // Here the notice takes only the block's total and its row count; for example 130
            // results in a block with 100 rows gives PresetMoreNotice(130, 100).
            if (inBlock.Count > result.Events.Count)
                result.MoreNotice = NonEventDiagnosticsBuilder.PresetMoreNotice(inBlock.Count, result.Events.Count);

            blocks.Add(result);
        }

        // The total is the pagination's available item count when present, otherwise the number of
        // fetched results; the notice compares it with what was fetched and what was placed.
        var presetEventsNotice = NonEventDiagnosticsBuilder.PresetEventsNotice(outcome.Pagination?.TotalNumberOfItemsAvailable ?? categories.Count,
            categories.Count, examined);

        return (blocks, presetEventsNotice);
    }

    /// <summary>
    ///     The chain's blocks, none searched: one block per block that has begun, without a single result row.
    /// </summary>
    private static List<NonEventDiagnosticsBlock?> UnsearchedBlocks(NonEventView view, NonEventDiagnosticsBuilder.Timeline timeline)
    {
        // Keeps one entry per block, with null for a future tail, so it lines up with the markers
        // exactly as the searched paths do.
        return timeline.Blocks.Select(block => block.IsFutureTail ? null : CreateBlock(view, block, 0, "not searched"))
            .ToList();
    }

    /// <summary>
    ///     One chain block without results: the block's Log View link for this window and its count and verdict.
    /// </summary>
    private static NonEventDiagnosticsBlock CreateBlock(NonEventView view, NonEventDiagnosticsBuilder.Block block, long count,
        string countDisplay)
    {
        // Every block's link searches its own From–To span at 100 rows, independent of the rows
        // chosen for the report.
        var query = FlowSearchHelper.BuildSpanLinkSearchJson(view, block.From, block.To, 100);

        // A block whose span is counted gets a success check icon; one that is not counted gets a
        // muted cross.
        return new()
        {
            Counted = block.Counted,
            VerdictLabel = block.VerdictLabel,
            Reason = block.Reason,
            Icon = block.Counted ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-circle-xmark text-muted",
            Count = count,
            CountDisplay = countDisplay,
            LogViewIdHrefQuery = NonEventsViewModelService.BuildLogViewHrefQuery(query),
            LogViewIdHref = NonEventsViewModelService.BuildLogViewHref(view.LogViewId)
        };
    }

    /// <summary>
    ///     Resolves the configuration the request names: the view itself and — for a Partial or Monthly Interval — the
    ///     named interval, with its window plan and settings rows.
    /// </summary>
    private DiagnosticsUnit ResolveDiagnosticsUnit(string resourceName, string categoryName, string applicationName, CycleClock clock)
    {
        // Read once per resolution; every branch below works from this one settings value.
        var agentSettings = _settings.Value;

        // The category name must match one of these strings exactly and case-sensitively; anything
        // else reaches the default branch.
        switch (categoryName)
        {
            case "Full Interval":
            {
                // A Full Interval is looked up by the resource name alone; the application name
                // plays no part here.
                var view = NonEventsViewModelService.FindNonEventView(agentSettings, resourceName) ??
                           throw new NonEventsConfigurationException(
                               $"Failed to find the 'Full Interval' configuration '{resourceName}'. This configuration may recently have been renamed. Please retry the operation later.");

                // A Full Interval without time configuration is rejected, since both its span and
                // its thresholds come from there.
                var timeConfiguration = view.TimeConfiguration ??
                                        throw new NonEventsConfigurationException(
                                            $"The 'Full Interval' configuration '{resourceName}' has no time configuration.");

                List<NonEventDiagnosticsSetting> settings =
                [
                    Setting("Search time span", timeConfiguration.TimeSpan),
                    Setting("Clear Time", $"{view.ClearDate?.ToString("u", CultureInfo.InvariantCulture) ?? "not set"}")
                ];

                // The plan is built with the same clock as the rest of the report, so the gate and
                // window match the timeline and the evaluation.
                var plan = NonEventWindowPlanner.PlanFull(view, timeConfiguration, clock, false);

                // Full Interval carries no partial interval and no month start; its thresholds and
                // clear time come from the view itself.
                return new(NonEventDiagnosticsFamily.FullInterval, view, null, plan, timeConfiguration.Warning, timeConfiguration.Error,
                    view.ClearDate, null, CommonSettings(view, timeConfiguration.Warning, timeConfiguration.Error, settings));
            }

            // All four partial variants resolve the same way; their differences only show up in
            // the settings rows and the planner.
            case "Partial Interval"
                or "Partial Interval - Multiple Days"
                or "Partial Interval - Sliding Window"
                or "Partial Interval - Sliding Window - Multiple Days":
            {
                NonEventView view;
                PartialInterval interval;

                // A lookup failure surfaces as InvalidOperationException and is rewrapped so the
                // caller sees one configuration exception type, with the original kept as the
                // inner exception.
                try
                {
                    (view, interval) = NonEventsViewModelService.FindPartialInterval(agentSettings, resourceName, applicationName);
                }
                catch (InvalidOperationException exception)
                {
                    throw new NonEventsConfigurationException(exception.Message, exception);
                }

                // Supplies the labels for the rows below; slidingWindow decides whether the extra
                // sliding-window row is added.
                var (intervalType, slidingWindow, intervalText, scheduleText) = NonEventsViewModelService.DeterminePartialIntervalTypeInfo(interval);

                // A Partial Interval without time configuration is rejected, as in the Full
                // Interval branch, since its span and its planner input come from there.
                var timeConfiguration = view.TimeConfiguration ??
                                        throw new NonEventsConfigurationException(
                                            $"The '{categoryName}' configuration '{resourceName}' has no time configuration.");

                List<NonEventDiagnosticsSetting> settings =
                [
                    Setting("Search time span", timeConfiguration.TimeSpan),
                    Setting("Interval type", intervalType),
                    Setting(NonEventsViewModelService.IsMultipleDaysType(interval.Type) ? "Weekdays" : "Interval", scheduleText),
                    Setting("Start / End time (agent host time)", $"{interval.Start?.Time} - {interval.End?.Time}")
                ];

                if (slidingWindow)
                    settings.Add(Setting("Sliding window", intervalText));

                // Clear Time is added last, so it follows the optional sliding-window row.
                settings.Add(Setting("Clear Time", $"{interval.ClearDate?.ToString("u", CultureInfo.InvariantCulture) ?? "not set"}"));

                var plan = NonEventWindowPlanner.PlanPartial(timeConfiguration, interval, clock, false);

                // The partial interval's own thresholds and clear time apply, not the view's.
                return new(NonEventDiagnosticsFamily.PartialInterval, view, interval, plan, interval.Warning, interval.Error,
                    interval.ClearDate, null, CommonSettings(view, interval.Warning, interval.Error, settings));
            }

            case "Monthly Interval":
            {
                // For a Monthly Interval the application name picks the view by exact name, and
                // the resource name then picks the interval within it.
                var view = agentSettings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName) ??
                           throw new NonEventsConfigurationException(
                               $"Failed to find the Non-Event configuration '{applicationName}'. This configuration may recently have been renamed. Please retry the operation later.");

                // Intervals are matched by their derived resource name, compared
                // case-insensitively, unlike the view lookup just above.
                var interval = view.MonthlyIntervals.FirstOrDefault(m => string.Equals(NonEventsHelper.GetMonthlyResourceName(view, m),
                                   resourceName, StringComparison.OrdinalIgnoreCase)) ??
                               throw new NonEventsConfigurationException(
                                   $"Failed to find the 'Monthly Interval' configuration '{resourceName}' in '{applicationName}'. This configuration may recently have been renamed. Please retry the operation later.");

                var plan = NonEventWindowPlanner.PlanMonthly(interval, clock, false);

                // An invalid day gate stops the report here with a flow-search failure rather than
                // producing a timeline for a window that cannot be planned.
                if (plan.Gate == NonEventWindowGate.InvalidMonthlyDay)
                    throw new FlowSearchRequestException(FlowSearchFailureReason.InvalidMonthlyIntervalDay,
                        $"The 'Monthly Interval' configuration '{resourceName}' has StartDay {interval.StartDay} / EndDay {interval.EndDay}; 0 names no day of the month.",
                        null);

                List<NonEventDiagnosticsSetting> settings =
                [
                    Setting("Start day / End day",
                        $"{interval.StartDay.ToString(CultureInfo.InvariantCulture)} / {interval.EndDay.ToString(CultureInfo.InvariantCulture)} (negative days count back from the month's end)"),
                    Setting("Clear Time", $"{interval.ClearDateTime?.ToString("u", CultureInfo.InvariantCulture) ?? "not set"}")
                ];

                // Local midnight on day 1 of the current host month, converted to an instant; on
                // local day 17 this is day 1 of that month at 00:00 host time.
                var monthStart = clock.LocalToInstant(new DateTime(clock.Local.Year, clock.Local.Month, 1, 0, 0, 0, DateTimeKind.Unspecified));

                // Only the monthly family carries a month start; it has no partial interval, and
                // its clear time is the interval's ClearDateTime.
                return new(NonEventDiagnosticsFamily.MonthlyInterval, view, null, plan, interval.Warning, interval.Error, interval.ClearDateTime,
                    monthStart, CommonSettings(view, interval.Warning, interval.Error, settings));
            }

            default:
                // Categories without a diagnostic are reported as a configuration error and not
                // silently ignored.
                throw new NonEventsConfigurationException($"'Diagnose Log Events' is not available for the category '{categoryName}'.");
        }
    }

    /// <summary>
    ///     The rows shared by every diagnostic — the view's identity — followed by the unit's own settings and its
    ///     thresholds, authentication and scheduling.
    /// </summary>
    private static List<NonEventDiagnosticsSetting> CommonSettings(NonEventView view, MinMax warning, MinMax error, List<NonEventDiagnosticsSetting> unitSettings)
    {
        // Name and Description always come first and the thresholds, authentication and scheduling
        // last, with the unit's own rows in between, in their given order.
        return
        [
            Setting("Name", view.Name),
            Setting("Description", view.Description),
            ..unitSettings,
            Setting("Warning threshold", NonEventDiagnosticsBuilder.ThresholdDisplay(warning)),
            Setting("Error threshold", NonEventDiagnosticsBuilder.ThresholdDisplay(error)),
            Setting("Authentication", NonEventsViewModelService.GetAuthenticationMethodName(view.AuthenticationType)),
            Setting("Scheduling", view.SchedulingEnabled ? $"{view.SchedulingIntervals.Count.ToString(CultureInfo.InvariantCulture)} scheduling interval(s)" : "Disabled")
        ];
    }

    /// <summary>
    /// A null value becomes an empty string, so every row has a value to display.
    /// </summary>
    private static NonEventDiagnosticsSetting Setting(string label, string? value)
    {
        return new()
        {
            Label = label,
            Value = value ?? string.Empty
        };
    }

    /// <summary>
    ///     One resource's resolved configuration: its family, view, interval, window plan, thresholds, clear time, the
    ///     start of the current month for a monthly interval, and its settings rows.
    /// </summary>
    private sealed record DiagnosticsUnit(
        NonEventDiagnosticsFamily Family,
        NonEventView View,
        PartialInterval? Interval,
        NonEventWindowPlan Plan,
        MinMax Warning,
        MinMax Error,
        DateTimeOffset? ClearTime,
        DateTimeOffset? MonthStart,
        List<NonEventDiagnosticsSetting> Settings);
}
