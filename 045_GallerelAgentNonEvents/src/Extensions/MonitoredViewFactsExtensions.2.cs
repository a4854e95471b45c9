using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using System;

namespace Gallerel.Agent.NonEvents.Extensions
{
    /// <summary>
    /// Helpers for projecting the scheduling shape of a
    /// <see cref="BaseView"/> onto display/diagnostic facts.
    /// </summary>
    public static class MonitoredViewFactsExtensions
    {
        /// <summary>
        /// Computes the canonical scheduling shape for a view's
        /// configuration. Interval facts are only taken from
        /// <see cref="NonEventView"/> instances; other views report none.
        /// </summary>
        /// <param name="view">View to describe.</param>
        /// <returns>Immutable <see cref="MonitoredViewFacts"/> projection.</returns>
        public static MonitoredViewFacts DescribeFacts(this BaseView view) {
            // Non-NonEventView views report all three interval facts as false.
            ArgumentNullException.ThrowIfNull(view);

            // A null TimeConfiguration gives a lifted null comparison, which is false.
            // MonthlyIntervals is dereferenced without a null check.
            var (isFullInterval, hasPartialIntervals, hasMonthlyIntervals) = view is NonEventView nonEventView
                ? (nonEventView.FullIntervalEvaluationEnabled, nonEventView.TimeConfiguration?.Intervals.Count > 0, nonEventView.MonthlyIntervals.Count > 0)
                : (false, false, false);

            return new MonitoredViewFacts(
                HasSchedule: view.SchedulingEnabled && view.SchedulingIntervals.Count > 0,
                IsFullInterval: isFullInterval,
                HasPartialIntervals: hasPartialIntervals,
                HasMonthlyIntervals: hasMonthlyIntervals);
        }
    }
}
