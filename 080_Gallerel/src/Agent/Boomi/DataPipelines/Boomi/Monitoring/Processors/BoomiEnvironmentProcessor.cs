/*
 * Tracks one monitoring resource per Boomi environment, building it from incoming monitoring
 * messages and removing it on delete messages. ProcessAsync treats the collection-complete signal
 * as a flag only, sends delete messages to HandleResourceDeletion, and turns every other message
 * with Boomi data into a resource through GetResource and AddOrUpdate. A resource is Warning when
 * the message reports no attached atoms and Success otherwise. Two dictionaries shared by
 * AddOrUpdate and HandleResourceDeletion map the (environment name, account name, category) key to
 * the stored Resource and a resource id to that key, and must change together with Resources.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

public class BoomiEnvironmentProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<BoomiEnvironmentProcessor> _logger;

    public SourceType HandledType => SourceType.Environment;
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Key-to-instance index used to replace or remove the exact object held in Resources.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();
    /// <summary>
    /// Id-to-key index, so a delete message carrying only a ResourceId can still find its entry.
    /// </summary>
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = new();

    public BoomiEnvironmentProcessor(
        CategoryTypeService categoryTypes,
        ILogger<BoomiEnvironmentProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Exceptions are logged and swallowed, so the task always completes; a message lacking
        // Environment or AccountName makes GetResource throw and is skipped this way.
        try
        {
            // Handle initial collection complete signal
            if (message.BoomiMonitoringType?.InitialCollectionComplete == true)
            {
                InitialProsessingComplete = true;
                _logger.LogDebug("Boomi Environment: Initial processing complete flag set");
                return Task.CompletedTask;
            }

            // Delete is tested first, so a delete message is never turned into a resource even if
            // it also carries Environment data.
            if (message.BoomiMonitoringType is not null && message.BoomiMonitoringType.Delete)
            {
                HandleResourceDeletion(message);
            }
            else if (message.BoomiMonitoringType is not null)
            {
                var (resource, resourceId) = GetResource(message, token);
                AddOrUpdate(resource, resourceId);
            }
            else
            {
                _logger.LogWarning("Received message with null BoomiMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // FAIL-SAFE: Log error and continue processing other resources
            var environmentName = message?.BoomiMonitoringType?.Environment?.Name ?? "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";

            _logger.LogError(ex,
                "Error processing Environment resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                environmentName, accountName);
            // Do NOT throw - continue processing other resources
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MonitorUnionType message)
    {
        // Safe access: message.BoomiMonitoringType is guaranteed non-null by caller
        // but defensive null check added for consistency with other processors
        var boomiType = message.BoomiMonitoringType;
        if (boomiType is null)
        {
            _logger.LogWarning("Received deletion message with null BoomiMonitoringType");
            return;
        }

        // Try ResourceId-based lookup first (preferred method)
        if (!string.IsNullOrEmpty(boomiType.ResourceId))
        {
            // A ResourceId that is present but not indexed ends the method after a debug log; the
            // name-based fallback below runs only when no ResourceId was sent.
            if (_resourceIdIndex.TryGetValue(boomiType.ResourceId, out var key)
                && _resourceIndex.TryGetValue(key, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                _resourceIdIndex.Remove(boomiType.ResourceId);

                _logger.LogInformation(
                    "Boomi: Removed Environment '{ResourceName}' (ResourceId: {ResourceId})",
                    key.Name, boomiType.ResourceId);
            }
            else
            {
                _logger.LogDebug(
                    "Boomi: Environment with ResourceId '{ResourceId}' not found in index",
                    boomiType.ResourceId);
            }

            return;
        }

        // Fallback: try optional properties
        if (boomiType.Environment is not null && boomiType.AccountName is not null)
        {
            var categoryId = _categoryTypes.Environment.CategoryId;
            // Key parts mirror GetResource, where Application is the bare account name:
            // environment Test in account Main is keyed (Test, Main, environment category), with
            // no suffix.
            var resourceKey = new ResourceKey(
                boomiType.Environment.Name,
                boomiType.AccountName,
                categoryId);

            if (_resourceIndex.TryGetValue(resourceKey, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(resourceKey);
                // The id is rebuilt from the same ForEnvironment inputs GetResource used, so the
                // id index loses its entry in the same step as Resources.
                _resourceIdIndex.Remove(ResourceIdHelper.ForEnvironment(
                    boomiType.AccountId,
                    boomiType.Environment.Name));

                _logger.LogInformation(
                    "Boomi: Removed Environment '{ResourceName}' from Account '{AccountName}'",
                    boomiType.Environment.Name, boomiType.AccountName);
                return;
            }
        }

        // Reached when no ResourceId was sent and either the environment data was incomplete or
        // nothing is stored under the rebuilt key.
        _logger.LogWarning(
            "Received deletion message but could not identify Environment resource to delete");
    }

    /// <summary>
    /// Builds a fresh resource plus id for AddOrUpdate. Application is the account name alone, and
    /// ErrorCode stays 0 even when the status is Warning.
    /// </summary>
    private (Resource, string) GetResource(MonitorUnionType message, CancellationToken token)
    {
        // GetResource is only called when BoomiMonitoringType is set
        var boomiType = message.BoomiMonitoringType;
        if (boomiType.Environment is null || boomiType.AccountName is null)
            throw new InvalidOperationException("GetResource called with incomplete Boomi Environment data");

        var environment = boomiType.Environment;
        var categoryId = _categoryTypes.Environment.CategoryId;
        // Health depends only on HasAttachedAtoms; the environment's own fields set just the name
        // and description.
        var (healthCode, logText) = EvaluateEnvironmentStatus(boomiType.HasAttachedAtoms);

        var resource = new Resource
        {
            Application = boomiType.AccountName,
            ApplicationDescription = $"Boomi Account: {boomiType.AccountName}",
            CategoryId = categoryId,
            Name = environment.Name,
            Description = $"Environment ID: {environment.Id}",
            StatusCode = healthCode,
            LogText = logText,
            ErrorCode = 0
        };

        // Generate ResourceId using standard helper
        var resourceId = ResourceIdHelper.ForEnvironment(
            boomiType.AccountId,
            environment.Name);

        return (resource, resourceId);
    }

    /// <summary>
    /// No attached atoms gives Warning with an explanatory log text; otherwise the result is
    /// Success with an empty log text.
    /// </summary>
    private (ResourceStatusCodeDto, string) EvaluateEnvironmentStatus(bool hasAttachedAtoms)
    {
        if (!hasAttachedAtoms)
        {
            return (ResourceStatusCodeDto.Warning, "The environment has no attached atoms.");
        }

        return (ResourceStatusCodeDto.Success, string.Empty);
    }

    /// <summary>
    /// A message with the same key replaces the stored instance by reference rather than adding a
    /// second entry, and both indexes move to the new instance; a Warning environment therefore
    /// turns Success once a later message reports attached atoms.
    /// </summary>
    private void AddOrUpdate(Resource resource, string resourceId)
    {
        var resourceKey = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        // Lookup existing resource by key using index (O(1) lookup)
        if (_resourceIndex.TryGetValue(resourceKey, out var existingResource))
        {
            // Replace existing resource by reference
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));

            // Update indexes
            _resourceIndex[resourceKey] = resource;
            _resourceIdIndex[resourceId] = resourceKey;

            _logger.LogDebug("Updated Environment resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            // Add new resource
            Resources.Add(resource);

            // Update indexes
            _resourceIndex[resourceKey] = resource;
            _resourceIdIndex[resourceId] = resourceKey;

            _logger.LogDebug("Added NEW Environment resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
    }
}
