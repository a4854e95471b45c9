/*
 * Turns one evaluation cycle's window plan into a diagnostics timeline and the texts that surround
 * it. CreateTimeline collects labelled instants (now, lookback start, span start and end, the
 * sliding window's active range, the clear time), merges those that coincide, cuts the axis
 * between them into disjoint blocks and asks Classify for each block's verdict at the block's
 * midpoint. The gate and preset methods write the notices shown when a cycle counts nothing or
 * when the search cannot honour the agent's own window. Evaluate and WindowOpenNotice reuse the
 * cycle's count evaluation, so a verdict shown here is computed the same way the monitoring
 * computes it. EventsInBlock, CreateRows and the notice helpers then fill the blocks with events;
 * CreateRows updates a set the caller owns, so across blocks each identified event is listed once.
 */
using System.Globalization;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Builds the Diagnostics view's timeline from a real evaluation cycle.
/// </summary>
public static class NonEventDiagnosticsBuilder
{
    /// <summary>
    /// Public so the page and the export can show the same wording.
    /// </summary>
    public const string ExperimentalNotice = "This report is a diagnostic aid, not part of the monitoring itself, and its layout may still change.";

    /// <summary>
    /// Page sizes offered for the per-block event list.
    /// </summary>
    public static readonly int[] RowsPerBlockOptions = [10, 25, 50, 100];

    /// <summary>
    /// How far ahead of now the timeline runs. DateTimeOffset.MaxValue would push every
    /// real event into one sliver; about a year past now is the comfortable reach.
    /// </summary>
    private static readonly TimeSpan FutureReach = TimeSpan.FromDays(366);

    /// <summary>The smallest step, used to keep neighbouring blocks from sharing an instant.</summary>
    private static readonly TimeSpan OneTick = TimeSpan.FromTicks(1);

    /// <summary>
    /// Clamps a requested page size to the supported options, so a bad value can never
    /// ask the browser for a million rows.
    /// </summary>
    public static int ClampRowsPerBlock(int rows)
    {
        // A plain membership test against the offered sizes, so any other value falls back to the
        // default; for example 37 gives 10, while 25 is kept as it is.
        return RowsPerBlockOptions.Contains(rows) ? rows : DefaultRowsPerBlock;
    }

    /// <summary>
    /// What the marker pair and the counted band are called.
    /// </summary>
    public static string CountedSpanName(PartialInterval interval)
    {
        // A null interval, or any type other than the two sliding kinds, is named "Interval",
        // which matches the default spanName of CreateTimeline.
        return interval?.Type is PartialIntervalType.SlidingWindow or PartialIntervalType.SlidingWindowMultipleDays
            ? "Sliding window"
            : "Interval";
    }

    /// <summary>
    /// The default page size.
    /// </summary>
    public const int DefaultRowsPerBlock = 10;

    /// <summary>The notice above the blocks when Gallerel refuses the search.</summary>
    public const string RefusedWindowBlocksNotice = "The blocks below are not searched: Gallerel refuses a search for any of them, as it refuses the agent's. A block marked Counted shows what the agent would count once detailed time search is allowed; until then it counts nothing.";

    /// <summary>How many of the preset's events the diagnostics run asks the Log View for.</summary>
    public const int PresetEventsFetched = 100;

    /// <summary>The notice above the blocks when the preset's search returns groups that cannot be placed in a block by log time.</summary>
    public const string PresetGroupedNotice = "The blocks below are not searched: with the preset, every search returns the preset's groups whichever block it asks for, and a group cannot be placed in a block by its log time. A block marked Counted shows what the agent would count once the API URI no longer selects a preset; until then it counts nothing.";

    /// <summary>The closing sentence of the preset events notice.</summary>
    private const string CountedUnderPreset = "A block marked Counted shows what the agent would count once the API URI no longer selects a preset; until then it counts nothing.";

    /// <summary>
    /// Lays out every instant the configuration and the plan contribute, merges instants
    /// that coincide into one labelled marker, and cuts the axis at each marker into
    /// contiguous blocks that explain their own verdict.
    /// </summary>
    /// <param name="monthStart">The month's first instant, for the monthly family.</param>
    /// <param name="spanName">What the counted span is called, see <see cref="CountedSpanName"/>.</param>
    public static Timeline CreateTimeline(
        NonEventDiagnosticsFamily family,
        NonEventWindowPlan plan,
        DateTimeOffset now,
        DateTimeOffset? clearTime,
        DateTimeOffset? monthStart = null,
        string spanName = "Interval")
    {
        // Only these two gates let blocks be counted; under any other gate every block gets the
        // "Not evaluated" verdict from Classify, and the tick adjustment at the span's End below
        // is skipped.
        var evaluates = plan.Gate == NonEventWindowGate.Evaluate || plan.Gate == NonEventWindowGate.ScheduleSkipped;

        // Both bounds are nullable: a plan whose gate finds no window may carry neither, and then
        // no Start or End marker is added.
        var windowFrom = plan.WindowFrom;
        var windowTo = plan.WindowTo;

        // The axis reaches back to the lookback for the rules that use it, and to the
        // month's start for the monthly accumulation.
        var displayFrom = family == NonEventDiagnosticsFamily.MonthlyInterval
            ? Min(windowFrom ?? now, monthStart ?? windowFrom ?? now)
            : Min(plan.LookbackFrom, windowFrom ?? plan.OutsideWindow?.From ?? plan.LookbackFrom);
        // The axis end is fixed relative to now rather than to the window, so future-dated events
        // always fall into the newest block.
        var displayTo = now + FutureReach;

        // Instants that coincide become one marker carrying every label.
        var markers = new List<Marker>
        {
            new(now, "Now", "The moment this report evaluated the configuration. Events logged after it are future-dated.", "far fa-fw fa-clock")
        };

        // The monthly family has no lookback marker, matching the displayFrom branch above, which
        // ignores the lookback for that family.
        if (family != NonEventDiagnosticsFamily.MonthlyInterval)
        {
            markers.Add(new Marker(plan.LookbackFrom, "Lookback start", "Now minus the view's 'Search time span'.", "far fa-fw fa-arrow-left-to-line"));
        }

        if (windowFrom.HasValue)
        {
            var from = windowFrom.Value;
            markers.Add(new Marker(from, $"{spanName} Start", "The first instant the agent counts.", "far fa-fw fa-hourglass-start"));
        }

        if (windowTo.HasValue)
        {
            var to = windowTo.Value;

            // A full interval ends at now, which the Now marker already shows.
            if (family != NonEventDiagnosticsFamily.FullInterval)
            {
                // Example with a window from 09:00 to 11:00 and now at 12:00: this adds an End
                // marker at 11:00, separate from the Now marker at 12:00.
                markers.Add(new Marker(to, $"{spanName} End", "The last instant the agent counts.", "far fa-fw fa-hourglass-end"));
            }
        }

        if (plan.OutsideWindow is { } outside)
        {
            // These two markers only exist for the sliding families that carry an active range,
            // and they use fixed names whatever spanName says.
            markers.Add(new Marker(outside.From, "Interval Start", "The sliding window is active from here until the Interval End plus the sliding span.", "far fa-fw fa-window-frame-open"));
            markers.Add(new Marker(outside.To, "Interval End", "Plus the sliding span, the end of the sliding window's active range.", "far fa-fw fa-window-frame"));
        }

        if (clearTime.HasValue)
        {
            var clear = clearTime.Value;
            var clearExplanation = ClearTimeExplanation(family);
            markers.Add(new Marker(clear, "Clear Time", clearExplanation, "far fa-fw fa-calendar-xmark"));
        }

        // Markers outside the axis are dropped, for example a Clear Time older than the lookback
        // start. Markers at the same instant are merged into one: labels joined with " / ",
        // explanations joined with a space, and the icon taken from the first added. Because Now
        // is added first, a marker that coincides with now keeps the clock icon.
        var unique = markers
            .Where(m => m.At >= displayFrom && m.At <= displayTo)
            .GroupBy(m => m.At)
            .Select(g => new Marker(g.Key, string.Join(" / ", g.Select(m => m.Label)), string.Join(" ", g.Select(m => m.Explanation)), g.First().Icon))
            .OrderByDescending(m => m.At)
            .ToList();

        // The edges are the axis ends plus every marker instant. Distinct removes an end that
        // coincides with a marker, such as displayFrom equal to the lookback start, so no block is
        // ever zero-length.
        var edges = new List<DateTimeOffset> { displayTo };
        edges.AddRange(unique.Select(m => m.At));
        edges.Add(displayFrom);
        edges = edges.Distinct().OrderByDescending(e => e).ToList();

        var blocks = new List<Block>();

        // Each pair of neighbouring edges, newest first, becomes one block. Index 0 is always the
        // stretch from the newest marker to the axis end.
        for (var i = 0; i < edges.Count - 1; i++)
        {
            var newer = edges[i];
            var older = edges[i + 1];
            // Every instant Classify compares against (span start and end, now, clear time) is
            // also an edge when it lies on the axis. A block's midpoint therefore has the same
            // verdict as every interior instant, and an edge never decides a block's verdict by
            // itself.
            var probe = older + (newer - older) / 2;

            var (evaluated, verdictLabel, reason) = Classify(family, plan, evaluates, probe, now, clearTime, spanName);

            // No instant belongs to two blocks: a block ends one tick before the next
            // newer block starts, except the newest block, which runs to the axis end.
            DateTimeOffset blockFrom, blockTo;

            // Worked example: lookback at 08:00, window from 09:00 to 11:00, now at 12:00. The
            // edges are axis end, 12:00, 11:00, 09:00 and 08:00. The block from 09:00 to 11:00
            // takes this branch and covers 09:00 through 11:00 inclusive.
            if (evaluated && windowFrom is { } fromBoundary && windowTo is { } toBoundary
                && older >= fromBoundary && newer <= toBoundary)
            {
                // Inside the counted span the block includes its Start instant, and its
                // End instant too when that is the block's newer edge.
                blockFrom = older;
                // The End instant is kept inside the counted block; any other newer edge belongs
                // to the next newer block, so this block stops one tick short of it.
                blockTo = newer == toBoundary ? newer : newer - OneTick;
            }
            else
            {
                // The block just after the span's End starts one tick later, so the End
                // instant stays in the counted block.
                var counted = windowTo is { } endOfWindow && evaluates && older == endOfWindow;

                // Continuing the example: the block between 11:00 and 12:00 starts at 11:00 plus
                // one tick, because 11:00 itself is already in the counted block. It ends one tick
                // before 12:00, where the newest block starts.
                blockFrom = counted ? older + OneTick : older;
                // Only the newest block reaches its newer edge, which is displayTo. Every other
                // block yields that edge to its newer neighbour.
                blockTo = i == 0 ? newer : newer - OneTick;
            }

            // The verdict's flag is stored as Counted, and IsFutureTail marks the block that runs
            // to the axis end.
            blocks.Add(new Block(blockFrom, blockTo, evaluated, verdictLabel, reason, i == 0));
        }

        // Markers come newest first, the same order as the blocks.
        return new Timeline(unique, blocks);
    }

    /// <summary>
    /// The verdict for one instant on the axis.
    /// </summary>
    private static (bool Evaluates, string Label, string Explanation) Classify(
        NonEventDiagnosticsFamily family,
        NonEventWindowPlan plan,
        bool evaluates,
        DateTimeOffset t,
        DateTimeOffset now,
        DateTimeOffset? clearTime,
        string spanName)
    {
        // The gate decides before any position on the axis, so an instant inside the window still
        // reads "Not evaluated" when the plan counts nothing.
        if (!evaluates)
        {
            return (false, "Not evaluated", "This configuration counts nothing this cycle — see the notice above.");
        }

        var spanLower = spanName.ToLowerInvariant();

        // The window is inclusive at both ends, matching the blocks in CreateTimeline, which keep
        // both the Start and the End instant in the counted block.
        if (plan.WindowFrom is { } from
            && plan.WindowTo is { } windowEnd
            && t >= from && t <= windowEnd)
        {
            // A window whose End lies after now still counts events logged in that future stretch,
            // so they are reported as counted rather than as after now.
            if (t > now)
            {
                return (true, "Counted", $"Inside the {spanLower}, but logged after now: a future-dated event, already counted.");
            }

            return (true, "Counted", $"Inside the {spanLower} the agent counts.");
        }

        // These checks run in order: after the window, then before the clear time, then before the
        // start. An instant before both the clear time and the window start therefore gets the
        // clear-time reason, but only in the full interval family.
        if (plan.WindowTo is { } to && t > to)
        {
            // A full interval ends at the moment of evaluation; every other family ends
            // at its span's End.
            if (family != NonEventDiagnosticsFamily.FullInterval)
            {
                return (false, "Not counted", $"Logged after the {spanName} End.");
            }

            return (false, "Not counted", $"Logged after now. The {spanLower} ends at the moment of evaluation, so a future-dated event is not counted yet.");
        }

        // The full interval is the only family whose start the clear time can move. Other families
        // explain the clear time through its marker and the gate instead.
        if (family == NonEventDiagnosticsFamily.FullInterval && clearTime is { } clear && t < clear)
        {
            return (false, "Not counted", "Logged before the Clear Time.");
        }

        // Only a partial interval adds that earlier intervals inside the lookback are not counted.
        if (family != NonEventDiagnosticsFamily.PartialInterval)
        {
            return (false, "Not counted", $"Logged before the {spanName} Start.");
        }

        // The partial family's reason adds a sentence about earlier intervals that still fall
        // inside the lookback but are not counted.
        return (false, "Not counted", $"Logged before the {spanName} Start. Only the most recent interval is counted; an earlier day's interval inside the lookback is not.");
    }

    private static string ClearTimeExplanation(NonEventDiagnosticsFamily family)
    {
        // Used only for the Clear Time marker's text. The monthly and sliding families share the
        // last arm.
        return family switch
        {
            NonEventDiagnosticsFamily.FullInterval => "Events logged before it are not counted: the interval starts at the Clear Time when that is later than the lookback start.",
            NonEventDiagnosticsFamily.PartialInterval => "It does not trim the interval. It only moves the search for the interval's start day forward, and switches the interval off while it lies in the future.",
            _ => "A Clear Time inside the current period switches the interval off for the rest of that period; outside it, it has no effect."
        };
    }

    /// <summary>The human-readable reason the plan's gate counts nothing, empty otherwise.</summary>
    public static string GateMessage(NonEventDiagnosticsFamily family, NonEventWindowPlan plan, PartialInterval interval, string searchTimeSpan, DateTimeOffset now)
    {
        // Each guarded arm must come before the unguarded arm for the same gate, or the full
        // interval would get the generic text. Gates that count something, such as None, fall
        // through to the empty string.
        return plan.Gate switch
        {
            NonEventWindowGate.ClearedDisabled
                when family == NonEventDiagnosticsFamily.FullInterval
                => "Nothing is counted: the Clear Time is later than the whole window, so every event in it is older than the Clear Time.",
            NonEventWindowGate.ClearedDisabled
                => "Nothing is counted: the interval's Clear Time lies in the future. The interval is switched off until then.",
            NonEventWindowGate.StartDayIgnored
                when family == NonEventDiagnosticsFamily.FullInterval
                => $"Nothing is counted: the interval starts on {Day(plan.StartDay)}, which matches the ignore date {IgnoreEntry(plan)}. " +
                    "Ignore dates are matched against the day the interval STARTS, never against the day each event was logged.",
            NonEventWindowGate.StartDayIgnored
                => $"Nothing is counted: the interval's start day {Day(plan.StartDay)} matches the ignore date {IgnoreEntry(plan)}. " +
                    "Ignore dates are matched against the interval's start day, never against the day each event was logged.",
            NonEventWindowGate.MonthlyClearedDisabled
                => "Nothing is counted for the rest of this period: the Clear Time falls inside it ('Ignore errors until next period').",
            NonEventWindowGate.NoWindow => plan.NoWindowReason switch
            {
                NoWindowReason.SlidingWindowNotWarmed
                    => $"No window yet: less than one sliding time span has passed since the lookback start, so the sliding window is not established.",
                NoWindowReason.SlidingWindowClearedDisabled
                    => $"No window yet: less than one sliding time span has passed since the Clear Time, so the sliding window is not established.",
                NoWindowReason.OutsideSlidingWindow
                    => "No window now: the sliding window is outside its active range (from the interval's Start until its End plus the sliding span). Nothing is evaluated until it is active again.",
                NoWindowReason.LookbackExcludesStartDay
                    => $"No window: the 'Search time span' ({searchTimeSpan}) does not reach back to the configured start day ({interval?.Start?.DayOfWeek} {interval?.Start?.Time}). Lengthen the search time span, or the interval is evaluated only when the start day falls inside it.",
                NoWindowReason.ClearExcludesStartDay
                    => $"No window: no start day ({interval?.Start?.DayOfWeek} {interval?.Start?.Time}) has occurred since the Clear Time.",
                _ when interval?.Type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays
                    => $"No window today: {now.DayOfWeek} is not one of the selected weekdays ({interval.DaysOfWeek?.Selected}).",
                _ => "No window: no start day falls inside the lookback."
            },
            _ => string.Empty
        };
    }

    /// <summary>The gate's reason as the same little block of text the cycle logs, for the diagnostics file.</summary>
    public static string GateLogText(
        NonEventDiagnosticsFamily family,
        NonEventWindowPlan plan,
        NonEventView view,
        PartialInterval interval)
    {
        // The gate is translated back to the no-window reason the cycle uses, and the cycle's own
        // log-text builder then formats it. A NoWindow plan without a reason passes the enum
        // default, and any gate that counts passes None.
        return NonEventCountEvaluation.NoWindowLogText(new NonEventMonitoringUnionType
        {
            // One mapping, not a copy of it: the skip reason a diagnostics file carries
            // cannot drift from the one the cycle logged.
            NoWindowReason = plan.Gate switch
            {
                NonEventWindowGate.ClearedDisabled => NoWindowReason.ClearedDisabled,
                NonEventWindowGate.StartDayIgnored when family == NonEventDiagnosticsFamily.FullInterval
                    => NoWindowReason.StartDayIgnored,
                NonEventWindowGate.StartDayIgnored => NoWindowReason.IntervalStartDateIgnored,
                NonEventWindowGate.MonthlyClearedDisabled => NoWindowReason.MonthlyClearedDisabled,
                NonEventWindowGate.NoWindow => plan.NoWindowReason ?? default,
                _ => NoWindowReason.None
            },
            LookbackTimeSpan = view.TimeConfiguration?.TimeSpan,
            StartDayOfWeek = interval?.Start?.DayOfWeek,
            StartTime = interval?.Start?.Time,
            IgnoredStartDate = plan.IgnoredDate is { } d ? d.Resolved : null
        });
    }

    /// <summary>
    /// Evaluates one count exactly as the cycle would, so a graph that shows its own
    /// verdict cannot disagree with the monitoring by construction.
    /// </summary>
    public static (ResourceStatusCodeDto Status, string Text) Evaluate(long count, MinMax warning, MinMax error, DateTimeOffset windowEnd, DateTimeOffset now)
    {
        // Only the count, the thresholds, the window end and now carry data here; the other
        // arguments are left blank or zero. The result and the status text both come from the
        // cycle's own methods.
        var result = NonEventCountEvaluation.BuildCountResult(
            string.Empty,
            string.Empty,
            null,
            null,
            0,
            Guid.Empty,
            count,
            warning,
            error,
            windowEnd,
            now);

        var status = NonEventCountEvaluation.EvaluateCount(count, result, out var statusText);
        return (status, statusText);
    }

    /// <summary>
    /// What the evaluation becomes at the window's end if no more events arrive.
    /// Empty when the window has closed or the verdict would not change.
    /// </summary>
    public static string WindowOpenNotice(string spanName, string units, long count, MinMax warning, MinMax error, DateTimeOffset windowEnd, DateTimeOffset now)
    {
        // A window that has already closed has no later verdict to predict, so no notice is given.
        if (windowEnd <= now)
        {
            return string.Empty;
        }

        // The same count is evaluated twice, once at now and once as if the evaluation ran at the
        // window's end. The notice appears only when the status or its text differs between the
        // two.
        var (current, currentText) = Evaluate(count, warning, error, windowEnd, now);
        var (atWindowEnd, atWindowEndText) = Evaluate(count, warning, error, windowEnd, windowEnd);
        if (atWindowEnd == current && atWindowEndText == currentText)
        {
            return string.Empty;
        }

        return $"This {spanName.ToLowerInvariant()} is still running until the {spanName} End shown above, and too few {units} are not alerted before then. " +
            $"If no more {units} arrive, it becomes {atWindowEnd} at the End: {atWindowEndText}";
    }

    /// <summary>
    /// Names the Log View's time interval configuration when the URI selects one of its
    /// presets, or the refusal when the configuration allows no detailed time search.
    /// Empty when neither applies.
    /// </summary>
    public static string PresetTimeIntervalNotice(int? timeIntervalId, TimeIntervalConfig config)
    {
        // A refusal is checked before a preset, so a configuration that both refuses and selects a
        // preset gets the refusal text.
        if (PresetTimeIntervalGuardHelper.RefusesAgentWindow(timeIntervalId, config))
        {
            return RefusedWindowNotice(config);
        }

        if (!PresetTimeIntervalGuardHelper.SelectsPreset(timeIntervalId, config))
        {
            return string.Empty;
        }

        // SelectsPreset has returned true at this point, and the code relies on that to treat the
        // id as present.
        var id = timeIntervalId!.Value;
        var preset = config.TimeIntervals?.FirstOrDefault(t => t.TimeIntervalId == id);
        // When the id matches no configured preset, the texts below fall back to naming only the
        // id.
        var presetRange = preset is null ? null : "the last " + PresetRange(preset);

        var selects = presetRange is null
            ? $"The Log View API URI selects one of the Log View's preset time intervals (TimeIntervalId {id.ToString(CultureInfo.InvariantCulture)}), so Gallerel searches that preset, ending now, instead of the window the agent asks for."
            : $"The Log View API URI selects the Log View's preset time interval '{presetRange}' (TimeIntervalId {id.ToString(CultureInfo.InvariantCulture)}), so Gallerel searches {presetRange}, ending now, instead of the window the agent asks for.";

        var named = presetRange ?? "the preset";
        var presets = presetRange is null
            ? "Preset time intervals are user-defined in the Log View's time interval configuration, for example the last 15 minutes."
            : "Preset time intervals are user-defined in the Log View's time interval configuration.";
        // The advice depends on whether the configuration allows detailed time search. If it does
        // not, an administrator has to allow it first, before a custom From/To can be copied.
        var detailed = config.AllowDetailedTimeSearch
            ? "To make the agent count its own window, copy the API URI from a Log View search with a custom From/To time instead of a preset."
            : $"To make the agent count its own window, an administrator must first allow detailed time search in the Log View's time interval configuration '{config.Name}', and the API URI must then be copied from a Log View search with a custom From/To time instead of a preset.";

        return $"This configuration cannot be evaluated. {selects} The agent does not count {named} in place of its own interval: whenever it would search, it reports the Resource UNAVAILABLE instead. {presets} {detailed}";
    }

    /// <summary>
    /// Names the refusal for a Log View that allows no specific From/To.
    /// </summary>
    public static string RefusedWindowNotice(TimeIntervalConfig config)
    {
        // Throws ArgumentNullException on a null configuration, because the text names the
        // configuration.
        ArgumentNullException.ThrowIfNull(config);

        return $"This configuration cannot be evaluated. The Log View's time interval configuration '{config.Name}' does not allow detailed time search, so Gallerel refuses a search for the window the agent asks for, and the agent reports the Resource UNAVAILABLE. To make the agent count its own window, an administrator must allow detailed time search in '{config.Name}'.";
    }

    /// <summary>The diagnostics file's log text for that refusal, per family.</summary>
    public static string PresetTimeIntervalLogText(NonEventDiagnosticsFamily family)
    {
        // The monthly family uses its own heading and hint, but both families pass the same preset
        // failure reason to the composer.
        return family == NonEventDiagnosticsFamily.MonthlyInterval
            ? EvaluationErrorText.Compose("Could not complete the monthly evaluation", "Review the diagnostics files for more information.", FlowSearchFailureReason.PresetTimeInterval)
            : EvaluationErrorText.Compose("Could not complete the search", "Please review the diagnostics files for additional information or contact the System Administrator", FlowSearchFailureReason.PresetTimeInterval);
    }

    /// <summary>Events that fall inside a block, newest first.</summary>
    public static List<FlowSearchResultEvent> EventsInBlock(IEnumerable<FlowSearchResultEvent> events, Block block)
    {
        // Both bounds are inclusive. This gives no double listing because the blocks from
        // CreateTimeline never share an instant. Events outside every block, for example older
        // than the axis start, are returned by no block.
        return events
            .Where(e => e.LogDateTime >= block.From && e.LogDateTime <= block.To)
            .OrderByDescending(e => e.LogDateTime)
            .ToList();
    }

    /// <summary>
    /// The notice above the blocks when the preset search succeeded: one query returned
    /// the events, and each block lists only those logged inside it.
    /// </summary>
    public static string PresetEventsNotice(long total, int fetched, int placed)
    {
        var shownText = fetched.ToString(CultureInfo.InvariantCulture);
        // Example: total 250, fetched 100 and placed 93 gives "the 100 most recent of its 250
        // events", followed by "Not shown: 7". With a total of 80 and 80 fetched, the "all"
        // wording is used instead.
        var head = total <= fetched
            ? $"The blocks below come from one search of the preset, which returned all {shownText} of its events; each block counts and lists only those logged inside it."
            : $"The blocks below come from one search of the preset, which returned the {shownText} most recent of its {total.ToString(CultureInfo.InvariantCulture)} events; each block counts and lists only those logged inside it, so the preset may hold more events for a block than it shows.";

        // Events returned by the search but outside every block would otherwise vanish from the
        // page without any mention, so they are counted here.
        var unplaced = fetched - placed;
        if (unplaced > 0)
        {
            head += $" Not shown: {unplaced.ToString(CultureInfo.InvariantCulture)} returned event(s) logged outside every block.";
        }

        // Every preset events notice ends with the same sentence that closes the grouped notice
        // above.
        return $"{head} {CountedUnderPreset}";
    }

    /// <summary>The per-block line when more events landed in the block than it shows.</summary>
    public static string PresetMoreNotice(int placed, int shown)
    {
        // placed counts the events that landed in the block and shown counts the rows displayed;
        // the caller supplies both.
        return $"Showing the {shown.ToString(CultureInfo.InvariantCulture)} most recent of the {placed.ToString(CultureInfo.InvariantCulture)} returned events logged inside this block.";
    }

    /// <summary>
    /// The preset's own range as the agent would say it, built from the unit's enum name;
    /// a singular quantity drops the plural ("1 hour", not "1 hours").
    /// </summary>
    private static string PresetRange(TimeInterval preset)
    {
        // Example: an enum value named Hours with a quantity of 1 gives "1 hour", while Minutes
        // with a quantity of 15 gives "15 minutes". Only a trailing "s" is removed.
        var unit = preset.Unit.ToString().ToLowerInvariant();
        if (preset.Quantity == 1 && unit.EndsWith('s'))
        {
            unit = unit[..^1];
        }

        return $"{preset.Quantity.ToString(CultureInfo.InvariantCulture)} {unit}";
    }

    /// <summary>The status icon for an evaluation, shared by the page and the export.</summary>
    public static string EvaluationIcon(ResourceStatusCodeDto status) => status switch
    {
        ResourceStatusCodeDto.ERROR => "far fa-fw fa-times-circle text-danger",
        ResourceStatusCodeDto.Warning => "far fa-fw fa-triangle-exclamation text-warning",
        ResourceStatusCodeDto.Unavailable => "far fa-fw fa-circle-question text-secondary",
        _ => "far fa-fw fa-circle-check text-success"
    };

    /// <summary>A threshold boundary spelled for a person: -1 (or a minimum of 0) means nothing is enforced there, and a bare "-1" reads as a number rather than an absence.</summary>
    public static string ThresholdDisplay(MinMax threshold)
    {
        // A null threshold counts as -1 on both sides and reads "no minimum, no maximum". A
        // minimum of 0 also reads "no minimum", while a maximum of 0 still reads "max 0". For
        // example min 3 and max -1 give "min 3, no maximum".
        var min = threshold?.Min ?? -1;
        var max = threshold?.Max ?? -1;
        var minText = min is -1 or 0 ? "no minimum" : $"min {min.ToString(CultureInfo.InvariantCulture)}";
        var maxText = max == -1 ? "no maximum" : $"max {max.ToString(CultureInfo.InvariantCulture)}";
        return minText + ", " + maxText;
    }

    /// <summary>
    /// Says how much of the searched window the rows below show, so a wall of identical
    /// rows is never mistaken for the whole count.
    /// </summary>
    public static string MoreNotice(long count, int shown, int alreadyListed)
    {
        var countText = count.ToString(CultureInfo.InvariantCulture);
        var shownText = shown.ToString(CultureInfo.InvariantCulture);

        // With nothing already listed, the rows are simply the newest of the count, so the Log
        // View is always suggested for the rest.
        if (alreadyListed <= 0)
        {
            return $"Showing the {shownText} most recent of {countText} events; open the block in the Log View for the rest.";
        }

        // Points to the Log View only when the count holds more than the shown and left-out rows.
        var text = $"Showing {shownText} of {countText} events; {alreadyListed.ToString(CultureInfo.InvariantCulture)} already listed in a block above are left out.";
        // Example: count 40, shown 10 and 5 already listed gives 40 > 15, so the pointer is added.
        // Count 12, shown 10 and 2 already listed gives 12 > 12, which is false, so it is not.
        return count > shown + alreadyListed ? $"{text} Open the block in the Log View for the rest." : text;
    }

    /// <summary>Sorted newest first; events already listed in another block are left out.</summary>
    public static List<NonEventDiagnosticsEvent> CreateRows(IEnumerable<FlowSearchResultEvent> events, HashSet<Guid> listed)
    {
        var rows = new List<NonEventDiagnosticsEvent>();

        // The events are sorted here, so the caller's order does not matter. Ties on log time keep
        // the order the events came in.
        foreach (var eventResult in events.OrderByDescending(e => e.LogDateTime))
        {
            // HashSet.Add returns false for an id already seen, and the set lives across calls, so
            // an event listed in a newer block is skipped in later ones. Events with an empty id
            // are never added to the set, so they are never treated as duplicates.
            if (eventResult.EventId != Guid.Empty && !listed.Add(eventResult.EventId))
            {
                continue;
            }

            rows.Add(new NonEventDiagnosticsEvent
            {
                // ISO 8601 with the offset, so the file says unambiguously which moment
                // each row is.
                LogDateTime = eventResult.LogDateTime.ToString("o", CultureInfo.InvariantCulture),
                LogDateTimeUtc = eventResult.LogDateTime.UtcDateTime.ToString("u", CultureInfo.InvariantCulture),
                // The search stripped the Nak/Ack marker so the Message Type facet
                // could find the event: read the marker back, so a negative
                // acknowledgement is told apart.
                MessageTypeName = AckNakHelper.MessageTypeNameOf(eventResult) ?? string.Empty,
                EndpointName = eventResult.EndPoint != null ? eventResult.EndPoint.Name ?? string.Empty : eventResult.EndpointName ?? string.Empty,
                EndpointUri = eventResult.EndPoint != null ? eventResult.EndPoint.URI ?? string.Empty : eventResult.EndpointUri ?? string.Empty,
                LogAgentName = eventResult.LogAgent?.Name ?? string.Empty,
                ApplicationInterchangeId = eventResult.ApplicationInterchangeId ?? string.Empty
            });
        }

        return rows;
    }

    private static string Day(DateTime? day)
    {
        // Invariant culture keeps the weekday name in English whatever the server culture is. A
        // null day reads "(unknown)".
        return day is { } value ? value.ToString("yyyy-MM-dd (dddd)", CultureInfo.InvariantCulture) : "(unknown)";
    }

    private static string IgnoreEntry(NonEventWindowPlan plan)
    {
        // The entry as configured, its template, is shown when present; otherwise the date it
        // resolved to is shown. Either way it is quoted.
        return plan.IgnoredDate is { } match ? $"'{match.Template ?? match.Resolved.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}'" : "(unknown)";
    }

    private static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b)
    {
        // Ties return the first argument; both values are equal instants then, so the choice does
        // not change the axis.
        return a <= b ? a : b;
    }

    /// <summary>A labelled instant. Markers that coincide are merged before they are returned.</summary>
    public sealed record Marker(DateTimeOffset At, string Label, string Explanation, string Icon);

    /// <summary>
    /// One contiguous stretch of the axis and its verdict.
    /// </summary>
    public sealed record Block(
        DateTimeOffset From,
        DateTimeOffset To,
        bool Counted,
        string VerdictLabel,
        string Reason,
        bool IsFutureTail);

    /// <summary>The timeline section rendered on the page: real instants and real verdicts.</summary>
    public sealed record Timeline(IReadOnlyList<Marker> Markers, IReadOnlyList<Block> Blocks);
}
