/*
 * Turns a non-event configuration, a cycle clock and a schedule-skip decision made elsewhere into
 * a NonEventWindowPlan whose Gate says whether the data source is queried and, if not, why.
 * PlanFull, PlanPartial and PlanMonthly each read clock.UtcNow once and build an Evaluate plan
 * with the look-back bounds. Each then returns a `with` copy as soon as one gate denies the
 * window, so a later gate only sees cycles the earlier ones let through. ApplyClearDate and
 * ParseTimeSpan serve the full and partial paths. The private helpers find the partial start day
 * and decide why a sliding window did not resolve. Nothing is kept between calls.
 */
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>
/// The SHARED window-planning step for the three non-event pipelines (Full/time-span,
/// Partial/sliding, Monthly) — the window decision and the schedule-skip gate.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why this exists.</b>
/// The three pipelines share the same clear-date → look-back → ignore-date → partial-window
/// decision. <see cref="PlanFull"/>/<see cref="PlanPartial"/>/<see cref="PlanMonthly"/>
/// are the one implementation: they express the decision as data and do not talk to a data
/// source, a channel, the lifetime store or the UI.
/// </para>
/// <para>
/// <b>KEEP THIS A PURE FUNCTION OF <c>(config, clock, schedule-skip)</c>.</b> All
/// consumers must derive the SAME window decision: the engine loop (which queues work), the
/// on-demand check path, and the UI window diagram. The planner takes the schedule-skip
/// decision as an input and an injected <see cref="CycleClock"/>; it reads no host state and
/// holds no state.
/// </para>
/// </remarks>
public static class NonEventWindowPlanner
{
    /// <summary>
    /// Plan a whole-time-span cycle (<c>NonEventView.TimeSpan</c> set). Gate order — clear
    /// date → schedule-skip → ignore-date. The schedule-skip check runs after the window is
    /// computed and before the store query; ignore-date is only evaluated for a cycle that
    /// would otherwise run.
    /// </summary>
    public static NonEventWindowPlan PlanFull(
        NonEventView view,
        NonEventTimeConfiguration time,
        CycleClock clock,
        bool scheduleSkipsQuery)
    {
        // Read once, so the window end, the clear-date test and LookbackTo all share one instant.
        var evaluated = clock.UtcNow;
        // An unparsable TimeSpan throws FlowSearchRequestException here, before any plan exists.
        var lookbackFrom = clock.GetLookbackStart(ParseTimeSpan(time.TimeSpan));

        // Example: look-back start 10:00, now 12:00. A clear date of 11:00 gives the window
        // [11:00, 12:00], not covered. A clear date of 13:00 gives [13:00, 12:00], covered, which
        // the next check turns into ClearedDisabled.
        var (fromDate, untilDate, clearDateCoversWindow) = ApplyClearDate(
            view.ClearDate, lookbackFrom, evaluated);

        // The configured look-back window [from, to], before the clear-date pull.
        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = lookbackFrom,
            LookbackTo = evaluated,
            CurrentFrom = fromDate,
            HasClearDate = view.ClearDate.HasValue && lookbackFrom < view.ClearDate.Value,
            WindowFrom = fromDate,
            WindowTo = untilDate
        };

        // Checked before the schedule skip, so a skip never hides a clear date that has not yet
        // passed; the plan still carries the computed window bounds.
        if (clearDateCoversWindow)
        {
            return plan with { Gate = NonEventWindowGate.ClearedDisabled };
        }

        // Returned before the ignore-date lookup, so a schedule-skipped full plan never carries
        // StartDay or IgnoredDate.
        if (scheduleSkipsQuery)
        {
            return plan with { Gate = NonEventWindowGate.ScheduleSkipped };
        }

        // The window start is the clear date when it pulled the window forward, otherwise the
        // look-back start; its local form decides the day.
        var startDay = clock.LocalOf(fromDate);
        // The start day is passed in both positions, where PlanPartial passes the local now first,
        // so the result here depends only on the ignore list and this one day.
        var ignoredDate = NonEventsHelper.MatchIgnoredDate(time.IgnoreDates, startDay, startDay);

        if (ignoredDate.HasValue)
        {
            // A skipped cycle still reports StartDay — it is the clock feed of a skip status.
            return plan with
            {
                Gate = NonEventWindowGate.StartDayIgnored,
                StartDay = startDay.DateTime,
                IgnoredDate = ignoredDate.Value
            };
        }

        // An in-scope cycle reports StartDay too - the day whose liveness
        // the window was judged against, for the "may still be incomplete" copy.
        return plan with { StartDay = startDay.DateTime };
    }

    /// <summary>
    /// Plan a partial-interval cycle. Gate order — clear date → schedule-window validity
    /// (silenced while still cleared) → start-day ignore → partial-window resolution →
    /// schedule-skip.
    /// </summary>
    public static NonEventWindowPlan PlanPartial(
        NonEventTimeConfiguration config,
        PartialInterval interval,
        CycleClock clock,
        bool scheduleSkipsQuery)
    {
        var evaluated = clock.UtcNow;
        var lookbackFrom = clock.GetLookbackStart(ParseTimeSpan(config.TimeSpan));
        // A clear date at or before the look-back start counts for nothing: the window keeps its
        // configured start and HasClearDate stays false.
        var hasClearDate = interval.ClearDate is { } clearDate && lookbackFrom < clearDate;
        // hasClearDate can only be true when ClearDate has a value.
        var currentFrom = hasClearDate ? interval.ClearDate!.Value : lookbackFrom;

        // The configured look-back window [from, to], before the clear-date pull.
        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = lookbackFrom,
            LookbackTo = evaluated,
            CurrentFrom = currentFrom,
            HasClearDate = hasClearDate
        };

        // Unlike PlanFull, this plan has no WindowFrom or WindowTo set, so a cleared-disabled
        // partial plan has null window bounds. A now exactly equal to the clear date is still
        // disabled, because of the <=.
        if (hasClearDate && evaluated <= interval.ClearDate!.Value)
        {
            return plan with { Gate = NonEventWindowGate.ClearedDisabled };
        }

        // Sliding-window cycles may not start until the window has actually elapsed
        // (the false-first-alert class). While a clear date is in force the reason names
        // the clear date rather than the cycle.
        var noWindowReason = SlidingWindowNotWarmedReason(interval, clock, currentFrom, hasClearDate);
        // The warm-up check comes before the start-day and ignore-date gates, so a window that has
        // not yet elapsed reports NoWindow even on an ignored day.
        if (noWindowReason != null)
        {
            return plan with { Gate = NonEventWindowGate.NoWindow, NoWindowReason = noWindowReason };
        }

        // The start day set here stays on every later plan, including the NoWindow and
        // ScheduleSkipped ones.
        var startDay = ResolveMostRecentStartDay(interval, clock, currentFrom);
        plan = plan with { StartDay = startDay };

        if (startDay != null)
        {
            // Unlike PlanFull, the match gets the local now as well as the start day.
            var ignoredDate = NonEventsHelper.MatchIgnoredDate(config.IgnoreDates, clock.LocalNow, startDay.Value);

            if (ignoredDate.HasValue)
            {
                // A skipped cycle still reports StartDay — it is the clock feed of the skip status.
                return plan with { Gate = NonEventWindowGate.StartDayIgnored, IgnoredDate = ignoredDate.Value };
            }
        }

        // Resolution works from the clear-date-adjusted currentFrom. NoWindowReasonOf gets the
        // unadjusted lookbackFrom, so it can test whether the look-back alone would have found a
        // start day.
        var resolution = PartialIntervalWindowResolver.ResolveEvaluationWindow(interval, clock, currentFrom);

        if (!resolution.Resolved)
        {
            // Only an OutsideSlidingWindow outcome keeps the resolved window, in OutsideWindow.
            // WindowFrom and WindowTo stay null on every NoWindow plan.
            return plan with
            {
                Gate = NonEventWindowGate.NoWindow,
                NoWindowReason = NoWindowReasonOf(resolution.Outcome, interval, lookbackFrom, clock, hasClearDate),
                OutsideWindow = resolution.Outcome == PartialIntervalWindowResolver.PartialWindowOutcome.OutsideSlidingWindow
                    ? resolution.Window
                    : null
            };
        }

        // The window bounds are filled only after the resolver reports success.
        plan = plan with
        {
            WindowFrom = resolution.Window!.From,
            WindowTo = resolution.Window.To,
        };

        // The schedule-skip gate runs AFTER window validation (event-stream ordering) and
        // after the window is resolved (the UI needs it even for a skipped cycle).
        if (scheduleSkipsQuery)
        {
            // A skipped plan still carries the resolved window and start day for the diagram.
            return plan with { Gate = NonEventWindowGate.ScheduleSkipped };
        }

        return plan;
    }

    /// <summary>
    /// Plan a monthly cycle. Gate order — valid monthly day → clear date → schedule-skip.
    /// </summary>
    public static NonEventWindowPlan PlanMonthly(
        MonthlyInterval monthly,
        CycleClock clock,
        bool scheduleSkipsQuery)
    {
        // A null range gives InvalidMonthlyDay before the clear date or the schedule skip is
        // looked at. That plan carries only LookbackTo; every other bound keeps its default, and
        // the window fields stay null.
        var range = MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, clock);

        if (range == null)
        {
            return new NonEventWindowPlan
            {
                Gate = NonEventWindowGate.InvalidMonthlyDay,
                LookbackTo = clock.UtcNow
            };
        }

        // Monthly has no sliding look-back: the evaluated month IS the window.
        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = range.Value.fromDate,
            LookbackTo = range.Value.untilDate,
            CurrentFrom = range.Value.fromDate,
            WindowFrom = range.Value.fromDate,
            WindowTo = range.Value.untilDate
        };

        // The clear date must lie strictly after the month start and before
        // AddMonthsOnHostCalendar(fromDate, 1). A clear date equal to either bound does not
        // disable the cycle. Unlike the other paths it never shortens the window, and only this
        // branch sets HasClearDate, so an evaluating monthly plan reports false.
        if (monthly.ClearDateTime is { } clearDate &&
            clearDate > range.Value.fromDate &&
            clearDate < clock.AddMonthsOnHostCalendar(range.Value.fromDate, 1))
        {
            return plan with { Gate = NonEventWindowGate.MonthlyClearedDisabled, HasClearDate = true };
        }

        if (scheduleSkipsQuery)
        {
            return plan with { Gate = NonEventWindowGate.ScheduleSkipped };
        }

        return plan;
    }

    /// <summary>
    /// Applies a clear date: when the view's <see cref="NonEventView.ClearDate"/> falls after
    /// the look-back start, the query window is pulled forward to begin at the clear date; if
    /// the clear date has not yet arrived the whole cycle reports cleared-disabled.
    /// </summary>
    public static (DateTimeOffset fromDate, DateTimeOffset untilDate, bool clearDateCoversWindow) ApplyClearDate(
        DateTimeOffset? clearDate,
        DateTimeOffset from,
        DateTimeOffset to)
    {
        // A null clear date, or one at or before from, leaves the window unchanged and uncovered.
        if (clearDate is { } clear && from < clear)
        {
            // Covered when to <= clear, so a clear date equal to the window end still disables,
            // and the returned start can then lie after the end.
            return (clear, to, to <= clear);
        }

        return (from, to, false);
    }

    /// <summary>
    /// Parses a configured <c>TimeSpan</c> string — the invalid-input rule shared by the
    /// Full and Partial pipelines (invalid input throws a <see cref="FlowSearchRequestException"/>).
    /// </summary>
    public static TimeSpan ParseTimeSpan(string value)
    {
        // The invariant culture makes the value read the same under every host locale; for example
        // "1.02:00:00" is one day and two hours. A null or empty value also fails and throws.
        if (!TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var timeSpan))
        {
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.InvalidSearchTimeSpan,
                $"The configuration parameter 'Search time span' does not contain a valid time span (value='{value}').");
        }

        return timeSpan;
    }

    private static NoWindowReason? SlidingWindowNotWarmedReason(
        PartialInterval interval,
        CycleClock clock,
        DateTimeOffset currentFrom,
        bool hasClearDate)
    {
        // With a clear date in effect, not-warmed becomes ClearDateNotCrossed, otherwise
        // TooEarlyInCycle. NoWindowReasonOf maps the resolver's SlidingWindowNotWarmed outcome the
        // same way, so both checks give the same reason.
        return PartialIntervalWindowResolver.IsSlidingWindowNotWarmed(interval, clock, currentFrom)
            ? hasClearDate ? NoWindowReason.ClearDateNotCrossed : NoWindowReason.TooEarlyInCycle
            : null;
    }

    private static DateTime? ResolveMostRecentStartDay(
        PartialInterval interval,
        CycleClock clock,
        DateTimeOffset currentFrom)
    {
        // Multiple-day types look for start days even without a Start; single-day types need one.
        var isMultipleDays =
            interval.Type == PartialIntervalType.SlidingWindowMultipleDays ||
            interval.Type == PartialIntervalType.MultipleDays;

        // Without a start time there is no start-day membership to resolve
        // (PartialInterval.Start is optional).
        if (!isMultipleDays && interval.Start == null)
        {
            return null;
        }

        // Start days are searched from the local form of the clear-date-adjusted start, against
        // the current local clock.
        var startDays = PartialIntervalWindowResolver.GetStartDays(
            interval,
            clock.InstantToLocal(currentFrom),
            clock.Local,
            clock.Local);

        // Only the latest start day is kept. An empty list yields null, and PlanPartial then skips
        // the ignore-date check.
        return startDays.Count > 0 ? startDays[^1] : null;
    }

    private static NoWindowReason NoWindowReasonOf(
        PartialIntervalWindowResolver.PartialWindowOutcome outcome,
        PartialInterval interval,
        DateTimeOffset lookbackFrom,
        CycleClock clock,
        bool hasClearDate)
    {
        // Every outcome other than the two named ones falls to OutsideSlidingWindow.
        return outcome switch
        {
            PartialIntervalWindowResolver.PartialWindowOutcome.SlidingWindowNotWarmed =>
                hasClearDate ? NoWindowReason.ClearDateNotCrossed : NoWindowReason.TooEarlyInCycle,
            PartialIntervalWindowResolver.PartialWindowOutcome.NoStartDay =>
                NoStartDayReason(interval, lookbackFrom, clock, hasClearDate),
            _ => NoWindowReason.OutsideSlidingWindow
        };
    }

    private static NoWindowReason NoWindowReasonFor(PartialInterval interval)
    {
        // Multiple-day types always report NoStartDayThisCycle, whether or not Start is set.
        if (interval.Type == PartialIntervalType.SlidingWindowMultipleDays ||
            interval.Type == PartialIntervalType.MultipleDays)
        {
            return NoWindowReason.NoStartDayThisCycle;
        }

        // A single-day type with a Start blames the look-back; without one there is nothing to
        // exclude.
        return interval.Start != null
            ? NoWindowReason.LookbackExcludesStartDay
            : NoWindowReason.NoStartDayThisCycle;
    }

    // A no-start-day outcome with a clear date in effect that the look-back itself would
    // have found a start day in is the clear date's fault — it clipped past the configured
    // Start. Attributing it to the look-back would report the wrong scope.
    private static NoWindowReason NoStartDayReason(
        PartialInterval interval,
        DateTimeOffset lookbackFrom,
        CycleClock clock,
        bool hasClearDate)
    {
        var reason = NoWindowReasonFor(interval);

        // Only LookbackExcludesStartDay is re-examined, so multiple-day types never get
        // ClearExcludesStartDay. The start-day search is re-run from the unclipped look-back
        // start, and the clear date is blamed only when that search finds a day.
        if (reason == NoWindowReason.LookbackExcludesStartDay && hasClearDate &&
            PartialIntervalWindowResolver
                .GetStartDays(interval, clock.InstantToLocal(lookbackFrom), clock.Local, clock.Local)
                .Count > 0)
        {
            return NoWindowReason.ClearExcludesStartDay;
        }

        return reason;
    }
}
