using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Sink for published <see cref="DurationStatistics"/> snapshots. Backs both
/// <see cref="IDurationStatisticsPublisher"/> (writer-side) and
/// <see cref="IDurationStatisticsReader"/> (reader-side). Lock-free read of the
/// latest committed snapshot.
/// </summary>
public sealed class AgentRunTimeStatistics : IDurationStatisticsPublisher, IDurationStatisticsReader
{
    /// <summary>
    /// Starts as an empty snapshot, so readers never see null even before anything is published.
    /// </summary>
    private DurationStatistics _statistics = new DurationStatistics();

    public void PublishStatistics(DurationStatistics statistics)
    {
        ArgumentNullException.ThrowIfNull(statistics);
        // Replaces the whole reference; readers get either the old or the new snapshot, never a
        // mix.
        Volatile.Write(ref _statistics, statistics);
    }

    /// <inheritdoc />
    public DurationStatistics Current => Volatile.Read(ref _statistics);
}
