using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for a single Azure Data Factory pipeline run.
/// Evaluated client-side from pipeline status and duration.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class DataFactoryPipelineEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "PipelineRun has invalid Status = Failed" or "PipelineRun is still Running".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The raw pipeline run status string from Azure. E.g. "Succeeded", "Failed", "InProgress".
    /// </summary>
    public string PipelineStatus { get; set; } = string.Empty;

    /// <summary>
    /// The wall-clock duration of the pipeline run, or null if unavailable.
    /// </summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Number of activities in the pipeline run that ended with Status = Failed.
    /// </summary>
    public int FailedActivityCount { get; set; }

    /// <summary>
    /// Total number of activities in the pipeline run.
    /// </summary>
    public int TotalActivityCount { get; set; }

    /// <summary>
    /// True when the pipeline run status triggered the warning or error threshold.
    /// </summary>
    public bool StatusTriggered { get; set; }

    /// <summary>
    /// True when the pipeline run duration triggered the max duration threshold.
    /// </summary>
    public bool DurationThresholdTriggered { get; set; }

    /// <summary>
    /// True when one or more pipeline activities failed.
    /// </summary>
    public bool ActivityFailureThresholdTriggered { get; set; }

    /// <summary>
    /// Optional error code passed to validation errors. 0 means no specific error code.
    /// </summary>
    public int ErrorCode { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied message.</summary>
    public static DataFactoryPipelineEvaluationResult Ok(string pipelineStatus, TimeSpan? duration = null, int failedActivityCount = 0, int totalActivityCount = 0, string logText = null) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = logText ?? "Pipeline evaluation passed",
            PipelineStatus = pipelineStatus,
            Duration = duration,
            FailedActivityCount = failedActivityCount,
            TotalActivityCount = totalActivityCount,
            StatusTriggered = false,
            DurationThresholdTriggered = false,
            ActivityFailureThresholdTriggered = false,
            ErrorCode = 0
        };

    /// <summary>Returns a WARNING result with the supplied message.</summary>
    public static DataFactoryPipelineEvaluationResult Warning(string reason, string pipelineStatus, TimeSpan? duration = null, int failedActivityCount = 0, int totalActivityCount = 0, bool statusTriggered = false, bool durationTriggered = false, bool activityFailureTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            PipelineStatus = pipelineStatus,
            Duration = duration,
            FailedActivityCount = failedActivityCount,
            TotalActivityCount = totalActivityCount,
            StatusTriggered = statusTriggered,
            DurationThresholdTriggered = durationTriggered,
            ActivityFailureThresholdTriggered = activityFailureTriggered,
            ErrorCode = 0
        };

    /// <summary>Returns an ERROR result with the supplied message.</summary>
    public static DataFactoryPipelineEvaluationResult Error(string reason, string pipelineStatus, int errorCode, TimeSpan? duration = null, int failedActivityCount = 0, int totalActivityCount = 0, bool statusTriggered = false, bool durationTriggered = false, bool activityFailureTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            PipelineStatus = pipelineStatus,
            Duration = duration,
            FailedActivityCount = failedActivityCount,
            TotalActivityCount = totalActivityCount,
            StatusTriggered = statusTriggered,
            DurationThresholdTriggered = durationTriggered,
            ActivityFailureThresholdTriggered = activityFailureTriggered,
            ErrorCode = errorCode
        };
}
