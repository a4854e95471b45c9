/*
 * Turns MonitoringHybrids messages into an in-memory ResourceCollection. An environment message
 * adds or updates application, flow and server resources, keyed by name, application and category
 * id. A delete message removes one resource, and the initial-complete message sets
 * InitialProsessingComplete. Names follow the "mule/environment/server/application/flow" paths the
 * collector builds, which lets its delete messages find the matching entry. Statuses come from
 * MuleResourcesStatus, except that a message flagged with a collection error marks each resource
 * it carries UNAVAILABLE. Resources missing from a message keep their last state; only delete
 * messages remove them.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;
using Gallerel.Agent.Mule.Helpers;
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring;

public class HybridsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<HybridsMonitorDataProcessor> _logger;

    /// <summary>
    /// Messages of any other source type are ignored by ProcessAsync.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringHybrids;
    /// <summary>
    /// Set by the initial-complete message and never cleared in this class.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    /// <summary>
    /// The single collection every message updates in place.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    public HybridsMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        ILogger<HybridsMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// All work is synchronous. Exceptions are logged and not rethrown, and the returned task is
    /// always already completed.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (message.Type != HandledType)
        {
            return Task.CompletedTask;
        }

        var hybrid = message.HybridMonitoringType;
        if (hybrid == null)
        {
            return Task.CompletedTask;
        }

        try
        {
            // Handle Initial Collection Complete
            if (hybrid.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for Hybrids Monitoring");
                // The flag message carries no resources, so processing stops here.
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Handle Deletion
            if (hybrid.IsDelete)
            {
                HandleResourceDeletion(hybrid);
                return Task.CompletedTask;
            }

            // Process Applications and Flows
            foreach (var app in hybrid.Applications)
            {
                var muleApplication = app.HybridApplication;

                // Stays empty when there is no target, giving the same "mule/env//app" path the
                // collector tracks.
                string serverName = "";
                ResourceStatusCodeDto appStatusCode = ResourceStatusCodeDto.OK;
                string appLogText = string.Empty;

                if (muleApplication?.Target != null)
                {
                    serverName = muleApplication.Target.Name;
                }

                // Check if there was a collection error (gateway unreachable)
                if (hybrid.HasCollectionError)
                {
                    appStatusCode = ResourceStatusCodeDto.UNAVAILABLE;
                    // Only the applications, flows and servers included in this message are
                    // marked. Resources missing from it keep their previous status.
                    appLogText = "Hybrid server is not available";
                }
                else
                {
                    (appStatusCode, appLogText) = MuleResourcesStatus.GetMuleApplicationStatus(
                        muleApplication?.DesiredStatus,
                        muleApplication?.Started ?? false,
                        muleApplication?.LastReportedStatus);
                }

                // The name, Application and CategoryId must match what the collector's delete
                // message carries, or deletion logs a warning instead of removing the entry.
                var applicationResource = new Resource
                {
                    Name = $"{hybrid.MuleName}/{hybrid.Environment}/{serverName}/{muleApplication?.Name}",
                    Description = "Application name",
                    Application = muleApplication?.Name,
                    ApplicationDescription = string.Empty,
                    CategoryId = _categoryTypes.Mule_Application.CategoryId,
                    StatusCode = appStatusCode,
                    LogText = appLogText
                };

                AddOrUpdate(applicationResource);

                // The application's status is kept so each flow can start from it and so an
                // application in ERROR forces its flows to ERROR.
                ResourceStatusCodeDto mainStatusCode = appStatusCode;

                foreach (var flow in app.Flows)
                {
                    // appStatusCode is reset to the application's status here, so a flow whose
                    // DesiredStatus matches none of the checks below keeps the application's status.
                    appStatusCode = mainStatusCode;
                    // Cleared for each flow so one flow's text never carries over to the next.
                    appLogText = string.Empty;

                    if (hybrid.HasCollectionError)
                    {
                        appStatusCode = ResourceStatusCodeDto.UNAVAILABLE;
                        appLogText = "Hybrid server is not available";
                    }
                    else if (mainStatusCode == ResourceStatusCodeDto.ERROR)
                    {
                        appStatusCode = ResourceStatusCodeDto.ERROR;
                        appLogText = "STOPPED";
                    }
                    else if (Utilities.Common.Compare(flow.DesiredStatus, "STOPPED", true))
                    {
                        appStatusCode = ResourceStatusCodeDto.ERROR;
                        appLogText = flow.DesiredStatus;
                    }
                    else if (Utilities.Common.Compare(flow.DesiredStatus, "UNMANAGED", true))
                    {
                        appStatusCode = ResourceStatusCodeDto.OK;
                        appLogText = flow.DesiredStatus;
                    }
                    else if (Utilities.Common.Compare(flow.DesiredStatus, "STARTED", true))
                    {
                        appStatusCode = ResourceStatusCodeDto.OK;
                        appLogText = "";
                    }

                    var flowResource = new Resource
                    {
                        Name = $"{hybrid.MuleName}/{hybrid.Environment}/{serverName}/{muleApplication?.Name}/{flow.Name}",
                        Description = string.Empty,
                        Application = muleApplication?.Name,
                        ApplicationDescription = string.Empty,
                        CategoryId = _categoryTypes.Mule_Flow.CategoryId,
                        StatusCode = appStatusCode,
                        LogText = appLogText
                    };

                    AddOrUpdate(flowResource);
                }
            }

            // Process Servers
            foreach (var server in hybrid.Servers)
            {
                ResourceStatusCodeDto statusCode;
                string logText;

                // Check if there was a collection error (gateway unreachable)
                if (hybrid.HasCollectionError)
                {
                    statusCode = ResourceStatusCodeDto.UNAVAILABLE;
                    logText = "Hybrid server is not available";
                }
                else
                {
                    (statusCode, logText) = MuleResourcesStatus.GetMuleServerStatus(server.Status);
                }

                // Application is the mule name, matching the applicationName the collector uses
                // for server keys.
                var serverResource = new Resource
                {
                    Name = $"{hybrid.MuleName}/{hybrid.Environment}/{server.Name}",
                    Description = string.Empty,
                    Application = hybrid.MuleName,
                    ApplicationDescription = string.Empty,
                    CategoryId = _categoryTypes.Mule_Server.CategoryId,
                    StatusCode = statusCode,
                    LogText = logText
                };

                AddOrUpdate(serverResource);
            }

            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // An exception partway leaves resources updated before it in place, and the rest of
            // the message is dropped.
            _logger.LogError(ex, "Error processing Hybrid data for {MuleName}", hybrid.MuleName ?? "Unknown");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A linear search on name, application and category id that updates only the first match.
    /// Updating in place keeps the same Resource object in the collection, so references held
    /// elsewhere see the new values.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        var existing = Resources
            .FirstOrDefault(r => r.Name == resource.Name
                              && r.Application == resource.Application
                              && r.CategoryId == resource.CategoryId);

        if (existing is not null)
        {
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
    /// Handles deletion of a Hybrid resource by removing it from Resources collection.
    /// </summary>
    private void HandleResourceDeletion(HybridMonitoringUnionType hybrid)
    {
        Resource? resourceToRemove = null;

        // Delete messages carry the category type's name, which picks the CategoryId used for the
        // lookup.
        if (hybrid.CategoryType == _categoryTypes.Mule_Server.Name)
        {
            resourceToRemove = Resources.FirstOrDefault(r =>
                r.Name == hybrid.MuleName &&
                r.Application == hybrid.ApplicationName &&
                r.CategoryId == _categoryTypes.Mule_Server.CategoryId);
        }
        else if (hybrid.CategoryType == _categoryTypes.Mule_Application.Name)
        {
            resourceToRemove = Resources.FirstOrDefault(r =>
                r.Name == hybrid.MuleName &&
                r.Application == hybrid.ApplicationName &&
                r.CategoryId == _categoryTypes.Mule_Application.CategoryId);
        }
        else if (hybrid.CategoryType == _categoryTypes.Mule_Flow.Name)
        {
            resourceToRemove = Resources.FirstOrDefault(r =>
                r.Name == hybrid.MuleName &&
                r.Application == hybrid.ApplicationName &&
                r.CategoryId == _categoryTypes.Mule_Flow.CategoryId);
        }

        // An unknown category type or an entry that is already gone leaves the collection
        // unchanged and only logs a warning.
        if (resourceToRemove is not null)
        {
            Resources.Remove(resourceToRemove);
            _logger.LogDebug("Hybrids: Removed resource '{ResourceName}' (CategoryType: {CategoryType})",
                resourceToRemove.Name, hybrid.CategoryType);
        }
        else
        {
            _logger.LogWarning(
                "Hybrids: Deletion requested for '{MuleName}' (CategoryType: {CategoryType}), but resource was not found",
                hybrid.MuleName, hybrid.CategoryType);
        }
    }
}
