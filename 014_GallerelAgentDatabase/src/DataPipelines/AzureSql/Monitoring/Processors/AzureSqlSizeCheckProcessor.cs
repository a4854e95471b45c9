/*
 * Turns Azure SQL size-check messages into one resource per database, application and category,
 * and keeps them in the public Resources collection. ProcessAsync routes a message to the
 * completion flag, to HandleDeletion, or, when size-check data is present, to ProcessSizeCheck.
 * ProcessSizeCheck gets a status from AzureSqlDatabaseHelperService and hands the resource to
 * AddOrUpdate. A ConcurrentDictionary keyed by GetResourceKey mirrors Resources so that lookups
 * ignore case. AddOrUpdate and HandleDeletion update both stores, matching collection entries by
 * reference to the object the dictionary holds.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Processors;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;

using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

/// <summary>
/// Handles Azure SQL database size check messages.
/// </summary>
public class AzureSqlSizeCheckProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<AzureSqlSizeCheckProcessor> _logger;
    /// <summary>
    /// Supplies the size evaluation; this class takes its status and text as given and does not
    /// apply thresholds itself.
    /// </summary>
    private readonly AzureSqlDatabaseHelperService _azureSqlHelper;
    private readonly Monitoring _monitoringConfig;

    public SourceType HandledType => SourceType.AzureSqlSizeCheck;
    public bool InitialProsessingComplete { get; set; }

    public ResourceCollection Resources { get; } = [];
    /// <summary>
    /// Mirror of Resources keyed by upper-cased name, application and category id. All lookups and
    /// the logged counts use it, so every change to Resources here must be made to it too.
    /// </summary>
    private readonly ConcurrentDictionary<string, Resource> _resourcesDict = new();

    public AzureSqlSizeCheckProcessor(
        IOptions<AgentSettingsModel> options,
        ILogger<AzureSqlSizeCheckProcessor> logger,
        AzureSqlDatabaseHelperService azureSqlHelper)
    {
        this._logger = logger;
        this._azureSqlHelper = azureSqlHelper;
        this._monitoringConfig = options.Value.Monitoring;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            _logger.LogDebug("AzureSqlSizeCheckProcessor: Processing message of type {Type}", message.Type);

            if (message.AzureSqlFullStateData is not null)
            {
                // Checks run in order: completion, delete, then size check. Full-state data with
                // no flags and no AzureSqlSizeCheck is only trace-logged.
                if (message.AzureSqlFullStateData.InitialCollectionComplete)
                {
                    _logger.LogInformation("AzureSqlSizeCheckProcessor: Initial collection complete. Total resources: {ResourceCount}", this._resourcesDict.Count);
                    this.InitialProsessingComplete = true;
                }
                else if (message.AzureSqlFullStateData.Delete)
                {
                    _logger.LogInformation("AzureSqlSizeCheckProcessor: Processing deletion for resource '{ResourceName}' in application '{ApplicationName}'", message.AzureSqlFullStateData.ResourceName, message.AzureSqlFullStateData.ApplicationName);
                    this.HandleDeletion(message.AzureSqlFullStateData);
                }
                else if (message.AzureSqlFullStateData.AzureSqlSizeCheck is not null)
                {
                    _logger.LogDebug("AzureSqlSizeCheckProcessor: Processing size check for application '{ApplicationName}'", message.AzureSqlFullStateData.ApplicationName);
                    this.ProcessSizeCheck(message.AzureSqlFullStateData);
                }
                else
                {
                    _logger.LogTrace("AzureSqlSizeCheckProcessor: Ignoring message of type {Type}", message.Type);
                }
            }
            else
            {
                _logger.LogTrace("AzureSqlSizeCheckProcessor: Ignoring message of type {Type}", message.Type);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlSizeCheckProcessor: Error processing message of type {Type}", message.Type);
        }

        return Task.CompletedTask;
    }

    private void ProcessSizeCheck(DataPipelines.AzureSqlFullStateData data)
    {
        try
        {
            if (data?.AzureSqlSizeCheck == null)
            {
                _logger.LogError("AzureSqlSizeCheckProcessor: ProcessSizeCheck called with null data or missing AzureSqlSizeCheck");
                return;
            }

            var sizeCheck = data.AzureSqlSizeCheck;
            // A missing AzureSqlInstance is passed to the helper as a connection that is not
            // available.
            var isAvailable = data.AzureSqlInstance?.IsConnectionAvailable ?? false;

            _logger.LogDebug("AzureSqlSizeCheckProcessor: Creating resource for database '{Database}', Application: '{ApplicationName}', CategoryId: {CategoryId}", sizeCheck.ServerInfo?.Database ?? "Unknown", data.ApplicationName, CategoryTypeService.AzureSqlSizeChecks.CategoryId);

            // Name starts as ServerInfo.Database, or "Unknown" only when that is null. An empty
            // Database string is kept, and unless DatabaseSize.Name replaces it, AddOrUpdate
            // rejects the blank name and nothing is stored.
            var resource = new Resource
            {
                Name = sizeCheck.ServerInfo?.Database ?? "Unknown",
                CategoryId = CategoryTypeService.AzureSqlSizeChecks.CategoryId,
                Application = data.ApplicationName ?? "Unknown",
                ApplicationDescription = data.Description,
                StatusCode = ResourceStatusCodeDto.OK,
                LogText = string.Empty
            };

            // Evaluate database size using helper service
            var logText = string.Empty;
            // The helper's status becomes StatusCode, its out text becomes LogText, and ErrorCode
            // is the integer value of that same status, so the OK from the initializer never
            // survives this line.
            resource.StatusCode = _azureSqlHelper.EvaluateDatabaseSize(sizeCheck.Settings, sizeCheck.DatabaseSize, isAvailable, out logText);
            resource.LogText = logText;
            resource.ErrorCode = (int)resource.StatusCode;

            // Prefer the database size name when present
            if (!string.IsNullOrWhiteSpace(sizeCheck.DatabaseSize?.Name))
            {
                // This rename happens before AddOrUpdate builds the key, so the key uses this
                // name, and a delete must give the same name (ignoring case) to find it.
                resource.Name = sizeCheck.DatabaseSize.Name;
            }

            // Check for specific error conditions
            if (!string.IsNullOrWhiteSpace(sizeCheck.DatabaseSizeErrorText))
            {
                // Error text from the size query overrides the helper: the status becomes FAIL,
                // the log text becomes the error text, and ErrorCode is set to 3 whatever the
                // helper returned.
                resource.LogText = sizeCheck.DatabaseSizeErrorText;
                resource.StatusCode = ResourceStatusCodeDto.FAIL;
                resource.ErrorCode = 3;

                _logger.LogWarning("AzureSqlSizeCheckProcessor: Database size check unavailable for '{ResourceName}'. Error: {ErrorText}", resource.Name, sizeCheck.DatabaseSizeErrorText);
            }
            else
            {
                _logger.LogDebug("AzureSqlSizeCheckProcessor: Resource '{Name}' evaluated. Status: {StatusCode}, Connection Available: {IsConnectionAvailable}", resource.Name, resource.StatusCode, isAvailable);
            }

            this.AddOrUpdate(resource);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlSizeCheckProcessor: Error processing size check for application '{ApplicationName}'", data?.ApplicationName ?? "Unknown");
        }
    }

    private void HandleDeletion(DataPipelines.AzureSqlFullStateData message)
    {
        try
        {
            if (message == null)
            {
                _logger.LogError("AzureSqlSizeCheckProcessor: HandleDeletion called with null message");
                return;
            }

            // AddOrUpdate never stores a blank name, so a blank name could match nothing and is
            // rejected before any lookup.
            if (string.IsNullOrWhiteSpace(message.ResourceName))
            {
                _logger.LogError("AzureSqlSizeCheckProcessor: HandleDeletion called with null or empty ResourceName for application '{ApplicationName}'", message.ApplicationName ?? "Unknown");
                return;
            }

            _logger.LogDebug("AzureSqlSizeCheckProcessor: Searching for resource to delete. ResourceName: '{ResourceName}', Application: '{ApplicationName}', CategoryId: {CategoryId}", message.ResourceName, message.ApplicationName ?? "Unknown", CategoryTypeService.AzureSqlSizeChecks.CategoryId);

            // A null application becomes "Unknown", as in the resource built by ProcessSizeCheck.
            var resourceKey = GetResourceKey(message.ResourceName, message.ApplicationName ?? "Unknown", CategoryTypeService.AzureSqlSizeChecks.CategoryId);

            // Example: a resource stored as "SalesDb" for "Shop" has the key "SALESDB|SHOP|" plus
            // the category id; a delete for "salesdb" in "SHOP" builds the same key and removes
            // it.
            if (this._resourcesDict.TryRemove(resourceKey, out var removedResource))
            {
                // Removes only the exact object the dictionary held, matched by identity rather
                // than by field values.
                this.Resources.RemoveAll(r => ReferenceEquals(r, removedResource));
                _logger.LogInformation("AzureSqlSizeCheckProcessor: Successfully deleted resource '{ResourceName}' for application '{ApplicationName}'. Remaining resources: {ResourceCount}", message.ResourceName, message.ApplicationName, this._resourcesDict.Count);
            }
            else
            {
                _logger.LogWarning("AzureSqlSizeCheckProcessor: Resource '{ResourceName}' for application '{ApplicationName}' not found for deletion", message.ResourceName, message.ApplicationName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlSizeCheckProcessor: Error handling deletion for resource '{ResourceName}', application '{ApplicationName}'", message?.ResourceName ?? "Unknown", message?.ApplicationName ?? "Unknown");
        }
    }

    private static string GetResourceKey(string name, string application, int categoryId)
    {
        // Null parts become empty text in the interpolation, and invariant upper-casing makes keys
        // match regardless of case, e.g. ("db1", "app", 7) gives "DB1|APP|7".
        return $"{name?.ToUpperInvariant()}|{application?.ToUpperInvariant()}|{categoryId}";
    }

    private void AddOrUpdate(Resource resource)
    {
        try
        {
            if (resource == null)
            {
                _logger.LogError("AzureSqlSizeCheckProcessor: AddOrUpdate called with null resource");
                return;
            }

            if (string.IsNullOrWhiteSpace(resource.Name))
            {
                _logger.LogError("AzureSqlSizeCheckProcessor: AddOrUpdate called with null or empty resource Name");
                return;
            }

            // ProcessSizeCheck already replaces a null application with "Unknown", which matches
            // the fallback HandleDeletion uses when building its key.
            var resourceKey = GetResourceKey(resource.Name, resource.Application ?? string.Empty, resource.CategoryId);

            // statusChanged is taken from the old object before it is replaced, comparing status
            // and, ordinally, log text.
            if (this._resourcesDict.TryGetValue(resourceKey, out var existingResource))
            {
                // Track status change for transition logging
                var statusChanged = existingResource.StatusCode != resource.StatusCode ||
                                    !string.Equals(existingResource.LogText, resource.LogText, StringComparison.Ordinal);

                // Replace matching the same object in the collection
                this.Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
                // The dictionary is repointed after the collection swap so both stores hold the
                // new object, and the next update or delete finds it by reference.
                this._resourcesDict[resourceKey] = resource;

                if (statusChanged)
                {
                    _logger.LogInformation("AzureSqlSizeCheckProcessor: Resource '{Name}' status changed from {OldStatus} to {NewStatus}. Application: '{Application}', CategoryId: {CategoryId}", resource.Name, existingResource.StatusCode, resource.StatusCode, resource.Application, resource.CategoryId);
                }
                else
                {
                    _logger.LogTrace("AzureSqlSizeCheckProcessor: Resource '{Name}' unchanged. Status: {StatusCode}", resource.Name, resource.StatusCode);
                }
            }
            else
            {
                // A new key is appended to the collection and then recorded in the dictionary; the
                // logged total reads the dictionary count.
                this.Resources.Add(resource);
                this._resourcesDict[resourceKey] = resource;

                _logger.LogInformation("AzureSqlSizeCheckProcessor: Added new resource '{Name}'. Status: {StatusCode}, Application: '{Application}', CategoryId: {CategoryId}. Total resources: {ResourceCount}", resource.Name, resource.StatusCode, resource.Application, resource.CategoryId, this._resourcesDict.Count);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlSizeCheckProcessor: Error in AddOrUpdate for resource '{Name}', application '{Application}'", resource?.Name ?? "Unknown", resource?.Application ?? "Unknown");
        }
    }
}
