using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Resolves the evaluation window for a partial interval using the cycle's
/// <see cref="CycleClock"/>. Configured start/end times are wall-clock values on the
/// candidate start day and are converted to UTC instants through the cycle clock.
///
/// The rule shapes, all producing a UTC [From, To] as DateTimeOffset:
/// - Partial / multiple-days: the candidate start day's [start, end] period.
/// - Sliding-window shapes: the part of the floating time span that lies inside the
///   configured period, or the period itself flagged as outside when "now" is not within it.
/// </summary>
public static class PartialIntervalWindowResolver
{
    /// <summary>
    /// Result of resolving the evaluation window.
    /// </summary>
    /// <param name="From">The lower bound of the evaluation window (UTC instant).</param>
    /// <param name="To">The upper bound of the evaluation window (UTC instant).</param>
    /// <param name="Outside">True when "now" lies outside the configured sliding-window period.</param>
    public readonly record struct PartialWindow(DateTimeOffset From, DateTimeOffset To, bool Outside);

    /// <summary>
    /// Outcome of resolving the evaluation window, with a classification the processors use
    /// to produce a meaningful resource status.
    /// </summary>
    public enum PartialWindowOutcome
    {
        /// <summary>A window was resolved; run the search over it.</summary>
        Resolved,

        /// <summary>Less time than the sliding-window time span has passed since the last clear.</summary>
        SlidingWindowNotWarmed,

        /// <summary>No candidate start day was found between the last clear and now.</summary>
        NoStartDay,

        /// <summary>The sliding-window shape resolved a window outside the configured period.</summary>
        OutsideSlidingWindow
    }

    /// <summary>
    /// Resolution result: a classification and the resolved window when one exists.
    /// </summary>
    /// <param name="Outcome">How the resolution went.</param>
    /// <param name="Window">The resolved window; meaningful for <see cref="PartialWindowOutcome.Resolved"/> and <see cref="PartialWindowOutcome.OutsideSlidingWindow"/>.</param>
    public readonly record struct PartialWindowResolution(PartialWindowOutcome Outcome, PartialWindow Window)
    {
        /// <summary>True when a window was resolved and the search should run over it.</summary>
        public bool Resolved => Outcome == PartialWindowOutcome.Resolved;
    }

    /// <summary>
    /// The candidate start days within [from, to] (local dates). For the multiple-days shapes
    /// only the current day of the week is a candidate, and only when it is selected; otherwise
    /// the configured start day of the week is used.
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration of the monitor rule.</param>
    /// <param name="fromLocal">The lower bound of the start-day enumeration (local time).</param>
    /// <param name="toLocal">The upper bound of the start-day enumeration (local time).</param>
    /// <param name="nowLocal">"Now" on the cycle clock, in local time.</param>
    /// <returns>The candidate start days in ascending order, or empty when no selected day falls in the range.</returns>
    public static List<DateTime> GetStartDays(PartialInterval interval, DateTime fromLocal, DateTime toLocal, DateTime nowLocal)
    {
        if (interval.Type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays)
        {
            // Only the current day of the week matters; evaluate it only when it is selected.
            var daysOfWeek = interval.DaysOfWeek;
            // A null DaysOfWeek selects no day, which leads to the NoStartDay outcome.
            return daysOfWeek is not null && IsSelected(daysOfWeek, nowLocal.DayOfWeek)
                ? DayOfWeekDateTimes(fromLocal, toLocal, nowLocal.DayOfWeek)
                : [];
        }
        // Here interval.Start is dereferenced without a null check. MostRecentStartDay guards this
        // case, but ResolveEvaluationWindow does not.
        return DayOfWeekDateTimes(fromLocal, toLocal, interval.Start.DayOfWeek);
    }

    /// <summary>
    /// Resolves the evaluation window for one cycle tick. <paramref name="currentFrom"/> is the
    /// rule's persisted last clear; the most recent candidate start day between it and now is
    /// evaluated.
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration of the monitor rule.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="currentFrom">The rule's persisted last clear.</param>
    /// <returns>The resolution outcome and, when a window exists, the UTC evaluation window.</returns>
    /// <exception cref="FlowSearchRequestException">
    /// The interval times or the floating time span are not valid time spans.
    /// </exception>
    public static PartialWindowResolution ResolveEvaluationWindow(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom)
    {
        // The sliding-window shapes evaluate nothing until one full time span has passed since the last clear.
        if (IsSlidingWindowNotWarmed(interval, clock, currentFrom))
            return new PartialWindowResolution(PartialWindowOutcome.SlidingWindowNotWarmed, default);

        // Both times are parsed up front so that a bad configuration fails with
        // FlowSearchRequestException, even when no start day is found and the window is never
        // built.
        _ = ParseIntervalTime(interval.Start?.Time);
        _ = ParseIntervalTime(interval.End?.Time);
        // The start days are enumerated from the last clear up to now, both on the local clock.
        var localDays = GetStartDays(interval, clock.InstantToLocal(currentFrom), clock.Local, clock.Local);
        if (localDays.Count == 0)
        {
            return new PartialWindowResolution(PartialWindowOutcome.NoStartDay, default);
        }
        // Only the latest start day is evaluated; earlier days since the clear are not.
        var window = CreatePartialIntervalSearchData(interval, localDays[^1], clock);
        return window.Outside
            ? new PartialWindowResolution(PartialWindowOutcome.OutsideSlidingWindow, window)
            : new PartialWindowResolution(PartialWindowOutcome.Resolved, window);
    }

    /// <summary>
    /// The most recent candidate start day between the last clear and now (the one the
    /// evaluation window uses). Null when no day qualifies.
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration of the monitor rule.</param>
    /// <param name="clock">The cycle clock, for the current time.</param>
    /// <param name="currentFrom">The rule's persisted last clear timestamp.</param>
    /// <returns>The most recent qualifying start day (local), or null when none qualifies.</returns>
    public static DateTime? MostRecentStartDay(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom)
    {
        // Shapes that select their day from the interval start cannot select a day without one.
        if (interval.Type is not (PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays) &&
            interval.Start is null)
            return null;

        // Returns the same day that ResolveEvaluationWindow would evaluate, but without validating
        // the configured times.
        var localDays = GetStartDays(interval, clock.InstantToLocal(currentFrom), clock.Local, clock.Local);
        return localDays.Count == 0 ? null : localDays[^1];
    }

    /// <summary>
    /// True for the sliding-window shapes while less than the floating time span has passed
    /// between <paramref name="currentFrom"/> and the cycle clock's UTC "now".
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration of the monitor rule.</param>
    /// <param name="clock">The cycle clock; "now" is its UTC instant.</param>
    /// <param name="currentFrom">The rule's persisted last-clear instant the window is measured from.</param>
    /// <returns>True when the monitor has not yet been running for the full configured timespan.</returns>
    /// <exception cref="FlowSearchRequestException">The floating time span is not a valid time span.</exception>
    public static bool IsSlidingWindowNotWarmed(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom)
    {
        // Non-sliding shapes are never considered warming up.
        if (interval.Type is not (PartialIntervalType.SlidingWindow or
                                  PartialIntervalType.SlidingWindowMultipleDays))
            return false;

        // clock.Utc is wrapped at offset zero so that the subtraction compares two instants.
        return new DateTimeOffset(clock.Utc, TimeSpan.Zero) - currentFrom < ParseFloatingTimeSpan(interval);
    }

    /// <summary>
    /// Builds the evaluation window for a candidate start day: the start time on that day up
    /// to the end time on the configured end day of the week (the same day for the
    /// multiple-days shapes). For the sliding-window shapes, a "now" outside the period
    /// (extended by the floating time span) yields the period flagged as outside; otherwise
    /// the window is narrowed to one floating time span within the period, or to the
    /// time span ending now.
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration of the monitor rule.</param>
    /// <param name="startDayLocal">The candidate start day the window is derived from (local date).</param>
    /// <param name="clock">The cycle clock supplying the current time.</param>
    /// <returns>The UTC evaluation window and whether it falls outside the configured period.</returns>
    /// <exception cref="FlowSearchRequestException">An interval time or the floating time span is not a valid time span.</exception>
    public static PartialWindow CreatePartialIntervalSearchData(PartialInterval interval, DateTime startDayLocal, CycleClock clock)
    {
        var nowLocal = clock.Local;

        var intervalStartTime = ParseIntervalTime(interval.Start?.Time);
        var intervalEndTime = ParseIntervalTime(interval.End?.Time);

        var localStart = startDayLocal.Date + intervalStartTime;

        // The end day is the start day plus the day-of-week distance (0-6) to the end day of the week.
        var endDayOfWeek = interval.Type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays
            ? startDayLocal.DayOfWeek
            : interval.End.DayOfWeek;
        // The +7 keeps the modulo non-negative. For example, a Friday start and a Monday end give
        // (7 + 1 - 5) % 7 = 3 days. The same day gives 0, so the end falls on the start day.
        var dayDifference = (7 + ((int)endDayOfWeek - (int)startDayLocal.DayOfWeek)) % 7;
        // The end time is added to the date of the end day, not to localStart. This is what keeps
        // an end time earlier than the start time on the end day.
        var localEnd = localStart.AddDays(dayDifference).Date + intervalEndTime;

        if (interval.Type is PartialIntervalType.SlidingWindow or
                             PartialIntervalType.SlidingWindowMultipleDays)
        {
            var lookback = ParseFloatingTimeSpan(interval);
            // Now at or before the period start, or at least one floating span after the period
            // end, means the period is not being evaluated. The whole period is returned flagged
            // as outside.
            if (nowLocal <= localStart || nowLocal >= localEnd + lookback)
            {
                return CreateCurrentWindow(clock, localStart, localEnd, true);
            }

            var multipleDays = interval.Type == PartialIntervalType.SlidingWindowMultipleDays;
            // The first span of the period has not fully elapsed yet. The window is the first
            // span, e.g. start 08:00 with a 2h span gives 08:00-10:00. For the multiple-days shape
            // it is only narrowed when that span ends before the period end.
            if (nowLocal < localStart + lookback)
            {
                if (!multipleDays || localStart + lookback < localEnd)
                    localEnd = localStart + lookback;
            }
            else if (nowLocal > localEnd)
            {
                // Now is past the period end but still within one span of it. The window becomes
                // the last span of the period, e.g. end 17:00 with a 2h span gives 15:00-17:00.
                // For the multiple-days shape it is only narrowed when that span starts after the
                // period start.
                if (!multipleDays || localEnd - lookback > localStart)
                    localStart = localEnd - lookback;
            }
            else
            {
                localStart = nowLocal - lookback;
                // Inside the period with a full span behind now: the window is the span ending at
                // the current UTC instant. Converting "now" back from local time could shift it
                // near a clock change.
                return new PartialWindow(clock.LocalToInstant(localStart), new DateTimeOffset(clock.Utc, TimeSpan.Zero), false);
            }
        }

        return CreateCurrentWindow(clock, localStart, localEnd, false);
    }

    /// <summary>
    /// Parses a configured wall-clock time ("HH:mm"), failing with the dedicated
    /// <see cref="FlowSearchRequestException"/> (reason <see cref="FlowSearchFailureReason.InvalidIntervalTime"/>)
    /// instead of an uncontrolled <see cref="TimeSpan.Parse(string)"/> format exception.
    /// </summary>
    /// <param name="value">The configured time string; null/empty/non-conforming values fail.</param>
    /// <returns>The parsed time of day.</returns>
    private static TimeSpan ParseIntervalTime(string? value)
    {
        // InvariantCulture keeps parsing independent of the host's culture settings. Null or empty
        // input fails TryParse and throws.
        if (!TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var time))
            throw new FlowSearchRequestException(FlowSearchFailureReason.InvalidIntervalTime, $"The partial interval's 'Start time'/'End time' does not contain a valid time span (value='{value}').");

        return time;
    }

    /// <summary>
    /// Parses the configured floating (sliding-window) timespan with the same
    /// fail-fast guarantee as <see cref="ParseIntervalTime"/>.
    /// </summary>
    /// <param name="interval">The resolved partial-interval configuration.</param>
    /// <returns>The parsed floating timespan.</returns>
    private static TimeSpan ParseFloatingTimeSpan(PartialInterval interval)
    {
        if (!TimeSpan.TryParse(interval.FloatingTimeSpan, System.Globalization.CultureInfo.InvariantCulture, out var timeSpan))
            throw new FlowSearchRequestException(FlowSearchFailureReason.InvalidSlidingWindowTimeSpan, $"The configuration parameter 'Time span - Sliding Window' does not contain a valid time span (value='{interval.FloatingTimeSpan}').");

        return timeSpan;
    }

    /// <summary>
    /// Builds a window from local wall-clock bounds, converting them to UTC instants
    /// through the cycle clock.
    /// </summary>
    /// <param name="clock">The cycle clock used for the conversion.</param>
    /// <param name="startLocal">The local wall-clock start of the window.</param>
    /// <param name="endLocal">The local wall-clock end of the window.</param>
    /// <param name="outside">True when the window is outside the configured period.</param>
    /// <returns>The window with its UTC instants.</returns>
    private static PartialWindow CreateCurrentWindow(CycleClock clock, DateTime startLocal, DateTime endLocal, bool outside)
        => new(clock.LocalToInstant(startLocal), clock.LocalToInstant(endLocal), outside);

    private static bool IsSelected(DaysOfWeek days, DayOfWeek dayOfWeek) => dayOfWeek switch
    {
        DayOfWeek.Monday => days.Monday,
        DayOfWeek.Tuesday => days.Tuesday,
        DayOfWeek.Wednesday => days.Wednesday,
        DayOfWeek.Thursday => days.Thursday,
        DayOfWeek.Friday => days.Friday,
        DayOfWeek.Saturday => days.Saturday,
        DayOfWeek.Sunday => days.Sunday,
        _ => false // out-of-range DayOfWeek (cast/corrupt input): selected by no day
    };

    private static List<DateTime> DayOfWeekDateTimes(DateTime start, DateTime end, DayOfWeek selectedDay)
    {
        var days = new List<DateTime>();
        // Counting calendar dates includes partial leading and trailing days. For example, a range
        // from Monday 23:00 to Wednesday 01:00 checks three candidates: end, end-1 and end-2. An
        // empty or reversed range gives zero iterations and so no days.
        var daysInRange = end > start ? (end.Date - start.Date).Days + 1 : 0;

        for (var dayCounter = 0; dayCounter < daysInRange; dayCounter++)
        {
            // The candidates step backward from the end, so the most recent matching day is found
            // first. The time of day is dropped when the day is added.
            var candidate = end.AddDays(-dayCounter);
            if (candidate.DayOfWeek == selectedDay)
                days.Add(candidate.Date);
        }

        // The reversal makes the list ascending, so callers can take [^1] as the most recent start
        // day.
        days.Reverse();
        return days;
    }
}
