using System;
using Gallerel.Agent.Azure.Models;

namespace Gallerel.Agent.Azure.Models.ViewModels.DataFactory;

/// <summary>
/// View model for Azure Data Factory Pipeline Run resources.
/// Inherits from BaseViewModel and provides properties specific to pipeline run execution monitoring.
/// </summary>
public class PipelineRunViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the name of the pipeline.
    /// </summary>
    /// <example>Gallerel-DataIngestion-ToSQL</example>
    public string PipelineName { get; set; }

    /// <summary>
    /// Gets or sets the name of the parent Data Factory.
    /// </summary>
    /// <example>gallerel-adf</example>
    public string DataFactoryName { get; set; }

    /// <summary>
    /// Gets or sets the unique run identifier.
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000000</example>
    public string RunId { get; set; }

    /// <summary>
    /// Gets or sets the run status.
    /// </summary>
    /// <example>Succeeded</example>
    public string RunStatus { get; set; }

    /// <summary>
    /// Gets or sets the run start time in UTC.
    /// </summary>
    /// <example>2024-06-01T12:00:00Z</example>
    public DateTimeOffset? RunStart { get; set; }

    /// <summary>
    /// Gets or sets the run end time in UTC.
    /// </summary>
    /// <example>2024-06-01T12:05:00Z</example>
    public DateTimeOffset? RunEnd { get; set; }

    /// <summary>
    /// Gets or sets the run duration.
    /// </summary>
    /// <example>00:05:00</example>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Gets or sets the run duration as a display string.
    /// </summary>
    /// <example>5.00 min</example>
    public string DurationDisplay { get; set; }

    /// <summary>
    /// Gets or sets the run error message if failed.
    /// </summary>
    /// <example>Activity failed with error: ...</example>
    public string RunErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the number of activities in the run.
    /// </summary>
    /// <example>10</example>
    public int ActivityCount { get; set; }

    /// <summary>
    /// Gets or sets the number of succeeded activities.
    /// </summary>
    /// <example>9</example>
    public int SucceededActivityCount { get; set; }

    /// <summary>
    /// Gets or sets the number of failed activities.
    /// </summary>
    /// <example>1</example>
    public int FailedActivityCount { get; set; }

    /// <summary>
    /// Gets or sets the number of activities still in progress.
    /// </summary>
    /// <example>0</example>
    public int InProgressActivityCount { get; set; }

    /// <summary>
    /// Gets or sets the number of cancelled activities.
    /// </summary>
    /// <example>0</example>
    public int CancelledActivityCount { get; set; }

    /// <summary>
    /// Gets or sets the trigger type that initiated the run.
    /// </summary>
    /// <example>Manual</example>
    public string TriggerType { get; set; }

    /// <summary>
    /// Gets or sets the name of the trigger that initiated the run (if not manual).
    /// </summary>
    /// <example>Gallerel-DailyTrigger</example>
    public string TriggerName { get; set; }

    /// <summary>
    /// Gets or sets whether the run was triggered manually.
    /// </summary>
    /// <example>false</example>
    public bool IsManualTrigger { get; set; }

    /// <summary>
    /// Gets or sets whether the run was successful.
    /// </summary>
    /// <example>true</example>
    public bool IsSuccessful { get; set; }

    /// <summary>
    /// Gets or sets whether the run is still in progress.
    /// </summary>
    /// <example>false</example>
    public bool IsRunning { get; set; }

    /// <summary>
    /// Gets or sets whether the run has completed (success or failure).
    /// </summary>
    /// <example>true</example>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// Gets or sets whether the run failed.
    /// </summary>
    /// <example>false</example>
    public bool IsFailed { get; set; }

    /// <summary>
    /// Gets or sets whether the run was cancelled.
    /// </summary>
    /// <example>false</example>
    public bool IsCancelled { get; set; }

    /// <summary>
    /// Gets or sets the status code for the pipeline run.
    /// </summary>
    /// <remarks>
    /// Status Codes:
    /// 0 = Succeeded (All activities completed successfully)
    /// 1 = InProgress/Queued/Cancelled (Pipeline is running, queued, or was manually cancelled)
    /// 2 = Failed (Pipeline execution failed)
    /// </remarks>
    /// <example>0</example>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the pipeline run parameters.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, string> Parameters { get; set; }

    /// <summary>
    /// Gets or sets the URL to view run details in Azure portal.
    /// </summary>
    /// <example>https://adf.azure.com/en-us/monitoring/pipelineruns/...</example>
    public string MonitorUrl { get; set; }

    /// <summary>
    /// Gets or sets the run group ID for correlated runs.
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000000</example>
    public string RunGroupId { get; set; }

    /// <summary>
    /// Gets or sets whether the run is a rerun of another run.
    /// </summary>
    /// <example>false</example>
    public bool IsRerun { get; set; }

    /// <summary>
    /// Gets or sets the percentage of successful activities.
    /// </summary>
    /// <example>90</example>
    public double ActivitySuccessRate { get; set; }

    /// <summary>
    /// Gets or sets a summary of activity results.
    /// </summary>
    /// <example>9 of 10: 9 succeeded, 1 failed</example>
    public string ActivitySummary { get; set; }

    /// <summary>
    /// Creates a PipelineRunViewModel from pipeline run information.
    /// </summary>
    /// <param name="pipelineName">The pipeline name</param>
    /// <param name="dataFactoryName">The Data Factory name</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="runStatus">The run status</param>
    /// <param name="runId">The run ID</param>
    /// <returns>An initialized PipelineRunViewModel</returns>
    public static PipelineRunViewModel FromRun(
        string pipelineName,
        string dataFactoryName,
        string resourceGroupName,
        string runStatus,
        string runId = null)
    {
        // The status strings are compared ordinally ignoring case; any unknown or null status
        // leaves every flag false and StatusCode 0, which looks the same as success.
        var isSuccessful = string.Equals(runStatus, "Succeeded", StringComparison.OrdinalIgnoreCase);
        // Queued counts as running, so a queued run reports IsRunning true and StatusCode 1.
        var isRunning = string.Equals(runStatus, "InProgress", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(runStatus, "Queued", StringComparison.OrdinalIgnoreCase);
        var isFailed = string.Equals(runStatus, "Failed", StringComparison.OrdinalIgnoreCase);
        // Both the "Cancelled" and "Canceling" spellings are accepted, and a run that is still
        // canceling is already counted as completed.
        var isCancelled = string.Equals(runStatus, "Cancelled", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(runStatus, "Canceling", StringComparison.OrdinalIgnoreCase);
        // Completed means succeeded, failed or cancelled, so it is never true at the same time as
        // running.
        var isCompleted = isSuccessful || isFailed || isCancelled;
        // Failure is checked first for StatusCode 2; running and cancelled runs both map to 1, and
        // success maps to 0.
        var statusCode = isFailed ? 2 : (isRunning || isCancelled ? 1 : 0);

        return new PipelineRunViewModel
        {
            PipelineName = pipelineName,
            Name = pipelineName,
            DataFactoryName = dataFactoryName,
            ResourceGroupName = resourceGroupName,
            RunId = runId,
            RunStatus = runStatus,
            Status = runStatus,
            IsSuccessful = isSuccessful,
            IsRunning = isRunning,
            IsCompleted = isCompleted,
            IsFailed = isFailed,
            IsCancelled = isCancelled,
            StatusCode = statusCode,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.DataFactory/factories/pipelines"
        };
    }

    /// <summary>
    /// Creates a PipelineRunViewModel with full run details.
    /// </summary>
    public static PipelineRunViewModel FromRunDetails(
        string pipelineName,
        string dataFactoryName,
        string resourceGroupName,
        string runStatus,
        string runId = null,
        DateTimeOffset? runStart = null,
        DateTimeOffset? runEnd = null,
        string triggerType = null,
        string triggerName = null,
        int activityCount = 0,
        int succeededActivityCount = 0,
        int failedActivityCount = 0,
        string runErrorMessage = null)
    {
        // The flags from the base factory must be set before the duration is computed, because the
        // running branch below reads IsRunning.
        var viewModel = FromRun(pipelineName, dataFactoryName, resourceGroupName, runStatus, runId);
        viewModel.RunStart = runStart;
        viewModel.RunEnd = runEnd;
        viewModel.TriggerType = triggerType;
        viewModel.TriggerName = triggerName;
        // Only a trigger type of "Manual", ignoring case, sets IsManualTrigger.
        viewModel.IsManualTrigger = string.Equals(triggerType, "Manual", StringComparison.OrdinalIgnoreCase);
        viewModel.ActivityCount = activityCount;
        viewModel.SucceededActivityCount = succeededActivityCount;
        viewModel.FailedActivityCount = failedActivityCount;
        viewModel.RunErrorMessage = runErrorMessage;

        // When both times are present the elapsed time is end minus start, and a negative result
        // would go on to be formatted as milliseconds.
        if (runStart.HasValue && runEnd.HasValue)
        {
            viewModel.Duration = runEnd.Value - runStart.Value;
            viewModel.DurationDisplay = FormatDuration(viewModel.Duration.Value);
        }
        else if (runStart.HasValue && viewModel.IsRunning)
        {
            // A running run with no end time is measured up to the current moment, so the value
            // changes on every call. A finished run with no end time gets no duration at all.
            viewModel.Duration = DateTimeOffset.UtcNow - runStart.Value;
            viewModel.DurationDisplay = FormatDuration(viewModel.Duration.Value) + " (running)";
        }

        // The rate is a percentage rounded to 2 decimals; for example, 9 of 10 gives 90. A zero
        // total gives 0 instead of dividing by zero.
        viewModel.ActivitySuccessRate = activityCount > 0
            ? Math.Round((double)succeededActivityCount / activityCount * 100, 2)
            : 0;
        // The counts are not checked against one another; the in-progress and cancelled counts are
        // never set here and show up only as "other".
        viewModel.ActivitySummary = FormatActivitySummary(succeededActivityCount, failedActivityCount, activityCount);

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model for loading state.
    /// </summary>
    public static PipelineRunViewModel Empty()
    {
        // The placeholder reports StatusCode 0, which looks like a successful run.
        return new PipelineRunViewModel
        {
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error view model with the specified error message.
    /// </summary>
    public static PipelineRunViewModel WithError(string pipelineName, string errorMessage)
    {
        // The error result sets IsFailed true but IsCompleted false, a combination FromRun never
        // produces.
        return new PipelineRunViewModel
        {
            PipelineName = pipelineName,
            Name = pipelineName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsSuccessful = false,
            IsRunning = false,
            IsCompleted = false,
            IsFailed = true,
            IsCancelled = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.DataFactory/factories/pipelines"
        };
    }

    /// <summary>
    /// Creates a succeeded pipeline run view model.
    /// </summary>
    public static PipelineRunViewModel Succeeded(string pipelineName, string dataFactoryName, TimeSpan? duration = null)
    {
        var viewModel = FromRun(pipelineName, dataFactoryName, null, "Succeeded", null);
        if (duration.HasValue)
        {
            viewModel.Duration = duration;
            viewModel.DurationDisplay = FormatDuration(duration.Value);
            // The run is placed so that it ends now, and the start is worked back from the given
            // duration.
            viewModel.RunEnd = DateTimeOffset.UtcNow;
            viewModel.RunStart = viewModel.RunEnd.Value - duration.Value;
        }

        return viewModel;
    }

    /// <summary>
    /// Creates a failed pipeline run view model.
    /// </summary>
    public static PipelineRunViewModel Failed(string pipelineName, string dataFactoryName, string errorMessage = null)
    {
        var viewModel = FromRun(pipelineName, dataFactoryName, null, "Failed", null);
        viewModel.RunErrorMessage = errorMessage;
        return viewModel;
    }

    /// <summary>
    /// Creates an in-progress pipeline run view model.
    /// </summary>
    public static PipelineRunViewModel InProgress(string pipelineName, string dataFactoryName, DateTimeOffset? startTime = null)
    {
        var viewModel = FromRun(pipelineName, dataFactoryName, null, "InProgress", null);
        // With no start time the run starts now, but Duration stays null because only
        // FromRunDetails computes it.
        viewModel.RunStart = startTime ?? DateTimeOffset.UtcNow;
        return viewModel;
    }

    /// <summary>
    /// Creates a cancelled pipeline run view model.
    /// </summary>
    public static PipelineRunViewModel Cancelled(string pipelineName, string dataFactoryName)
    {
        // "Cancelled" gives StatusCode 1 with IsCompleted true.
        return FromRun(pipelineName, dataFactoryName, null, "Cancelled", null);
    }

    /// <summary>
    /// Creates a queued pipeline run view model.
    /// </summary>
    public static PipelineRunViewModel Queued(string pipelineName, string dataFactoryName)
    {
        // "Queued" gives IsRunning true and StatusCode 1.
        return FromRun(pipelineName, dataFactoryName, null, "Queued", null);
    }

    /// <summary>
    /// Formats a duration into a human-readable format.
    /// </summary>
    public static string FormatDuration(TimeSpan duration)
    {
        // Any negative duration is also below this bound, so it comes out as negative
        // milliseconds.
        if (duration.TotalMilliseconds < 1000)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F0} ms", duration.TotalMilliseconds);
        }

        if (duration.TotalSeconds < 60)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} sec", duration.TotalSeconds);
        }

        if (duration.TotalMinutes < 60)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} min", duration.TotalMinutes);
        }

        if (duration.TotalHours < 24)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} hr", duration.TotalHours);
        }

        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2} days", duration.TotalDays);
    }

    private static string FormatActivitySummary(int succeededCount, int failedCount, int totalCount)
    {
        // Only an exact zero total is treated as empty; a negative total falls through to the "of"
        // format.
        if (totalCount == 0)
        {
            return "No activities";
        }

        var summary = new System.Collections.Generic.List<string>();
        if (succeededCount > 0)
        {
            summary.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} succeeded", succeededCount));
        }

        if (failedCount > 0)
        {
            summary.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} failed", failedCount));
        }

        // "Other" covers whatever is neither succeeded nor failed; if the succeeded and failed
        // counts add up to more than the total, it goes negative and is left out.
        var otherCount = totalCount - succeededCount - failedCount;
        if (otherCount > 0)
        {
            summary.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} other", otherCount));
        }

        // The leading figure is the succeeded count, not a sum of all the parts. For example, 9, 1
        // and 10 give "9 of 10: 9 succeeded, 1 failed", and with no positive parts the text ends
        // in ": ".
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} of {1}: {2}", succeededCount, totalCount, string.Join(", ", summary));
    }
}
