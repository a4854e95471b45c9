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
/// Gantt diagrams of how an interval's settings map onto the calendar.
/// </summary>
public static partial class IntervalTimelineDiagrams
{
    /// <summary>
    /// Days either side of today for a partial interval: a week back and a
    /// week ahead.
    /// </summary>
    public const int PartialIntervalDaysEitherSide = 7;

    /// <summary>How many days ahead to scan for the next monthly period that exists.</summary>
    private const int MonthlyLookAheadDays = 62;

    private const string DayFormat = "ddd dd MMM";

    /// <summary>
    /// The days a partial interval could run on, each with its window and
    /// muted when it is an ignore date, plus the window evaluated this cycle
    /// and a marker for the Clear Time when it falls inside the charted range.
    /// </summary>
    public static MermaidDiagram CreatePartialInterval(
        string name,
        PartialInterval interval,
        CycleClock clock,
        PartialIntervalWindowResolver.PartialWindowResolution? evaluation,
        DateTimeOffset? clearDate,
        List<IgnoreDate> ignoreDates)
    {
        ArgumentNullException.ThrowIfNull(interval);

        // clock.Utc is wrapped with a zero offset, so now is the UTC instant of this cycle.
        var now = new DateTimeOffset(clock.Utc, TimeSpan.Zero);

        // The rows show the configured window; the evaluated row shows the
        // window the resolution picked.
        var partialInterval = ConfiguredWindowOf(interval);

        var rows = new List<IntervalGanttRow>();
        DateTime? evaluatedDay = null;

        // 15 local days: seven before today, today, and seven after.
        for (var offset = -PartialIntervalDaysEitherSide; offset <= PartialIntervalDaysEitherSide; offset++)
        {
            var day = clock.Local.Date.AddDays(offset);
            // Only days on which the interval can start get a row; the one-day range ending on the
            // day tests that day alone.
            var startDays = PartialIntervalWindowResolver.GetStartDays(interval, day.AddDays(-1), day, day);
            if (startDays.Count == 0)
            {
                continue;
            }

            // The evaluated day is the one whose window, taken from the
            // interval as configured, matches the resolved window.
            if (evaluation is { } resolved
                && HasWindow(resolved)
                && PartialIntervalWindowResolver.CreatePartialIntervalSearchData(interval, day, clock) == resolved.Window)
            {
                evaluatedDay = day;
            }

            var window = PartialIntervalWindowResolver.CreatePartialIntervalSearchData(partialInterval, day, clock);
            var ignored = IsIgnored(ignoreDates, clock, day);
            rows.Add(new IntervalGanttRow(
                "Interval windows",
                ignored ? $"{Day(day)}, ignore date" : Day(day),
                window.From,
                window.To,
                ignored));
        }

        // The evaluated row is added only when a charted day matched the resolution; a window
        // starting outside the 15 days is not shown.
        if (evaluation is { } result && evaluatedDay is { } today)
        {
            var ignored = IsIgnored(ignoreDates, clock, today);
            var label = ignored
                ? "Ignore date, not evaluated"
                : DescribeEvaluation(interval, result, now);
            rows.Add(new IntervalGanttRow(
                "Evaluated this cycle",
                label,
                result.Window.From,
                result.Window.To,
                ignored));
        }

        // The range runs from local midnight seven days back to local midnight after the last
        // charted day, converted to instants for comparison.
        var rangeStart = clock.LocalToInstant(clock.Local.Date.AddDays(-PartialIntervalDaysEitherSide));
        var rangeEnd = clock.LocalToInstant(clock.Local.Date.AddDays(PartialIntervalDaysEitherSide + 1));
        // A Clear Time outside the charted range gets no marker; the range end is exclusive.
        if (clearDate is { } cleared && cleared >= rangeStart && cleared < rangeEnd)
        {
            rows.Add(new IntervalGanttRow(
                "Clear Time",
                now <= cleared ? "Clear Time, not evaluated until then" : "Clear Time",
                cleared,
                To: null,
                Muted: true));
        }

        return IntervalGanttDiagram.Create(name, clock, rows);
    }

    /// <summary>
    /// Whether the resolution names a window at all. <c>OutsideSlidingWindow</c>
    /// still carries one.
    /// </summary>
    private static bool HasWindow(PartialIntervalWindowResolver.PartialWindowResolution resolution)
        => resolution.Outcome is PartialIntervalWindowResolver.PartialWindowOutcome.Resolved
            or PartialIntervalWindowResolver.PartialWindowOutcome.OutsideSlidingWindow;

    /// <summary>
    /// The same one-month-at-a-time windows the evaluation uses, marking the
    /// Clear Time muting the ones it lands in (an ignore date is a per-run
    /// skip of a day, not a property of a period, so it is not shown here).
    /// </summary>
    public static MermaidDiagram CreateMonthlyInterval(
        string name,
        MonthlyInterval monthly,
        CycleClock clock,
        (DateTimeOffset From, DateTimeOffset To) window,
        bool suppressedInPeriod)
    {
        ArgumentNullException.ThrowIfNull(monthly);

        // The current period always, then the next one when one starts inside
        // the look-ahead.
        var rows = new List<IntervalGanttRow>
        {
            new(
                "Monthly periods",
                DescribePeriod(monthly, clock, window) + (suppressedInPeriod ? ", suppressed" : string.Empty),
                window.From,
                window.To,
                suppressedInPeriod),
        };

        // The next period is shown only when one is found inside the look-ahead.
        if (NextMonthlyWindow(monthly, clock, window) is { } next)
        {
            rows.Add(new IntervalGanttRow(
                "Monthly periods",
                $"Next: {DescribePeriod(monthly, clock, next)}",
                next.From,
                next.To,
                Muted: false));
        }

        // A Clear Time at or before the period start affects nothing here and gets no marker.
        if (monthly.ClearDateTime is { } cleared && cleared > window.From)
        {
            // When the Clear Time suppresses this period, a bar from it up to a
            // month after the period's start, then the Clear Time marker itself.
            if (suppressedInPeriod)
            {
                // The muted bar ends one month after the period start on the host calendar.
                rows.Add(new IntervalGanttRow(
                    "Clear Time",
                    "Suppressed until the next period",
                    cleared,
                    clock.AddMonthsOnHostCalendar(window.From, 1),
                    Muted: true));
            }

            rows.Add(new IntervalGanttRow("Clear Time", "Clear Time", cleared, null, Muted: true));
        }

        return IntervalGanttDiagram.Create(name, clock, rows);
    }

    /// <summary>
    /// The first resolvable period that starts after <paramref name="current"/>,
    /// found by walking forward one day at a time. Null when none starts
    /// inside the look-ahead.
    /// </summary>
    private static (DateTimeOffset From, DateTimeOffset To)? NextMonthlyWindow(
        MonthlyInterval monthly,
        CycleClock clock,
        (DateTimeOffset From, DateTimeOffset To) current)
    {
        for (var days = 1; days <= MonthlyLookAheadDays; days++)
        {
            // Midday local time is used for each probed day, keeping the probe clear of the day's
            // edges where a DST shift could move it to another date.
            var instant = clock.LocalToInstant(clock.Local.Date.AddDays(days).AddHours(12));
            if (MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, clock.At(instant.UtcDateTime))
                    is { } period
                && period.From > current.From && period.To > period.From)
            {
                return period;
            }
        }

        return null;
    }

    private static string DescribePeriod(
        MonthlyInterval monthly,
        CycleClock clock,
        (DateTimeOffset From, DateTimeOffset To) window)
        => string.Format(
            CultureInfo.InvariantCulture,
            "Day {0} to {1}: {2} to {3}",
            monthly.StartDay,
            monthly.EndDay,
            clock.InstantToLocal(window.From).ToString("dd MMM", CultureInfo.InvariantCulture),
            clock.InstantToLocal(window.To).ToString("dd MMM", CultureInfo.InvariantCulture));

    private static string DescribeEvaluation(
        PartialInterval interval,
        PartialIntervalWindowResolver.PartialWindowResolution resolution,
        DateTimeOffset now)
    {
        if (resolution.Outcome == PartialIntervalWindowResolver.PartialWindowOutcome.OutsideSlidingWindow)
        {
            return "Outside the sliding window, not evaluated";
        }

        // A sliding window that ends exactly at now is the trailing span, so it is described as
        // the last span up to now.
        if (IsSliding(interval.Type) && resolution.Window.To == now)
        {
            var floating = TimeSpan.TryParse(
                    interval.FloatingTimeSpan,
                    CultureInfo.InvariantCulture,
                    out var span)
                ? span.ToReadableString()
                : interval.FloatingTimeSpan;
            return $"Last {floating} up to now, all thresholds apply";
        }

        // An open window still waiting for its end has only its Max thresholds decided; Min ones
        // wait until it closes.
        return now >= resolution.Window.To
            ? "Closed, all thresholds apply"
            : "Open, Min thresholds wait for the end";
    }

    /// <summary>
    /// The interval to chart. For a sliding window that is the configured time
    /// window without the sliding behaviour, which is carried by the evaluated bar.
    /// </summary>
    private static PartialInterval ConfiguredWindowOf(PartialInterval interval)
        => interval.Type switch
        {
            PartialIntervalType.SlidingWindow => new PartialInterval
            {
                Type = PartialIntervalType.Default,
                Start = interval.Start,
                End = interval.End,
            },
            PartialIntervalType.SlidingWindowMultipleDays => new PartialInterval
            {
                Type = PartialIntervalType.MultipleDays,
                Start = interval.Start,
                End = interval.End,
                DaysOfWeek = interval.DaysOfWeek,
            },
            _ => interval,
        };

    private static bool IsSliding(PartialIntervalType type)
        => type is PartialIntervalType.SlidingWindow
            or PartialIntervalType.SlidingWindowMultipleDays;

    private static string Day(DateTime day)
        => day.ToString(DayFormat, CultureInfo.InvariantCulture);
}
