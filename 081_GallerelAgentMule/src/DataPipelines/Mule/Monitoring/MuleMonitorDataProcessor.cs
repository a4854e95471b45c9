/*
 * Turns Mule monitoring messages into an in-memory list of status resources that persists between
 * calls. ProcessAsync skips messages for another source type and messages without a Mule payload.
 * Otherwise it either marks the initial collection as done, removes one resource for a delete
 * message, or upserts a server resource plus, for each application, resources for the application
 * and its endpoints, flows and connectors. AddOrUpdate keys entries on name, application path and
 * category id, so a repeated message updates entries in place instead of adding duplicates. The
 * work is synchronous: the method returns a completed task and logs exceptions rather than
 * rethrowing them.
 */
using Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.Models;
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring;

/// <summary>
/// Processes MuleMonitoringUnionType data from Mule.
/// </summary>
public class MuleMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Category lookups give the CategoryId written onto resources and also the Name that deletion
    /// compares against CategoryType.
    /// </summary>
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<MuleMonitorDataProcessor> _logger;
    public SourceType HandledType => SourceType.MonitoringMule;

    /// <summary>
    /// Set to true when a message carries InitialCollectionComplete; nothing in this class sets it
    /// back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// Shared by ProcessAsync, AddOrUpdate and HandleResourceDeletion, and kept across calls;
    /// existing entries are changed in place rather than replaced.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public MuleMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        ILogger<MuleMonitorDataProcessor> logger)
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

        var muleMonitoringUnionType = message.MuleMonitoringType;
        if (muleMonitoringUnionType == null)
        {
            return Task.CompletedTask;
        }
        try
        {
            // The completion marker is checked before the delete flag, and the rest of such a
            // message is ignored.
            if (muleMonitoringUnionType.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for Mule Monitoring");
                this.InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            if (muleMonitoringUnionType.IsDelete)
            {
                this.HandleResourceDeletion(muleMonitoringUnionType);
                return Task.CompletedTask;
            }

            // With a collection error the server becomes Error, and its log text falls back to a
            // fixed message when CollectionErrorMessage is null; without an error it is OK with
            // empty log text.
            var serverStatus = muleMonitoringUnionType.HasCollectionError ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.OK;
            var collectionError = muleMonitoringUnionType.HasCollectionError ? (muleMonitoringUnionType.CollectionErrorMessage ?? "Could not get all the data from Mule, please review the diagnostics.") : string.Empty;

            // The server's Application equals MuleName, so its key is (MuleName, MuleName, server
            // category id).
            var serverResource = new Resource
            {
                Name = muleMonitoringUnionType.MuleName,
                Description = "Mule Instance",
                Application = muleMonitoringUnionType.MuleName,
                ApplicationDescription = string.Empty,
                CategoryId = _categoryTypes.Server.CategoryId,
                StatusCode = serverStatus,
                LogText = collectionError,
            };

            this.AddOrUpdate(serverResource);


            foreach (var muleApplication in muleMonitoringUnionType.Applications)
            {
                var app = muleApplication.MuleApplication;
                var applicationName = app.Name;
                // Each application starts as OK and drops to Warning with "Stopped" only when
                // Stopped is set.
                var statusCode = ResourceStatusCodeDto.OK;
                var logText = string.Empty;

                if (app.Stopped)
                {
                    statusCode = ResourceStatusCodeDto.Warning;
                    logText = "Stopped";
                }

                // The path is "host/app": MuleName "m1" with application "orders" gives
                // "m1/orders". The application's endpoints, flows and connectors share this path,
                // so same-named children of different applications stay separate.
                var applicationResource = new Resource
                {
                    Name = applicationName,
                    Description = "Application name",
                    Application = $"{muleMonitoringUnionType.MuleName}/{applicationName}",
                    ApplicationDescription = string.Empty,
                    CategoryId = _categoryTypes.Application.CategoryId,
                    StatusCode = statusCode,
                    LogText = logText
                };

                this.AddOrUpdate(applicationResource);
                foreach (var endpoint in muleApplication.EndPoints)
                {
                    // statusCode and logText carry over from the application, so each endpoint
                    // resets both; otherwise one disconnected endpoint's Warning would leak into
                    // the next.
                    logText = string.Empty;
                    if(!endpoint.Connected)
                    {
                        statusCode = ResourceStatusCodeDto.Warning;
                        logText = "Disconnected";
                    }
                    else
                    {
                        statusCode = ResourceStatusCodeDto.OK;
                    }

                    var endPointResource = new Resource
                    {
                        Name = endpoint.Name,
                        Description = string.Empty,
                        Application = $"{muleMonitoringUnionType.MuleName}/{applicationName}",
                        ApplicationDescription = string.Empty,
                        CategoryId = _categoryTypes.EndPoint.CategoryId,
                        StatusCode = statusCode,
                        LogText = logText,
                        ErrorCode = 0
                    };

                    this.AddOrUpdate(endPointResource);
                }

                // Flows are always reported as OK, and only their Name is read.
                foreach (var flow in muleApplication.Flows)
                {
                    statusCode = ResourceStatusCodeDto.OK;
                    logText = string.Empty;

                    var flowResource = new Resource
                    {
                        Name = flow.Name,
                        Description = string.Empty,
                        Application = $"{muleMonitoringUnionType.MuleName}/{applicationName}",
                        ApplicationDescription = string.Empty,
                        CategoryId = _categoryTypes.Flow.CategoryId,
                        StatusCode = statusCode,
                        LogText = logText,
                    };

                    this.AddOrUpdate(flowResource);
                }

                foreach (var connector in muleApplication.Connectors)
                {
                    logText = string.Empty;
                    // A connector that is not Started becomes Warning with "Stopped"; a started
                    // one is reset to OK.
                    if (!connector.Started)
                    {
                        statusCode = ResourceStatusCodeDto.Warning;
                        logText = "Stopped";
                    }
                    else
                    {
                        statusCode = ResourceStatusCodeDto.OK;
                    }

                    var connectorResource = new Resource
                    {
                        Name = connector.Name,
                        Description = "Connector name",
                        Application = $"{muleMonitoringUnionType.MuleName}/{applicationName}",
                        ApplicationDescription = string.Empty,
                        CategoryId = _categoryTypes.Connector.CategoryId,
                        StatusCode = statusCode,
                        LogText = logText
                    };
                    this.AddOrUpdate(connectorResource);
                }

            }

            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // Resources added or updated before the exception stay in the collection, so a failed
            // message can leave a partial update.
            _logger.LogError(ex, "Error processing mule data for {MuleName}", muleMonitoringUnionType.MuleName ?? "Unknown");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Does a linear search over Resources. On a match it copies the fields onto the existing
    /// object, keeping that object's identity in the collection; otherwise it appends the new
    /// resource.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // String == treats two null names as equal, so resources with null Name or Application
        // still match each other.
        var existingResource = this.Resources.FirstOrDefault(r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
        if (existingResource is not null)
        {
            existingResource.Name = resource.Name;
            existingResource.Description = resource.Description;
            existingResource.Application = resource.Application;
            existingResource.ApplicationDescription = resource.ApplicationDescription;
            existingResource.CategoryId = resource.CategoryId;
            existingResource.StatusCode = resource.StatusCode;
            existingResource.LogText = resource.LogText;
            existingResource.ErrorCode = resource.ErrorCode;
        }
        else
        {
            Resources.Add(resource);
        }
    }

    /// <summary>
    /// Picks the category by comparing CategoryType with each category's Name. An unmatched or null
    /// CategoryType leaves existingResource null, which leads to the warning below.
    /// </summary>
    private void HandleResourceDeletion(MuleMonitoringUnionType mule)
    {
        Resource? existingResource = null;
        if (mule.CategoryType == _categoryTypes.Server.Name)
        {
            // Every branch matches Name against MuleName and Application against ApplicationName.
            // A delete for an endpoint named "http" under "m1/orders" therefore needs MuleName
            // "http" and ApplicationName "m1/orders". A server delete needs ApplicationName equal
            // to MuleName.
            existingResource = this.Resources.FirstOrDefault(r => r.Name == mule.MuleName && r.Application == mule.ApplicationName && r.CategoryId == _categoryTypes.Server.CategoryId);
        }
        else if (mule.CategoryType == _categoryTypes.Application.Name)
        {
            existingResource = this.Resources.FirstOrDefault(r => r.Name == mule.MuleName && r.Application == mule.ApplicationName && r.CategoryId == _categoryTypes.Application.CategoryId);
        }
        else if (mule.CategoryType == _categoryTypes.EndPoint.Name)
        {
            existingResource = this.Resources.FirstOrDefault(r => r.Name == mule.MuleName && r.Application == mule.ApplicationName && r.CategoryId == _categoryTypes.EndPoint.CategoryId);
        }
        else if (mule.CategoryType == _categoryTypes.Connector.Name)
        {
            existingResource = this.Resources.FirstOrDefault(r => r.Name == mule.MuleName && r.Application == mule.ApplicationName && r.CategoryId == _categoryTypes.Connector.CategoryId);
        }
        else if (mule.CategoryType == _categoryTypes.Flow.Name)
        {
            existingResource = this.Resources.FirstOrDefault(r => r.Name == mule.MuleName && r.Application == mule.ApplicationName && r.CategoryId == _categoryTypes.Flow.CategoryId);
        }

        if (existingResource is not null)
        {
            // Only the first matching entry is removed.
            Resources.Remove(existingResource);
            _logger.LogDebug("Mule: Removed resource '{ResourceName}' (CategoryType: {CategoryType})", existingResource.Name, mule.CategoryType);
        }
        else
        {
            _logger.LogWarning("Mule: Deletion requested for '{MuleName}' (CategoryType: {CategoryType}), but resource was not found", mule.MuleName, mule.CategoryType);
        }
    }
}
