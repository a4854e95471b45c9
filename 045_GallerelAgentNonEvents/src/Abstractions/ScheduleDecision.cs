namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// The scheduling decision for a view in a collection cycle. The collecting
/// decisions come first, followed by the skipping decisions.
/// </summary>
public enum ScheduleDecision
{
    /// <summary>
    /// Collect, this is the first cycle for the view.
    /// </summary>
    CollectFirstCycle = 0,

    /// <summary>
    /// Collect, the tracked state was reset.
    /// </summary>
    CollectAfterReset = 1,

    /// <summary>
    /// Collect, scheduling is disabled for the view.
    /// </summary>
    CollectSchedulingDisabled = 2,

    /// <summary>
    /// Collect, the view is inside its schedule window.
    /// </summary>
    CollectInWindow = 3,

    /// <summary>
    /// Collect, the view is at the edge of its schedule window.
    /// </summary>
    CollectWindowEdge = 4,

    /// <summary>
    /// Collect, a schedule window was missed.
    /// </summary>
    CollectMissedWindow = 5,

    /// <summary>
    /// Skip, the view is outside its schedule window.
    /// </summary>
    SkipOutOfWindow = 6,

    /// <summary>
    /// Skip, the view never falls inside a schedule window.
    /// </summary>
    SkipNeverInWindow = 7,

    /// <summary>
    /// Skip, suppressed at startup.
    /// </summary>
    SkipStartupSuppressed = 8,

    /// <summary>
    /// Suppressed because the settings are invalid.
    /// </summary>
    InvalidSettingsSuppressed = 9,

    /// <summary>
    /// Skip, suppressed after a settings change.
    /// </summary>
    SkipSettingsChangeSuppressed = 10,

    /// <summary>
    /// Skip, held back by the schedule throttle.
    /// </summary>
    SkipScheduleThrottle = 11,

    /// <summary>
    /// Skip, throttled by the effective interval.
    /// </summary>
    SkipThrottled = 12,

    /// <summary>
    /// Skip, throttled at the edge of the schedule window.
    /// </summary>
    SkipThrottledAtWindowEdge = 13
}
