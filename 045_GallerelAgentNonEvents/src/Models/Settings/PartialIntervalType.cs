namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Enum used to determine the type of a Partial Interval configuration
/// </summary>
public enum PartialIntervalType
{
    /// <summary>
    /// Legacy Default for backwards compatibility
    /// </summary>
    Default,

    /// <summary>
    /// Current and simplest format for SlidingWindow
    /// </summary>
    SlidingWindow,

    /// <summary>
    /// Current popular and activated format for SlidingWindow where overlaps are needed.
    /// </summary>
    SlidingWindowMultipleDays,

    /// <summary>
    /// Current and popular format for MultipleDays without SlidingWindow
    /// </summary>
    MultipleDays = 4
}
