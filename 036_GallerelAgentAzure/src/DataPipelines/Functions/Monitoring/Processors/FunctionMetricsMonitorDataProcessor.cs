using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.Enums;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Processors;

/// <summary>
/// Processor for Azure Functions metrics from Application Insights.
/// Converts function execution data into monitoring resources.
/// </summary>
public class FunctionMetricsMonitorDataProcessor(
    ICategoryTypeService categoryTypes,
    ILogger<FunctionMetricsMonitorDataProcessor> logger)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Set once a message reports InitialCollectionComplete. Nothing shown here sets it back to
    /// false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    public SourceType HandledType { get; } = SourceType.MonitoringFunctionMetrics;

    /// <summary>
    /// AddOrUpdate never adds a second entry for a Name and Application pair that is already
    /// present.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes function metrics and maps them to monitoring resources.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Any exception is logged and swallowed, so one bad message does not stop processing.
        // Resources already added or updated earlier in the loop stay in place.
        try
        {
            if (message.FunctionMetricsMonitoringType is not null)
            {
                // A message that marks initial collection complete only raises the flag. Its
                // Delete flag and Metrics are not looked at.
                if (!message.FunctionMetricsMonitoringType.InitialCollectionComplete)
                {
                    if (message.FunctionMetricsMonitoringType.Delete)
                    {
                        // Deletion skips evaluation entirely, so a delete message never adds or
                        // updates a resource.
                        HandleResourceDeletion(message.FunctionMetricsMonitoringType);
                    }
                    else
                    {
                        var functionMetricsData = message.FunctionMetricsMonitoringType;

                        foreach (var functionMetricData in functionMetricsData.Metrics)
                        {
                            // Every metric is evaluated with the message-level lookback, not with
                            // its own LookbackPeriod.
                            var resource = EvaluateFunctionMetric(functionMetricData, functionMetricsData.LookbackPeriod);
                            AddOrUpdate(resource);
                        }
                    }
                }
                else
                {
                    InitialProsessingComplete = true;
                }
            }
            else
            {
                logger.LogWarning("Received message with null FunctionMetricsMonitoringType");
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error processing Azure Functions metrics data - skipping and continuing.");
        }

        // All work is synchronous. The returned task is already complete and the token is not
        // observed.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates function metric and determines health status.
    /// </summary>
    private Resource EvaluateFunctionMetric(
        FunctionAppInsightsMetricData metricData,
        LookbackTimeSpan lookbackPeriod)
    {
        // Evaluation always produces category 9, while deletion removes entries in both category 9
        // and category 10 for the same function and app.
        var categoryId = 9;

        // Initialize resource
        var resource = new Resource
        {
            Name = metricData.FunctionName,
            Description = $"Function metrics in {metricData.FunctionAppName} ({lookbackPeriod} lookback)",
            CategoryId = categoryId,
            Application = metricData.FunctionAppName,
            ApplicationDescription = metricData.FunctionAppName,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate execution frequency
        ResourceStatusCodeDto executionFrequencyStatus = EvaluateExecutionFrequency(metricData, lookbackPeriod, resource);
        // The checks run in a fixed order and stop at the first Error, so that check's LogText and
        // ErrorCode (1 to 6, one per check) are the ones reported. Warnings keep ErrorCode 0 and
        // do not stop later checks.
        if (executionFrequencyStatus == ResourceStatusCodeDto.Error)
        {
            return resource; // Early return on critical error
        }

        // Evaluate failure rate
        ResourceStatusCodeDto failureRateStatus = EvaluateFailureRate(metricData, resource);
        if (failureRateStatus == ResourceStatusCodeDto.Error)
        {
            return resource; // Early return on critical error
        }

        // Evaluate duration thresholds (average, P95, max)
        ResourceStatusCodeDto durationStatus = EvaluateDurationThresholds(metricData, resource);
        if (durationStatus == ResourceStatusCodeDto.Error)
        {
            return resource; // Early return on critical error
        }

        // Evaluate inactivity (functions with no executions)
        ResourceStatusCodeDto inactivityStatus = EvaluateInactivity(metricData, resource);

        return resource;
    }

    /// <summary>
    /// Evaluates execution frequency against lookback-specific thresholds.
    /// Returns Error status if critically low, Warning status if low.
    /// Uses RequestsPerMinute which normalizes execution count by the lookback window.
    /// </summary>
    private ResourceStatusCodeDto EvaluateExecutionFrequency(
        FunctionAppInsightsMetricData metricData,
        LookbackTimeSpan lookbackPeriod,
        Resource resource)
    {
        // With no rate, both the low-rate and the high-rate checks are skipped and the status
        // stays as it is.
        if (!metricData.RequestsPerMinute.HasValue)
        {
            return resource.StatusCode; // No data to evaluate
        }

        // Get lookback-specific thresholds
        var (warningRateThreshold, errorRateThreshold) = GetMinExecutionRateThresholds(lookbackPeriod);

        // Get maximum execution rate thresholds
        var (warningMaxRateThreshold, errorMaxRateThreshold) = GetMaxExecutionRateThresholds(lookbackPeriod);

        // The low-rate checks apply only when TotalCount > 0, so a window with no executions is
        // left to the inactivity check. For a 1-hour lookback, one execution is about 0.017/min.
        // That is above the 0.01 error level but below the 0.1 warning level, so it warns.
        double requestsPerMinute = metricData.RequestsPerMinute.Value;

        // Check error threshold first (critical)
        if (requestsPerMinute < errorRateThreshold && metricData.TotalCount > 0)
        {
            // This level is checked before the warning level, so a critically low rate is reported
            // as Error rather than Warning.
            resource.StatusCode = ResourceStatusCodeDto.Error;
            // For a 7-day lookback, one execution is about 0.0000992/min (1 over 10,080 minutes).
            // That is below the 0.0001 error level, so a single run in a week is an Error. A
            // lookback outside the three known values uses the 1-hour thresholds.
            resource.LogText = $"Execution rate critically low: {requestsPerMinute:F2} req/min (expected >= {errorRateThreshold})";
            resource.ErrorCode = 1;

            logger.LogWarning(
                "Function '{FunctionName}' in '{FunctionApp}' has critically low execution rate {Rate:F2} req/min - ERROR threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                requestsPerMinute);

            // Stop checking - error status set
            return ResourceStatusCodeDto.Error;
        }

        // Check warning threshold
        if (requestsPerMinute < warningRateThreshold && metricData.TotalCount > 0 && resource.StatusCode == ResourceStatusCodeDto.Success)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Execution rate low: {requestsPerMinute:F2} req/min (expected >= {warningRateThreshold})";
            // ErrorCode stays 0 for warnings - only Errors should have ErrorCode set

            logger.LogDebug(
                "Function '{FunctionName}' in '{FunctionApp}' has low execution rate {Rate:F2} req/min - WARNING threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                requestsPerMinute);

            // Continue checking other metrics
        }

        // Check maximum error threshold (critical - too many executions)
        if (requestsPerMinute > errorMaxRateThreshold)
        {
            // This check does not require Success, but its threshold lies far above every low-rate
            // threshold, so it cannot coincide with a low-rate warning.
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"Execution rate critically high: {requestsPerMinute:F2} req/min (expected <= {errorMaxRateThreshold})";
            resource.ErrorCode = 2;

            logger.LogWarning(
                "Function '{FunctionName}' in '{FunctionApp}' has critically high execution rate {Rate:F2} req/min - ERROR threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                requestsPerMinute);

            // Stop checking - error status set
            return ResourceStatusCodeDto.Error;
        }

        // Check maximum warning threshold
        if (requestsPerMinute > warningMaxRateThreshold && resource.StatusCode == ResourceStatusCodeDto.Success)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Execution rate high: {requestsPerMinute:F2} req/min (expected <= {warningMaxRateThreshold})";
            // ErrorCode stays 0 for warnings - only Errors should have ErrorCode set

            logger.LogDebug(
                "Function '{FunctionName}' in '{FunctionApp}' has high execution rate {Rate:F2} req/min - WARNING threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                requestsPerMinute);
        }

        return resource.StatusCode;
    }

    /// <summary>
    /// Evaluates failure rate and error count.
    /// Returns Error status for high failure rates or critical errors.
    /// </summary>
    private ResourceStatusCodeDto EvaluateFailureRate(
        FunctionAppInsightsMetricData metricData,
        Resource resource)
    {
        // Zero or negative counts leave nothing to rate.
        if (metricData.FailureCount <= 0)
        {
            return resource.StatusCode; // No failures to evaluate
        }

        // The rate is a percentage of all executions. For example, 3 failures in 20 runs is 15%,
        // which warns, while 20 failures is an Error at any rate. The zero guard prevents division
        // by zero.
        double failureRate = metricData.TotalCount > 0
            ? (double)metricData.FailureCount / metricData.TotalCount * 100
            : 0;

        // High failure count or high failure rate = ERROR
        if (metricData.FailureCount >= 20 || failureRate >= 25)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"High failure rate: {metricData.FailureCount} failures ({failureRate:F1}%)";
            resource.ErrorCode = 3;

            logger.LogWarning(
                "Function '{FunctionName}' in '{FunctionApp}' has {FailureCount} failures ({FailureRate:F1}%) - ERROR threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                metricData.FailureCount,
                failureRate);

            // Stop checking - error status set
            return ResourceStatusCodeDto.Error;
        }
        else if (metricData.FailureCount >= 5 || failureRate >= 10)
        {
            // A failure warning never replaces an earlier frequency warning, so the first
            // warning's text is kept.
            if (resource.StatusCode == ResourceStatusCodeDto.Success)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"Elevated failure rate: {metricData.FailureCount} failures ({failureRate:F1}%)";
                // ErrorCode stays 0 for warnings - only Errors should have ErrorCode set

                logger.LogDebug(
                    "Function '{FunctionName}' in '{FunctionApp}' has {FailureCount} failures ({FailureRate:F1}%) - WARNING threshold exceeded",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.FailureCount,
                    failureRate);
            }
        }

        return resource.StatusCode;
    }

    /// <summary>
    /// Evaluates average and P95 duration against thresholds.
    /// Warns on slower durations (average 1 min / P95 2 min) and errors on very slow durations (average 5 min / P95 10 min).
    /// </summary>
    private ResourceStatusCodeDto EvaluateDurationThresholds(
        FunctionAppInsightsMetricData metricData,
        Resource resource)
    {
        // Check average duration thresholds
        if (metricData.AverageDuration.HasValue && resource.StatusCode == ResourceStatusCodeDto.Success)
        {
            // Each duration check runs only while the status is still Success. After an earlier
            // warning, none of them is evaluated, including their error levels. An average of 90 s
            // warns, and 300 s or more is an Error.
            var warningThreshold = TimeSpan.FromMinutes(1);
            var errorThreshold = TimeSpan.FromMinutes(5);

            if (metricData.AverageDuration.Value >= errorThreshold)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"Average execution duration {metricData.AverageDuration.Value.TotalSeconds:F0}s exceeds error threshold";
                resource.ErrorCode = 4;

                logger.LogWarning(
                    "Function '{FunctionName}' in '{FunctionApp}' has avg duration {Duration:F0}s - ERROR threshold exceeded",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.AverageDuration.Value.TotalSeconds);

                // Stop checking - error status set
                return ResourceStatusCodeDto.Error;
            }
            else if (metricData.AverageDuration.Value >= warningThreshold)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"Average execution duration {metricData.AverageDuration.Value.TotalSeconds:F0}s exceeds warning threshold";
                // ErrorCode stays 0 for warnings - only Errors should have ErrorCode set

                logger.LogDebug(
                    "Function '{FunctionName}' in '{FunctionApp}' has avg duration {Duration:F0}s - WARNING threshold exceeded",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.AverageDuration.Value.TotalSeconds);

                // Continue checking
            }
        }

        // Check P95 duration thresholds
        if (metricData.P95Duration.HasValue && resource.StatusCode == ResourceStatusCodeDto.Success)
        {
            // The P95 check is reached only if the average check left the status at Success. A P95
            // of 150 s warns, and 600 s or more is an Error.
            var warningThreshold = TimeSpan.FromMinutes(2);
            var errorThreshold = TimeSpan.FromMinutes(10);

            if (metricData.P95Duration.Value >= errorThreshold)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"P95 execution duration {metricData.P95Duration.Value.TotalSeconds:F0}s exceeds error threshold";
                resource.ErrorCode = 5;

                logger.LogWarning(
                    "Function '{FunctionName}' in '{FunctionApp}' has P95 duration {Duration:F0}s - ERROR threshold exceeded",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.P95Duration.Value.TotalSeconds);

                // Stop checking - error status set
                return ResourceStatusCodeDto.Error;
            }
            else if (metricData.P95Duration.Value >= warningThreshold)
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"P95 execution duration {metricData.P95Duration.Value.TotalSeconds:F0}s exceeds warning threshold";
                // ErrorCode stays 0 for warnings - only Errors should have ErrorCode set

                logger.LogDebug(
                    "Function '{FunctionName}' in '{FunctionApp}' has P95 duration {Duration:F0}s - WARNING threshold exceeded",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.P95Duration.Value.TotalSeconds);

                // Continue checking
            }
        }

        // Check max duration (extreme outliers) - just a warning, no error
        // Only check if no warning or error status has been set yet
        if (metricData.MaxDuration.HasValue && resource.StatusCode == ResourceStatusCodeDto.Success)
        {
            // Max duration can only warn. At 30 minutes or more it sets Warning and leaves
            // ErrorCode at 0.
            var extremeThreshold = TimeSpan.FromMinutes(30);

            if (metricData.MaxDuration.Value >= extremeThreshold)
            {
                // Don't set error ErrorCode - let the base Warning status be used
                // The warning will just be a warning without special ErrorCode
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText = $"Max execution duration {metricData.MaxDuration.Value.TotalMinutes:F1} minutes is unusually long";

                logger.LogDebug(
                    "Function '{FunctionName}' in '{FunctionApp}' has max duration {Duration:F1} minutes - extreme duration detected",
                    metricData.FunctionName,
                    metricData.FunctionAppName,
                    metricData.MaxDuration.Value.TotalMinutes);
            }
        }

        return resource.StatusCode;
    }

    /// <summary>
    /// Evaluates function inactivity (no executions for extended period).
    /// Returns Warning if function has not been invoked for 24+ hours and resource is currently healthy.
    /// Returns Error if function has not been invoked for 7+ days.
    /// </summary>
    private ResourceStatusCodeDto EvaluateInactivity(
        FunctionAppInsightsMetricData metricData,
        Resource resource)
    {
        // Only check inactivity if there are no executions in the current lookback window
        if (!metricData.LastExecutionTime.HasValue || metricData.TotalCount > 0)
        {
            // Inactivity is judged only when the window has no executions and a last execution
            // time is known.
            return resource.StatusCode; // No last execution time or has recent executions
        }

        // Only check inactivity if resource is currently healthy (don't mask existing failures)
        if (resource.StatusCode != ResourceStatusCodeDto.Success)
        {
            // This check runs last and only on a healthy resource, so it never hides an earlier
            // warning or error.
            return resource.StatusCode;
        }

        // A LastExecutionTime in the future gives a negative span, which meets neither threshold
        // and leaves the status at Success. A last run 3 days ago warns, and 7 days or more is an
        // Error.
        TimeSpan timeSinceLastExecution = DateTimeOffset.UtcNow - metricData.LastExecutionTime.Value;
        TimeSpan warningThreshold = TimeSpan.FromHours(24); // 1 day
        TimeSpan errorThreshold = TimeSpan.FromDays(7);     // 7 days

        if (timeSinceLastExecution >= errorThreshold)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"Function inactive for {timeSinceLastExecution.TotalDays:F1} days";
            resource.ErrorCode = 6;

            logger.LogWarning(
                "Function '{FunctionName}' in '{FunctionApp}' inactive for {Days:F1} days - ERROR threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                timeSinceLastExecution.TotalDays);

            return ResourceStatusCodeDto.Error;
        }
        else if (timeSinceLastExecution >= warningThreshold)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Function inactive for {timeSinceLastExecution.TotalHours:F1} hours";

            logger.LogDebug(
                "Function '{FunctionName}' in '{FunctionApp}' inactive for {Hours:F1} hours - WARNING threshold exceeded",
                metricData.FunctionName,
                metricData.FunctionAppName,
                timeSinceLastExecution.TotalHours);
        }

        return resource.StatusCode;
    }

    /// <summary>
    /// Gets minimum execution rate thresholds (warning and error) based on lookback period.
    /// </summary>
    private static (double WarningRate, double ErrorRate) GetMinExecutionRateThresholds(LookbackTimeSpan lookbackPeriod)
    {
        // Per minute rates: 0.1/min (warning) and 0.01/min (error) for 1 hour
        // 0.01/min (warning) and 0.001/min (error) for 1 day
        // 0.001/min (warning) and 0.0001/min (error) for 7 days

        return lookbackPeriod switch
        {
            LookbackTimeSpan.P1H => (0.1, 0.01),    // Per minute rates (warning if < 0.1, error if < 0.01)
            LookbackTimeSpan.P1D => (0.01, 0.001),  // Lower threshold for 1 day
            LookbackTimeSpan.P7D => (0.001, 0.0001), // Even lower for 1 week
            _ => (0.1, 0.01)
        };
    }

    /// <summary>
    /// Gets maximum execution rate thresholds (warning and error) based on lookback period.
    /// Detects unexpectedly high execution frequency which may indicate issues.
    /// </summary>
    private static (double WarningRate, double ErrorRate) GetMaxExecutionRateThresholds(LookbackTimeSpan lookbackPeriod)
    {
        // Per minute rates: warning at higher threshold, error at much higher threshold
        // These detect runaway functions or unexpected traffic spikes

        return lookbackPeriod switch
        {
            LookbackTimeSpan.P1H => (1000, 5000),    // Per minute rates (warning at 1000/min, error at 5000/min)
            LookbackTimeSpan.P1D => (500, 2000),     // Warning at 500/min, error at 2000/min for 1 day
            LookbackTimeSpan.P7D => (200, 1000),     // Warning at 200/min, error at 1000/min for 1 week
            _ => (1000, 5000)
        };
    }

    /// <summary>
    /// Handles deletion of monitoring resources when Delete=true.
    /// Removes resources matching the function name, application, and both metric category IDs.
    /// </summary>
    private void HandleResourceDeletion(FunctionMetricsMonitoringUnionType data)
    {
        foreach (var metricData in data.Metrics)
        {
            // Both categories are removed for each metric. A missing entry only logs a warning.
            RemoveResource(metricData.FunctionName, metricData.FunctionAppName, 9);
            RemoveResource(metricData.FunctionName, metricData.FunctionAppName, 10);
        }
    }

    /// <summary>
    /// Removes a resource from the Resources collection.
    /// </summary>
    private void RemoveResource(string name, string application, int categoryId)
    {
        // Only the first entry matching name, application and category is removed.
        var resource = Resources.FirstOrDefault(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);
        if (resource != null)
        {
            Resources.Remove(resource);
            logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
        else
        {
            logger.LogWarning(
                "Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                name, application, categoryId);
        }
    }

    /// <summary>
    /// Adds a new resource or updates an existing one.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // The match ignores CategoryId, so an entry of another category with the same name and
        // application is overwritten, category included. Name and Application act as the key and
        // are not copied.
        var existing = Resources.FirstOrDefault(r => r.Name == resource.Name && r.Application == resource.Application);

        if (existing is not null)
        {
            // The existing instance is updated in place, so anything holding a reference to it
            // sees the new status.
            existing.Description = resource.Description;
            existing.CategoryId = resource.CategoryId;
            existing.ApplicationDescription = resource.ApplicationDescription;
            existing.StatusCode = resource.StatusCode;
            existing.LogText = resource.LogText;
            existing.ErrorCode = resource.ErrorCode;
        }
        else
        {
            Resources.Add(resource);
        }
    }
}
