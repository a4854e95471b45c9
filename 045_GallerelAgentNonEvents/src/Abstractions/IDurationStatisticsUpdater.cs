using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Write and apply contract for duration statistics updates from hosted
/// services.
/// </summary>
public interface IDurationStatisticsUpdater
{
    /// <summary>
    /// Waits until duration-statistics pipeline work is available to process.
    /// </summary>
    ValueTask<bool> WaitForUpdatesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Applies all currently pending duration updates and drained operation
    /// events, then returns the number of updates applied.
    /// </summary>
    int ApplyPendingUpdates();
}
