/*
 * Holds per-name run-duration records for two groups, NonEvents and AckNaks, along with when
 * collection began and whether it has been cleared, plus the update messages applied to such a
 * set. The updates derive from one abstract record: a shared clear request, and a set of
 * configured views keyed by view type and name that carries the schedule facts declared for each
 * view.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models
{
    public class DurationStatistics
    {
        public List<DurationStatistic> NonEvents { get; set; } = new List<DurationStatistic>();

        public List<DurationStatistic> AckNaks { get; set; } = new List<DurationStatistic>();

        public DateTimeOffset Since { get; set; }

        public bool ClearedSinceStart { get; set; }
    }

    public record DurationStatistic
    {
        public string Name { get; set; } = string.Empty;

        public bool Measured { get; set; }

        public long LastDuration { get; set; }

        public long MaxDuration { get; set; }

        public bool HasSchedule { get; set; }

        public bool IsFullInterval { get; set; }

        public bool HasPartialIntervals { get; set; }

        public bool HasMonthlyIntervals { get; set; }

        /// <summary>
        /// Wall-clock time of the last run; DateTime.MinValue until one is recorded.
        /// </summary>
        public DateTime LastRunAt { get; set; } = DateTime.MinValue.ToUniversalTime();
    }

    /// <summary>
    /// Base of the updates applied to a <see cref="DurationStatistics"/>.
    /// </summary>
    public abstract record DurationStatisticsUpdate;

    public sealed record ClearStatisticsRequest : DurationStatisticsUpdate
    {
        /// <summary>
        /// A shared instance; because the record has no members, every ClearStatisticsRequest
        /// compares equal anyway.
        /// </summary>
        public static ClearStatisticsRequest Instance { get; } = new ClearStatisticsRequest();
    }

    /// <summary>
    /// The tuple key lets the same name appear under different view types.
    /// </summary>
    public sealed record ConfiguredViewSet(IReadOnlyDictionary<(ViewType View, string Name), MonitoredViewFacts> ConfiguredViews) : DurationStatisticsUpdate;

    /// <summary>
    /// What the monitor configuration declares for one view.
    /// </summary>
    public sealed record MonitoredViewFacts(bool HasSchedule, bool IsFullInterval, bool HasPartialIntervals, bool HasMonthlyIntervals);
}
