using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

/// <summary>
/// Processes Atom resources from the monitoring queue.
/// Handles add, update, and delete operations for Atom resources based on <see cref="MonitorUnionType"/> messages.
/// </summary>
public class BoomiAtomProcessor(
    CategoryTypeService categoryTypes,
    ILogger<BoomiAtomProcessor> logger)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<BoomiAtomProcessor> _logger = logger;
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = [];
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = [];

    /// <summary>
    /// Indicates the type of source being processed.
    /// </summary>
    public SourceType HandledType => SourceType.Atom;

    /// <summary>
    /// Indicates whether the initial processing of the message queue is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Collection of <see cref="Resource"/> objects that represent the Atom monitoring state.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes a message from the monitoring queue.
    /// Handles add, update, and delete operations for Atom resources.
    /// </summary>
    /// <param name="message">The <see cref="MonitorUnionType"/> from the queue.</param>
    /// <param name="token">Cancellation token for cooperative cancellation.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.BoomiMonitoringType != null)
            {
                if (message.BoomiMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                    _logger.LogDebug("Boomi Atom: Initial processing complete flag set");
                }
                else if (message.BoomiMonitoringType.Delete)
                {
                    HandleResourceDeletion(message);
                }
                else
                {
                    var (resource, resourceId) = GetResource(message, token);
                    AddOrUpdate(resource, resourceId);
                }
            }
            else
            {
                _logger.LogWarning("Received message with null BoomiMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // Resource-level isolation so a single malformed resource message
            // cannot stop processing of the main Atom monitoring loop.
            var resourceName = message?.BoomiMonitoringType?.Atom?.Name ?? "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";
            _logger.LogError(ex,
                "Error processing Atom resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                resourceName, accountName);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles deletion of an Atom resource from the monitoring queue.
    /// </summary>
    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var boomiData = message.BoomiMonitoringType;
        if (boomiData == null)
        {
            _logger.LogWarning("Received deletion message with null BoomiMonitoringType");
            return;
        }

        // Prefer event-level ResourceId when present.
        if (!string.IsNullOrEmpty(boomiData.ResourceId))
        {
            if (_resourceIdIndex.TryGetValue(boomiData.ResourceId, out var existingKey)
                && _resourceIndex.TryGetValue(existingKey, out var targetResource))
            {
                Resources.Remove(targetResource);
                _resourceIndex.Remove(existingKey);
                _resourceIdIndex.Remove(boomiData.ResourceId);
                _logger.LogInformation("Boomi: Removed Atom '{ResourceName}' (ResourceId: {ResourceId}) from Application '{Application}'",
                    existingKey.Name, boomiData.ResourceId, existingKey.Application);
                return;
            }

            _logger.LogDebug("Boomi: Atom with ResourceId '{ResourceId}' not found in index (may have already been removed)",
                boomiData.ResourceId);
            return;
        }

        // Fall back to the name+application+category match path.
        if (boomiData.Atom != null && boomiData.AccountName != null)
        {
            var atomData = boomiData.Atom;
            var categoryId = _categoryTypes.Atom.CategoryId;
            // This must match the application string in GetResource, "Account/Env" or
            // "Account/Detached", or the key lookup misses.
            var application = atomData.Environment == null
                ? $"{boomiData.AccountName}/Detached"
                : $"{boomiData.AccountName}/{atomData.Environment.Name}";
            var key = new ResourceKey(
                atomData.Name,
                application,
                categoryId);

            if (_resourceIndex.TryGetValue(key, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                // Rebuilds the id the add path stored for this Atom, so both indexes are cleared
                // together.
                _resourceIdIndex.Remove(ResourceIdHelper.ForAtom(boomiData.AccountId, atomData.Environment?.Name, atomData.Name));
                _logger.LogInformation("Boomi: Removed Atom '{ResourceName}' from Account '{AccountName}'", atomData.Name, boomiData.AccountName);
                return;
            }
        }

        _logger.LogWarning("Received deletion message but could not identify Atom resource to delete (ResourceId: {ResourceId})",
            boomiData.ResourceId ?? "null");
    }

    /// <summary>
    /// Maps a <see cref="MonitorUnionType"/> to an Atom <see cref="Resource"/> object.
    /// Applies composite key logic for Detached Atoms.
    /// </summary>
    private (Resource Resource, string ResourceId) GetResource(MonitorUnionType message, CancellationToken token)
    {
        var boomiData = message.BoomiMonitoringType;
        if (boomiData?.Atom == null || boomiData.AccountName == null)
        {
            throw new InvalidOperationException("GetResource called with incomplete Boomi Atom data");
        }

        var atomData = boomiData.Atom;
        var categoryId = _categoryTypes.Atom.CategoryId;

        var statusInfo = EvaluateAtomStatus(atomData);
        var (status, logText) = statusInfo;

        // The environment is folded into Application, so Atoms with the same name in different
        // environments get distinct composite keys.
        var application = atomData.Environment == null
            ? $"{boomiData.AccountName}/Detached"
            : $"{boomiData.AccountName}/{atomData.Environment.Name}";

        var resource = new Resource
        {
            Application = application,
            ApplicationDescription = $"Boomi Account: {boomiData.AccountName}",
            CategoryId = categoryId,
            Name = atomData.Name,
            Description = $"Atom ID: {atomData.Id}",
            StatusCode = status,
            LogText = logText,
            ErrorCode = status == ResourceStatusCodeDto.OK ? 0 : 1
        };

        var resourceId = ResourceIdHelper.ForAtom(boomiData.AccountId, atomData.Environment?.Name, atomData.Name);
        return (resource, resourceId);
    }

    /// <summary>
    /// Evaluates Atom status and produces both status code and log text.
    /// </summary>
    private (ResourceStatusCodeDto Status, string LogText) EvaluateAtomStatus(Atom atom)
    {
        // Atoms without an environment are reported as detached.
        if (atom.Environment == null)
        {
            return (ResourceStatusCodeDto.WARNING, "Atom is Detached");
        }

        // The check is case-insensitive. Any other value, including null, counts as offline and is
        // reported as ERROR.
        if (!string.Equals(atom.Status, "online", StringComparison.OrdinalIgnoreCase))
        {
            return (ResourceStatusCodeDto.ERROR, "Atom is Offline");
        }

        return (ResourceStatusCodeDto.OK, string.Empty);
    }

    /// <summary>
    /// Adds a new Atom resource to the collection or updates an existing one.
    /// </summary>
    private void AddOrUpdate(Resource resource, string resourceId)
    {
        var compositeKey = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(compositeKey, out var existingResource))
        {
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
            _resourceIndex[compositeKey] = resource;
            _resourceIdIndex[resourceId] = compositeKey;
            _logger.LogDebug("Updated Atom resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            Resources.Add(resource);
            _resourceIndex[compositeKey] = resource;
            _resourceIdIndex[resourceId] = compositeKey;
            _logger.LogDebug("Added NEW Atom resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
    }
}
