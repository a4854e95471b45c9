/*
 * Turns CloudHub monitoring messages into an in-memory resource list, with one instance resource
 * per mule and environment pair and one resource per application. A resource that already exists
 * with the same name, application and category ID is updated in place. The initial-collection
 * marker only sets InitialProsessingComplete, and delete messages remove the matching resource
 * using the key fields the collector fills in. A collection error marks the instance red with the
 * collector's message, and any applications red as well. Every path returns a completed task;
 * exceptions are logged, not rethrown.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.Models;
using Gallerel.Agent.Mule.Extensions;
using Gallerel.Agent.Mule.Helpers;
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Models;
using Constants = Gallerel.Agent.Mule.Models.Constants;

namespace Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring;

public class CloudHubsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// ProcessAsync ignores messages of any other SourceType.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringCloudHub;

    /// <summary>
    /// Set when the collector's one-off marker arrives and never cleared here.
    /// </summary>
    public bool InitialProsessingComplete { get; set; } = false;

    /// <summary>
    /// Entries are looked up by name, application and category ID, both in AddOrUpdate and during
    /// deletion.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<CloudHubsMonitorDataProcessor> _logger;

    public CloudHubsMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        ILogger<CloudHubsMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (message.Type != HandledType)
        {
            return Task.CompletedTask;
        }

        var cloud = message.CloudHubMonitoringType;

        if (cloud is null)
        {
            return Task.CompletedTask;
        }

        try
        {
            // Checked before IsDelete because the marker carries no names or applications.
            if (cloud.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for CloudHub Monitoring");
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Handle resource deletion
            if (cloud.IsDelete)
            {
                HandleResourceDeletion(cloud);
                return Task.CompletedTask;
            }

            var status = cloud.HasCollectionError
                ? ResourceStatusCodeDto.Red
                : ResourceStatusCodeDto.Green;

            // Uses the collector's exception message when present, otherwise a fixed text. Green
            // instances get empty log text.
            var statusText = cloud.HasCollectionError
                ? cloud.CollectionErrorMessage ?? "Unable to retrieve data from the Mule environment. Please refer to the diagnostics file for further information."
                : string.Empty;

            // Name and Application must equal the collector's instance deletion key (name
            // "mule/env", application set to the mule name) so that a later delete finds this
            // entry.
            var cloudConfig = new Resource
            {
                Name = cloud.MuleName + "/" + cloud.Environment,
                Description = $"{(cloud.IsCloudhub20 ? Constants.CloudHub20Name : Constants.CloudHubName)} Instance",
                Application = cloud.MuleName,
                ApplicationDescription = string.Empty,
                CategoryId = _categoryTypes.Mule_CloudHub.CategoryId,
                StatusCode = status,
                LogText = statusText,
                ErrorCode = 0
            };

            AddOrUpdate(cloudConfig);

            foreach (var app in cloud.Applications)
            {
                // On a collection error every application is red whatever its own status.
                // Otherwise the third argument is passed as an empty string.
                var (appStatus, appStatusText) = cloud.HasCollectionError
                    ? (ResourceStatusCodeDto.Red, "CloudHub server is not available")
                    : MuleResourcesStatus.GetMuleApplicationStatus(app.Status ?? string.Empty, app.Started, "");

                var resource = new Resource
                {
                    Name = $"{cloud.MuleName}/{cloud.Environment}/{(cloud.IsCloudhub20 ? Constants.CloudHub20Name : Constants.CloudHubName)}/{app.ApplicationDomain}",
                    Description = "Application name",
                    Application = app.ApplicationDomain,
                    ApplicationDescription = string.Empty,
                    CategoryId = _categoryTypes.Mule_Application.CategoryId,
                    StatusCode = appStatus,
                    LogText = appStatusText,
                    ErrorCode = 0
                };

                AddOrUpdate(resource);
            }
            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so one bad message does not stop the caller, and
            // resources already updated keep their new values.
            _logger.LogError(ex, "Error processing CloudHub data for {MuleName}", cloud.MuleName ?? "Unknown");
            return Task.CompletedTask;
        }
    }

    private void AddOrUpdate(Resource resource)
    {
        // If duplicates exist, only the first match is updated. Name, Application and CategoryId
        // are written back with equal values, since they formed the match.
        Resource? existing = Resources.FirstOrDefault(r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
        if (existing != null)
        {
            // Update all fields
            existing.Name = resource.Name;
            existing.Description = resource.Description;
            existing.Application = resource.Application;
            existing.ApplicationDescription = resource.ApplicationDescription;
            existing.CategoryId = resource.CategoryId;
            existing.StatusCode = resource.StatusCode;
            existing.LogText = resource.LogText;
            existing.ErrorCode = resource.ErrorCode;
        }
        else
        {
            Resources.Add(resource);
        }
    }

    /// <summary>
    /// Handle deletion of CloudHub resources based on delete message
    /// </summary>
    private void HandleResourceDeletion(CloudHubMonitoringUnionType cloud)
    {
        Resource? resourceToRemove = null;

        // Determine what to delete based on CategoryType
        if (cloud.CategoryType == _categoryTypes.Mule_CloudHub.Name)
        {
            // Deleting CloudHub instance
            resourceToRemove = Resources.FirstOrDefault(r =>
                r.Name == cloud.MuleName &&
                r.Application == cloud.ApplicationName &&
                r.CategoryId == _categoryTypes.Mule_CloudHub.CategoryId);
        }
        else if (cloud.CategoryType == _categoryTypes.Mule_Application.Name)
        {
            // Deleting CloudHub Application
            resourceToRemove = Resources.FirstOrDefault(r =>
                r.Name == cloud.MuleName && // MuleName already contains the full path from DataCollector
                r.Application == cloud.ApplicationName &&
                r.CategoryId == _categoryTypes.Mule_Application.CategoryId);
        }

        if (resourceToRemove is not null)
        {
            Resources.Remove(resourceToRemove);
            _logger.LogDebug("CloudHub: Removed resource '{ResourceName}' (CategoryType: {CategoryType})", resourceToRemove.Name, cloud.CategoryType);
        }
        else
        {
            _logger.LogWarning("CloudHub: Deletion requested for '{MuleName}' (CategoryType: {CategoryType}), but resource was not found", cloud.MuleName, cloud.CategoryType);
        }
    }
}
