using System;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Shared resource lifetime helper for WatchedResources expiry logic.
/// </summary>
public static class ResourceLifetimeHelper
{
    /// <summary>
    /// A resource-specific interval must be at least one minute.
    /// </summary>
    private const int MinimumEffectiveIntervalInSeconds = 60;

    /// <summary>
    /// When a resource that is no longer reported may be dropped: now plus twice the time its
    /// report took plus one update interval.
    /// </summary>
    public static DateTime ComputeDeleteAfter(TimeSpan timeItTookToCreate, TimeSpan resourceUpdateInterval)
        => DateTime.UtcNow + (timeItTookToCreate * 2) + resourceUpdateInterval;

    /// <summary>
    /// Returns the effective lifetime, in seconds, for one WatchedResource entry.
    /// The resource interval is used when it is at least one minute and not below the global interval.
    /// Otherwise the larger of the global interval and one minute is returned.
    /// </summary>
    public static int GetEffectiveInterval(
        int globalIntervalInSeconds,
        int? localIntervalInSeconds
        )
    {
        // The local value wins only if it is at least 60 and at least the global value. Examples:
        // global 120 and local 300 gives 300; global 120 and local 90 gives 120; global 30 with no
        // local gives 60.
        if
            (
                localIntervalInSeconds.HasValue &&
                localIntervalInSeconds.Value >= MinimumEffectiveIntervalInSeconds &&
                localIntervalInSeconds.Value >= globalIntervalInSeconds
            )
        {
            return localIntervalInSeconds.Value;
        }

        return Math.Max(globalIntervalInSeconds, MinimumEffectiveIntervalInSeconds);
    }
}
