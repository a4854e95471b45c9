using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Reader view onto the <em>published</em> duration statistics. Returns the most
/// recently published snapshot.
/// </summary>
public interface IDurationStatisticsReader
{
    /// <summary>
    /// The most recently published snapshot of rolled-up durations.
    /// </summary>
    DurationStatistics Current { get; }
}
