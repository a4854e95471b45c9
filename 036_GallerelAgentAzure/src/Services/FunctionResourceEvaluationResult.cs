using Gallerel.Agent.Azure;
using Gallerel.Agent.Azure.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Function App body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class FunctionResourceEvaluationResult
{
    /// <summary>
    /// Canonical log text for a disabled function.
    /// </summary>
    public const string LogTextDisabled = "Disabled";

    /// <summary>
    /// Canonical log text for too many function executions.
    /// </summary>
    public const string LogTextTooManyExecutions = "Too many executions exist within the monitoring lookback period";

    /// <summary>
    /// Canonical log text for too few function executions.
    /// </summary>
    public const string LogTextTooFewExecutions = "Too few executions exist within the monitoring lookback period";

    /// <summary>
    /// Canonical log text for execution duration breaches.
    /// </summary>
    public const string LogTextDurationExceeded = "One or more executions took too long time to execute within the monitoring lookback period";

    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Optional log text for the agent to use when setting the message.
    /// Null or empty when no message needs to be added (e.g. OK results with nothing to report).
    /// </summary>
    public string LogText { get; set; } = string.Empty;

    /// <summary>
    /// The name of the evaluated function.
    /// </summary>
    public string FunctionName { get; set; }

    /// <summary>
    /// True when the function is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// The number of executions in the lookback period.
    /// </summary>
    public int ExecutionCount { get; set; }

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

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied message.</summary>
    public static FunctionResourceEvaluationResult Ok(string functionName, bool isDisabled, int executionCount, TimeSpan? maxDuration) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            FunctionName = functionName,
            IsDisabled = isDisabled,
            ExecutionCount = executionCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = false,
            MaxExecutionThresholdTriggered = false,
            DurationThresholdTriggered = false
        };

    /// <summary>Returns a WARNING result with the supplied message.</summary>
    public static FunctionResourceEvaluationResult Warning(string logText, string functionName, bool isDisabled, int executionCount, TimeSpan? maxDuration, bool minExecutionTriggered = false, bool maxExecutionTriggered = false, bool durationTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            LogText = logText,
            FunctionName = functionName,
            IsDisabled = isDisabled,
            ExecutionCount = executionCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = minExecutionTriggered,
            MaxExecutionThresholdTriggered = maxExecutionTriggered,
            DurationThresholdTriggered = durationTriggered
        };

    /// <summary>Returns an ERROR result with the supplied message.</summary>
    public static FunctionResourceEvaluationResult Error(string logText, string functionName, bool isDisabled, int executionCount, TimeSpan? maxDuration, bool minExecutionTriggered = false, bool maxExecutionTriggered = false, bool durationTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            LogText = logText,
            FunctionName = functionName,
            IsDisabled = isDisabled,
            ExecutionCount = executionCount,
            MaxDuration = maxDuration,
            MinExecutionThresholdTriggered = minExecutionTriggered,
            MaxExecutionThresholdTriggered = maxExecutionTriggered,
            DurationThresholdTriggered = durationTriggered
        };
}
