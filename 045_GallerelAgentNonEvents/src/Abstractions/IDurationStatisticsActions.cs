using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Read-and-clear access to duration statistics for internal consumers.
/// </summary>
public interface IDurationStatisticsActions
{
    /// <summary>
    /// Gets the current immutable statistics value used by internal consumers.
    /// </summary>
    DurationStatistics Current { get; }

    /// <summary>
    /// Requests a clear of duration statistics.
    /// </summary>
    void RequestClear();
}
