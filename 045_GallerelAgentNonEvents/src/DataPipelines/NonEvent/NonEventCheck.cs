namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// The individual threshold check that decided a Non-Event evaluation.
/// </summary>
public enum NonEventCheck
{
    /// <summary>
    /// No thresholds are defined.
    /// </summary>
    AllThresholdsDisabled,

    /// <summary>
    /// The error maximum was exceeded.
    /// </summary>
    ErrorMaxExceeded,

    /// <summary>
    /// The window closed while the error minimum was evaluated.
    /// </summary>
    WindowClosedForErrorMin,

    /// <summary>
    /// The error minimum was not met.
    /// </summary>
    ErrorMinNotMet,

    /// <summary>
    /// The warning maximum was exceeded.
    /// </summary>
    WarningMaxExceeded,

    /// <summary>
    /// The window closed while the warning minimum was evaluated.
    /// </summary>
    WindowClosedForWarningMin,

    /// <summary>
    /// The warning minimum was not met.
    /// </summary>
    WarningMinNotMet
}
