/*
 * Builds Mermaid flowcharts that trace why a full, partial or monthly interval produced its
 * result. Each public method works out a true-or-false value for each gate, such as a Clear Time,
 * an ignore date, sliding-window warm-up or whether a window exists. It puts those gates, in
 * order, into a list of NonEventDecisionGate. It then passes the list to
 * NonEventDecisionFlowchart.Create, together with the evaluated count, thresholds from
 * CreateThresholds, the window end and the current instant. Instants are converted to host local
 * time through the CycleClock and formatted with the invariant culture, so the text does not
 * change with the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.Helpers.Mermaid;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Mermaid <c>flowchart</c> blocks that explain, step by step, why a non-event
/// pipeline rendered the text and severity that it did. One diagram type per
/// interval pattern; each keeps the exact gate API expected by
/// <see cref="NonEventDecisionFlowchart"/> while wording stays local to interval code.
/// </summary>
public static class IntervalDecisionDiagrams
{
    /// <summary>
    /// Gives the weekday, day, month abbreviation and 24-hour time, with no year and no seconds.
    /// </summary>
    private const string TimeFormat = "ddd dd MMM HH:mm";

    /// <summary>
    /// The whole-window interval (<c>Default</c>): one explicit start through
    /// the delay that makes the result final.
    /// </summary>
    public static MermaidDiagram CreateFullInterval(
        string title,
        CycleClock clock,
        DateTimeOffset from,
        DateTimeOffset to,
        DateTimeOffset? clearDate,
        List<IgnoreDate> ignoreDates,
        long evaluatedCount,
        MinMax warning,
        MinMax error)
    {
        // A clear date can only move the start later, never earlier. With from 08:00, a clear at
        // 10:00 gives 10:00, while a clear at 06:00 keeps 08:00.
        var effectiveFrom = clearDate is { } cleared && from < cleared ? cleared : from;
        // When the clear date lands exactly on the window's end, the search
        // window is empty too, so there is nothing to report after all.
        var lookbackCleared = effectiveFrom != from && to <= effectiveFrom;

        // The full interval has a single start, so the local effective start is passed as both
        // arguments of the ignore-date match.
        var effectiveFromLocal = clock.LocalOf(effectiveFrom);
        var ignoredDate = NonEventsHelper.MatchIgnoredDate(ignoreDates, effectiveFromLocal, effectiveFromLocal);

        // The Clear Time gate is listed before the ignore-date gate.
        var gates = new List<NonEventDecisionGate>
        {
            ClearTimeGate(clock, clearDate, lookbackCleared, "OK: not monitored, the Clear Time is more recent than the search time span"),
            IgnoreDateGate(effectiveFromLocal.DateTime, ignoredDate)
        };

        // The full window ends at evaluation time, so `to` is passed as both the window end and
        // now, and is labelled "now".
        return NonEventDecisionFlowchart.Create(new NonEventDecisionInput(
            title,
            gates,
            evaluatedCount,
            CreateThresholds(warning, error),
            to,
            to,
            "now"));
    }

    /// <summary>
    /// The partial interval (<c>Week</c>, <c>Days of week</c>, <c>Days over
    /// multiple weeks</c>): a gate per way of deciding that nothing counts.
    /// </summary>
    public static MermaidDiagram CreatePartialInterval(
        string title,
        PartialInterval interval,
        CycleClock clock,
        DateTimeOffset lookbackFrom,
        List<IgnoreDate> ignoreDates,
        PartialIntervalWindowResolver.PartialWindowResolution? evaluation,
        long evaluatedCount)
    {
        ArgumentNullException.ThrowIfNull(interval);

        // The clock's UTC time is wrapped with a zero offset, so it compares directly with the
        // other instants.
        var now = new DateTimeOffset(clock.Utc, TimeSpan.Zero);

        // A clear date at or before the lookback start has no effect.
        var clearInLookback = interval.ClearDate is not null
            && lookbackFrom < interval.ClearDate.Value;

        // Monitoring stops only while the clear date is still now or in the future. A clear date
        // inside the lookback that has already passed instead moves the start up to it.
        var lookbackCleared = clearInLookback
            && now <= interval.ClearDate!.Value;

        // For example, a lookback from 06:00 with a clear date at 09:00 that has passed evaluates
        // from 09:00.
        var effectiveFrom = clearInLookback ? interval.ClearDate!.Value : lookbackFrom;

        // Nothing to evaluate while the sliding window has not elapsed since
        // the start (per the Interval type Sliding window).
        var beforeSlidingWindow = !lookbackCleared && IsSliding(interval.Type)
                                  && PartialIntervalWindowResolver.IsSlidingWindowNotWarmed(interval, clock, effectiveFrom);
        var gates = new List<NonEventDecisionGate>
        {
            ClearTimeGate(clock, interval.ClearDate, lookbackCleared, "OK: not monitored until the Clear Time")
        };
        // Only the two sliding types get the warm-up gate, so other partial types show one gate
        // fewer.
        if (IsSliding(interval.Type))
        {
            gates.Add(new NonEventDecisionGate(
                $"Less than {DescribeFloating(interval)} of history for the sliding window?",
                "OK: the sliding window is not active yet",
                beforeSlidingWindow,
                DisabledEndsPath: true));
        }

        // When an earlier gate has already stopped the path, no start day is looked up. The
        // ignore-date gate then shows generic wording and does not fire.
        var cleared = lookbackCleared || beforeSlidingWindow;
        var startDay = cleared
            ? (DateTime?)null
            : PartialIntervalWindowResolver.MostRecentStartDay(interval, clock, effectiveFrom);
        // Unlike the full interval, the match here is given the local current time and the
        // resolved start day.
        var ignoredDate = startDay is { } day
            ? NonEventsHelper.MatchIgnoredDate(ignoreDates, clock.LocalNow, day)
            : null;
        gates.Add(IgnoreDateGate(startDay, ignoredDate));

        // A missing resolution is treated as NoStartDay, which selects the "no start day" wording
        // below.
        var outcome = evaluation?.Outcome ?? PartialIntervalWindowResolver.PartialWindowOutcome.NoStartDay;
        // The window gate can fire only when none of the earlier gates did, so a single cause is
        // reported.
        var slidingWindowClosed = !cleared && ignoredDate is null;
        // This gate fires for any outcome other than Resolved. Its DisabledEndsPath is false,
        // unlike the other gates.
        gates.Add(new NonEventDecisionGate(
            "Window to evaluate this cycle?",
            outcome == PartialIntervalWindowResolver.PartialWindowOutcome.OutsideSlidingWindow
                ? "OK: outside the sliding window"
                : "OK: no start day this cycle",
            slidingWindowClosed && outcome != PartialIntervalWindowResolver.PartialWindowOutcome.Resolved,
            DisabledEndsPath: false));

        // When the window is resolved, its end can be later than now. Otherwise the diagram uses
        // now.
        var windowEnd = evaluation is { Resolved: true } resolved ? resolved.Window.To : now;
        return NonEventDecisionFlowchart.Create(new NonEventDecisionInput(
            title,
            gates,
            evaluatedCount,
            CreateThresholds(interval.Warning, interval.Error),
            windowEnd,
            now,
            DescribeWindowEnd(clock, windowEnd)));
    }

    /// <summary>The monthly interval: one gate for a suppressed period, the rest is the window itself.</summary>
    public static MermaidDiagram CreateMonthlyInterval(
        string title,
        MonthlyInterval monthly,
        CycleClock clock,
        (DateTimeOffset From, DateTimeOffset To) window,
        bool suppressedInPeriod,
        long count)
    {
        ArgumentNullException.ThrowIfNull(monthly);

        // Whether the Clear Time falls inside this period is decided by the caller and passed in
        // as suppressedInPeriod.
        var gates = new List<NonEventDecisionGate>
        {
            new(
                $"Clear Time {DescribeClearTime(clock, monthly.ClearDateTime)} inside this period?",
                "OK: not monitored for the rest of the month",
                suppressedInPeriod,
                DisabledEndsPath: true)
        };

        return NonEventDecisionFlowchart.Create(new NonEventDecisionInput(
            title,
            gates,
            count,
            CreateThresholds(monthly.Warning, monthly.Error),
            window.To,
            new DateTimeOffset(clock.Utc, TimeSpan.Zero),
            DescribeWindowEnd(clock, window.To)));
    }

    /// <summary>
    /// A missing Min or Max becomes -1, and a missing log text stays null.
    /// </summary>
    private static NonEventThresholds CreateThresholds(MinMax? warning, MinMax? error)
        => new(
            warning?.Min ?? -1,
            warning?.Max ?? -1,
            error?.Min ?? -1,
            error?.Max ?? -1,
            warning?.LogText,
            error?.LogText);

    /// <summary>
    /// Shared by the full and partial diagrams. Only the stop text and the computed disabling flag
    /// differ between them.
    /// </summary>
    private static NonEventDecisionGate ClearTimeGate(
        CycleClock clock,
        DateTimeOffset? clearDate,
        bool disables,
        string stopText)
        => new(
            $"Clear Time {DescribeClearTime(clock, clearDate)} at or after now?",
            stopText,
            disables,
            DisabledEndsPath: true);

    /// <summary>
    /// The question and the stop text fall back to generic wording when there is no start day or no
    /// match. The gate fires exactly when a match exists.
    /// </summary>
    private static NonEventDecisionGate IgnoreDateGate(DateTime? startDay, IgnoreDateMatch? ignored)
        => new(
            startDay is { } day
                ? $"Start day {NonEventsHelper.FormatIgnoreDay(day)} on the ignore list?"
                : "Start day on the ignore list?",
            ignored is { } match
                ? $"OK: not monitored, ignore date {NonEventsHelper.DescribeIgnoreDate(match)}"
                : "OK: not monitored, ignore date",
            ignored is not null,
            DisabledEndsPath: true);

    /// <summary>
    /// Shows "(none set)" when there is no clear date.
    /// </summary>
    private static string DescribeClearTime(CycleClock clock, DateTimeOffset? clearDate)
        => clearDate is { } cleared
            ? clock.InstantToLocal(cleared).ToString(TimeFormat, CultureInfo.InvariantCulture)
            : "(none set)";

    /// <summary>The end of the resolved window (which can be a day ahead of now).</summary>
    private static string DescribeWindowEnd(CycleClock clock, DateTimeOffset end)
    {
        // Rounding up keeps the shown minute from being one too early. For example, 14:59:59.5
        // becomes 15:00:00 and is shown as 15:00, not 14:59.
        static DateTime RoundUpToSecond(DateTime value)
        {
            // This is the part of the time below a whole second. Zero means the value is already
            // on a second, and it is returned unchanged.
            var remainder = value.Ticks % TimeSpan.TicksPerSecond;
            return remainder == 0 ? value : new DateTime(value.Ticks - remainder + TimeSpan.TicksPerSecond);
        }

        return RoundUpToSecond(clock.InstantToLocal(end)).ToString(TimeFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// When FloatingTimeSpan does not parse as a TimeSpan, the raw setting is shown as it stands,
    /// or an empty string if it is null.
    /// </summary>
    private static string DescribeFloating(PartialInterval interval)
        => TimeSpan.TryParse(interval.FloatingTimeSpan, CultureInfo.InvariantCulture, out var span)
            ? span.ToReadableString()
            : interval.FloatingTimeSpan ?? string.Empty;

    /// <summary>
    /// Both sliding types count here: the single-window type and the multiple-days type.
    /// </summary>
    private static bool IsSliding(PartialIntervalType type)
        => type is PartialIntervalType.SlidingWindow
            or PartialIntervalType.SlidingWindowMultipleDays;
}
