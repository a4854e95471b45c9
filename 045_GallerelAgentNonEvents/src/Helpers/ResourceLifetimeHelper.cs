/*
 * Picks how many seconds apart one resource is polled, from the host-wide interval and an optional
 * per-resource value, never returning less than 60.
 */
namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>
/// Resolves per-resource surveillance cadence for the Agent Host.
/// </summary>
/// <remarks>
/// <para>
/// Pure functions over already-resolved values.
/// </para>
/// </remarks>
public static class ResourceLifetimeHelper
{
    public const int MinimumEffectiveIntervalInSeconds = 60;

    /// <summary>
    /// Resolves the per-resource effective surveillance interval in seconds. Returns the
    /// local value when set, ≥ 60s, and ≥ <paramref name="globalIntervalInSeconds"/> (the Agent
    /// Host's current global poll cadence) — otherwise the global cadence, floored at 60s.
    /// </summary>
    public static int GetEffectiveInterval(int globalIntervalInSeconds, int? localIntervalInSeconds)
    {
        // Examples: global 120 and local 90 gives 120, because local is below global; local 300
        // gives 300; global 30 with no local gives 60. A local value can lengthen the cadence but
        // never shorten it.
        if (localIntervalInSeconds.HasValue &&
            localIntervalInSeconds.Value >= MinimumEffectiveIntervalInSeconds &&
            localIntervalInSeconds.Value >= globalIntervalInSeconds)
        {
            return localIntervalInSeconds.Value;
        }

        return Math.Max(globalIntervalInSeconds, MinimumEffectiveIntervalInSeconds);
    }
}
