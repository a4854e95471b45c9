using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Internal pipeline contract for duration statistics.
/// </summary>
public interface IDurationStatisticsPipeline
{
    /// <summary>
    /// Updates the canonical-keyed registry of currently-configured (enabled)
    /// monitored views. Called by the refresh step after each cache merge.
    /// </summary>
    void SetConfiguredViews(IReadOnlyDictionary<(ViewType ViewType, string Name), MonitoredViewFacts> configuredViews);

    /// <summary>
    /// Gets the current immutable statistics value.
    /// </summary>
    DurationStatistics Current { get; }
}
