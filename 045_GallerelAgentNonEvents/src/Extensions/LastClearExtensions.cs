/*
 * Builds the LastClear value shown as a monitored view's last reset. The ACK/NAK overload wraps
 * its single clear time. The non-event overload gathers the Partial and Monthly interval resets,
 * decides whether the Full interval reset applies, joins every reset into a multi-line title and
 * picks which reset to show. Stamp formats every time the same way.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class LastClearExtensions
{
    /// <summary>
    /// One interval reset of a monitored configuration.
    /// </summary>
    private sealed record IntervalClear(string Label, string Name, DateTimeOffset At);

    public static LastClear ToLastClear(this AckNackView view)
    {
        // When there is no clear time, LastClear.None is returned and no title is built.
        if (view.ClearDateTimeUTC is not { } clear)
        {
            return LastClear.None;
        }

        return new LastClear(clear, string.Empty, $"ACK/NAK: {Stamp(clear)}");
    }

    /// <summary>
    /// Collects every reset of the configuration: the Full interval reset, then each Partial
    /// and each Monthly interval reset, one line each in the title. When the Full interval
    /// reset applies it is the shown reset; otherwise the latest interval reset is shown.
    /// </summary>
    public static LastClear ToLastClear(this NonEventView view)
    {
        // A missing TimeConfiguration counts as having no Partial intervals rather than throwing.
        List<PartialInterval> intervals = view.TimeConfiguration?.Intervals ?? [];
        bool fullIntervalEvaluated = view.FullIntervalEvaluationEnabled && view.TimeConfiguration != null;

        List<IntervalClear> all = [];

        all.AddRange(intervals
            .Where(interval => interval.ClearDate.HasValue)
            .Select(interval => new IntervalClear(
                "[Partial]",
                $"Partial {interval.ResolveName()}",
                interval.ClearDate!.Value)));

        all.AddRange(view.MonthlyIntervals
            .Where(monthly => monthly.ClearDateTime.HasValue)
            .Select(monthly => new IntervalClear(
                "[Monthly]",
                $"Monthly '{NonEventsHelper.GetMonthlyDayRange(monthly)}'",
                monthly.ClearDateTime!.Value)));

        List<IntervalClear> intervalClears = all;

        // The Full reset is left out only when Full evaluation does not apply and at least one
        // Partial or Monthly interval exists. For example, evaluation disabled with two Partial
        // intervals gives null, while evaluation disabled with no intervals still uses
        // view.ClearDate, which may itself be null.
        DateTimeOffset? fullClear = !fullIntervalEvaluated && (intervals.Count != 0 || view.MonthlyIntervals.Count != 0)
            ? null
            : view.ClearDate;

        string[] clears = fullClear is { } fullAt
            ? [$"Full Interval: {Stamp(fullAt)}"]
            : [];

        // The Full line comes first, then the Partial lines and then the Monthly lines, each group
        // in collection order.
        string title = string.Join("\r\n", clears.Concat(
            intervalClears.Select(clear => $"{clear.Name}: {Stamp(clear.At)}")));

        // Without a Full reset, the latest interval reset is shown with its label, and MaxBy keeps
        // the first of any tied times. With no resets at all, the time is null but the title,
        // possibly empty, is still kept.
        return fullClear.HasValue
            ? new LastClear(fullClear, string.Empty, title)
            : intervalClears.MaxBy(clear => clear.At) is { } latest
                ? new LastClear(latest.At, latest.Label, title)
                : new LastClear(null, string.Empty, title);
    }

    /// <summary>
    /// Formats a reset time as "yyyy-MM-dd HH:mm:ssZ" in UTC.
    /// </summary>
    private static string Stamp(DateTimeOffset at) => at.UtcDateTime.ToString("u");
}
