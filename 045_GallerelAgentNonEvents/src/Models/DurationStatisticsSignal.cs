namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// A wake-up for the duration statistics worker. The payload is either the full set
/// of configured views, in which case the worker rebuilds its aggregators, or a
/// request to clear the statistics.
/// </summary>
public abstract record DurationStatisticsSignal;

/// <summary>
/// A request to clear every view's statistics.
/// </summary>
public sealed record ClearStatisticsSignal : DurationStatisticsSignal
{
    /// <summary>The single shared instance of the clear request.</summary>
    public static ClearStatisticsSignal Instance { get; } = new();
}

/// <summary>
/// A request to rebuild the warm aggregator set against a full set of configured views.
/// </summary>
/// <param name="ConfiguredViews">
/// The monitored views in force, keyed by monitor family and view name.
/// </param>
public sealed record ConfiguredViewsSignal(
    IReadOnlyDictionary<(MonitorFamily Family, string ViewName), MonitoredViewFacts> ConfiguredViews) : DurationStatisticsSignal;
