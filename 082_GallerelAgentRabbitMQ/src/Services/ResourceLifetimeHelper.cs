namespace Gallerel.Agent.RabbitMQ.Services;

/// <summary>
/// Static helpers for computing the TTL-based delete-after timestamp for resources.
/// </summary>
public static class ResourceLifetimeHelper
{
    private const int MinimumEffectiveIntervalInSeconds = 60;

    /// <summary>
    /// Computes the delete-after timestamp for a resource.
    /// Formula: UtcNow + (timeItTookToCreate × multiplier) + resourceUpdateInterval
    /// </summary>
    public static DateTime ComputeDeleteAfter(TimeProvider timeProvider, TimeSpan timeItTookToCreate, TimeSpan resourceUpdateInterval, int multiplier = 2)
    {
        // With a 30-second creation time, the default multiplier of 2 and a 5-minute interval, the
        // result is now plus 6 minutes.
        return timeProvider.GetUtcNow().UtcDateTime + (timeItTookToCreate * multiplier) + resourceUpdateInterval;
    }

    /// <summary>
    /// Resolves the effective scan interval for a specific resource (source, destination, or endpoint).
    /// Supports config precedence: local override -> global interval.
    /// </summary>
    /// <param name="globalIntervalInSeconds">The global/default scan interval from agent configuration.</param>
    /// <param name="localIntervalInSeconds">The source/destination-specific interval override, or null to use the global interval.</param>
    /// <returns>The effective interval, clamped to a minimum of 60 seconds.</returns>
    public static int GetEffectiveInterval(int globalIntervalInSeconds, int? localIntervalInSeconds)
    {
        // A local override wins only when it is at least 60 and no shorter than the global
        // interval. So it can lengthen the scan interval but never shorten it; for example, local
        // 90 with global 120 falls back to 120.
        if (localIntervalInSeconds is not null and > 0 and >= MinimumEffectiveIntervalInSeconds
            && localIntervalInSeconds >= globalIntervalInSeconds)
        {
            return localIntervalInSeconds.Value;
        }

        // Clamp to minimum of 60 seconds
        return Math.Max(globalIntervalInSeconds, MinimumEffectiveIntervalInSeconds);
    }
}
