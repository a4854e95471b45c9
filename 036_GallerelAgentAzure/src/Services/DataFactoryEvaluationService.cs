using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Azure Data Factory pipeline run data against health monitoring thresholds.
/// Implements threshold-based evaluation for pipeline failures, activity failures, and duration.
/// </summary>
public class DataFactoryEvaluationService(IThresholdEvaluationService thresholdService) : IDataFactoryEvaluationService
{
	private readonly IThresholdEvaluationService _thresholdService = thresholdService ?? throw new ArgumentNullException(nameof(thresholdService));

	/// <summary>
	/// Error code for pipeline execution failure.
	/// </summary>
	public const int ErrorCodePipelineFailure = 1001;
	/// <summary>
	/// Error code for activity failure threshold exceeded.
	/// </summary>
	public const int ErrorCodeActivityFailure = 1002;
	/// <summary>
	/// Error code for duration threshold exceeded.
	/// </summary>
	public const int ErrorCodeDurationExceeded = 1003;

	/// <summary>
	/// Status indicating successful pipeline completion.
	/// </summary>
	public const string PipelineStatusSucceeded = "Succeeded";
	/// <summary>
	/// Status indicating pipeline failure.
	/// </summary>
	public const string PipelineStatusFailed = "Failed";
	/// <summary>
	/// Status indicating pipeline cancellation.
	/// </summary>
	public const string PipelineStatusCancelled = "Cancelled";
	/// <summary>
	/// Status indicating pipeline is still running.
	/// </summary>
	public const string PipelineStatusInProgress = "InProgress";

	/// <summary>
	/// Evaluates the specified Data Factory pipeline run data against configured thresholds.
	/// </summary>
	/// <param name="pipelineRunData">The pipeline run data to evaluate.</param>
	/// <param name="activityFailureCountWarning">Warning threshold for failed activities.</param>
	/// <param name="activityFailureCountError">Error threshold for failed activities.</param>
	/// <param name="durationWarning">Warning threshold for execution duration.</param>
	/// <param name="durationError">Error threshold for execution duration.</param>
	/// <param name="clearDateTime">If set and current time is before this, returns OK (stale alert suppression).</param>
	/// <returns>The pipeline evaluation result.</returns>
	/// <exception cref="ArgumentNullException">Thrown when pipelineRunData is null.</exception>
	public DataFactoryPipelineEvaluationResult EvaluatePipeline(
		PipelineRunData pipelineRunData,
		int activityFailureCountWarning,
		int activityFailureCountError,
		TimeSpan? durationWarning = null,
		TimeSpan? durationError = null,
		DateTimeOffset? clearDateTime = null)
	{
		// Only the run data is checked for null; the thresholds are passed to the threshold
		// service as given, and the duration thresholds are optional.
		ArgumentNullException.ThrowIfNull(pipelineRunData);

		var status = pipelineRunData.Status;
		var duration = pipelineRunData.Duration;
		var failedActivityCount = pipelineRunData.FailedActivityCount;
		var totalActivityCount = pipelineRunData.ActivityCount;

		// 1. Check stale alert suppression first
		if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
		{
			// Suppression short-circuits every check, so even a Failed run reports OK until
			// clearDateTime has passed.
			return DataFactoryPipelineEvaluationResult.Ok(status, duration, failedActivityCount, totalActivityCount, "Alert suppressed by clearDateTime");
		}

		// 2. Evaluate pipeline execution status (explicit mapping: non-Succeeded = Error, except InProgress/null = Warning)
		var (statusResult, triggeredByStatus) = EvaluatePipelineStatus(status);

		// 3. Evaluate activity failure threshold
		var activityFailureResult = _thresholdService.EvaluateCount(
			failedActivityCount,
			activityFailureCountWarning,
			activityFailureCountError,
			clearDateTime: null); // Already checked clearDateTime above

		// Any non-OK count result counts as triggered, so a warning-level count also marks the
		// activity failure flag.
		var triggeredByActivityFailure = activityFailureResult != ResourceStatusCodeDto.Ok;

		// 4. Evaluate duration threshold (optional - only if thresholds provided)
		var durationStatus = ResourceStatusCodeDto.Ok;
		var triggeredByDuration = false;

		// Duration is evaluated only when the run has a duration and both thresholds are set;
		// supplying one threshold alone skips the check entirely.
		if (duration.HasValue && durationWarning.HasValue && durationError.HasValue)
		{
			durationStatus = _thresholdService.EvaluateDuration(
				duration.Value,
				durationWarning.Value,
				durationError.Value,
				clearDateTime: null); // Already checked clearDateTime above

			triggeredByDuration = durationStatus != ResourceStatusCodeDto.Ok;
		}

		// 5. Combine results (worst status wins: Error > Warning > Ok)
		var combinedStatus = GetWorstStatus(statusResult, GetWorstStatus(activityFailureResult, durationStatus));

		// 6. Return appropriate result
		if (combinedStatus == ResourceStatusCodeDto.Ok)
		{
			return DataFactoryPipelineEvaluationResult.Ok(status, duration, failedActivityCount, totalActivityCount, "Pipeline evaluation passed");
		}

		// Generate descriptive reason message
		var reason = GenerateStatusReason(
			combinedStatus,
			status,
			duration,
			failedActivityCount,
			totalActivityCount,
			triggeredByStatus,
			triggeredByDuration,
			triggeredByActivityFailure,
			activityFailureCountWarning,
			activityFailureCountError,
			durationWarning,
			durationError);

		// Determine error code based on what triggered (only for Error status)
		var errorCode = 0;
		// Warnings keep error code 0; a code is chosen only when the combined status is Error.
		if (combinedStatus == ResourceStatusCodeDto.Error)
		{
			errorCode = DetermineErrorCode(
				triggeredByStatus,
				triggeredByActivityFailure,
				triggeredByDuration,
				activityFailureResult,
				durationStatus);
		}

		// The default arm is reached only if the combined status is some value other than Ok,
		// Warning or Error, since Ok already returned above.
		var result = combinedStatus switch
		{
			ResourceStatusCodeDto.Warning => DataFactoryPipelineEvaluationResult.Warning(
				reason, status, duration, failedActivityCount, totalActivityCount,
				triggeredByStatus, triggeredByDuration, triggeredByActivityFailure),

			ResourceStatusCodeDto.Error => DataFactoryPipelineEvaluationResult.Error(
				reason, status, errorCode, duration, failedActivityCount, totalActivityCount,
				triggeredByStatus, triggeredByDuration, triggeredByActivityFailure),

			_ => DataFactoryPipelineEvaluationResult.Ok(status, duration, failedActivityCount, totalActivityCount, reason)
		};

		return result;
	}

	/// <summary>
	/// Evaluates pipeline execution status with explicit mapping.
	/// Snapshot alerting rule: non-Succeeded = Error, except InProgress/null = Warning.
	/// </summary>
	private static (ResourceStatusCodeDto Status, bool IsTriggered) EvaluatePipelineStatus(string? status)
	{
		// Null and empty are handled before the switch so they map to Warning rather than falling
		// through to the unknown arm.
		if (string.IsNullOrEmpty(status))
		{
			// Null or empty status is treated as warning (InProgress/incomplete data)
			return (ResourceStatusCodeDto.Warning, IsTriggered: true);
		}

		// Matching is exact and case-sensitive, so "failed" or "succeeded" in another casing lands
		// in the unknown arm as Warning.
		return status switch
		{
			PipelineStatusFailed => (ResourceStatusCodeDto.Error, IsTriggered: true),
			PipelineStatusCancelled => (ResourceStatusCodeDto.Error, IsTriggered: true),
			PipelineStatusInProgress => (ResourceStatusCodeDto.Warning, IsTriggered: true),
			PipelineStatusSucceeded => (ResourceStatusCodeDto.Ok, IsTriggered: false),
			_ => (ResourceStatusCodeDto.Warning, IsTriggered: true) // Unknown status = warning
		};
	}

	/// <summary>
	/// Returns the worst (most severe) of two status codes.
	/// Error > Warning > Ok.
	/// </summary>
	private static ResourceStatusCodeDto GetWorstStatus(ResourceStatusCodeDto status1, ResourceStatusCodeDto status2)
	{
		// Error is checked before Warning so that mixing Error with anything always yields Error.
		if (status1 == ResourceStatusCodeDto.Error || status2 == ResourceStatusCodeDto.Error)
		{
			return ResourceStatusCodeDto.Error;
		}

		if (status1 == ResourceStatusCodeDto.Warning || status2 == ResourceStatusCodeDto.Warning)
		{
			return ResourceStatusCodeDto.Warning;
		}

		return ResourceStatusCodeDto.Ok;
	}

	/// <summary>
	/// Determines the error code based on what triggered the error condition.
	/// </summary>
	private static int DetermineErrorCode(
		bool statusTriggered,
		bool activityFailureTriggered,
		bool durationTriggered,
		ResourceStatusCodeDto activityFailureStatus,
		ResourceStatusCodeDto durationStatus)
	{
		// Pipeline status takes precedence (1001)
		if (statusTriggered)
		{
			// Status wins whenever it triggered, even if it only produced a Warning while a
			// threshold produced the Error; for example, an InProgress run with failed activities
			// past the error threshold reports 1001, not 1002.
			return ErrorCodePipelineFailure;
		}

		// Activity failure next (1002)
		if (activityFailureTriggered && activityFailureStatus == ResourceStatusCodeDto.Error)
		{
			// A warning-level count is skipped here, so the duration code can win when only
			// duration reached Error.
			return ErrorCodeActivityFailure;
		}

		// Duration last (1003)
		if (durationTriggered && durationStatus == ResourceStatusCodeDto.Error)
		{
			return ErrorCodeDurationExceeded;
		}

		// Default to 0 (no error)
		return 0;
	}

	/// <summary>
	/// Generates a descriptive reason message for the evaluation result.
	/// </summary>
	private static string GenerateStatusReason(
		ResourceStatusCodeDto status,
		string? pipelineStatus,
		TimeSpan? duration,
		int failedActivityCount,
		int totalActivityCount,
		bool statusTriggered,
		bool durationTriggered,
		bool activityFailureTriggered,
		int activityFailureCountWarning,
		int activityFailureCountError,
		TimeSpan? durationWarning,
		TimeSpan? durationError)
	{
		// Kept for the Ok path, though the caller only calls this for Warning or Error.
		if (status == ResourceStatusCodeDto.Ok)
		{
			return "Pipeline evaluation passed";
		}

		var reasons = new List<string>();

		if (statusTriggered)
		{
			reasons.Add($"Pipeline status: {pipelineStatus ?? "Unknown"}");
		}

		if (activityFailureTriggered)
		{
			// The threshold shown follows the overall status, not this check's own result; a count
			// at warning level shows the error threshold when another check raised Error.
			var threshold = status == ResourceStatusCodeDto.Error ? activityFailureCountError : activityFailureCountWarning;
			// The ">=" wording assumes the threshold service rates a count at the threshold as
			// exceeded.
			reasons.Add($"{failedActivityCount} failed activities >= {threshold} threshold");
		}

		if (durationTriggered && duration.HasValue)
		{
			var threshold = status == ResourceStatusCodeDto.Error ? durationError : durationWarning;
			if (threshold.HasValue)
			{
				reasons.Add($"Duration {FormatTimeSpan(duration.Value)} >= {FormatTimeSpan(threshold.Value)} threshold");
			}
		}

		// Falls back to the bare status name when nothing is flagged as triggered.
		return reasons.Count > 0 ? string.Join("; ", reasons) : $"{status} status";
	}

	/// <summary>
	/// Formats a TimeSpan for display in error messages.
	/// </summary>
	private static string FormatTimeSpan(TimeSpan timeSpan)
	{
		// The largest whole unit is chosen; for example, 90 minutes prints as "1.5 hours" and 36
		// hours as "1.5 days".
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
