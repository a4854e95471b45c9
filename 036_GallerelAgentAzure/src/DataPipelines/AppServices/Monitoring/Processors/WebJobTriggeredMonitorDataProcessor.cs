using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;

/// <summary>
/// Processor for Triggered WebJob monitoring data.
/// </summary>
public class WebJobTriggeredMonitorDataProcessor(
    ICategoryTypeService categoryTypes,
    ILogger<WebJobTriggeredMonitorDataProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Gets a value indicating whether initial processing is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    private readonly ICategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<WebJobTriggeredMonitorDataProcessor> _logger = logger;

    /// <summary>
    /// Gets the type of data handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringWebJobTriggered;

    /// <summary>
    /// Gets the collection of resources managed by this processor.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes Triggered WebJob monitoring data and updates the resource collection.
    /// Handles deletion when the Delete marker flag is set for a resource.
    /// </summary>
    /// <param name="message">The incoming monitoring message.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Exceptions are logged and swallowed; the rest of the batch is skipped but later messages
        // still run.
        try
        {
            if (message.AppServicesMonitoringType is not null)
            {
                // A completion marker only sets the flag and any job entries in it are ignored.
                if (message.AppServicesMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else
                {
                    var appServicesMonitoringData = message.AppServicesMonitoringType;

                    foreach (var webJob in appServicesMonitoringData.TriggeredWebJobs)
                    {
                        if (webJob.Delete)
                        {
                            HandleResourceDeletion(webJob);
                        }
                        else
                        {
                            var resource = EvaluateTriggeredWebJob(webJob);

                            // Runs after evaluation so Error and Unavailable results stay as they
                            // are; only an OK job becomes a warning when its app is not running.
                            if (WebJobHostingAppState.Apply(resource, webJob.AppServiceState))
                            {
                                _logger.LogDebug("Triggered WebJob '{WebJobName}' cannot run - its Web App '{AppService}' is in state '{State}'",
                                    webJob.WebJobName, webJob.AppServiceName, webJob.AppServiceState);
                            }

                            AddOrUpdate(resource);
                        }
                    }
                }
            }
            else
            {
                _logger.LogWarning("Received message with null AppServicesMonitoringType");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing triggered WebJob data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates the current status of a Triggered WebJob.
    /// </summary>
    /// <param name="webJobData">The Triggered WebJob monitoring data.</param>
    /// <returns>Resource with updated status.</returns>
    private Resource EvaluateTriggeredWebJob(WebJobTriggeredMonitoringData webJobData)
    {
        // Deletion relies on the same category value; keep them in step.
        var categoryId = 2;

        var resource = new Resource
        {
            Name = webJobData.WebJobName,
            Description = $"Triggered WebJob in App Service {webJobData.AppServiceName}",
            CategoryId = categoryId,
            Application = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}",
            ApplicationDescription = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}",
            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // Web Job is not in the Web App/Function App
        if (webJobData.IsUnavailable)
        {
            // Unavailable is checked first and returns at once, so run history and thresholds are
            // never looked at for a job that was not found.
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.LogText = webJobData.UnavailableLogText ?? string.Empty;
            _logger.LogDebug("Configured triggered WebJob '{WebJobName}' in '{AppService}' was not found in Azure", webJobData.WebJobName, webJobData.AppServiceName);

            return resource;
        }

        // Has not run at all
        if (webJobData.LastRunTime is null)
        {
            // Checked before status so that TryEvaluateTimeFrame can assume LastRunTime has a
            // value.
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
            resource.LogText = "Web Job has never run";
            _logger.LogDebug("Triggered WebJob '{WebJobName}' in '{AppService}' has never run", webJobData.WebJobName, webJobData.AppServiceName);

            return resource;
        }

        // Evaluate WebJob status using case-insensitive comparison
        var statusLower = webJobData.Status?.ToLowerInvariant() ?? string.Empty;

        // "Failed" gets its own fixed log text; it is checked before the general unexpected status
        // branch.
        if (statusLower == "failed")
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = "Failed";
            resource.ErrorCode = 1;
            _logger.LogWarning("Triggered WebJob '{WebJobName}' in '{AppService}' has status 'Failed'", webJobData.WebJobName, webJobData.AppServiceName);

            return resource;
        }

        // Only success and running go on to time checks; a null or unknown status is an error with
        // error code 1.
        if (statusLower != "success" && statusLower != "running")
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = $"Web Job status is {webJobData.Status ?? string.Empty}";
            resource.ErrorCode = 1;
            _logger.LogWarning("Triggered WebJob '{WebJobName}' in '{AppService}' has unexpected status '{Status}'", webJobData.WebJobName, webJobData.AppServiceName, webJobData.Status ?? "(null)");

            return resource;
        }

        // Evaluate time-based errors/warnings
        var timeframeResult = TryEvaluateTimeFrame(webJobData, resource);
        // False means a time span string could not be parsed; the resource is already Unavailable
        // and no duration check follows.
        if (!timeframeResult)
        {
            return resource;
        }

        // Check execution duration thresholds (if running)
        if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK)
        {
            return resource;
        }

        if (webJobData.LastRunDuration is not null)
        {
            var durationSeconds = webJobData.LastRunDuration.Value.TotalSeconds;

            // A threshold of -1, the default, turns the check off. The comparison is strict: with
            // DurationError 600, a 600 s run passes and a 601 s run is an error with code 3.
            if (webJobData.DurationError > -1 && durationSeconds > webJobData.DurationError)
            {
                // Run too long - Error
                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                resource.LogText = "Web Job took too long to complete within the monitoring lookback period.\r\n";
                resource.ErrorCode = 3;
                _logger.LogWarning("Triggered WebJob '{WebJobName}' in '{AppService}' ran for {Seconds:F0}s, above the error threshold {Threshold}s", webJobData.WebJobName, webJobData.AppServiceName, durationSeconds, webJobData.DurationError);

                return resource;
            }

            // Reached only when the error threshold was not exceeded, so a run above both
            // thresholds reports the error.
            if (webJobData.DurationWarning > -1 && durationSeconds > webJobData.DurationWarning)
            {
                // Run too long - Warning
                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                resource.LogText = "Web Job took too long to complete within the monitoring lookback period.\r\n";
                _logger.LogDebug("Triggered WebJob '{WebJobName}' in '{AppService}' ran for {Seconds:F0}s, above the warning threshold {Threshold}s", webJobData.WebJobName, webJobData.AppServiceName, durationSeconds, webJobData.DurationWarning);

                return resource;
            }
        }

        return resource;
    }

    /// <summary>
    /// Evaluates time-based errors and warnings for a triggered WebJob.
    /// </summary>
    /// <param name="webJobData">The WebJob monitoring data.</param>
    /// <param name="resource">The resource to update with status.</param>
    /// <returns>False if the configured time spans could not be evaluated; otherwise true.</returns>
    private bool TryEvaluateTimeFrame(WebJobTriggeredMonitoringData webJobData, Resource resource)
    {
        // Safe only because the caller has already returned when LastRunTime is null.
        var lastRunTime = webJobData.LastRunTime.Value;

        try
        {
            // Check error timeframe (longer)
            if (!string.IsNullOrWhiteSpace(webJobData.ErrorTimeSpan))
            {
                // TimeSpan.Parse accepts strings such as "00:30:00"; with that value a last run
                // more than 30 minutes before now is an error with code 2 and the warning check is
                // skipped.
                if (lastRunTime < DateTimeOffset.UtcNow.Subtract(TimeSpan.Parse(webJobData.ErrorTimeSpan)))
                {
                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                    resource.LogText = "Web Job has NO runs within the expected lookback period";
                    resource.ErrorCode = 2;
                    _logger.LogWarning("Triggered WebJob '{WebJobName}' in '{AppService}' last ran at {LastRun}, outside the error time span {Threshold}", webJobData.WebJobName, webJobData.AppServiceName, lastRunTime, webJobData.ErrorTimeSpan);
                    return true;
                }
            }

            // Check warningTimeFrame timeframe (shorter)
            if (!string.IsNullOrWhiteSpace(webJobData.WarningTimeSpan))
            {
                // Reached only if the error window passed or was not set; a run older than this
                // window but inside the error window gives a warning.
                if (lastRunTime < DateTimeOffset.UtcNow.Subtract(TimeSpan.Parse(webJobData.WarningTimeSpan)))
                {
                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                    resource.LogText = "Web Job has NO runs within the expected lookback period";
                    _logger.LogDebug("Triggered WebJob '{WebJobName}' in '{AppService}' last ran at {LastRun}, outside the warning time span {Threshold}", webJobData.WebJobName, webJobData.AppServiceName, lastRunTime, webJobData.WarningTimeSpan);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // A format error from TimeSpan.Parse lands here and makes the job Unavailable; the log
            // text points at the job's own thresholds when UsesSpecificThresholds is set,
            // otherwise at the subscription settings.
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.LogText = webJobData.UsesSpecificThresholds ?
                $"Check the specific Web Jobs configuration of the Warning/Error Time Span for Subscription: '{webJobData.SubscriptionDisplayName}'" :
                $"Check the configuration of the Warning/Error Time Span for Subscription: '{webJobData.SubscriptionDisplayName}'";

            _logger.LogWarning(ex, "Could not evaluate Warning/Error Time Span for triggered WebJob '{WebJobName}' in '{AppService}'", webJobData.WebJobName, webJobData.AppServiceName);
            return false;
        }
    }

    /// <summary>
    /// Adds a resource or replaces an existing one with the same identifier.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        // Identity is name plus "subscription/resourceGroup/appService", matching the string built
        // in HandleResourceDeletion.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    /// <summary>
    /// Handles deletion of a Triggered WebJob resource. Derives identity from message fields and removes it.
    /// </summary>
    /// <param name="webJobData">The Triggered WebJob monitoring data with Delete=true.</param>
    private void HandleResourceDeletion(WebJobTriggeredMonitoringData webJobData)
    {
        // Must be built exactly as in EvaluateTriggeredWebJob, or the removal matches nothing and
        // only a warning is logged.
        string application = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}";
        RemoveResource(webJobData.WebJobName, application, 2);
    }

    /// <summary>
    /// Removes a resource from the Resources collection by matching key identity fields.
    /// </summary>
    /// <param name="name">The resource name.</param>
    /// <param name="application">The application identifier.</param>
    /// <param name="categoryId">The expected category type ID.</param>
    private void RemoveResource(string name, string application, int categoryId)
    {
        var count = Resources.RemoveAll(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);

        // Zero removals is not treated as a failure, so a repeated delete marker is harmless.
        if (count == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
        }
        else
        {
            _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
    }
}
