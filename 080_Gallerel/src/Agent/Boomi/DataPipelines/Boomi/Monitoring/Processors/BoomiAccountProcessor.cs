using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

/// <summary>
/// Processes Account resources from the monitoring queue.
/// Handles add, update, and delete operations for Account resources based on <see cref="MonitorUnionType"/> messages.
/// </summary>
public class BoomiAccountProcessor(
    CategoryTypeService categoryTypes,
    ILogger<BoomiAccountProcessor> logger)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<BoomiAccountProcessor> _logger = logger;
    /// <summary>
    /// This is the primary index from name, application and category to the live Resource. It must
    /// stay in step with Resources and with _resourceIdIndex on every add, replace and remove.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = [];
    /// <summary>
    /// This is the secondary index from resource id to composite key, used by deletions that carry
    /// only a ResourceId. It maps to the key, not the resource, so replacing a resource does not
    /// require updating it.
    /// </summary>
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = [];

    /// <summary>
    /// Indicates the type of source being processed.
    /// </summary>
    public SourceType HandledType => SourceType.Account;

    /// <summary>
    /// Indicates whether the initial processing of the message queue is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Collection of <see cref="Resource"/> objects that represent the Account monitoring state.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes a message from the monitoring queue.
    /// Handles add, update, and delete operations for Account resources.
    /// </summary>
    /// <param name="message">The <see cref="MonitorUnionType"/> from the queue.</param>
    /// <param name="token">Cancellation token for cooperative cancellation.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Every exception is caught and logged here, so the returned task always completes
        // successfully even when a message fails.
        try
        {
            if (message.BoomiMonitoringType != null)
            {
                // The completion marker is checked before Delete, so a message with both flags set
                // only sets the flag and deletes nothing.
                if (message.BoomiMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                    _logger.LogDebug("Boomi Account: Initial processing complete flag set");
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
            // cannot stop processing of the main Account monitoring loop.
            var resourceName = message?.BoomiMonitoringType?.Account?.Name ?? "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";
            _logger.LogError(ex,
                "Error processing Account resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                resourceName, accountName);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles deletion of an Account resource from the monitoring queue.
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
            // Both lookups must succeed. A stale id whose key is no longer in _resourceIndex is
            // treated as not found rather than throwing.
            if (_resourceIdIndex.TryGetValue(boomiData.ResourceId, out var existingKey)
                && _resourceIndex.TryGetValue(existingKey, out var targetResource))
            {
                Resources.Remove(targetResource);
                _resourceIndex.Remove(existingKey);
                _resourceIdIndex.Remove(boomiData.ResourceId);
                _logger.LogInformation("Boomi: Removed Account '{ResourceName}' (ResourceId: {ResourceId})",
                    existingKey.Name, boomiData.ResourceId);
                return;
            }

            _logger.LogDebug("Boomi: Account with ResourceId '{ResourceId}' not found in index", boomiData.ResourceId);
            // If a ResourceId is given but unknown, the name-based fallback is deliberately
            // skipped.
            return;
        }

        // Fall back to the name+application(AccountName)+category match path.
        if (boomiData.Account != null && boomiData.AccountName != null)
        {
            var categoryId = _categoryTypes.Account.CategoryId;
            // This key must be built exactly as AddOrUpdate builds it from GetResource's Name.
            // Otherwise the fallback lookup misses.
            var key = new ResourceKey(
                boomiData.AccountId ?? boomiData.Account.AccountId ?? boomiData.Account.Name ?? "Unknown Account",
                boomiData.AccountName,
                categoryId);
            // The id is rebuilt with the same precedence as the add path (AccountId before
            // Account.AccountId), so it matches the id that was stored.
            var accountId = ResourceIdHelper.ForAccount(boomiData.AccountId ?? boomiData.Account.AccountId ?? string.Empty);

            if (_resourceIndex.TryGetValue(key, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                _resourceIdIndex.Remove(accountId);
                _logger.LogInformation("Boomi: Removed Account '{ResourceName}' from Account '{AccountName}'", boomiData.Account.Name, boomiData.AccountName);
                return;
            }
        }

        _logger.LogWarning("Received deletion message but could not identify Account resource to delete");
    }

    /// <summary>
    /// Maps a <see cref="MonitorUnionType"/> to an Account <see cref="Resource"/> object.
    /// </summary>
    private (Resource Resource, string ResourceId) GetResource(MonitorUnionType message, CancellationToken token)
    {
        var boomiData = message.BoomiMonitoringType;
        if (boomiData?.AccountName == null)
        {
            throw new InvalidOperationException("GetResource called with incomplete Boomi Account data (missing AccountName)");
        }

        var account = boomiData.Account;
        var categoryId = _categoryTypes.Account.CategoryId;

        // When account details are missing, an UNAVAILABLE resource is still produced, so the
        // account stays visible instead of disappearing.
        if (account == null)
        {
            var statusInfo = "Failed to retrieve account information from Boomi API.";
            if (boomiData.ApiErrors != null && boomiData.ApiErrors.Count > 0)
            {
                // API errors replace the generic text, one error per line.
                statusInfo = string.Join("\n", boomiData.ApiErrors);
            }

            _logger.LogWarning("Account info is null for '{AccountName}' - creating UNAVAILABLE resource", boomiData.AccountName);
            var fallbackResource = new Resource
            {
                Application = boomiData.AccountName,
                ApplicationDescription = $"Boomi Account: {boomiData.AccountName}",
                CategoryId = categoryId,
                // Named as the OK resource below, so either state replaces the other.
                Name = boomiData.AccountId ?? boomiData.AccountName,
                Description = $"Account ID: {boomiData.AccountId ?? "unknown"}",
                StatusCode = ResourceStatusCodeDto.UNAVAILABLE,
                LogText = statusInfo,
                ErrorCode = 1
            };

            // Falls back to AccountName when AccountId is null. With both null the id is an empty
            // string, and every such account shares that index entry.
            var fallbackResourceId = ResourceIdHelper.ForAccount(boomiData.AccountId ?? boomiData.AccountName ?? string.Empty);
            return (fallbackResource, fallbackResourceId);
        }

        var (status, logText) = EvaluateAccountStatus(account, boomiData.ApiErrors);
        var description = status == ResourceStatusCodeDto.OK ? string.Empty : logText;
        // The resource Name prefers the AccountId over the display name. The fallback delete key
        // uses the same precedence, so the two keys match.
        var accountName = boomiData.AccountId ?? account.AccountId ?? account.Name ?? "Unknown Account";

        var resource = new Resource
        {
            Application = boomiData.AccountName,
            ApplicationDescription = $"Boomi Account: {boomiData.AccountName}",
            CategoryId = categoryId,
            Name = accountName,
            Description = $"Boomi AtomSphere Account, Account Name: {account.Name}",
            StatusCode = status,
            LogText = description,
            ErrorCode = status == ResourceStatusCodeDto.ERROR ? 1 : 0
        };

        var resourceId = ResourceIdHelper.ForAccount(boomiData.AccountId ?? account.AccountId ?? string.Empty);
        return (resource, resourceId);
    }

    /// <summary>
    /// Evaluates Account monitoring status and produces both the tri-color status and log text.
    /// </summary>
    private (ResourceStatusCodeDto Status, string LogText) EvaluateAccountStatus(Account account, List<string>? apiErrors)
    {
        // Treat presence of Account details as online; API errors map to UNAVAILABLE.
        if (apiErrors != null && apiErrors.Count > 0)
        {
            var logText = "An error occurred while trying to get the Boomi resource list. For further information please download and check the Diagnostics file.";
            _logger.LogWarning("Account '{AccountName}' has {ErrorCount} API errors - setting status to UNAVAILABLE",
                account.Name ?? account.AccountId, apiErrors.Count);
            return (ResourceStatusCodeDto.UNAVAILABLE, logText);
        }

        return (ResourceStatusCodeDto.OK, string.Empty);
    }

    /// <summary>
    /// Adds a new Account resource to the collection or updates an existing one.
    /// </summary>
    private void AddOrUpdate(Resource resource, string resourceId)
    {
        var compositeKey = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(compositeKey, out var existingResource))
        {
            // The match is by reference, so only the exact instance held in the index is replaced.
            // An equal-looking copy in the collection would be left alone.
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
            _resourceIndex[compositeKey] = resource;
            // If the same key arrives under a new id, the old id entry is not removed and still
            // points to this key.
            _resourceIdIndex[resourceId] = compositeKey;
            _logger.LogDebug("Updated Account resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            Resources.Add(resource);
            _resourceIndex[compositeKey] = resource;
            _resourceIdIndex[resourceId] = compositeKey;
            _logger.LogDebug("Added NEW Account resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
    }
}
