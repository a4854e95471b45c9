using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Processors;

/// <summary>
/// Drives Azure Application Insights monitor processing pipelines.
/// </summary>
/// <inheritdoc/>
public class ApplicationInsightsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<ApplicationInsightsMonitorDataProcessor> _logger;

    /// <inheritdoc/>
    public bool InitialProsessingComplete { get; private set; } = false;

    /// <inheritdoc/>
    public SourceType HandledType => SourceType.MonitoringApplicationInsights;

    /// <inheritdoc/>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationInsightsMonitorDataProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes">The category type service used to convert category names to IDs.</param>
    /// <param name="logger">The logger instance used for logging operations.</param>
    public ApplicationInsightsMonitorDataProcessor(
        ICategoryTypeService categoryTypes,
        ILogger<ApplicationInsightsMonitorDataProcessor> logger)
    {
        this._categoryTypes = categoryTypes;
        this._logger = logger;
    }

    /// <inheritdoc/>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var appInsightsUnionType = message.ApplicationInsightsMonitoringType;

            // An exception is logged and swallowed, so one bad message never stops the pipeline.
            // Resources already applied from that message stay applied.
            if (appInsightsUnionType != null)
            {
                // The completion placeholder carries an empty list, so it is checked first and
                // nothing else in it is processed.
                if (appInsightsUnionType.InitialCollectionComplete)
                {
                    this.InitialProsessingComplete = true;
                }
                else
                {
                    foreach (var appInsightsData in appInsightsUnionType.ApplicationInsights)
                    {
                        if (appInsightsData.Delete)
                        {
                            this.HandleResourceDeletion(appInsightsData);
                        }
                        else
                        {
                            var resource = this.CreateApplicationInsightsResource(appInsightsData);
                            this.AddOrUpdate(resource);
                        }
                    }
                }
            }
            else
            {
                this._logger.LogWarning("Received message with null ApplicationInsightsMonitoringType");
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Error processing Azure Application Insights data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates a Resource object from Application Insights data.
    /// </summary>
    private Resource CreateApplicationInsightsResource(ApplicationInsightsData appInsightsData)
    {
        // This category ID must match the one in HandleResourceDeletion. Otherwise the removal
        // predicate never matches the added resource.
        var categoryId = 17; // Application Insights category

        var resource = new Resource
        {
            Name = appInsightsData.Name,
            Description = $"Application Insights in {appInsightsData.ResourceGroup}",
            CategoryId = categoryId,
            Application = $"{appInsightsData.SubscriptionDisplayName}/{appInsightsData.ResourceGroup}",
            ApplicationDescription = $"{appInsightsData.SubscriptionDisplayName}/{appInsightsData.ResourceGroup}",
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        this._logger.LogDebug("Created Application Insights resource '{Name}' with OK status", appInsightsData.Name);

        return resource;
    }

    /// <summary>
    /// Handles deletion of an Azure Application Insights resource by removing it from the resource collection.
    /// </summary>
    /// <param name="appInsightsData">The Application Insights data containing the resource to be deleted</param>
    private void HandleResourceDeletion(ApplicationInsightsData appInsightsData)
    {
        var application = $"{appInsightsData.SubscriptionDisplayName}/{appInsightsData.ResourceGroup}";
        var categoryId = 17;
        this.RemoveResource(appInsightsData.Name, application, categoryId);
    }

    /// <summary>
    /// Adds or updates a resource in the resource collection based on name and application comparison.
    /// If a resource with the same name and application already exists, it will be replaced.
    /// Otherwise, the resource will be added as a new entry to the collection.
    /// </summary>
    /// <param name="resource">The resource to be added or updated in the collection</param>
    private void AddOrUpdate(Resource resource)
    {
        // Replacement ignores CategoryId, but removal requires it. Both paths must keep using the
        // same category.
        this.Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    /// <summary>
    /// Removes a resource from the resource collection based on the specified name, application, and category ID.
    /// </summary>
    /// <param name="name">The name of the resource to remove</param>
    /// <param name="application">The application containing the resource to remove</param>
    /// <param name="categoryId">The category identifier of the resource to remove</param>
    private void RemoveResource(string name, string application, int categoryId)
    {
        var removedCount = this.Resources.RemoveAll(r =>
            r.Name == name &&
            r.Application == application &&
            r.CategoryId == categoryId);

        // A zero count is expected when the resource was never added to this processor instance,
        // for example after a restart. The deletion message is still acknowledged in that case.
        if (removedCount == 0)
        {
            this._logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
        }
        else
        {
            this._logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
    }
}
