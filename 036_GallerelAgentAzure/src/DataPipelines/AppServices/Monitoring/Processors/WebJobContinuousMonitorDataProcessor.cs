using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;

/// <summary>
/// Processor for Continuous WebJob monitoring data.
/// </summary>
public class WebJobContinuousMonitorDataProcessor(
    ICategoryTypeService categoryTypes,
    ILogger<WebJobContinuousMonitorDataProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Gets a value indicating whether initial processing is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    private readonly ICategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<WebJobContinuousMonitorDataProcessor> _logger = logger;

    /// <summary>
    /// Gets the type of data handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringWebJobContinuous;

    /// <summary>
    /// Gets the collection of resources managed by this processor.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes Continuous WebJob monitoring data and updates the resource collection.
    /// Handles deletion when the Delete marker flag is set for a resource.
    /// </summary>
    /// <param name="message">The incoming monitoring message.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Exceptions are logged and swallowed, so a bad entry stops the rest of this batch but not
        // the processor.
        try
        {
            if (message.AppServicesMonitoringType is not null)
            {
                // A completion marker only sets the flag; any job entries it carries are not
                // processed.
                if (message.AppServicesMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else
                {
                    var appServicesMonitoringData = message.AppServicesMonitoringType;

                    foreach (var webJob in appServicesMonitoringData.ContinuousWebJobs)
                    {
                        if (webJob.Delete)
                        {
                            HandleResourceDeletion(webJob);
                        }
                        else
                        {
                            var resource = EvaluateContinuousWebJob(webJob);

                            // Hosting app state is applied after the job's own evaluation so that
                            // a job error such as Stopped stays an error and is not softened to a
                            // warning.
                            if (WebJobHostingAppState.Apply(resource, webJob.AppServiceState))
                            {
                                _logger.LogDebug("Continuous WebJob '{WebJobName}' cannot run - its Web App '{AppService}' is in state '{State}'",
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
            _logger.LogError(ex, "Error processing continuous WebJob data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates the current status of a Continuous WebJob.
    /// </summary>
    /// <param name="webJobData">The Continuous WebJob monitoring data.</param>
    /// <returns>Resource with updated status.</returns>
    private Resource EvaluateContinuousWebJob(WebJobContinuousMonitoringData webJobData)
    {
        // Deletion passes the same category value; keep the two in step.
        var categoryId = 3;

        var resource = new Resource
        {
            Name = webJobData.WebJobName,
            Description = $"Continuous WebJob in App Service {webJobData.AppServiceName}",
            CategoryId = categoryId,
            Application = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}",
            ApplicationDescription = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}",
            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // Evaluate status based on Continuous WebJob status
        // Use case-insensitive comparison for robustness
        var statusLower = webJobData.Status?.ToLowerInvariant() ?? string.Empty;

        // Status is lowered first, so the case labels must stay lowercase; a null status falls to
        // the default branch and becomes an error.
        switch (statusLower)
        {
            // These states are all treated as healthy, so the resource keeps its OK defaults.
            case "success":
            case "running":
            case "initializing":
            case "pendingrestart":
                _logger.LogDebug("Continuous WebJob '{WebJobName}' in '{AppService}' has OK status '{Status}'", webJobData.WebJobName, webJobData.AppServiceName, webJobData.Status);
                break;

            case "stopped":
                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                resource.LogText = "Stopped";
                resource.ErrorCode = 1;
                _logger.LogWarning("Continuous WebJob '{WebJobName}' in '{AppService}' is Stopped", webJobData.WebJobName, webJobData.AppServiceName);
                break;

            // Any status not listed, including empty, is an error with error code 1 and the raw
            // status in the log text.
            default:
                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                resource.LogText = $"Web Job status is {webJobData.Status ?? string.Empty}";
                resource.ErrorCode = 1;
                _logger.LogWarning("Continuous WebJob '{WebJobName}' in '{AppService}' has unexpected status '{Status}'", webJobData.WebJobName, webJobData.AppServiceName, webJobData.Status ?? "(null)");
                break;
        }

        return resource;
    }

    /// <summary>
    /// Adds a resource or replaces an existing one with the same identifier.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        // Identity is name plus "subscription/resourceGroup/appService", so same-named jobs in
        // different apps are kept apart.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    /// <summary>
    /// Handles deletion of a Continuous WebJob resource. Derives identity from message fields and removes it.
    /// </summary>
    /// <param name="webJobData">The Continuous WebJob monitoring data with Delete=true.</param>
    private void HandleResourceDeletion(WebJobContinuousMonitoringData webJobData)
    {
        // Must match the Application string built in EvaluateContinuousWebJob exactly, or nothing
        // is removed.
        string application = $"{webJobData.SubscriptionDisplayName}/{webJobData.ResourceGroupName}/{webJobData.AppServiceName}";
        RemoveResource(webJobData.WebJobName, application, 3);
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

        // A miss is only logged as a warning, so repeated delete markers are harmless.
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
