namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Helpers for effective agent lifetime values across global and local configuration scopes.
/// </summary>
public static class ResourceLifetimeHelper
{
    /// <summary>
    /// Smallest supported effective polling interval, in seconds.
    /// </summary>
    public const int MinimumEffectiveIntervalInSeconds = 60;

    /// <summary>
    /// Resolves the effective interval for a resource while honoring the agent-wide interval and the supported minimum.
    /// </summary>
    /// <param name="globalIntervalInSeconds">Agent-wide interval after global minimum enforcement.</param>
    /// <param name="localIntervalInSeconds">Optional local resource interval, when present.</param>
    /// <returns>The interval the processor should use for a resource.</returns>
    public static int GetEffectiveInterval(int globalIntervalInSeconds, int? localIntervalInSeconds)
    {
        // A local interval is honored only when it is at least 60 and not shorter than the global
        // interval; local 30 with global 120 yields 120, local 300 with global 120 yields 300.
        if (localIntervalInSeconds.HasValue && localIntervalInSeconds.Value >= MinimumEffectiveIntervalInSeconds && localIntervalInSeconds.Value >= globalIntervalInSeconds)
        {
            return localIntervalInSeconds.Value;
        }

        // The minimum is enforced again here so a global value below 60 still yields 60.
        return Math.Max(globalIntervalInSeconds, MinimumEffectiveIntervalInSeconds);
    }
}
