namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Categorizes the result of evaluating statistics against thresholds.
/// </summary>
public enum NonEventEvaluationOutcome
{
    /// <summary>
    /// No thresholds are defined.
    /// </summary>
    AllThresholdsDisabled,

    /// <summary>
    /// Error threshold exceeded (too many errors).
    /// </summary>
    ErrorTooMany,

    /// <summary>
    /// Error minimum not met (too few errors).
    /// </summary>
    ErrorTooFew,

    /// <summary>
    /// Warning threshold exceeded (too many warnings).
    /// </summary>
    WarningTooMany,

    /// <summary>
    /// Warning minimum not met (too few warnings).
    /// </summary>
    WarningTooFew,

    /// <summary>
    /// All thresholds are within acceptable ranges.
    /// </summary>
    WithinThresholds
}
