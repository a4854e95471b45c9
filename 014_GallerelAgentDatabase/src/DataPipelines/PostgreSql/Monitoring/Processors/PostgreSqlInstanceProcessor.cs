/*
 * Turns PostgreSQL connection-check messages into one monitoring resource per application and
 * keeps them in an exposed ResourceCollection. ProcessAsync looks at PostgreSqlFullStateData: an
 * initial-collection-complete marker only sets a flag, a delete message removes a resource, and
 * any other data message builds a Resource whose status depends on whether the connection was
 * available. AddOrUpdate and HandleDeletion keep a dictionary and the collection in step: both
 * hold the same instance under a case-insensitive name|application|category key. Every failure is
 * logged and swallowed, and ProcessAsync always returns a completed task.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Processors
{
    public class PostgreSqlInstanceProcessor : IMonitorProcessor<MonitorUnionType, SourceType>, IDataProcessor<MonitorUnionType, SourceType>
    {
        private readonly ILogger<PostgreSqlInstanceProcessor> _logger;
        private readonly Gallerel.Agent.Database.Settings.Monitoring _monitoringConfig;

        public SourceType HandledType => SourceType.PostgreSqlInstance;

        /// <summary>
        /// Starts false and is set to true by the initial-collection-complete marker; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool InitialProsessingComplete { get; set; } = false;

        public ResourceCollection Resources { get; } = new ResourceCollection();

        /// <summary>
        /// Holds the same Resource instances as Resources, keyed by GetResourceKey, so an existing
        /// entry can be found without a scan. Every add, replace and remove updates both stores.
        /// </summary>
        private readonly ConcurrentDictionary<string, Resource> _resourcesDict = new();

        public PostgreSqlInstanceProcessor(IOptions<AgentSettingsModel> options, ILogger<PostgreSqlInstanceProcessor> logger)
        {
            _logger = logger;
            _monitoringConfig = options.Value.Monitoring;
        }

        /// <summary>
        /// Handles the whole message synchronously, and any exception is logged rather than passed
        /// back to the caller.
        /// </summary>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                _logger.LogDebug("PostgreSqlInstanceProcessor: Processing message of type {Type}", message.Type);
                
                // The marker check comes first, so a marker message is never treated as a deletion
                // or an instance update, even if it also carries those fields.
                if (message.PostgreSqlFullStateData is { InitialCollectionComplete: true })
                {
                    _logger.LogInformation("PostgreSqlInstanceProcessor: Initial collection complete. Total resources: {ResourceCount}", Resources.Count);
                    InitialProsessingComplete = true;
                    return Task.CompletedTask;
                }

                // A delete takes priority over data. Any other message that still has state data
                // is processed as an instance, even if PostgreSqlInstance is null.
                if (message.PostgreSqlFullStateData is { Delete: true })
                {
                    _logger.LogInformation("PostgreSqlInstanceProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", 
                        message.PostgreSqlFullStateData.ResourceName, message.PostgreSqlFullStateData.ApplicationName);
                    HandleDeletion(message.PostgreSqlFullStateData);
                }
                else if (message.PostgreSqlFullStateData != null)
                {
                    _logger.LogDebug("PostgreSqlInstanceProcessor: Processing instance for application '{ApplicationName}'", message.PostgreSqlFullStateData.ApplicationName);
                    ProcessInstance(message.PostgreSqlFullStateData);
                }
                else
                {
                    _logger.LogTrace("PostgreSqlInstanceProcessor: Ignoring message of type {Type}", message.Type);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlInstanceProcessor: Error processing message of type {Type}", message.Type);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Process the PostgreSQL connection 
        /// </summary>
        private void ProcessInstance(PostgreSqlFullStateData data)
        {
            try
            {
                if (data == null)
                {
                    _logger.LogError("PostgreSqlInstanceProcessor: ProcessInstance called with null data");
                    return;
                }

                var name = data.ApplicationName;
                var description = data.Description;
                var categoryId = Gallerel.Agent.Database.Services.CategoryTypeService.PostgreSqlServer.CategoryId;

                // Missing instance data counts as unavailable, so the resource becomes Degraded
                // with an empty LogText.
                var isAvailable = data.PostgreSqlInstance?.IsConnectionAvailable ?? false;
                
                _logger.LogDebug("PostgreSqlInstanceProcessor: Creating resource for application '{ApplicationName}', CategoryId: {CategoryId}", 
                    name, categoryId);
                
                // Both Name and Application are the application name, so each application has one
                // instance resource; application "Shop" gives the key "SHOP|SHOP|<PostgreSqlServer
                // category id>".
                var resource = new Resource
                {
                    Name = name,
                    CategoryId = categoryId,
                    Application = name,
                    ApplicationDescription = description,
                    StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
                    LogText = string.Empty,
                    ErrorCode = 0
                };

                // Handle connection not available
                if (!isAvailable)
                {
                    var errorMessage = data.PostgreSqlInstance?.IsConnectionAvailableLogText ?? string.Empty;
                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Degraded;
                    resource.LogText = errorMessage;
                    // ErrorCode stores the integer value of the Degraded enum member, so on this
                    // path it always equals the status.
                    resource.ErrorCode = (int)Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Degraded;
                    
                    _logger.LogWarning("PostgreSqlInstanceProcessor: Connection '{ConnectionName}' unavailable. Status: {StatusCode}, LogText: {LogText}", 
                        name, resource.StatusCode, errorMessage);
                }
                else
                {
                    _logger.LogDebug("PostgreSqlInstanceProcessor: Connection '{ConnectionName}' is available. Status: {StatusCode}", 
                        name, resource.StatusCode);
                }
                
                AddOrUpdate(resource);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlInstanceProcessor: Error processing instance for application '{ApplicationName}'", data?.ApplicationName ?? "Unknown");
            }
        }

        private void HandleDeletion(PostgreSqlFullStateData message)
        {
            try
            {
                if (message == null)
                {
                    _logger.LogError("PostgreSqlInstanceProcessor: HandleDeletion called with null message");
                    return;
                }

                var resourceName = message.ResourceName;
                var applicationName = message.ApplicationName;

                // Without a resource name no key can be built, so the message is logged and
                // dropped.
                if (string.IsNullOrEmpty(resourceName))
                {
                    _logger.LogError("PostgreSqlInstanceProcessor: HandleDeletion called with null or empty ResourceName for application '{ApplicationName}'", 
                        applicationName ?? "Unknown");
                    return;
                }

                _logger.LogDebug("PostgreSqlInstanceProcessor: Searching for resource to delete. ResourceName: '{ResourceName}', Application: '{ApplicationName}', CategoryId: {CategoryId}", 
                    resourceName, applicationName, Gallerel.Agent.Database.Services.CategoryTypeService.PostgreSqlServer.CategoryId);
                
                // The key is built from ResourceName and ApplicationName. Because ProcessInstance
                // stores the application name as the resource name, a delete finds its entry only
                // when ResourceName equals the application name, ignoring case.
                var key = GetResourceKey(resourceName, applicationName ?? string.Empty, Gallerel.Agent.Database.Services.CategoryTypeService.PostgreSqlServer.CategoryId);

                if (_resourcesDict.TryRemove(key, out var removedResource))
                {
                    // Removes the entry from the collection by reference to the instance just
                    // taken out of the dictionary, so other resources with equal values stay in
                    // place.
                    Resources.RemoveAll(r => ReferenceEquals(r, removedResource));
                    _logger.LogInformation("PostgreSqlInstanceProcessor: Successfully deleted resource '{ResourceName}' for application '{ApplicationName}'. Remaining resources: {ResourceCount}", 
                        resourceName, applicationName, _resourcesDict.Count);
                }
                else
                {
                    _logger.LogWarning("PostgreSqlInstanceProcessor: Resource '{ResourceName}' for application '{ApplicationName}' not found for deletion", 
                        resourceName, applicationName);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlInstanceProcessor: Error handling deletion for resource '{ResourceName}', application '{ApplicationName}'", 
                    message?.ResourceName ?? "Unknown", message?.ApplicationName ?? "Unknown");
            }
        }

        /// <summary>
        /// Upper-cases name and application with the invariant culture and joins them with "|" and
        /// the category id, so the lookup ignores case. For example, ("orders", "Shop", 7) gives
        /// "ORDERS|SHOP|7", and a null name leaves an empty first segment.
        /// </summary>
        private static string GetResourceKey(string name, string application, int categoryId)
        {
            return $"{name?.ToUpperInvariant()}|{application?.ToUpperInvariant()}|{categoryId}";
        }

        private void AddOrUpdate(Resource resource)
        {
            try
            {
                if (resource == null)
                {
                    _logger.LogError("PostgreSqlInstanceProcessor: AddOrUpdate called with null resource");
                    return;
                }

                var name = resource.Name;
                var categoryId = resource.CategoryId;
                var application = resource.Application;

                // Empty names are refused so that the key never starts with an empty segment.
                if (string.IsNullOrEmpty(name))
                {
                    _logger.LogError("PostgreSqlInstanceProcessor: AddOrUpdate called with null or empty resource Name for application '{Application}'", application ?? "Unknown");
                    return;
                }

                var key = GetResourceKey(resource.Name, resource.Application ?? string.Empty, resource.CategoryId);

                // hasChanged is computed only to pick the log level; the new instance replaces the
                // old one whether or not the status or LogText changed.
                if (_resourcesDict.TryGetValue(key, out var existingResource))
                {
                    var hasChanged = existingResource.StatusCode != resource.StatusCode || existingResource.LogText != resource.LogText;

                    // Gives the collection the new resource with a predicate that matches the old
                    // instance by reference, then points the dictionary at the new instance so
                    // both stores hold the same object again.
                    Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
                    _resourcesDict[key] = resource;
                    
                    if (hasChanged)
                    {
                        _logger.LogInformation("PostgreSqlInstanceProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}. Application: '{Application}', CategoryId: {CategoryId}", 
                            name, existingResource.StatusCode, resource.StatusCode, application, categoryId);
                    }
                    else
                    {
                        _logger.LogTrace("PostgreSqlInstanceProcessor: Resource '{Name}' unchanged. Status: {StatusCode}", 
                            name, resource.StatusCode);
                    }
                }
                else
                {
                    // The first time a key is seen, the resource is appended to the collection and
                    // added to the dictionary.
                    Resources.Add(resource);
                    _resourcesDict[key] = resource;
                    _logger.LogInformation("PostgreSqlInstanceProcessor: Added new resource '{Name}'. Status: {StatusCode}, Application: '{Application}', CategoryId: {CategoryId}. Total resources: {ResourceCount}", 
                        name, resource.StatusCode, application, categoryId, _resourcesDict.Count);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "PostgreSqlInstanceProcessor: Error adding/updating resource '{Name}', application '{Application}'", 
                    resource?.Name ?? "Unknown", resource?.Application ?? "Unknown");
            }
        }
    }
}
