namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;

/// <summary>
/// Why no threshold window applies for this cycle.
/// </summary>
public enum NoWindowReason
{
    /// <summary>
    /// An explicit window applies (StartDay/LastDay, optionally extended by the configured minutes).
    /// </summary>
    None,

    /// <summary>
    /// No StartDay is configured for this cycle (chain-stopped steps, unset day).
    /// </summary>
    NoStartDayThisCycle,

    /// <summary>
    /// The sliding window cannot produce a valid UTC window yet (rules undecidable this cycle).
    /// </summary>
    SlidingWindowNotWarmed,

    /// <summary>
    /// The current time is outside the overlap that produced the sliding window.
    /// </summary>
    OutsideSlidingWindow,

    /// <summary>
    /// A lagging source lookback means this cycle's data inquiry window begins before the StartDay.
    /// </summary>
    LookbackExcludesStartDay,

    /// <summary>
    /// The configured clear time is later than the computed StartDay.
    /// </summary>
    ClearExcludesStartDay,

    /// <summary>
    /// The intended StartDay was ignored (neither sent nor matched).
    /// </summary>
    StartDayIgnored,

    /// <summary>
    /// The FullInterval IntervalStartDate was ignored and StartDay fell back.
    /// </summary>
    IntervalStartDateIgnored,

    /// <summary>
    /// The clear time is disabled (day-range monitors; "Disabled").
    /// </summary>
    ClearedDisabled,

    /// <summary>
    /// The sliding-window clear time is disabled ("Disabled").
    /// </summary>
    SlidingWindowClearedDisabled,

    /// <summary>
    /// The Monthly Interval clear time is disabled ("Disabled" clear period or zero minutes).
    /// </summary>
    MonthlyClearedDisabled
}
