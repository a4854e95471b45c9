/*
 * Turns configuration and the cycle clock into a NonEventWindowPlan for the full, partial and
 * monthly pipelines, without querying, persisting or logging. Each Plan method first builds a base
 * plan with the Evaluate gate and the lookback and clear-date bounds. It then returns a copy made
 * with `with` as soon as a gate applies, so the first matching gate wins and the fields it never
 * reached keep their defaults. The private helpers only translate the partial resolver's outcomes
 * into a NoWindowReason.
 */
using System.Globalization;

using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// The time-window cascade decision for a cycle — a pure function from (configuration,
/// clock) and nothing else: no flow search, no persistence, no DI, no logging.
/// Walks the precedence: clear-date window → schedule gate or sliding warm-up →
/// start-day ignore (non-monthly) → per-type window resolution. The produced plan is
/// the resolver's evaluation window.
/// </summary>
public static class NonEventWindowPlanner
{
    /// <summary>
    /// Plan the full pipeline's window: the lookback <c>[now − TimeSpan, now]</c>, raised
    /// to the clear date when it falls inside it. A clear date at or after now disables
    /// the cycle, the schedule gate skips a schedule-skip cycle and the start-day ignore
    /// drops a cycle whose start day is ignored.
    /// </summary>
    /// <param name="view">The clear date.</param>
    /// <param name="time">The lookback span and ignore dates.</param>
    /// <param name="clock">The cycle instant.</param>
    /// <param name="scheduleSkipsQuery">The cycle's schedule-gate verdict, supplied by the
    /// caller so the planner keeps the "no query on a skip cycle" rule without the cron
    /// evaluation leaking in.</param>
    public static NonEventWindowPlan PlanFull(NonEventView view, NonEventTimeConfiguration time, CycleClock clock, bool scheduleSkipsQuery)
    {
        var now = clock.UtcNow;
        // An unparsable TimeSpan setting throws here, before any plan is built.
        var lookbackFrom = clock.GetLookbackStart(ParseTimeSpan(time.TimeSpan));
        // For example, with a lookback of 08:00–10:00 and a clear date of 09:00, the result is
        // (09:00, 10:00, not cleared). With a clear date of 11:00 it is (11:00, 10:00, cleared). A
        // clear date of 07:00 leaves the bounds unchanged.
        var (currentFrom, currentTo, clearedFully) = ApplyClearDate(view.ClearDate, lookbackFrom, now);

        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = lookbackFrom,
            LookbackTo = now,
            CurrentFrom = currentFrom,
            HasClearDate = view.ClearDate is { } clear && lookbackFrom < clear,
            WindowFrom = currentFrom,
            WindowTo = currentTo,
        };

        // A full clear is checked before the schedule gate, so a fully cleared cycle reports
        // ClearedDisabled even on a skip cycle. Its WindowFrom may lie after its WindowTo.
        if (clearedFully)
        {
            return plan with { Gate = NonEventWindowGate.ClearedDisabled };
        }

        if (scheduleSkipsQuery)
        {
            return plan with { Gate = NonEventWindowGate.ScheduleSkipped };
        }

        // The start day is the possibly clear-raised lower bound, not the lookback start. Both
        // date arguments are that local instant, whereas the partial pipeline passes the local now
        // as the first one.
        var startDayUtc = currentFrom;
        var startDayLocal = clock.LocalOf(startDayUtc);
        if (NonEventsHelper.MatchIgnoredDate(time.IgnoreDates, startDayLocal, startDayLocal) is { } ignored)
        {
            return plan with { Gate = NonEventWindowGate.StartDayIgnored, StartDay = startDayLocal.DateTime, IgnoredDate = ignored };
        }

        // The window was already set from the clear-date cascade; reaching this line only adds the
        // start day and keeps Evaluate.
        return plan with { StartDay = startDayLocal.DateTime };
    }

    /// <summary>
    /// Plan the partial pipeline's window: the lookback-vs-clear lower bound and the
    /// clear-date disable, then the sliding warm-up gate, the start-day ignore and the
    /// per-type window resolution. A resolved window on a schedule-skip cycle is
    /// reported as skipped.
    /// </summary>
    /// <param name="config">The shared time configuration (TimeSpan, IgnoreDates).</param>
    /// <param name="interval">The partial source definition.</param>
    /// <param name="clock">The cycle instant.</param>
    /// <param name="scheduleSkipsQuery">The cycle's schedule-gate verdict, supplied by the
    /// caller so the planner keeps the "no query on a skip cycle" rule without the cron
    /// evaluation leaking in.</param>
    public static NonEventWindowPlan PlanPartial(
        NonEventTimeConfiguration config,
        PartialInterval interval,
        CycleClock clock,
        bool scheduleSkipsQuery)
    {
        var now = clock.UtcNow;
        var lookbackFrom = clock.GetLookbackStart(ParseTimeSpan(config.TimeSpan));
        // This is the same rule as ApplyClearDate, inlined: a clear date at or before the lookback
        // start is treated as absent.
        var (currentFrom, hasClearDate) = interval.ClearDate is { } clear && lookbackFrom < clear
            ? (clear, true)
            : (lookbackFrom, false);

        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = lookbackFrom,
            LookbackTo = now,
            CurrentFrom = currentFrom,
            HasClearDate = hasClearDate,
        };

        // hasClearDate is true only when ClearDate has a value, so Value is read only then. A
        // clear date equal to now already disables the cycle.
        if (hasClearDate && now <= interval.ClearDate!.Value)
        {
            return plan with { Gate = NonEventWindowGate.ClearedDisabled };
        }

        // Warm-up is checked before the start day and the schedule gate. A skip cycle therefore
        // still reports NoWindow or StartDayIgnored when either applies.
        if (SlidingWindowNotWarmedReason(interval, clock, currentFrom, hasClearDate) is { } warmupReason)
        {
            return plan with { Gate = NonEventWindowGate.NoWindow, NoWindowReason = warmupReason };
        }

        // StartDay is recorded before the ignore and resolver steps, so it also appears on the
        // NoWindow and StartDayIgnored plans that follow.
        var startDay = ResolveMostRecentStartDay(interval, clock, currentFrom);
        plan = plan with { StartDay = startDay };

        // The ignore check runs only when a start day was resolved. Types without one go straight
        // to the resolver.
        if (startDay is { } startDayLocal && NonEventsHelper.MatchIgnoredDate(config.IgnoreDates, clock.LocalNow, startDayLocal) is { } ignored)
        {
            return plan with { Gate = NonEventWindowGate.StartDayIgnored, IgnoredDate = ignored };
        }

        // The resolver gets the same currentFrom that was used for the warm-up check and the start
        // day, so all three agree on the lower bound.
        var resolution = PartialIntervalWindowResolver.ResolveEvaluationWindow(interval, clock, currentFrom);
        if (!resolution.Resolved)
        {
            // WindowFrom and WindowTo stay null here. The resolver's window is kept in
            // OutsideWindow only for the OutsideSlidingWindow outcome.
            var noWindow = plan with
            {
                Gate = NonEventWindowGate.NoWindow,
                NoWindowReason = NoWindowReasonOf(resolution.Outcome, interval, lookbackFrom, clock, hasClearDate),
                OutsideWindow = resolution.Outcome == PartialIntervalWindowResolver.PartialWindowOutcome.OutsideSlidingWindow
                    ? resolution.Window
                    : null,
            };

            return noWindow;
        }

        plan = plan with { WindowFrom = resolution.Window.From, WindowTo = resolution.Window.To };

        // The schedule gate is applied last, and only to a resolved window, so a skipped plan
        // still carries the window it would have searched.
        return plan with { Gate = scheduleSkipsQuery ? NonEventWindowGate.ScheduleSkipped : NonEventWindowGate.Evaluate };
    }

    /// <summary>
    /// Plan the monthly pipeline's window, resolved on the shared
    /// <see cref="MonthlyIntervalWindowResolver"/>. A <c>ClearDateTime</c> strictly inside
    /// the resolved month disables the month. An invalid configuration resolves to
    /// <see cref="NonEventWindowGate.InvalidMonthlyDay"/>. Monthly has no ignore-dates step.
    /// </summary>
    /// <param name="monthly">The monthly period.</param>
    /// <param name="clock">The cycle instant (host-local calendar,
    /// <see cref="CycleClock.AddMonthsOnHostCalendar"/>).</param>
    /// <param name="scheduleSkipsQuery">The cycle's schedule-gate verdict.</param>
    public static NonEventWindowPlan PlanMonthly(MonthlyInterval monthly, CycleClock clock, bool scheduleSkipsQuery)
    {
        (DateTimeOffset MinVal, DateTimeOffset MaxVal) window;
        // When the resolver yields no pair, the cycle returns InvalidMonthlyDay with only
        // LookbackTo set; every other bound keeps its default.
        if (MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, clock) is var (minVal, maxVal))
        {
            window = (minVal, maxVal);
        }
        else
        {
            // Invalid configuration — the cycle yields nothing.
            return new NonEventWindowPlan { Gate = NonEventWindowGate.InvalidMonthlyDay, LookbackTo = clock.UtcNow };
        }

        // For monthly, the lookback, current and evaluation bounds are all the resolved month, so
        // no clear date ever raises the lower bound.
        var plan = new NonEventWindowPlan
        {
            Gate = NonEventWindowGate.Evaluate,
            LookbackFrom = window.MinVal,
            LookbackTo = window.MaxVal,
            CurrentFrom = window.MinVal,
            WindowFrom = window.MinVal,
            WindowTo = window.MaxVal,
        };

        // The test is strict at both ends and measured against one host-calendar month after the
        // month start, not against MaxVal. For a month starting at M, a clear date exactly at M,
        // or exactly one month later, does not disable it; one in mid-month does.
        if (monthly.ClearDateTime is { } clear && clear > window.MinVal && clear < clock.AddMonthsOnHostCalendar(window.MinVal, 1))
        {
            return plan with { Gate = NonEventWindowGate.MonthlyClearedDisabled, HasClearDate = true };
        }

        // As in the full pipeline, the clear-date disable takes precedence over the schedule skip.
        if (scheduleSkipsQuery)
        {
            return plan with { Gate = NonEventWindowGate.ScheduleSkipped };
        }

        return plan;
    }

    /// <summary>
    /// The ClearDate window cascade: raise the lower bound to the clear date when it
    /// falls after that bound; report a full clear when it also falls at or after the
    /// upper bound (<c>cleared</c> — nothing to evaluate, silent skip).
    /// </summary>
    /// <remarks>
    /// Used by <see cref="PlanFull"/>.
    /// </remarks>
    public static (DateTimeOffset From, DateTimeOffset To, bool Cleared) ApplyClearDate(DateTimeOffset? clearDate, DateTimeOffset from, DateTimeOffset to)
    {
        // The bound is raised only when the clear date lies strictly after it; To is never
        // changed. Cleared is true when the raised bound reaches or passes To.
        if (clearDate is { } clear && from < clear)
        {
            return (clear, to, to <= clear);
        }

        return (from, to, false);
    }

    /// <summary>
    /// Parse the shared TimeSpan configuration value with the invariant culture; an
    /// invalid value fails the flow search.
    /// </summary>
    public static TimeSpan ParseTimeSpan(string value)
    {
        // The invariant culture makes parsing independent of the host's locale: "1.00:00:00" gives
        // one day and "01:30:00" gives ninety minutes.
        if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var result))
        {
            return result;
        }

        // The raw value is embedded in the message, and the failure reason InvalidSearchTimeSpan
        // is passed on with the exception.
        throw new FlowSearchRequestException(FlowSearchFailureReason.InvalidSearchTimeSpan, "The configuration parameter 'Search time span' does not contain a valid time span (value='" + value + "').", null);
    }

    /// <summary>
    /// The sliding warm-up outcome: null when the sliding window is warmed; otherwise
    /// the reason, depending on whether a clear date raised the lower bound.
    /// </summary>
    private static NoWindowReason? SlidingWindowNotWarmedReason(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom, bool hasClearDate)
    {
        if (!PartialIntervalWindowResolver.IsSlidingWindowNotWarmed(interval, clock, currentFrom))
        {
            return null;
        }

        // This is the same mapping as the SlidingWindowNotWarmed arm of NoWindowReasonOf, so the
        // early warm-up gate and the resolver report identical reasons.
        return hasClearDate ? NoWindowReason.ClearExcludesStartDay : NoWindowReason.LookbackExcludesStartDay;
    }

    private static DateTime? ResolveMostRecentStartDay(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom)
    {
        // A start day is looked up only for the two multiple-day types or when Start is set. Every
        // other configuration yields a null StartDay.
        if (interval.Type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays || interval.Start != null)
        {
            // currentFrom is the resolver's own evaluation-window lower bound — the same
            // value handed to ResolveEvaluationWindow.
            var startDays = PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(currentFrom), clock.Local, clock.Local);
            // The last entry of the returned list is taken; an empty list gives null, which skips
            // the ignore check.
            return startDays.Count > 0 ? startDays[^1] : null;
        }

        return null;
    }

    /// <summary>
    /// The warm-up outcome depends on whether a clear date raised the bound, NoStartDay gets its
    /// own refinement, and any other unresolved outcome maps to OutsideSlidingWindow.
    /// </summary>
    private static NoWindowReason NoWindowReasonOf(PartialIntervalWindowResolver.PartialWindowOutcome outcome, PartialInterval interval, DateTimeOffset lookbackFrom, CycleClock clock, bool hasClearDate)
        => outcome switch
        {
            PartialIntervalWindowResolver.PartialWindowOutcome.SlidingWindowNotWarmed => hasClearDate ? NoWindowReason.ClearExcludesStartDay : NoWindowReason.LookbackExcludesStartDay,
            PartialIntervalWindowResolver.PartialWindowOutcome.NoStartDay => NoStartDayReason(interval, lookbackFrom, clock, hasClearDate),
            _ => NoWindowReason.OutsideSlidingWindow,
        };

    /// <summary>
    /// The multiple-day types always give NoStartDayThisCycle. Other types give
    /// LookbackExcludesStartDay when Start is set, and NoStartDayThisCycle otherwise.
    /// </summary>
    private static NoWindowReason NoWindowReasonFor(PartialInterval interval)
        => interval.Type is PartialIntervalType.SlidingWindowMultipleDays or PartialIntervalType.MultipleDays
            ? NoWindowReason.NoStartDayThisCycle
            : interval.Start != null ? NoWindowReason.LookbackExcludesStartDay : NoWindowReason.NoStartDayThisCycle;

    /// <summary>
    /// LookbackExcludesStartDay is upgraded to ClearExcludesStartDay only when a clear date raised
    /// the bound and start days still exist when searching from the unraised lookback start. That
    /// means the clear date, not the lookback span, removed the start day.
    /// </summary>
    private static NoWindowReason NoStartDayReason(PartialInterval interval, DateTimeOffset lookbackFrom, CycleClock clock, bool hasClearDate) =>
        NoWindowReasonFor(interval) is var reason &&
        reason == NoWindowReason.LookbackExcludesStartDay &&
        hasClearDate &&
        PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(lookbackFrom), clock.Local, clock.Local).Count > 0
            ? NoWindowReason.ClearExcludesStartDay
            : reason;
}
