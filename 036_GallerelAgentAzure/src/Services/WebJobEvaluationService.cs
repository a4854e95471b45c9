namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating WebJob monitoring data using threshold evaluation service.
/// </summary>
public class WebJobEvaluationService : IWebJobEvaluationService
{
    private readonly IThresholdEvaluationService _thresholdService;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebJobEvaluationService"/> class.
    /// </summary>
    /// <param name="thresholdService">The threshold evaluation service.</param>
    /// <exception cref="ArgumentNullException">Thrown when thresholdService is null.</exception>
    public WebJobEvaluationService(IThresholdEvaluationService thresholdService)
    {
        // The threshold service is required for the duration and age checks, so a null service is
        // rejected when the evaluator is built.
        _thresholdService = thresholdService ?? throw new ArgumentNullException(nameof(thresholdService));
    }

    /// <summary>
    /// Evaluates triggered WebJob monitoring data against duration and age thresholds.
    /// </summary>
    /// <param name="webJobData">The WebJob monitoring data to evaluate.</param>
    /// <param name="maxDurationWarning">The max duration warning threshold.</param>
    /// <param name="maxDurationError">The max duration error threshold.</param>
    /// <param name="maxAgeSinceLastRunWarning">The max age since last run warning threshold.</param>
    /// <param name="maxAgeSinceLastRunError">The max age since last run error threshold.</param>
    /// <param name="clearDateTime">The date and time until which monitoring is muted.</param>
    /// <returns>A WebJobEvaluationResult with evaluation status and duration metrics.</returns>
    public WebJobEvaluationResult EvaluateTriggeredWebJob(
        Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models.WebJobTriggeredMonitoringData webJobData,
        TimeSpan? maxDurationWarning = null,
        TimeSpan? maxDurationError = null,
        TimeSpan? maxAgeSinceLastRunWarning = null,
        TimeSpan? maxAgeSinceLastRunError = null,
        DateTimeOffset? clearDateTime = null)
    {
        ArgumentNullException.ThrowIfNull(webJobData);

        var status = webJobData.Status;
        var lastRunDuration = webJobData.LastRunDuration;
        // The age is computed before the mute check so that muted results still carry the age
        // metric.
        var ageSinceLastRun = CalculateAgeSinceLastRun(webJobData.LastRunTime);
        // An empty error string counts as no error, the same as null.
        var hasError = !string.IsNullOrEmpty(webJobData.LastRunError);
        var lastRunError = webJobData.LastRunError;

        // Check if we're in clear period
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            return WebJobEvaluationResult.Ok(status, lastRunDuration, ageSinceLastRun, null);
        }

        // Check if WebJob has an error - this takes priority over all other evaluations
        if (hasError || IsFailedStatus(status))
        {
            // A failure ends evaluation here, so the duration and age flags are reported as false
            // even if those thresholds would also have been breached.
            return WebJobEvaluationResult.Error(
                hasError ? $"WebJob failed with error: {lastRunError}" : $"WebJob status indicates failure: {status}",
                status,
                lastRunDuration,
                ageSinceLastRun,
                null,
                false, // ExpectedStatusTriggered
                false, // DurationTriggered
                false, // AgeTriggered
                hasError,
                lastRunError);
        }

        // Evaluate duration against thresholds
        var durationStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        var durationTriggered = false;

        // The duration check needs a measured duration and both thresholds; if any of the three is
        // missing, duration stays OK.
        if (lastRunDuration.HasValue && maxDurationWarning.HasValue && maxDurationError.HasValue)
        {
            durationStatus = _thresholdService.EvaluateDuration(
                lastRunDuration.Value,
                maxDurationWarning.Value,
                maxDurationError.Value);
            durationTriggered = durationStatus != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // Evaluate age since last run against thresholds
        var ageStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        var ageTriggered = false;

        // A job with no recorded last run has a null age and is never flagged by the age
        // thresholds.
        if (ageSinceLastRun.HasValue && maxAgeSinceLastRunWarning.HasValue && maxAgeSinceLastRunError.HasValue)
        {
            ageStatus = _thresholdService.EvaluateDuration(
                ageSinceLastRun.Value,
                maxAgeSinceLastRunWarning.Value,
                maxAgeSinceLastRunError.Value);
            ageTriggered = ageStatus != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        }

        // Determine overall status (worst of duration and age evaluations)
        var overallStatus = GetWorstStatus(durationStatus, ageStatus);

        // A separate early return is used here so that no reason text is built for a healthy job.
        if (overallStatus == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok)
        {
            return WebJobEvaluationResult.Ok(status, lastRunDuration, ageSinceLastRun, null);
        }

        // Generate appropriate reason
        var reason = GenerateTriggeredStatusReason(
            overallStatus,
            lastRunDuration,
            ageSinceLastRun,
            durationTriggered,
            ageTriggered,
            maxDurationWarning,
            maxDurationError,
            maxAgeSinceLastRunWarning,
            maxAgeSinceLastRunError);

        return overallStatus switch
        {
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => WebJobEvaluationResult.Warning(
                reason,
                status,
                lastRunDuration,
                ageSinceLastRun,
                null,
                false, // ExpectedStatusTriggered
                durationTriggered,
                ageTriggered),
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error => WebJobEvaluationResult.Error(
                reason,
                status,
                lastRunDuration,
                ageSinceLastRun,
                null,
                false, // ExpectedStatusTriggered
                durationTriggered,
                ageTriggered,
                false,
                null),
            _ => WebJobEvaluationResult.Ok(status, lastRunDuration, ageSinceLastRun, null)
        };
    }

    /// <summary>
    /// Evaluates continuous WebJob monitoring data against expected status.
    /// </summary>
    /// <param name="webJobData">The WebJob monitoring data to evaluate.</param>
    /// <param name="clearDateTime">The date and time until which monitoring is muted.</param>
    /// <returns>A WebJobEvaluationResult with evaluation status.</returns>
    public WebJobEvaluationResult EvaluateContinuousWebJob(
        Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models.WebJobContinuousMonitoringData webJobData,
        DateTimeOffset? clearDateTime = null)
    {
        ArgumentNullException.ThrowIfNull(webJobData);

        var status = webJobData.Status;
        var expectedStatus = webJobData.ExpectedStatus;

        // Check if we're in clear period
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            // Continuous jobs have no duration or age metrics, so those values are always null in
            // their results.
            return WebJobEvaluationResult.Ok(status, null, null, expectedStatus);
        }

        // If no expected status is configured, just check for failures
        if (string.IsNullOrEmpty(expectedStatus))
        {
            // With no expected status configured, only the failure names Failed, Error and Aborted
            // raise Error; any other status, including empty, is OK.
            if (IsFailedStatus(status))
            {
                return WebJobEvaluationResult.Error(
                    $"WebJob status indicates failure: {status}",
                    status,
                    null,
                    null,
                    expectedStatus,
                    expectedStatusTriggered: true,
                    durationTriggered: false,
                    ageTriggered: false,
                    hasError: false,
                    null);
            }

            return WebJobEvaluationResult.Ok(status, null, null, expectedStatus);
        }

        // Check if status matches expected status
        var statusMatches = string.Equals(status, expectedStatus, StringComparison.OrdinalIgnoreCase);

        if (statusMatches)
        {
            return WebJobEvaluationResult.Ok(status, null, null, expectedStatus);
        }

        // Status doesn't match expected
        var reason = $"WebJob status '{status}' does not match expected status '{expectedStatus}'";

        return WebJobEvaluationResult.Error(
            reason,
            status,
            null,
            null,
            expectedStatus,
            expectedStatusTriggered: true,
            durationTriggered: false,
            ageTriggered: false,
            hasError: false,
            null);
    }

    /// <summary>
    /// Calculates the age since the last run.
    /// </summary>
    /// <param name="lastRunTime">The last run time timestamp.</param>
    /// <returns>The age as TimeSpan, or null if last run time is not available.</returns>
    private static TimeSpan? CalculateAgeSinceLastRun(DateTimeOffset? lastRunTime)
    {
        if (!lastRunTime.HasValue)
        {
            return null;
        }

        var age = DateTimeOffset.UtcNow - lastRunTime.Value;
        // A last-run time in the future is clamped to a zero age rather than a negative one.
        return age > TimeSpan.Zero ? age : TimeSpan.Zero;
    }

    /// <summary>
    /// Checks if the status indicates a failure.
    /// </summary>
    /// <param name="status">The WebJob status.</param>
    /// <returns>True if status indicates failure, otherwise false.</returns>
    private static bool IsFailedStatus(string? status)
    {
        // A null or empty status is never treated as a failure.
        if (string.IsNullOrEmpty(status))
        {
            return false;
        }

        return status.Equals("Failed", StringComparison.OrdinalIgnoreCase) ||
               status.Equals("Error", StringComparison.OrdinalIgnoreCase) ||
               status.Equals("Aborted", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines the worst status between two statuses.
    /// </summary>
    private static Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto GetWorstStatus(
        Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status1,
        Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status2)
    {
        if (status1 == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error || 
            status2 == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error)
        {
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        }

        if (status1 == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning || 
            status2 == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning)
        {
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        }

        return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
    }

    /// <summary>
    /// Generates a human-readable status reason for triggered WebJob evaluation based on which thresholds were breached.
    /// </summary>
    private static string GenerateTriggeredStatusReason(
        Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto status,
        TimeSpan? lastRunDuration,
        TimeSpan? ageSinceLastRun,
        bool durationTriggered,
        bool ageTriggered,
        TimeSpan? maxDurationWarning,
        TimeSpan? maxDurationError,
        TimeSpan? maxAgeSinceLastRunWarning,
        TimeSpan? maxAgeSinceLastRunError)
    {
        if (status == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok)
        {
            return "WebJob evaluation passed";
        }

        var reasons = new List<string>();
        
        if (durationTriggered && lastRunDuration.HasValue)
        {
            // The error threshold is shown only when the duration itself reached it; otherwise the
            // warning threshold is shown.
            var threshold = status == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error
                && maxDurationError.HasValue && lastRunDuration.Value >= maxDurationError.Value
                ? maxDurationError 
                : maxDurationWarning;
            if (threshold.HasValue)
            {
                reasons.Add($"Duration {FormatTimeSpan(lastRunDuration.Value)} >= {FormatTimeSpan(threshold.Value)} threshold");
            }
        }

        if (ageTriggered && ageSinceLastRun.HasValue)
        {
            var threshold = status == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error 
                ? maxAgeSinceLastRunError 
                : maxAgeSinceLastRunWarning;
            if (threshold.HasValue)
            {
                reasons.Add($"Age since last run {FormatTimeSpan(ageSinceLastRun.Value)} >= {FormatTimeSpan(threshold.Value)} threshold");
            }
        }

        return reasons.Count > 0 
            ? string.Join("; ", reasons)
            : $"{status} status";
    }

    /// <summary>
    /// Formats a TimeSpan to a human-readable string.
    /// </summary>
    private static string FormatTimeSpan(TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            return $"{timeSpan.TotalDays:F1} days";
        }
        
        if (timeSpan.TotalHours >= 1)
        {
            return $"{timeSpan.TotalHours:F1} hours";
        }
        
        if (timeSpan.TotalMinutes >= 1)
        {
            return $"{timeSpan.TotalMinutes:F1} minutes";
        }
        
        return $"{timeSpan.TotalSeconds:F1} seconds";
    }
}
