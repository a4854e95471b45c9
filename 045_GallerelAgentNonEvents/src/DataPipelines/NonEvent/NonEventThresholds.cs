using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Defines minimum and maximum count thresholds for non-event checks.
/// </summary>
public sealed record NonEventThresholds(
    int WarningMin,
    int WarningMax,
	int ErrorMin,
	int ErrorMax,
    string? WarningLogText = null,
    string? ErrorLogText = null)
{
    /// <summary>
    /// Returns <see langword="true"/> when all thresholds are disabled (every minimum is below 1 and every maximum is -1).
    /// In this case the endpoint reports neither Error nor Warning.
    /// </summary>
    public bool AllDisabled =>
        this.WarningMin < 1 &&
        this.WarningMax == -1 &&
        this.ErrorMin < 1 &&
        this.ErrorMax == -1;

    /// <summary>
    /// Returns <see langword="true"/> when the given max value is enabled (>= 0).
    /// </summary>
    public static bool IsMaxEnabled(int max) => max >= 0;

    /// <summary>
    /// Returns <see langword="true"/> when the given min value is enabled (>= 1).
    /// </summary>
    public static bool IsMinEnabled(int min) => min >= 1;
}

/// <summary>
/// Represents the outcome of one known check during a threshold evaluation.
/// </summary>
public readonly record struct NonEventCheckResult(NonEventCheck Check, bool Passed);

/// <summary>
/// Represents the overall outcome of comparing a count with non-event thresholds.
/// </summary>
public sealed record NonEventThresholdEvaluation(
    ResourceStatusCodeDto StatusCode,
    string LogText,
    NonEventEvaluationOutcome Outcome,
    IReadOnlyList<NonEventCheckResult> Checks)
{
    /// <summary>
    /// Evaluates the observed count against configured thresholds only.
    /// This method does not perform I/O or logging.
    /// </summary>
    public static NonEventThresholdEvaluation Evaluate(
        long count,
        NonEventThresholds thresholds,
        DateTimeOffset windowEndUtc,
        DateTimeOffset now)
    {
        // Validate before any check is recorded, so a null configuration throws instead of
        // returning a partial result.
        ArgumentNullException.ThrowIfNull(thresholds);

        // Every check made is appended in evaluation order. The list stops at the first check that
        // decides the outcome, so it shows exactly why that outcome was chosen.
        var checks = new List<NonEventCheckResult>();

        bool Check(NonEventCheck check, bool passed)
        {
            checks.Add(new NonEventCheckResult(check, passed));
            return passed;
        }

        // Minimums can only be judged once the window has ended. Before that, a low count may
        // still grow.
        var isWindowClosed = now >= windowEndUtc;

        // Disabled configuration wins over everything, so no count can raise Error or Warning.
        if (Check(NonEventCheck.AllThresholdsDisabled, thresholds.AllDisabled))
        {
            return Result(ResourceStatusCodeDto.Ok, "Monitoring is currently disabled because all threshold settings are disabled.", NonEventEvaluationOutcome.AllThresholdsDisabled);
        }

        // Errors are checked before warnings, and maximums before minimums. With ErrorMax 10 and
        // WarningMax 5, a count of 12 gives ErrorTooMany and 7 gives WarningTooMany. Maximums fire
        // even while the window is still open.
        if (Check(NonEventCheck.ErrorMaxExceeded, thresholds.ErrorMax >= 0 && count > thresholds.ErrorMax))
        {
            return Result(
                ResourceStatusCodeDto.Error,
                ThresholdLogText(thresholds.ErrorLogText, $"Too many events occurred within the time span. The number of logged events exceeds the error threshold '{thresholds.ErrorMax}'."),
                NonEventEvaluationOutcome.ErrorTooMany);
        }

        // When the window is open, the && short-circuits. The minimum check is then neither
        // evaluated nor recorded; only the closed-window check appears, as failed.
        if (Check(NonEventCheck.WindowClosedForErrorMin, isWindowClosed) &&
            Check(NonEventCheck.ErrorMinNotMet, thresholds.ErrorMin >= 0 && count < thresholds.ErrorMin))
        {
            return Result(
                ResourceStatusCodeDto.Error,
                ThresholdLogText(thresholds.ErrorLogText, $"Too few logged events occurred within the search period. The number of logged events does not meet the error threshold '{thresholds.ErrorMin}'."),
                NonEventEvaluationOutcome.ErrorTooFew);
        }

        if (Check(NonEventCheck.WarningMaxExceeded, thresholds.WarningMax >= 0 && count > thresholds.WarningMax))
        {
            return Result(
                ResourceStatusCodeDto.Warning,
                ThresholdLogText(thresholds.WarningLogText, $"Too many events occurred within the time span. The number of logged events exceeds the warning threshold '{thresholds.WarningMax}'."),
                NonEventEvaluationOutcome.WarningTooMany);
        }

        // Same short-circuit as for the error minimum, so an open window only records the
        // closed-window check.
        if (Check(NonEventCheck.WindowClosedForWarningMin, isWindowClosed) &&
            Check(NonEventCheck.WarningMinNotMet, thresholds.WarningMin >= 0 && count < thresholds.WarningMin))
        {
            return Result(
                ResourceStatusCodeDto.Warning,
                ThresholdLogText(thresholds.WarningLogText, $"Too few logged events occurred within the search period. The number of logged events does not meet the warning threshold '{thresholds.WarningMin}'."),
                NonEventEvaluationOutcome.WarningTooFew);
        }

        // Reaching this point means every recorded check passed, so no log text is produced.
        return Result(ResourceStatusCodeDto.Ok, string.Empty, NonEventEvaluationOutcome.WithinThresholds);

        // Every result shares the same checks list built above.
        NonEventThresholdEvaluation Result(ResourceStatusCodeDto status, string logText, NonEventEvaluationOutcome outcome) =>
            new(status, logText, outcome, checks);
    }

    /// <summary>
    /// A configured text replaces the generated one unless it is null, empty or whitespace.
    /// </summary>
    private static string ThresholdLogText(string? configured, string generated) =>
        string.IsNullOrWhiteSpace(configured) ? generated : configured;
}
