using System;
using System.Globalization;
using Gallerel.Libraries.Api;

namespace Gallerel.Agent.Azure.Models.ViewModels.AppServices
{
    /// <summary>
    /// Represents the current status and recent invocation information for an Azure Functions function.
    /// </summary>
    public class FunctionHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Gets or sets the name of the function app containing this function.
        /// </summary>
        public string FunctionAppName { get; set; }

        /// <summary>
        /// Gets or sets the invocation ID of the most recent execution.
        /// </summary>
        public string InvocationId { get; set; }

        /// <summary>
        /// Gets or sets the status of the most recent invocation.
        /// </summary>
        public string InvocationStatus { get; set; }

        /// <summary>
        /// Gets or sets the numeric status code (0=OK, 1=Warning, 2=Error).
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last invocation was successful.
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an invocation is currently running.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last invocation completed.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last invocation failed.
        /// </summary>
        public bool IsFailed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last invocation was cancelled.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last invocation timed out.
        /// </summary>
        public bool IsTimedOut { get; set; }

        /// <summary>
        /// Gets or sets the start time of the most recent invocation.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time of the most recent invocation.
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the last invocation.
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Gets or sets the duration of the last invocation in a display-friendly format.
        /// </summary>
        public string DurationDisplay { get; set; }

        /// <summary>
        /// Gets or sets the error message if the invocation failed.
        /// </summary>
        public string InvocationErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the exception type if the invocation failed.
        /// </summary>
        public string ExceptionType { get; set; }

        /// <summary>
        /// Gets or sets the stack trace if the invocation failed.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the trigger type (HTTP, Timer, Queue, Blob, EventHub, ServiceBus, etc.).
        /// </summary>
        public string TriggerType { get; set; }

        /// <summary>
        /// Gets or sets the trigger name.
        /// </summary>
        public string TriggerName { get; set; }

        /// <summary>
        /// Gets or sets the trigger input (varies by trigger type).
        /// </summary>
        public string TriggerInput { get; set; }

        /// <summary>
        /// Gets or sets the HTTP status code if HTTP triggered.
        /// </summary>
        public int? HttpStatusCode { get; set; }

        /// <summary>
        /// Gets or sets the HTTP method if HTTP triggered.
        /// </summary>
        public string HttpMethod { get; set; }

        /// <summary>
        /// Gets or sets the request URL if HTTP triggered.
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// Gets or sets the URL to view invocation logs.
        /// </summary>
        public string LogsUrl { get; set; }

        /// <summary>
        /// Gets or sets the URL to view application insights trace.
        /// </summary>
        public string AppInsightsUrl { get; set; }

        /// <summary>
        /// Gets or sets the operation ID for distributed tracing.
        /// </summary>
        public string OperationId { get; set; }

        /// <summary>
        /// Gets or sets the parent operation ID for distributed tracing.
        /// </summary>
        public string ParentOperationId { get; set; }

        /// <summary>
        /// Gets or sets the runtime version.
        /// </summary>
        public string RuntimeVersion { get; set; }

        /// <summary>
        /// Gets or sets the process ID of the function host.
        /// </summary>
        public int? ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the output of the function (truncated if large).
        /// </summary>
        public string Output { get; set; }

        /// <summary>
        /// Gets or sets the return value of the function (truncated if large).
        /// </summary>
        public string ReturnValue { get; set; }

        /// <summary>
        /// Gets or sets detailed log output from the function execution.
        /// </summary>
        public string DetailedLog { get; set; }

        /// <summary>
        /// Gets or sets the retry count for this invocation.
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum retry count configured.
        /// </summary>
        public int? MaxRetryCount { get; set; }

        /// <summary>
        /// Creates a FunctionHistoryViewModel from a function invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromInvocation(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            string triggerType = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // Status matching is case-insensitive and exact: a null, empty or unrecognised status
            // leaves every flag below false, and the model then reports OK with IsCompleted false
            // rather than an error. For example, "succeeded" counts as success, while "Succeeded "
            // with a trailing space counts as nothing.
            var isSuccessful = string.Equals(invocationStatus, "Succeeded", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(invocationStatus, "Success", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(invocationStatus, "Completed", StringComparison.OrdinalIgnoreCase);

            // Only these two spellings count as failure here. Timeouts are tracked separately and
            // merged into IsFailed further down.
            var isFailed = string.Equals(invocationStatus, "Failed", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(invocationStatus, "Error", StringComparison.OrdinalIgnoreCase);

            // Running does not feed IsCompleted, so a running invocation is neither completed nor
            // failed.
            var isRunning = string.Equals(invocationStatus, "Running", StringComparison.OrdinalIgnoreCase) ||
                          string.Equals(invocationStatus, "InProgress", StringComparison.OrdinalIgnoreCase);

            // Cancelled or aborted runs count as completed, but they do not raise the level above
            // OK in this method. The Cancelled factory, by contrast, reports them as Error.
            var isCancelled = string.Equals(invocationStatus, "Cancelled", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(invocationStatus, "Aborted", StringComparison.OrdinalIgnoreCase);

            // A timeout sets both IsTimedOut and IsFailed, and it always maps to level 2/"Error".
            var isTimedOut = string.Equals(invocationStatus, "TimedOut", StringComparison.OrdinalIgnoreCase) ||
                           string.Equals(invocationStatus, "Timeout", StringComparison.OrdinalIgnoreCase);

            // Completed means any terminal outcome, so a failed, cancelled or timed-out invocation
            // is still completed.
            var isCompleted = isSuccessful || isFailed || isCancelled || isTimedOut;

            // Duration is only derived when both timestamps are present. An end time before the
            // start yields a negative TimeSpan, which FormatDuration prints as negative
            // milliseconds.
            var duration = endTime.HasValue && startTime.HasValue
                ? endTime.Value - startTime.Value
                : (TimeSpan?)null;

            // StatusCode and Status must stay in step: 2/"Error" for failed or timed out,
            // 1/"Warning" only while running, and 0/"OK" otherwise, which includes cancelled and
            // unknown statuses. Name mirrors FunctionName for the shared base view model.
            var viewModel = new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                ResourceGroupName = resourceGroupName,
                TriggerType = triggerType,
                InvocationStatus = invocationStatus,
                IsSuccessful = isSuccessful,
                IsFailed = isFailed || isTimedOut,
                IsRunning = isRunning,
                IsCancelled = isCancelled,
                IsTimedOut = isTimedOut,
                IsCompleted = isCompleted,
                StartTime = startTime,
                EndTime = endTime,
                Duration = duration,
                DurationDisplay = FormatDuration(duration),
                StatusCode = isFailed || isTimedOut ? 2 : (isSuccessful ? 0 : (isRunning ? 1 : 0)),
                Status = isFailed || isTimedOut ? "Error" : (isSuccessful ? "OK" : (isRunning ? "Warning" : "OK")),
                LastUpdated = DateTimeOffset.UtcNow,
                ResourceType = "Microsoft.Web/sites/functions"
            };

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for an HTTP trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="httpStatusCode">The HTTP status code.</param>
        /// <param name="httpMethod">The HTTP method.</param>
        /// <param name="requestUrl">The request URL.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromHttpTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            int? httpStatusCode = null,
            string httpMethod = null,
            string requestUrl = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // HTTP codes are bucketed as follows: 2xx is success, 4xx is failed but only Warning
            // level, and 5xx is failed at Error level. For example, 404 gives IsFailed true with
            // StatusCode 1, and 503 gives IsFailed true with StatusCode 2.
            var isSuccessful = httpStatusCode.HasValue && httpStatusCode.Value >= 200 && httpStatusCode.Value < 300;
            // This covers 4xx and 5xx together, so IsFailed is true for any code of 400 or above,
            // while the level depends on which band the code falls in.
            var isFailed = httpStatusCode.HasValue && httpStatusCode.Value >= 400;
            var isWarning = httpStatusCode.HasValue && httpStatusCode.Value >= 400 && httpStatusCode.Value < 500;
            var isFailedDueTo5xx = httpStatusCode.HasValue && httpStatusCode.Value >= 500;

            var duration = endTime.HasValue && startTime.HasValue
                ? endTime.Value - startTime.Value
                : (TimeSpan?)null;

            // With no HTTP code, the invocation is treated as still running. A 1xx or 3xx code is
            // labelled "Running" too, yet it still sets IsCompleted because a code is present. It
            // also lands at Warning level through the final fallback.
            var invocationStatus = httpStatusCode.HasValue
                ? (isSuccessful ? "Succeeded" : (isFailed ? "Failed" : "Running"))
                : "Running";

            // Unlike FromInvocation, the level fallback here is Warning, not OK. Any code that is
            // neither 2xx nor 4xx/5xx, and the no-code case, reports 1/"Warning".
            var viewModel = new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                ResourceGroupName = resourceGroupName,
                TriggerType = "HTTP",
                TriggerName = "httpTrigger",
                HttpStatusCode = httpStatusCode,
                HttpMethod = httpMethod,
                RequestUrl = requestUrl,
                InvocationStatus = invocationStatus,
                IsSuccessful = isSuccessful,
                IsFailed = isFailed,
                IsRunning = !httpStatusCode.HasValue,
                IsCancelled = false,
                IsTimedOut = false,
                IsCompleted = httpStatusCode.HasValue,
                StartTime = startTime,
                EndTime = endTime,
                Duration = duration,
                DurationDisplay = FormatDuration(duration),
                StatusCode = isFailedDueTo5xx ? 2 : (isWarning ? 1 : (isSuccessful ? 0 : 1)),
                Status = isFailedDueTo5xx ? "Error" : (isWarning ? "Warning" : (isSuccessful ? "OK" : "Warning")),
                LastUpdated = DateTimeOffset.UtcNow,
                ResourceType = "Microsoft.Web/sites/functions"
            };

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for a timer trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromTimerTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // The generic status mapping is reused with TriggerType "Timer", and the
            // trigger-specific name is set afterwards on the result.
            var viewModel = FromInvocation(
                functionName,
                functionAppName,
                resourceGroupName,
                invocationStatus,
                "Timer",
                startTime,
                endTime);

            // This must run after FromInvocation, which leaves TriggerName unset.
            viewModel.TriggerName = "timerTrigger";

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for a queue trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="triggerInput">The queue message identifier.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromQueueTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            string triggerInput = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // The flow is the same as for timers: build from the status mapping with TriggerType
            // "Queue", then add the trigger details.
            var viewModel = FromInvocation(
                functionName,
                functionAppName,
                resourceGroupName,
                invocationStatus,
                "Queue",
                startTime,
                endTime);

            viewModel.TriggerName = "queueTrigger";
            // TriggerInput is stored as given, with no truncation or validation.
            viewModel.TriggerInput = triggerInput;

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for a blob trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="triggerInput">The blob name/path.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromBlobTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            string triggerInput = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // Same flow with TriggerType "Blob". The trigger name and input are assigned after
            // construction.
            var viewModel = FromInvocation(
                functionName,
                functionAppName,
                resourceGroupName,
                invocationStatus,
                "Blob",
                startTime,
                endTime);

            viewModel.TriggerName = "blobTrigger";
            viewModel.TriggerInput = triggerInput;

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for an event hub trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="triggerInput">The event hub event identifier.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromEventHubTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            string triggerInput = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // Same flow with TriggerType "EventHub". The trigger name and input are assigned after
            // construction.
            var viewModel = FromInvocation(
                functionName,
                functionAppName,
                resourceGroupName,
                invocationStatus,
                "EventHub",
                startTime,
                endTime);

            viewModel.TriggerName = "eventHubTrigger";
            viewModel.TriggerInput = triggerInput;

            return viewModel;
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel for a service bus trigger function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="resourceGroupName">The resource group name.</param>
        /// <param name="invocationStatus">The invocation status.</param>
        /// <param name="triggerInput">The service bus message identifier.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A populated FunctionHistoryViewModel instance.</returns>
        public static FunctionHistoryViewModel FromServiceBusTrigger(
            string functionName,
            string functionAppName,
            string resourceGroupName,
            string invocationStatus = null,
            string triggerInput = null,
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // Same flow with TriggerType "ServiceBus". The trigger name and input are assigned
            // after construction.
            var viewModel = FromInvocation(
                functionName,
                functionAppName,
                resourceGroupName,
                invocationStatus,
                "ServiceBus",
                startTime,
                endTime);

            viewModel.TriggerName = "serviceBusTrigger";
            viewModel.TriggerInput = triggerInput;

            return viewModel;
        }

        /// <summary>
        /// Creates an empty FunctionHistoryViewModel (unknown/unavailable state).
        /// </summary>
        /// <returns>An empty FunctionHistoryViewModel with StatusCode 0 (OK/Unknown).</returns>
        public static FunctionHistoryViewModel Empty()
        {
            // An unknown or unavailable state deliberately reports OK, so missing data does not
            // raise an alert. All names, times and ResourceType stay null.
            return new FunctionHistoryViewModel
            {
                StatusCode = 0,
                Status = "OK"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel representing an error condition.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>A FunctionHistoryViewModel with error state.</returns>
        public static FunctionHistoryViewModel WithError(string functionName, string functionAppName, string errorMessage)
        {
            // An error that is not an invocation outcome, such as a lookup failure, is reported as
            // a failed, completed invocation at Error level. The message is copied into both the
            // base ErrorMessage and InvocationErrorMessage.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                HasError = true,
                ErrorMessage = errorMessage,
                InvocationErrorMessage = errorMessage,
                StatusCode = 2,
                Status = "Error",
                IsFailed = true,
                IsCompleted = true,
                InvocationStatus = "Failed",
                LastUpdated = DateTimeOffset.UtcNow,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel that represents a successful invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A FunctionHistoryViewModel representing successful execution.</returns>
        public static FunctionHistoryViewModel Succeeded(
            string functionName,
            string functionAppName,
            string triggerType = "HTTP",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is taken so that LastUpdated and a defaulted EndTime are
            // identical.
            var now = DateTimeOffset.UtcNow;

            // EndTime falls back to now, but Duration uses only the caller's endTime. With just a
            // start time given, Duration and DurationDisplay stay null even though EndTime is set.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                TriggerType = triggerType,
                InvocationStatus = "Succeeded",
                StatusCode = 0,
                Status = "OK",
                IsSuccessful = true,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = false,
                IsCancelled = false,
                IsTimedOut = false,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                DurationDisplay = FormatDuration(endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : null),
                LastUpdated = now,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel that represents a failed invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A FunctionHistoryViewModel representing a failed execution.</returns>
        public static FunctionHistoryViewModel Failed(
            string functionName,
            string functionAppName,
            string errorMessage = null,
            string triggerType = "HTTP",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // The same EndTime and Duration rule applies as in Succeeded: a missing endTime is
            // shown as now, but it never produces a duration.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                TriggerType = triggerType,
                InvocationStatus = "Failed",
                StatusCode = 2,
                Status = "Error",
                IsSuccessful = false,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = true,
                IsCancelled = false,
                IsTimedOut = false,
                InvocationErrorMessage = errorMessage,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                DurationDisplay = FormatDuration(endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : null),
                LastUpdated = now,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel that represents a running invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <returns>A FunctionHistoryViewModel representing a running execution.</returns>
        public static FunctionHistoryViewModel InProgress(
            string functionName,
            string functionAppName,
            string triggerType = "HTTP",
            DateTimeOffset? startTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted StartTime.
            var now = DateTimeOffset.UtcNow;

            // A running invocation is reported at Warning level. EndTime, Duration and
            // DurationDisplay are left null.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                TriggerType = triggerType,
                InvocationStatus = "Running",
                StatusCode = 1,
                Status = "Warning",
                IsSuccessful = false,
                IsCompleted = false,
                IsRunning = true,
                IsFailed = false,
                IsCancelled = false,
                IsTimedOut = false,
                StartTime = startTime ?? now,
                LastUpdated = now,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel that represents a cancelled invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A FunctionHistoryViewModel representing a cancelled execution.</returns>
        public static FunctionHistoryViewModel Cancelled(
            string functionName,
            string functionAppName,
            string triggerType = "HTTP",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // This factory reports cancellation as 2/"Error" with IsFailed false. FromInvocation
            // maps the same "Cancelled" status to OK.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                TriggerType = triggerType,
                InvocationStatus = "Cancelled",
                StatusCode = 2,
                Status = "Error",
                IsSuccessful = false,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = false,
                IsCancelled = true,
                IsTimedOut = false,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                DurationDisplay = FormatDuration(endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : null),
                LastUpdated = now,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Creates a FunctionHistoryViewModel that represents a timed out invocation.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <param name="functionAppName">The function app name.</param>
        /// <param name="triggerType">The trigger type.</param>
        /// <param name="startTime">The start time of the invocation.</param>
        /// <param name="endTime">The end time of the invocation.</param>
        /// <returns>A FunctionHistoryViewModel representing a timed out execution.</returns>
        public static FunctionHistoryViewModel TimedOut(
            string functionName,
            string functionAppName,
            string triggerType = "HTTP",
            DateTimeOffset? startTime = null,
            DateTimeOffset? endTime = null)
        {
            // A single timestamp is shared by LastUpdated and the defaulted EndTime.
            var now = DateTimeOffset.UtcNow;

            // A timeout sets IsFailed as well as IsTimedOut, which matches how FromInvocation
            // treats timeouts.
            return new FunctionHistoryViewModel
            {
                FunctionName = functionName,
                Name = functionName,
                FunctionAppName = functionAppName,
                TriggerType = triggerType,
                InvocationStatus = "TimedOut",
                StatusCode = 2,
                Status = "Error",
                IsSuccessful = false,
                IsCompleted = true,
                IsRunning = false,
                IsFailed = true,
                IsCancelled = false,
                IsTimedOut = true,
                StartTime = startTime,
                EndTime = endTime ?? now,
                Duration = endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : (TimeSpan?)null,
                DurationDisplay = FormatDuration(endTime.HasValue && startTime.HasValue ? endTime.Value - startTime.Value : null),
                LastUpdated = now,
                ResourceType = "Microsoft.Web/sites/functions"
            };
        }

        /// <summary>
        /// Formats a TimeSpan into a human-readable duration string.
        /// </summary>
        /// <param name="duration">The duration to format.</param>
        /// <returns>A formatted string (e.g., "1.23 sec", "2.50 min", "125 ms", "1.20 days").</returns>
        private static string FormatDuration(TimeSpan? duration)
        {
            // Null is returned when no duration could be derived, so DurationDisplay stays unset.
            if (!duration.HasValue)
            {
                return null;
            }

            var ts = duration.Value;

            // Each unit applies below its threshold, and output uses the invariant culture so the
            // decimal point is always ".". For example, 999.6 ms gives "1000 ms", because F0
            // rounds, while 1.5 s gives "1.50 sec". Negative durations always fall into this first
            // branch.
            if (ts.TotalMilliseconds < 1000)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F0} ms", ts.TotalMilliseconds);
            }
            else if (ts.TotalSeconds < 60)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} sec", ts.TotalSeconds);
            }
            else if (ts.TotalMinutes < 60)
            {
                // For example, 90 s gives "1.50 min". Exactly 60 min moves up to "1.00 hr".
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} min", ts.TotalMinutes);
            }
            else if (ts.TotalHours < 24)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} hr", ts.TotalHours);
            }
            else
            {
                // Anything of 24 hours or more is shown in days, for example 36 h gives "1.50
                // days".
                return string.Format(CultureInfo.InvariantCulture, "{0:F2} days", ts.TotalDays);
            }
        }
    }
}
