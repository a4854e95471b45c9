using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Function App body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class FunctionEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Function is Disabled" or "Function execution triggered failures".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The name of the evaluated function.
    /// </summary>
    public string FunctionName { get; set; }

    /// <summary>
    /// True when the function is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// The number of successful executions in the lookback period.
    /// </summary>
    public int SuccessCount { get; set; }

    /// <summary>
    /// The number of failed executions in the lookback period.
    /// </summary>
    public int FailureCount { get; set; }

    /// <summary>
    /// The total number of executions (success + failure).
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// The maximum duration of executions in the lookback period. Null when no executions exist.
    /// </summary>
    public TimeSpan? MaxDuration { get; set; }

    /// <summary>
    /// True when the minimum execution count threshold was breached.
    /// </summary>
    public bool MinExecutionThresholdTriggered { get; set; }

    /// <summary>
    /// True when the maximum execution count threshold was breached.
    /// </summary>
    public bool MaxExecutionThresholdTriggered { get; set; }

    /// <summary>
    /// True when the maximum duration threshold was breached.
    /// </summary>
    public bool DurationThresholdTriggered { get; set; }

    /// <summary>
    /// True when the function has recorded failures in the lookback period.
    /// </summary>
    public bool HasFailures { get; set; }

    /// <summary>
    /// Optional error message from failed executions.
    /// </summary>
    public string LastError { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied metrics.</summary>
    public static FunctionEvaluationResult Ok(string functionName, bool isDisabled = false, int successCount = 0, int failureCount = 0, TimeSpan? maxDuration = null) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Function evaluation passed",
            FunctionName = functionName,
            IsDisabled = isDisabled,
            SuccessCount = successCount,
            FailureCount = failureCount,
            TotalCount = successCount + failureCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = false,
            MaxExecutionThresholdTriggered = false,
            DurationThresholdTriggered = false,
            HasFailures = false
        };

    /// <summary>Returns a WARNING result with the supplied reason and metrics.</summary>
    public static FunctionEvaluationResult Warning(string reason, string functionName, bool isDisabled = false, int successCount = 0, int failureCount = 0, TimeSpan? maxDuration = null, bool minExecutionTriggered = false, bool maxExecutionTriggered = false, bool durationTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            FunctionName = functionName,
            IsDisabled = isDisabled,
            SuccessCount = successCount,
            FailureCount = failureCount,
            TotalCount = successCount + failureCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = minExecutionTriggered,
            MaxExecutionThresholdTriggered = maxExecutionTriggered,
            DurationThresholdTriggered = durationTriggered,
            HasFailures = failureCount > 0
        };

    /// <summary>Returns an ERROR result with the supplied reason and metrics.</summary>
    public static FunctionEvaluationResult Error(string reason, string functionName, bool isDisabled = false, int successCount = 0, int failureCount = 0, TimeSpan? maxDuration = null, bool minExecutionTriggered = false, bool maxExecutionTriggered = false, bool durationTriggered = false, bool hasFailures = false, string lastError = null) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            FunctionName = functionName,
            IsDisabled = isDisabled,
            SuccessCount = successCount,
            FailureCount = failureCount,
            TotalCount = successCount + failureCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = minExecutionTriggered,
            MaxExecutionThresholdTriggered = maxExecutionTriggered,
            DurationThresholdTriggered = durationTriggered,
            HasFailures = hasFailures,
            LastError = lastError
        };
}
