namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
///     A cached evaluation outcome.
/// </summary>
public enum AckNakCachedOutcome
{
    /// <summary>A healthy outcome.</summary>
    Healthy,

    /// <summary>
    ///     Every correlation group was excluded by date.
    /// </summary>
    IgnoredByDate,
}
