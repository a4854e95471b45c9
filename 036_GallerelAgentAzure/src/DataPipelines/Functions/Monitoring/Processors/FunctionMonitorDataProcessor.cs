/*
 * Consumes MonitorUnionType messages and keeps a Resources collection of status rows built from
 * their Azure Functions data. Each function row yields a Function resource and, when the function
 * still exists and monitoring is enabled, a separate Failed Executions resource. Each app row
 * yields a Function App resource, and rows flagged Delete remove the matching entries instead.
 * Entries are matched on Name, Application and CategoryId, so the Application string built for a
 * function must be the same in evaluation and deletion. A message marked InitialCollectionComplete
 * only flips a flag.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Processors;

/// <summary>
/// Handles Azure Functions monitoring.
/// - FunctionMetrics → CategoryId 9 (Azure Function).
///   Failed executions are a *separate* problem (failing code, not a broken function) with their own CategoryId 10 feed.
/// - FunctionApps → CategoryId 12 (AZ Function App)
/// </summary>
public class FunctionMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private const int FunctionCategory = 9;
    private const int FunctionFailedExecutionsCategory = 10;
    private const int FunctionAppCategory = 12;
    /// <summary>
    /// Compared case-insensitively. For an app, a null State counts as not running; for a function,
    /// a null or empty app state skips the check.
    /// </summary>
    private const string AzureFunctionsRunningState = "Running";

    /// <summary>
    /// Set only by a marker message and never cleared here.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public SourceType HandledType => SourceType.MonitoringFunction;

    /// <summary>
    /// Function rows use "subscription/resourceGroup/app" as Application, while app rows use
    /// "subscription/resourceGroup".
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<FunctionMonitorDataProcessor> _logger;

    public FunctionMonitorDataProcessor(
        ICategoryTypeService categoryTypes,
        ILogger<FunctionMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously and always returns a completed task. An exception stops the rest of the
    /// message, but rows already added or removed before it stay in Resources.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var functionsMonitoring = message.FunctionsMonitoringType;

            if (functionsMonitoring is null)
            {
                _logger.LogWarning("Received message with null FunctionsMonitoringType");
                return Task.CompletedTask;
            }

            // Returns before the lists are read, so any rows sent with the marker are not
            // processed.
            if (functionsMonitoring.InitialCollectionComplete)
            {
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Process function metrics
            foreach (var functionMetric in functionsMonitoring.FunctionMetrics)
            {
                if (functionMetric.Delete)
                {
                    HandleResourceDeletion(functionMetric);
                    continue;
                }

                var functionResource = EvaluateFunctionMetric(functionMetric);
                // Replaces any earlier row with the same key, so the latest message decides the
                // status.
                AddOrUpdate(functionResource);

                // The function no longer exists or monitoring is not enabled -
                // drop its Failed Executions row, and don't evaluate execution failures for it.
                if (functionMetric.IsUnavailable || !functionMetric.AzureMonitoringIsEnabled)
                {
                    // Calls RemoveAll directly rather than RemoveResource, so no warning is logged
                    // when no such row exists yet.
                    Resources.RemoveAll(r =>
                        r.Name == functionResource.Name &&
                        r.Application == functionResource.Application &&
                        r.CategoryId == FunctionFailedExecutionsCategory);
                    continue;
                }

                // Failed executions gets its own Category and its own feed, so a failure of this function
                // does not degrade the regular Function/Function App feeds.
                var functionFailedExecutionResource = EvaluateFunctionFailedExecution(functionMetric);
                // Re-evaluated on every message, so a row shows Warning while FailureCount stays
                // above zero and returns to OK when it drops to 0.
                AddOrUpdate(functionFailedExecutionResource);
            }

            // Process function app data
            foreach (var functionApp in functionsMonitoring.FunctionApps)
            {
                if (functionApp.Delete)
                {
                    HandleResourceDeletion(functionApp);
                    continue;
                }

                var functionAppResource = EvaluateFunctionApp(functionApp);
                AddOrUpdate(functionAppResource);
            }
        }
        catch (Exception ex)
        {
            // Skip and continue - resilient: one bad message must not stop the processor
            _logger.LogError(ex, "Error processing Azure Functions data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Steps run in a fixed order. Unavailable gives Critical and returns at once. Disabled sets
    /// Warning with ErrorCode 1. Thresholds may then overwrite the status and LogText but leave
    /// ErrorCode unchanged, and the app-state check only applies while the status is still OK. For
    /// example, a disabled function with 50 executions and MaxExecutionCountWarning 10 ends
    /// Degraded with "Too many executions" and ErrorCode 1.
    /// </summary>
    private Resource EvaluateFunctionMetric(FunctionMetricData metricData)
    {
        var FunctionCategoryId = FunctionCategory;
        var resource = new Resource()
        {
            Name = metricData.FunctionName,
            Description = $"Function in {metricData.FunctionAppName}",
            CategoryId = FunctionCategoryId,
            Application = $"{metricData.SubscriptionDisplayName}/{metricData.ResourceGroupName}/{metricData.FunctionAppName}",
            ApplicationDescription = $"{metricData.SubscriptionDisplayName}/{metricData.ResourceGroupName}/{metricData.FunctionAppName}",
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        if (metricData.IsUnavailable)
        {
            resource.StatusCode = ResourceStatusCodeDto.Critical;
            resource.LogText = "This specific monitored Function does no longer exist in the current set of available/accessible/deployed Azure Functions";

            _logger.LogDebug("Configured function '{FunctionName}' in '{FunctionApp}' no longer exists in Azure",
                metricData.FunctionName, metricData.FunctionAppName);

            return resource;
        }

        if (metricData.IsDisabled)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = "Disabled";
            resource.ErrorCode = 1;

            _logger.LogWarning("Function '{FunctionName}' in '{FunctionApp}' is disabled",
                metricData.FunctionName, metricData.FunctionAppName);
        }

        if (metricData.AzureMonitoringIsEnabled && metricData.HasExecutionMetrics)
        {
            EvaluateConfiguredThresholds(metricData, resource);
        }

        // A function already flagged keeps its own message. For example, an OK function whose app
        // state is "Stopped" becomes Degraded.
        if (resource.StatusCode == ResourceStatusCodeDto.OK
            && !string.IsNullOrEmpty(metricData.FunctionAppState)
            && !string.Equals(metricData.FunctionAppState, AzureFunctionsRunningState, StringComparison.OrdinalIgnoreCase))
        {
            resource.StatusCode = ResourceStatusCodeDto.Degraded;
            resource.LogText = $"This function cannot serve requests because the Function App hosting it is not operational. Current state is: {metricData.FunctionAppState}";

            _logger.LogDebug("Function '{FunctionName}' cannot serve requests - its Function App '{FunctionApp}' is in state '{State}'",
                metricData.FunctionName, metricData.FunctionAppName, metricData.FunctionAppState);
        }

        return resource;
    }

    /// <summary>
    /// Checks run in order: max-count error, max-count warning, min-count error, min-count warning,
    /// duration error, duration warning. The first hit sets the status and returns, so at most one
    /// reason is reported. Error thresholds map to Warning and warning thresholds map to Degraded.
    /// For example, 120 executions with MaxExecutionCountError 100 and MaxExecutionCountWarning 50
    /// gives Warning, and a slow duration in the same period is not mentioned.
    /// </summary>
    private void EvaluateConfiguredThresholds(FunctionMetricData metricData, Resource resource)
    {
        var executionCount = metricData.ExecutionCount;
        // For example, a MaxDuration of 2.5 s becomes 2500, which exceeds a DurationError of 2000.
        var durationMs = metricData.MaxDuration?.TotalMilliseconds ?? 0;

        // A value of -1 marks the threshold as unset. A set maximum trips only when the count is
        // strictly greater.
        if (metricData.MaxExecutionCountError > -1)
        {
            if (executionCount > metricData.MaxExecutionCountError)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = "Too many executions exist within the monitoring lookback period";

                _logger.LogWarning("Function '{FunctionName}' in '{FunctionApp}' had {Count} executions, above the error threshold {Threshold}",
                    metricData.FunctionName, metricData.FunctionAppName, executionCount, metricData.MaxExecutionCountError);
                return;
            }
        }

        if (metricData.MaxExecutionCountWarning > -1)
        {
            if (executionCount > metricData.MaxExecutionCountWarning)
            {
                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                resource.LogText = "Too many executions exist within the monitoring lookback period";

                _logger.LogDebug("Function '{FunctionName}' in '{FunctionApp}' had {Count} executions, above the warning threshold {Threshold}",
                    metricData.FunctionName, metricData.FunctionAppName, executionCount, metricData.MaxExecutionCountWarning);
                return;
            }
        }

        if (metricData.MinExecutionCountError > -1)
        {
            // For example, 0 executions against a MinExecutionCountError of 1 gives Warning; a
            // minimum of 0 can never trip.
            if (executionCount < metricData.MinExecutionCountError)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = "Too few executions exist within the monitoring lookback period";

                _logger.LogWarning("Function '{FunctionName}' in '{FunctionApp}' had {Count} executions, below the error threshold {Threshold}",
                    metricData.FunctionName, metricData.FunctionAppName, executionCount, metricData.MinExecutionCountError);
                return;
            }
        }

        if (metricData.MinExecutionCountWarning > -1)
        {
            if (executionCount < metricData.MinExecutionCountWarning)
            {
                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                resource.LogText = "Too few executions exist within the monitoring lookback period";

                _logger.LogDebug("Function '{FunctionName}' in '{FunctionApp}' had {Count} executions, below the warning threshold {Threshold}",
                    metricData.FunctionName, metricData.FunctionAppName, executionCount, metricData.MinExecutionCountWarning);
                return;
            }
        }

        if (metricData.DurationError > -1)
        {
            if (durationMs > metricData.DurationError)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = "One or more executions took too long time to execute within the monitoring lookback period";

                _logger.LogWarning("Function '{FunctionName}' in '{FunctionApp}' had a run of {Duration}ms, above the error threshold {Threshold}ms",
                    metricData.FunctionName, metricData.FunctionAppName, durationMs, metricData.DurationError);
                return;
            }
        }

        if (metricData.DurationWarning > -1)
        {
            if (durationMs > metricData.DurationWarning)
            {
                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                resource.LogText = "One or more executions took too long time to execute within the monitoring lookback period";

                _logger.LogDebug("Function '{FunctionName}' in '{FunctionApp}' had a run of {Duration}ms, above the warning threshold {Threshold}ms",
                    metricData.FunctionName, metricData.FunctionAppName, durationMs, metricData.DurationWarning);
            }
        }
    }

    /// <summary>
    /// Depends only on FailureCount: any failure gives Warning with ErrorCode 1, and 0 gives OK.
    /// For example, 1 failed run out of 200 still yields Warning. The row is always rebuilt in
    /// full, so an earlier Warning is replaced rather than merged.
    /// </summary>
    private Resource EvaluateFunctionFailedExecution(FunctionMetricData metricData)
    {
        var failedExecutionCategoryId = FunctionFailedExecutionsCategory;
        var application = $"{metricData.SubscriptionDisplayName}/{metricData.ResourceGroupName}/{metricData.FunctionAppName}";

        if (metricData.FailureCount > 0)
        {
            _logger.LogWarning("Function '{FunctionName}' in '{FunctionAppName}' has {FailureCount} failed executions",
                metricData.FunctionName, metricData.FunctionAppName, metricData.FailureCount);

            return new Resource()
            {
                Name = metricData.FunctionName,
                Description = $"Failed Execution monitoring for {metricData.FunctionName}",
                CategoryId = failedExecutionCategoryId,
                Application = application,
                ApplicationDescription = application,
                StatusCode = ResourceStatusCodeDto.Warning,
                LogText = "One or more failed executions exist within the monitoring lookback period",
                ErrorCode = 1
            };
        }

        return new Resource()
        {
            Name = metricData.FunctionName,
            Description = $"Failed Execution monitoring for {metricData.FunctionName}",
            CategoryId = failedExecutionCategoryId,
            Application = application,
            ApplicationDescription = application,
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = "There are no problems within the monitoring lookback period",
            ErrorCode = 0
        };
    }

    /// <summary>
    /// The first failing check returns. Not running gives Warning with ErrorCode 1. Runtime
    /// unreachable gives Warning with ErrorCode 1. No functions gives Degraded. After those,
    /// monitoring configuration problems give Degraded, and otherwise the app is OK.
    /// </summary>
    private Resource EvaluateFunctionApp(FunctionAppData appData)
    {
        var functionAppCategoryId = FunctionAppCategory;
        var resource = new Resource()
        {
            Name = appData.FunctionAppName,
            Description = $"Function App in {appData.ResourceGroupName}",
            CategoryId = functionAppCategoryId,
            Application = $"{appData.SubscriptionDisplayName}/{appData.ResourceGroupName}",
            ApplicationDescription = $"{appData.SubscriptionDisplayName}/{appData.ResourceGroupName}",
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // The app itself is not running.
        if (!string.Equals(appData.State, AzureFunctionsRunningState, StringComparison.OrdinalIgnoreCase))
        {
            // A null or empty State also lands here, because it never equals "Running".
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"The site is not in the running state. Current state is: {appData.State ?? string.Empty}";
            resource.ErrorCode = 1;

            _logger.LogWarning("Function App '{FunctionAppName}' is not running. Current state is '{State}'",
                appData.FunctionAppName, appData.State ?? "(null)");
            return resource;
        }

        // Running, but the Functions Runtime underneath it is not reachable.
        if (appData.RuntimeUnreachable)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"The site is running but its Azure Functions runtime is unreachable, so no function can serve a request. This is usually caused by an invalid host.json, bad application settings or a broken extension bundle. Reported error: {appData.RuntimeErrorMessage ?? "no details available"}";
            resource.ErrorCode = 1;

            _logger.LogWarning("Function App '{FunctionAppName}' is running but its Functions runtime is unreachable: {Error}",
                appData.FunctionAppName, appData.RuntimeErrorMessage ?? "(no details)");
            return resource;
        }

        // Nothing uploaded, or the Functions Runtime failed to start.
        if (appData.FunctionCount == 0)
        {
            resource.StatusCode = ResourceStatusCodeDto.Degraded;
            resource.LogText = "The site is running but no functions were found. Either nothing is deployed, or the Azure Functions runtime failed to start";

            _logger.LogDebug("Function App '{FunctionAppName}' is running but exposes no functions", appData.FunctionAppName);
            return resource;
        }

        // Only check monitoring if it's configured
        if (appData.AzureMonitoringIsEnabled)
        {
            // Checked first, so configuration that could not be read is reported as an access
            // problem rather than as missing Application Insights.
            if (!appData.AppSettingsRetrieved)
            {
                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                resource.LogText = "There is a problem to get the configuration for this web site, please review access rights";

                _logger.LogDebug("Could not read the site configuration for Function App '{FunctionAppName}'", appData.FunctionAppName);
            }
            else if (string.IsNullOrEmpty(appData.AppInsightsInstrumentationKey))
            {
                resource.StatusCode = ResourceStatusCodeDto.Degraded;
                resource.LogText = "The site does not seem to have Application Insights enabled. Azure function monitoring is currently limited";

                _logger.LogDebug("Function App '{FunctionAppName}' has no Application Insights instrumentation key", appData.FunctionAppName);
            }
        }

        return resource;
    }

    /// <summary>
    /// Matching on all three fields lets a function's Function and Failed Executions rows live side
    /// by side under the same name and application.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r =>
            r.Name == resource.Name
            && r.Application == resource.Application
            && r.CategoryId == resource.CategoryId);
    }

    /// <summary>
    /// Removes both category rows. Each removal that finds nothing logs a warning, which happens
    /// for a function whose Failed Executions row was never created because it was unavailable or
    /// unmonitored.
    /// </summary>
    private void HandleResourceDeletion(FunctionMetricData item)
    {
        var application = $"{item.SubscriptionDisplayName}/{item.ResourceGroupName}/{item.FunctionAppName}";
        RemoveResource(item.FunctionName, application, FunctionCategory);
        RemoveResource(item.FunctionName, application, FunctionFailedExecutionsCategory);
    }

    /// <summary>
    /// Removes only the app's own row; rows for its functions need their own deletion messages.
    /// </summary>
    private void HandleResourceDeletion(FunctionAppData item)
    {
        var application = $"{item.SubscriptionDisplayName}/{item.ResourceGroupName}";
        RemoveResource(item.FunctionAppName, application, FunctionAppCategory);
    }

    /// <summary>
    /// Matches on the same three fields as AddOrUpdate. It logs a warning when nothing matched and
    /// a debug line otherwise.
    /// </summary>
    private void RemoveResource(string name, string application, int categoryId)
    {
        var removedCount = Resources.RemoveAll(r =>
            r.Name == name
            && r.Application == application
            && r.CategoryId == categoryId);

        if (removedCount == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                name, application, categoryId);
            return;
        }

        _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }
}
