using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;

/// <summary>
/// Processor for Web App monitoring data.
/// </summary>
public class WebAppMonitorDataProcessor(
    ICategoryTypeService categoryTypes,
    ILogger<WebAppMonitorDataProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Gets a value indicating whether initial processing is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    private readonly ICategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<WebAppMonitorDataProcessor> _logger = logger;

    /// <summary>
    /// Gets the type of data handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringWebApp;

    /// <summary>
    /// Gets the collection of resources managed by this processor.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes Web App monitoring data and updates the resource collection.
    /// Handles deletion when the Delete marker flag is set for a resource.
    /// </summary>
    /// <param name="message">The incoming monitoring message.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Any exception thrown while handling the batch is logged and swallowed, so items after
        // the failing one in this message are skipped but the processor keeps running.
        try
        {
            if (message.AppServicesMonitoringType is not null)
            {
                // A completion marker carries no web app entries; it only flips the flag and the
                // rest of the message is ignored.
                if (message.AppServicesMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else
                {
                    var appServicesMonitoringData = message.AppServicesMonitoringType;

                    // Each entry is either a delete marker or a fresh snapshot; the resource is
                    // rebuilt from scratch, so no prior status carries over between messages.
                    foreach (var webApp in appServicesMonitoringData.WebApps)
                    {
                        if (webApp.Delete)
                        {
                            HandleResourceDeletion(webApp);
                        }
                        else
                        {
                            var resource = EvaluateWebApp(webApp);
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
            _logger.LogError(ex, "Error processing Web App data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates the current status of a Web App.
    /// </summary>
    /// <param name="webAppData">The Web App monitoring data.</param>
    /// <returns>Resource with updated status.</returns>
    private Resource EvaluateWebApp(WebAppMonitoringData webAppData)
    {
        // Deletion uses the same category value, so the two must stay in step or removed web apps
        // will linger.
        var categoryId = 11;

        var resource = new Resource
        {
            Name = webAppData.WebAppName,
            Description = $"Web App in {webAppData.ResourceGroup}",
            CategoryId = categoryId,
            Application = $"{webAppData.SubscriptionDisplayName}/{webAppData.ResourceGroup}",
            ApplicationDescription = $"{webAppData.SubscriptionDisplayName}/{webAppData.ResourceGroup}",
            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // Evaluate state - use case-insensitive comparison
        var stateLower = webAppData.State?.ToLowerInvariant() ?? string.Empty;

        // The lowered state is compared to "running", so "Running" or "RUNNING" pass while null or
        // empty become an error with an empty state in the log text.
        if (stateLower != "running")
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = $"The site is not in the running state. Current state is: {webAppData.State ?? string.Empty}";
            resource.ErrorCode = 1;
            _logger.LogWarning("Web App '{WebAppName}' is not running. Current state: '{State}'", webAppData.WebAppName, webAppData.State ?? "(null)");
            return resource;
        }

        _logger.LogDebug("Web App '{WebAppName}' evaluated as OK", webAppData.WebAppName);
        return resource;
    }

    /// <summary>
    /// Adds a resource or replaces an existing one with the same identifier.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        // Identity is name plus the "subscription/resourceGroup" application string, so a web app
        // with the same name in another resource group is a separate resource.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    /// <summary>
    /// Handles deletion of a Web App resource. Derives identity from message fields and removes it.
    /// </summary>
    /// <param name="webAppData">The Web App monitoring data with Delete=true.</param>
    private void HandleResourceDeletion(WebAppMonitoringData webAppData)
    {
        // Must be built exactly as in EvaluateWebApp, otherwise the removal match fails and only a
        // warning is logged.
        string application = $"{webAppData.SubscriptionDisplayName}/{webAppData.ResourceGroup}";
        RemoveResource(webAppData.WebAppName, application, 11);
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

        // Deleting something never added is not an error; it is logged and otherwise ignored.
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
