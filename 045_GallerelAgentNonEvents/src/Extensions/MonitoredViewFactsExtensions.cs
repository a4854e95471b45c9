/*
 * Summarises a view's schedule and interval use as MonitoredViewFacts. The schedule flag applies
 * to any BaseView, while the interval flags are computed only for a NonEventView and are false for
 * every other view type.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class MonitoredViewFactsExtensions
{
    /// <summary>
    /// Projects a view into flags telling whether it uses a schedule, a Full interval
    /// (gated on <c>FullIntervalEvaluationEnabled</c>), Partial intervals and Monthly intervals.
    /// </summary>
    public static MonitoredViewFacts DescribeFacts(this BaseView view)
    {
        ArgumentNullException.ThrowIfNull(view);

        (bool fullInterval, bool partial, bool monthly) = view is NonEventView nonEvent
            ? (nonEvent.FullIntervalEvaluationEnabled,
                nonEvent.TimeConfiguration?.Intervals.Count > 0,
                nonEvent.MonthlyIntervals.Count > 0)
            : (false, false, false);

        return new MonitoredViewFacts(
            HasSchedule: view.SchedulingEnabled && view.SchedulingIntervals.Count > 0,
            IsFullInterval: fullInterval,
            HasPartialIntervals: partial,
            HasMonthlyIntervals: monthly);
    }
}
