using System.Diagnostics.Metrics;

namespace Gallerel.Libraries.Agent.ConfigurationProviders;

/// <summary>
/// Observability surface for <see cref="RemoteConfigurationProvider"/>.
/// The meter anchors Counter/Histogram instruments.
/// </summary>
internal static class RemoteConfigurationMetrics
{
    public const string MeterName = "Gallerel.Libraries.Agent.RemoteConfiguration";

    /// <summary>
    /// One meter per process, created in the static initializer; its name is what listeners
    /// subscribe to, so renaming MeterName detaches existing collectors.
    /// </summary>
    public static readonly Meter Meter = new(MeterName);

    // Fetch attempts by outcome.
    public static readonly Counter<long> FetchAttempts =
        Meter.CreateCounter<long>("remoteconfig.fetch.attempts", description: "Configuration fetch attempts by outcome.");

    /// <summary>
    /// Recorded in seconds per attempt, so a fetch with retries produces several samples.
    /// </summary>
    public static readonly Histogram<double> FetchDuration =
        Meter.CreateHistogram<double>("remoteconfig.fetch.duration", unit: "s", description: "Duration of a single fetch attempt.");

    // Count of reloads that changed the configuration data.
    public static readonly Counter<long> ReloadChanges =
        Meter.CreateCounter<long>("remoteconfig.reload.changes", description: "Number of reloads that changed the configuration data.");
}
