using System;
using Gallerel.Libraries.Api;

namespace Gallerel.Agent.Azure.Models.ViewModels.AppServices
{
    /// <summary>
    /// Represents the current status and recent run information for an Azure WebJob.
    /// </summary>
    public class WebJobHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the name of the WebJob.
        /// </summary>
        public string WebJobName { get; set; }

        /// <summary>
        /// Gets or sets the name of the App Service hosting the WebJob.
        /// </summary>
        public string AppServiceName { get; set; }

        /// <summary>
        /// Gets or sets the type of WebJob (Triggered or Continuous).
        /// </summary>
        public string WebJobType { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the most recent run instance.
        /// </summary>
        public string RunId { get; set; }

        /// <summary>
        /// Gets or sets the status of the most recent run.
        /// </summary>
        public string RunStatus { get; set; }

        /// <summary>
        /// Gets or sets the numeric status code (0=Success, 1=Warning, 2=Error).
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last run was successful.
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a run is currently in progress.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last run completed.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last run failed.
        /// </summary>
        public bool IsFailed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last run was cancelled.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Gets or sets the start time of the most recent run.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time of the most recent run.
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the most recent run.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Gets or sets the error message if the last run failed.
        /// </summary>
        public string RunErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the error code if the last run failed.
        /// </summary>
        public int? ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the output URL for viewing logs.
        /// </summary>
        public string OutputUrl { get; set; }

        /// <summary>
        /// Gets or sets the trigger type (Schedule, Event, Manual).
        /// </summary>
        public string TriggerType { get; set; }

        /// <summary>
        /// Gets or sets the trigger name.
        /// </summary>
        public string TriggerName { get; set; }

        /// <summary>
        /// Gets or sets the job type/runtime information.
        /// </summary>
        public string JobType { get; set; }

        /// <summary>
        /// Gets or sets the run command if applicable.
        /// </summary>
        public string RunCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the WebJob was created using the .NET SDK.
        /// </summary>
        public bool UsingSdk { get; set; }

        /// <summary>
        /// Gets or sets the URL to view WebJob logs in Azure Portal.
        /// </summary>
        public string ExtraInfoUrl { get; set; }

        /// <summary>
        /// Gets or sets detailed log output from the WebJob run.
        /// </summary>
        public string DetailedLog { get; set; }

        /// <summary>
        /// Creates a WebJobHistoryViewModel from a triggered WebJob run.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="runStatus">The run status.</param>
        /// <param name="startTime">The start time of the run.</param>
        /// <param name="endTime">The end time of the run.</param>
        /// <returns>A populated WebJobHistoryViewModel instance.</returns>
        public static WebJobHistoryViewModel FromTriggeredRun(
            string webJobName,
            string appServiceName,
            string resourceGroupName,
            string runStatus = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // Matching is exact and case-insensitive. Unlike functions, "Completed" is not treated
            // as success here, and there is no timeout status. An unrecognised or null status
            // leaves all flags false and reports OK.
            var isSuccessful = string.Equals(runStatus, "Succeeded", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(runStatus, "Success", StringComparison.OrdinalIgnoreCase);

            var isFailed = string.Equals(runStatus, "Failed", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(runStatus, "Error", StringComparison.OrdinalIgnoreCase);

            var isRunning = string.Equals(runStatus, "Running", StringComparison.OrdinalIgnoreCase) ||
                          string.Equals(runStatus, "InProgress", StringComparison.OrdinalIgnoreCase);

            var isCancelled = string.Equals(runStatus, "Cancelled", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(runStatus, "Aborted", StringComparison.OrdinalIgnoreCase);

            // Completed covers every terminal outcome, including cancelled runs.
            var isCompleted = isSuccessful || isFailed || isCancelled;

            // Levels are 2/"Error" for failed, 1/"Warning" only while running, and 0/"OK"
            // otherwise, which includes cancelled and unknown statuses. Duration is set only when
            // both times are given, and no display text is produced for WebJobs.
            var viewModel = new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                ResourceGroupName = resourceGroupName,
                WebJobType = "Triggered",
                RunStatus = runStatus,
                IsSuccessful = isSuccessful,
                IsFailed = isFailed,
                IsRunning = isRunning,
                IsCancelled = isCancelled,
                IsCompleted = isCompleted,
                StartTime = startTime,
                EndTime = endTime,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                StatusCode = isFailed ? 2 : (isSuccessful ? 0 : (isRunning ? 1 : 0)),
                Status = isFailed ? "Error" : (isSuccessful ? "OK" : (isRunning ? "Warning" : "OK")),
                LastUpdated = DateTimeOffset.UtcNow,
                ResourceType = "Microsoft.Web/sites/triggeredwebjobs"
            };

            return viewModel;
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel from a continuous WebJob instance status.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="runStatus">The current run status.</param>
        /// <returns>A populated WebJobHistoryViewModel instance.</returns>
        public static WebJobHistoryViewModel FromContinuousRun(
            string webJobName,
            string appServiceName,
            string resourceGroupName,
            string runStatus = null)
        {
            // A continuous job is healthy while it is running, so "Running" maps to OK rather than
            // Warning.
            var isRunning = string.Equals(runStatus, "Running", StringComparison.OrdinalIgnoreCase);
            // A stopped or pending-restart job counts as completed and reports Warning. Any other
            // unrecognised or null status also falls through to Warning.
            var isStopped = string.Equals(runStatus, "Stopped", StringComparison.OrdinalIgnoreCase) ||
                          string.Equals(runStatus, "PendingRestart", StringComparison.OrdinalIgnoreCase);
            var isFailed = string.Equals(runStatus, "Failed", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(runStatus, "Error", StringComparison.OrdinalIgnoreCase);

            // IsSuccessful is always false, because a continuous job has no successful end state.
            // No times or duration are set.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                ResourceGroupName = resourceGroupName,
                WebJobType = "Continuous",
                RunStatus = runStatus,
                IsSuccessful = false,
                IsFailed = isFailed,
                IsRunning = isRunning,
                IsCancelled = false,
                IsCompleted = isStopped || isFailed,
                StatusCode = isFailed ? 2 : (isRunning ? 0 : 1),
                Status = isFailed ? "Error" : (isRunning ? "OK" : "Warning"),
                LastUpdated = DateTimeOffset.UtcNow,
                ResourceType = "Microsoft.Web/sites/continuouswebjobs"
            };
        }

        /// <summary>
        /// Creates an empty WebJobHistoryViewModel (unknown/unavailable state).
        /// </summary>
        /// <returns>An empty WebJobHistoryViewModel with StatusCode 0 (OK/Unknown).</returns>
        public static WebJobHistoryViewModel Empty()
        {
            // An unknown state reports OK so that missing data does not alert. ResourceType stays
            // null.
            return new WebJobHistoryViewModel
            {
                StatusCode = 0,
                Status = "OK"
            };
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel representing an error condition.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>A WebJobHistoryViewModel with error state.</returns>
        public static WebJobHistoryViewModel WithError(string webJobName, string appServiceName, string errorMessage)
        {
            // Unlike the function model, ResourceType and ResourceGroupName stay null here because
            // the job type is unknown.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                HasError = true,
                ErrorMessage = errorMessage,
                RunErrorMessage = errorMessage,
                StatusCode = 2,
                Status = "Error",
                IsFailed = true,
                IsCompleted = true,
                LastUpdated = DateTimeOffset.UtcNow
            };
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel that represents a successful run.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="webJobType">The WebJob type (Triggered or Continuous).</param>
        /// <param name="startTime">The start time of the run.</param>
        /// <param name="endTime">The end time of the run.</param>
        /// <returns>A WebJobHistoryViewModel representing successful execution.</returns>
        public static WebJobHistoryViewModel Succeeded(
            string webJobName,
            string appServiceName,
            string webJobType = "Triggered",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // EndTime falls back to now, but Duration needs the caller's own endTime. ResourceType
            // is chosen by an exact, case-sensitive match on "Continuous", and any other value
            // maps to triggered.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                WebJobType = webJobType,
                RunStatus = "Succeeded",
                StatusCode = 0,
                Status = "OK",
                IsSuccessful = true,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = false,
                IsCancelled = false,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                LastUpdated = now,
                ResourceType = webJobType == "Continuous" ? "Microsoft.Web/sites/continuouswebjobs" : "Microsoft.Web/sites/triggeredwebjobs"
            };
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel that represents a failed run.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="webJobType">The WebJob type (Triggered or Continuous).</param>
        /// <param name="startTime">The start time of the run.</param>
        /// <param name="endTime">The end time of the run.</param>
        /// <returns>A WebJobHistoryViewModel representing a failed run.</returns>
        public static WebJobHistoryViewModel Failed(
            string webJobName,
            string appServiceName,
            string errorMessage = null,
            string webJobType = "Triggered",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // The same EndTime, Duration and case-sensitive ResourceType rules apply as in
            // Succeeded.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                WebJobType = webJobType,
                RunStatus = "Failed",
                StatusCode = 2,
                Status = "Error",
                IsSuccessful = false,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = true,
                IsCancelled = false,
                RunErrorMessage = errorMessage,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                LastUpdated = now,
                ResourceType = webJobType == "Continuous" ? "Microsoft.Web/sites/continuouswebjobs" : "Microsoft.Web/sites/triggeredwebjobs"
            };
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel that represents a running job.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="webJobType">The WebJob type (Triggered or Continuous).</param>
        /// <param name="startTime">The start time of the run.</param>
        /// <returns>A WebJobHistoryViewModel representing a running run.</returns>
        public static WebJobHistoryViewModel InProgress(
            string webJobName,
            string appServiceName,
            string webJobType = "Triggered",
            DateTimeOffset? startTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted StartTime.
            var now = DateTimeOffset.UtcNow;

            // This factory reports Warning even for a continuous job, although FromContinuousRun
            // reports a running continuous job as OK.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                WebJobType = webJobType,
                RunStatus = "Running",
                StatusCode = 1,
                Status = "Warning",
                IsSuccessful = false,
                IsCompleted = false,
                IsRunning = true,
                IsFailed = false,
                IsCancelled = false,
                StartTime = startTime ?? now,
                LastUpdated = now,
                ResourceType = webJobType == "Continuous" ? "Microsoft.Web/sites/continuouswebjobs" : "Microsoft.Web/sites/triggeredwebjobs"
            };
        }

        /// <summary>
        /// Creates a WebJobHistoryViewModel that represents a cancelled run.
        /// </summary>
        /// <param name="webJobName">The WebJob name.</param>
        /// <param name="appServiceName">The App Service name.</param>
        /// <param name="webJobType">The WebJob type (Triggered or Continuous).</param>
        /// <param name="startTime">The start time of the run.</param>
        /// <param name="endTime">The end time of the run.</param>
        /// <returns>A WebJobHistoryViewModel representing a cancelled run.</returns>
        public static WebJobHistoryViewModel Cancelled(
            string webJobName,
            string appServiceName,
            string webJobType = "Triggered",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // Cancellation is reported at Error level here, while FromTriggeredRun maps
            // "Cancelled" to OK.
            return new WebJobHistoryViewModel
            {
                WebJobName = webJobName,
                Name = webJobName,
                AppServiceName = appServiceName,
                WebJobType = webJobType,
                RunStatus = "Cancelled",
                StatusCode = 2,
                Status = "Error",
                IsSuccessful = false,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = false,
                IsCancelled = true,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                LastUpdated = now,
                ResourceType = webJobType == "Continuous" ? "Microsoft.Web/sites/continuouswebjobs" : "Microsoft.Web/sites/triggeredwebjobs"
            };
        }
    }
}
