/*
 * Turns storage account monitoring messages into Resource entries held in Resources. ProcessAsync
 * routes each message: an initial-collection signal only sets InitialProsessingComplete, a
 * deletion message removes matching entries through HandleResourceDeletion and TryRemoveResource,
 * and any other message evaluates each enabled account and stores the result with AddOrUpdate.
 * EvaluateStorageAccount gives WARNING for incomplete configuration, ERROR for the first service
 * error message, and Ok otherwise. An exception while handling a message is logged and swallowed,
 * so the caller moves on to its next message.
 */
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Processors;

/// <summary>
/// Processes Storage Account monitoring data.
/// </summary>
public class StorageAccountMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<StorageAccountMonitorDataProcessor> _logger;
    private readonly ICategoryTypeService _categoryTypes;

    public StorageAccountMonitorDataProcessor(
        ICategoryTypeService categoryTypes,
        ILogger<StorageAccountMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public ResourceCollection Resources { get; } = [];

    public SourceType HandledType => SourceType.MonitoringStorageAccount;

    /// <summary>
    /// Only ever set to true here; nothing in this class resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var storageData = message.StorageMonitoringType;

            if (storageData == null)
            {
                _logger.LogWarning("Received message with null StorageMonitoringType");
                return Task.CompletedTask;
            }

            // Check for initial collection complete signal
            if (storageData.InitialCollectionComplete)
            {
                // The signal message returns before its StorageAccounts list is read, so any
                // accounts it carries are ignored.
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Check for resource deletion
            if (storageData.Delete)
            {
                // Deletion messages return early, so their accounts are only removed and never
                // re-added, whatever their Enabled flag.
                HandleResourceDeletion(storageData);
                return Task.CompletedTask;
            }

            // Process storage accounts
            foreach (var account in storageData.StorageAccounts)
            {
                // A disabled account is skipped without removing any entry already stored for it.
                if (!account.Enabled)
                {
                    continue;
                }

                var resource = EvaluateStorageAccount(account);
                // When the resource is named after AccountName but DisplayName differs, an earlier
                // WARNING entry stored under DisplayName is dropped so the account does not show
                // twice. For example, with AccountName "acct1" and DisplayName "Sales", a WARNING
                // "Sales" entry is removed when "acct1" arrives.
                if (!string.IsNullOrEmpty(account.DisplayName) && resource.Name != account.DisplayName)
                {
                    _ = Resources.RemoveAll(r =>
                        r.Name == account.DisplayName &&
                        r.Application == resource.Application &&
                        r.StatusCode == ResourceStatusCodeDto.WARNING);
                }
                AddOrUpdate(resource);
            }
        }
        catch (Exception ex)
        {
            // The catch wraps the whole loop, so an exception on one account skips the remaining
            // accounts of this message.
            _logger.LogError(ex, "Error processing storage account data - skipping and continuing.");
            // Continue processing remaining messages
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Evaluates a Storage Account and returns a Resource.
    /// </summary>
    private Resource EvaluateStorageAccount(StorageAccountData data)
    {
        // Storage Account CategoryId = 1
        var categoryId = 1;

        // Name prefers AccountName, then DisplayName, then empty. Application joins subscription
        // and resource group with "/", so if both are null it is just "/".
        var res = new Resource
        {
            Name = !string.IsNullOrEmpty(data.AccountName) ? data.AccountName : data.DisplayName ?? string.Empty,
            Description = data.Description ?? string.Empty,
            CategoryId = categoryId,
            Application = $"{data.SubscriptionDisplayName}/{data.ResourceGroupName}",
            ApplicationDescription = $"{data.SubscriptionDisplayName}/{data.ResourceGroupName}",
            StatusCode = ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Check for configuration issues
        if (data.StorageException != null ||
            string.IsNullOrEmpty(data.ResourceGroupName) ||
            string.IsNullOrEmpty(data.AccountName) ||
            string.IsNullOrEmpty(data.DisplayName) ||
            string.IsNullOrEmpty(data.SubscriptionDisplayName))
        {
            // A warning resource takes DisplayName when present, which is the entry the cleanup in
            // ProcessAsync later removes.
            if (!string.IsNullOrEmpty(data.DisplayName))
            {
                res.Name = data.DisplayName;
            }

            res.StatusCode = ResourceStatusCodeDto.WARNING;
            res.LogText = "There are one or more problems with this storage configuration. Sync your view and check the monitoring configuration";
            return res;
        }

        // Check for service errors
        if (!string.IsNullOrEmpty(data.BlobErrorMessage))
        {
            // Service errors are checked blob, then file, then queue; only the first non-empty
            // message is reported, always with ErrorCode 1.
            res.StatusCode = ResourceStatusCodeDto.ERROR;
            res.LogText = $"There are one or more problems with this storage configuration. Message: '{data.BlobErrorMessage}'";
            res.ErrorCode = 1;
            return res;
        }

        if (!string.IsNullOrEmpty(data.FileErrorMessage))
        {
            res.StatusCode = ResourceStatusCodeDto.ERROR;
            res.LogText = $"There are one or more problems with this storage configuration. Message: '{data.FileErrorMessage}'";
            res.ErrorCode = 1;
            return res;
        }

        if (!string.IsNullOrEmpty(data.QueueErrorMessage))
        {
            res.StatusCode = ResourceStatusCodeDto.ERROR;
            res.LogText = $"There are one or more problems with this storage configuration. Message: '{data.QueueErrorMessage}'";
            res.ErrorCode = 1;
            return res;
        }

        return res;
    }

    private void AddOrUpdate(Resource resource)
    {
        // Matches on name and application only, not on CategoryId.
        Resources.AddOrReplace(resource,
            r => r.Name == resource.Name &&
            r.Application == resource.Application);
    }

    private void HandleResourceDeletion(StorageMonitoringUnionType data)
    {
        // Storage Account CategoryId = 1
        var categoryId = 1;

        foreach (var account in data.StorageAccounts)
        {
            var application = $"{account.SubscriptionDisplayName}/{account.ResourceGroupName}";
            var resourceName = !string.IsNullOrEmpty(account.AccountName)
                ? account.AccountName
                : account.DisplayName ?? string.Empty;
            var displayName = account.DisplayName ?? string.Empty;

            // Tries resourceName first; if nothing was removed, tries displayName unless it equals
            // resourceName. The warning is logged only when every attempt removed nothing, e.g.
            // neither "acct1" nor "Sales" was stored.
            if (!TryRemoveResource(resourceName, application, categoryId)
                && (displayName == resourceName
                || !TryRemoveResource(displayName, application, categoryId)))
            {
                _logger.LogWarning(
                    "Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                    resourceName, application, categoryId);
            }
        }
    }

    private bool TryRemoveResource(string name, string application, int categoryId)
    {
        // CategoryId is also matched here, so deletion removes only category 1 entries, while
        // AddOrUpdate ignores the category.
        var removedCount = Resources.RemoveAll(r =>
            r.Name == name &&
            r.Application == application &&
            r.CategoryId == categoryId);

        if (removedCount > 0)
        {
            _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources",
                name, categoryId);
            return true;
        }

        return false;
    }
}
