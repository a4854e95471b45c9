namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>
/// Shared logic for calculating the effective resource lifetime interval.
/// Ensures the resource interval is always at least as long as the endpoint interval,
/// with a hard minimum of 60 seconds, to prevent premature expiration.
/// </summary>
public static class ResourceLifetimeHelper
{
    /// <summary>
    /// Hard minimum effective resource lifetime interval in seconds.
    /// This is the floor value even when both endpoint and resource intervals are lower.
    /// </summary>
    public const int MinimumEffectiveIntervalInSeconds = 60;

    /// <summary>
    /// Calculates the effective resource lifetime interval from raw values.
    /// Returns the larger of:
    /// <list type="bullet">
    ///   <item><description>The local resource interval (when set).</description></item>
    ///   <item><description>The endpoint interval (to prevent premature resource expiration).</description></item>
    ///   <item><description><see cref="MinimumEffectiveIntervalInSeconds"/> (hard floor).</description></item>
    /// </list>
    /// </summary>
    /// <param name="globalIntervalInSeconds">The endpoint-level IntervalInSeconds value.</param>
    /// <param name="localIntervalInSeconds">The resource-level IntervalInSeconds override, or null if not set.</param>
    /// <returns>The effective interval in seconds. Always >= <see cref="MinimumEffectiveIntervalInSeconds"/>.</returns>
    public static int GetEffectiveInterval(int globalIntervalInSeconds, int? localIntervalInSeconds)
    {
        // A local override wins only when it clears both the 60-second floor and the endpoint
        // interval; otherwise it is ignored entirely. Local 90 with endpoint 120 gives 120.
        if (localIntervalInSeconds.HasValue &&
            localIntervalInSeconds.Value >= MinimumEffectiveIntervalInSeconds &&
            localIntervalInSeconds.Value >= globalIntervalInSeconds)
            return localIntervalInSeconds.Value;

        // Covers a null override and any override too small. Endpoint 30 with no override gives
        // 60; endpoint 300 gives 300. A zero or negative endpoint value still yields 60.
        return Math.Max(globalIntervalInSeconds, MinimumEffectiveIntervalInSeconds);
    }
}
