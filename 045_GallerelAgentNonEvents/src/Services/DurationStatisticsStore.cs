/*
 * Keeps per-view duration statistics in two tables, one for the "AckNak" family and one for all
 * other families, with the latest and largest duration and schedule flags for each view name.
 * Record creates a row the first time it sees a name, or raises that row's maximum, and then
 * overwrites its last-run fields. Every public method runs under one lock. Snapshot hands out
 * fresh row copies sorted by maximum duration, so callers never touch the stored rows.
 */
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Services;

public sealed class DurationStatisticsStore
{
    public void Record(
        string family,
        string viewName,
        long durationMs,
        DateTime lastRunAtUtc,
        bool hasSchedule,
        bool isFullInterval = false,
        bool hasPartialIntervals = false,
        bool hasMonthlyIntervals = false)
    {
        lock (_gate)
        {
            // Only the exact ordinal string "AckNak" selects the ack/nak table, so a differently
            // cased family goes to the non-event table.
            var rows = RowsFor(family);
            if (!rows.TryGetValue(viewName, out var row))
            {
                // The first duration seeds the maximum, and later calls only raise it: recording
                // 120 and then 80 leaves the maximum at 120 and the last duration at 80.
                row = new DurationStatistic { Name = viewName, MaxDuration = durationMs };
                rows[viewName] = row;
            }
            else if (durationMs > row.MaxDuration)
            {
                row.MaxDuration = durationMs;
            }

            row.LastDuration = durationMs;
            row.LastRunAt = lastRunAtUtc;
            row.HasSchedule = hasSchedule;
            // These flags are replaced on every call, so leaving out an optional flag resets it to
            // false.
            row.IsFullInterval = isFullInterval;
            row.HasPartialIntervals = hasPartialIntervals;
            row.HasMonthlyIntervals = hasMonthlyIntervals;
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _nonEvents.Clear();
            _ackNaks.Clear();
        }
    }

    public bool AnyExceeding(long thresholdMs)
    {
        lock (_gate)
        {
            // The comparison is strict, so a maximum equal to the threshold does not count, and
            // empty tables give false.
            return _nonEvents.Values.Any(row => row.MaxDuration > thresholdMs)
                || _ackNaks.Values.Any(row => row.MaxDuration > thresholdMs);
        }
    }

    public DurationStatistics Snapshot()
    {
        lock (_gate)
        {
            return new DurationStatistics
            {
                NonEvents = Copy(_nonEvents),
                AckNaks = Copy(_ackNaks),
            };
        }
    }

    private Dictionary<string, DurationStatistic> RowsFor(string family)
    {
        return string.Equals(family, "AckNak", StringComparison.Ordinal)
            ? _ackNaks
            : _nonEvents;
    }

    private static List<DurationStatistic> Copy(Dictionary<string, DurationStatistic> rows)
    {
        return rows.Values
            .OrderByDescending(row => row.MaxDuration)
            .Select(row => new DurationStatistic
            {
                Name = row.Name,
                LastDuration = row.LastDuration,
                MaxDuration = row.MaxDuration,
                HasSchedule = row.HasSchedule,
                IsFullInterval = row.IsFullInterval,
                HasPartialIntervals = row.HasPartialIntervals,
                HasMonthlyIntervals = row.HasMonthlyIntervals,
                LastRunAt = row.LastRunAt,
                LastClearDateTimeAt = row.LastClearDateTimeAt,
            })
            .ToList();
    }

    private readonly Lock _gate = new();
    private readonly Dictionary<string, DurationStatistic> _nonEvents = new(StringComparer.Ordinal);
    private readonly Dictionary<string, DurationStatistic> _ackNaks = new(StringComparer.Ordinal);
}
