/*
 * Serves the storage-account actions and page view models for queues, blob containers and file
 * shares. Action methods check their inputs, look up the subscription and storage-account entries
 * in the monitored settings, and build a fresh StorageManager from a per-subscription connection
 * plus the account's connection string; they report problems as Failed results instead of
 * throwing. The Save methods find or create a per-resource threshold entry, apply JSON form fields
 * to it and persist the settings snapshot. View-model builders resolve the application name into a
 * subscription and name parts, fetch live Azure data in separately guarded steps so a failed fetch
 * leaves defaults, judge OK, Warning or Error against configured thresholds, and shape anonymous
 * objects through the shared static formatting helpers at the end. Downloads gzip the item into
 * memory and return it as base64.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Storage;
using Gallerel.Agent.Azure.Common;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service implementation for Azure Storage Account action operations.
/// </summary>
public class StorageActionService : IStorageActionService
{
    private readonly ILogger<StorageActionService> _logger;
    /// <summary>
    /// Used by every Azure-touching method to get a connection for the matched subscription; each
    /// call then builds its own StorageManager from it, so no manager or connection object is kept
    /// on this instance between calls.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read through CurrentValue at each call rather than once in the constructor, so lookups see
    /// the settings as they are at that moment; the Save methods pass the CurrentValue they read to
    /// the save service.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Used only by the three Save methods, which hand it the whole settings object after changing
    /// one per-resource entry.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;
    
    /// <summary>
    /// Only stores the injected services; there is no work and no null check here, so a missing
    /// dependency shows up later as a NullReferenceException at first use.
    /// </summary>
    public StorageActionService(
        ILogger<StorageActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult> ListMessagesAsync(
        string storageAccountName,
        string queueName,
        string subscriptionId,
        string resourceGroupName,
        int maxMessages = 32,
        CancellationToken cancellationToken = default)
    {
        // The raw maxMessages is logged before clamping, so the log can show 0 or 100 while the
        // effective value becomes 1 or 32.
        _logger.LogInformation(
            "Listing messages from Queue '{QueueName}' in Storage Account '{StorageAccountName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup}, maxMessages: {MaxMessages})",
            queueName,
            storageAccountName,
            subscriptionId,
            resourceGroupName,
            maxMessages);
        
        // Normalize maxMessages.
        if (maxMessages <= 0)
        {
            // Zero and any negative count become 1, so a caller passing -5 asks for one message
            // rather than getting an error.
            maxMessages = 1;
        }

        // The upper bound is 32; a request for 100 is cut to 32. Clamping runs before the checks
        // below, so it happens even when the call then fails on a missing name.
        if (maxMessages > 32)
        {
            maxMessages = 32;
        }
        
        // Validate input parameters
        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            // Checks run in a fixed order and the first failing one returns at once; the result
            // echoes the inputs, with a null account or queue name replaced by an empty string so
            // the Failed result is not given null for them.
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName ?? string.Empty,
                queueName ?? string.Empty,
                "Storage account name is required. The storageAccountName parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(queueName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName ?? string.Empty,
                "Queue name is required. The queueName parameter cannot be null or empty."));
        }
        
        // Subscription ID and resource group are only checked for presence here; no lookup against
        // the settings happens in this method.
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName,
                "Subscription ID is required. The subscriptionId parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName,
                "Resource group name is required. The resourceGroupName parameter cannot be null or empty."));
        }
        
        _logger.LogWarning(
            "Storage list messages operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        
        return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
            storageAccountName,
            queueName,
            "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult> PeekMessagesAsync(
        string storageAccountName,
        string queueName,
        string subscriptionId,
        string resourceGroupName,
        int messageCount = 1,
        CancellationToken cancellationToken = default)
    {
         // Same clamping and the same ordered checks as ListMessagesAsync, with messageCount in
         // place of maxMessages; this method logs at Debug level and leaves subscription and
         // resource group out of its log line.
         _logger.LogDebug(
            "Peeking messages from Queue '{QueueName}' in Storage Account '{StorageAccountName}' (messageCount: {MessageCount})",
            queueName,
            storageAccountName,
            messageCount);
        
        // Normalize messageCount.
        if (messageCount <= 0)
        {
            // A count of 0 or below is raised to 1, e.g. messageCount -3 becomes 1.
            messageCount = 1;
        }

        if (messageCount > 32)
        {
            // Counts above 32 are cut to 32, e.g. 50 becomes 32; the clamp runs before validation
            // as in ListMessagesAsync.
            messageCount = 32;
        }
        
        // Validate input parameters
        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName ?? string.Empty,
                queueName ?? string.Empty,
                "Storage account name is required. The storageAccountName parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(queueName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName ?? string.Empty,
                "Queue name is required. The queueName parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName,
                "Subscription ID is required. The subscriptionId parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
                storageAccountName,
                queueName,
                "Resource group name is required. The resourceGroupName parameter cannot be null or empty."));
        }
        
        _logger.LogWarning(
            "Storage peek messages operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        
        return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageMessagesResult.Failed(
            storageAccountName,
            queueName,
            "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> PostMessageAsync(
        string storageAccountName,
        string queueName,
        string subscriptionId,
        string resourceGroupName,
        string messageContent,
        CancellationToken cancellationToken = default)
    {
        // Only the account and queue names are checked before the settings lookup; messageContent
        // and the resource group are not checked here, and the content is passed on to the manager
        // as given.
        _logger.LogInformation(
            "Posting message to Queue '{QueueName}' in Storage Account '{StorageAccountName}'",
            queueName,
            storageAccountName);
        
        // Validate input parameters
        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                queueName ?? string.Empty,
                "Storage account name is required",
                "The storageAccountName parameter cannot be null or empty."));
        }
        
        if (string.IsNullOrWhiteSpace(queueName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName ?? string.Empty,
                "Queue name is required",
                "The queueName parameter cannot be null or empty."));
        }
        
        try
        {
            // The subscription is found by its ID, but FindStorageConfig searches the storage
            // entries of all monitored subscriptions, so the account entry found need not belong
            // to that subscription.
            var subscription = FindSubscription(subscriptionId);
            var storageConfig = FindStorageConfig(storageAccountName);
            
            // Either lookup coming back null gives the same combined message naming both inputs,
            // since the two cases are not told apart here.
            if (subscription == null || storageConfig == null)
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    queueName,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings."));
            }
            
            // A fresh connection and StorageManager are created for this one call from the
            // subscription and the account entry's connection string.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new Gallerel.Libraries.Azure.Managers.StorageManager(
                connection,
                subscription.SubscriptionId,
                storageConfig.ConnectionString);
            
            // Any exception while connecting or sending lands in the catch below and turns into a
            // Failed result carrying ex.Message, so callers see errors as results, not exceptions.
            manager.SendMessageToQueue(queueName, messageContent);
            
            _logger.LogInformation(
                "Message posted successfully to Queue '{QueueName}'",
                queueName);
            
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                storageAccountName,
                queueName,
                "Message posted successfully"));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to post message to Queue '{QueueName}' in Storage Account '{StorageAccountName}'",
                queueName,
                storageAccountName);
            
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName,
                "Failed to post message",
                ex.Message));
        }
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> DeleteStorageItemAsync(
        string storageAccountName,
        string itemPath,
        string subscriptionId,
        string resourceGroupName,
        string? categoryName = null,
        CancellationToken cancellationToken = default)
    {
        // Flow: check the two names, look up the settings, build the manager, split itemPath into
        // container or share name and inner path, then delete through the blob or the file API
        // chosen by categoryName.
        _logger.LogInformation(
            "Deleting storage item '{ItemPath}' in Storage Account '{StorageAccountName}' (category: {CategoryName})",
            itemPath,
            storageAccountName,
            categoryName);

        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                itemPath ?? string.Empty,
                "Storage account name is required",
                "The storageAccountName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(itemPath))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                itemPath ?? string.Empty,
                "Item path is required",
                "The itemPath parameter cannot be null or empty."));
        }

        try
        {
            // Same settings lookup as PostMessageAsync: subscription by ID, account entry searched
            // across all subscriptions.
            var subscription = FindSubscription(subscriptionId);
            var storageConfig = FindStorageConfig(storageAccountName);

            if (subscription == null || storageConfig == null)
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings."));
            }

            // The manager is built before itemPath is parsed, so a connection failure is reported
            // even for a badly formed path.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new Gallerel.Libraries.Azure.Managers.StorageManager(
                connection,
                subscription.SubscriptionId,
                storageConfig.ConnectionString);

            // Parse itemPath: prefer comma separator (UI format), fall back to slash for backward compatibility.
            string containerOrShareName = string.Empty;
            string blobPath = string.Empty;
            // Example: "images,photos/a.png" gives container "images" and path "photos/a.png";
            // "images/photos/a.png" has no comma and splits at the first slash into the same pair.
            // The comma is searched first, so "a/b,c" splits into "a/b" and "c". A comma at index
            // 0 is not a separator, so ",x/y" falls back to the slash and gives ",x" and "y".
            int commaIndex = itemPath.IndexOf(',', StringComparison.Ordinal);
            if (commaIndex > 0)
            {
                containerOrShareName = itemPath.Substring(0, commaIndex);
                blobPath = itemPath.Substring(commaIndex + 1);
            }
            else
            {
                int slashIndex = itemPath.IndexOf('/', StringComparison.Ordinal);
                if (slashIndex > 0)
                {
                    containerOrShareName = itemPath.Substring(0, slashIndex);
                    blobPath = itemPath.Substring(slashIndex + 1);
                }
            }

            // No separator, a trailing separator such as "photos," or "photos/", or a blank side
            // leaves one part empty and ends here before any delete call is made.
            if (string.IsNullOrWhiteSpace(containerOrShareName) || string.IsNullOrWhiteSpace(blobPath))
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    "Invalid item path",
                    "Item path should be in the format 'containerOrShareName,itemPath' or 'containerOrShareName/itemPath'."));
            }

            // Determine if this is a file share (has directories) or blob container
            if (string.Equals(categoryName, "Storage - File Share", StringComparison.OrdinalIgnoreCase))
            {
                // Only the exact category "Storage - File Share", compared ignoring case, takes
                // this branch; every other value, null included, goes to the blob branch below.
                var result = manager.DeleteFiles(containerOrShareName, [blobPath]);
                // DeleteFiles gets a one-element list and returns outcomes keyed by the path
                // passed in; a missing key counts as failure just like an explicit false.
                if (result.TryGetValue(blobPath, out var success) && success)
                {
                    _logger.LogInformation("File share item '{ItemPath}' deleted successfully", itemPath);
                    return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                        storageAccountName,
                        itemPath,
                        $"File '{itemPath}' deleted successfully"));
                }

                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    $"File '{itemPath}' could not be deleted",
                    "The file may have already been removed or does not exist."));
            }
            else
            {
                // Blob branch: the same single-item call and the same key lookup on the returned
                // dictionary, using DeleteBlobs on the container.
                var result = manager.DeleteBlobs(containerOrShareName, [blobPath]);
                if (result.TryGetValue(blobPath, out var success) && success)
                {
                    _logger.LogInformation("Storage item '{ItemPath}' deleted successfully", itemPath);
                    return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                        storageAccountName,
                        itemPath,
                        $"Item '{itemPath}' deleted successfully"));
                }

                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    $"Item '{itemPath}' could not be deleted",
                    "The item may have already been removed or does not exist."));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to delete storage item '{ItemPath}' in Storage Account '{StorageAccountName}'",
                itemPath,
                storageAccountName);

            // Exceptions from connection, parsing or deletion all end here, so the method reports
            // them as Failed rather than throwing.
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                itemPath,
                "Failed to delete storage item",
                ex.Message));
        }
    }

    /// <inheritdoc />
    public async Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> SaveSpecificQueueAsync(
        string storageAccountName,
        string queueName,
        string subscriptionId,
        string resourceGroupName,
        string? formData = null,
        CancellationToken cancellationToken = default)
    {
        // Flow: find the subscription and its storage entry, find or create the per-queue entry,
        // apply any JSON fields present, then persist the whole settings object.
        _logger.LogInformation(
            "Saving specific queue settings for '{QueueName}' in '{StorageAccountName}'",
            queueName,
            storageAccountName);

        try
        {
            // This CurrentValue is the object later passed to SaveAsync; the changes below are
            // persisted only insofar as the entries they touch belong to it.
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
            // Unlike FindStorageConfig, this searches only the matched subscription's storages,
            // trying AccountName first and then Name, both ignoring case.
            var storageConfig = subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.AccountName, storageAccountName, StringComparison.OrdinalIgnoreCase))
                                ?? subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.Name, storageAccountName, StringComparison.OrdinalIgnoreCase));

            // A null subscription short-circuits the ?. chains above, so storageConfig is null too
            // and this single check covers both.
            if (subscription == null || storageConfig == null)
            {
                return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName ?? string.Empty,
                    queueName ?? string.Empty,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings.");
            }

            // The name match ignores case, so saving "Orders" updates an existing "orders" entry
            // instead of adding a second one.
            var specificSetting = storageConfig.Queue.SpecificQueues
                .FirstOrDefault(q => string.Equals(q.Name, queueName, StringComparison.OrdinalIgnoreCase));

            if (specificSetting == null)
            {
                // A missing per-queue entry is created with only its name and added to the list at
                // once, so it is saved even when formData is empty or does not parse.
                specificSetting = new SpecificQueueSettings { Name = queueName };
                storageConfig.Queue.SpecificQueues.Add(specificSetting);
            }

            // Without formData nothing is changed beyond a possible new entry; with it, only keys
            // present in the JSON are applied, so a partial form updates just those fields.
            if (!string.IsNullOrWhiteSpace(formData))
            {
                try
                {
                    // JsonDocument.Parse reads the whole text first, so malformed JSON changes no
                    // field. A root that is not a JSON object makes TryGetProperty throw
                    // InvalidOperationException, which the inner catch does not take; the outer
                    // catch then returns Failed without saving.
                    using var document = JsonDocument.Parse(formData);
                    var root = document.RootElement;

                    if (root.TryGetProperty("description", out var description))
                    {
                        // JSON null is stored as an empty string; a number or boolean here makes
                        // GetString throw InvalidOperationException, which goes to the outer catch
                        // and skips the save.
                        specificSetting.Description = description.GetString() ?? string.Empty;
                    }

                    if (root.TryGetProperty("warningLimit", out var warningLimit))
                    {
                        // Limits accept a JSON integer or a numeric string: 5 and "5" both set 5.
                        // A fraction such as 5.5, text such as "abc" or a value beyond Int32 is
                        // ignored and the previous limit stays.
                        if (warningLimit.ValueKind == JsonValueKind.Number && warningLimit.TryGetInt32(out var warningNumber))
                        {
                            specificSetting.WarningLimit = warningNumber;
                        }
                        else if (warningLimit.ValueKind == JsonValueKind.String && int.TryParse(warningLimit.GetString(), out var warningText))
                        {
                            specificSetting.WarningLimit = warningText;
                        }
                    }

                    if (root.TryGetProperty("errorLimit", out var errorLimit))
                    {
                        // Same number-or-string rule as the warning limit; the limits are stored
                        // independently, and nothing here checks that the error limit is larger
                        // than the warning limit.
                        if (errorLimit.ValueKind == JsonValueKind.Number && errorLimit.TryGetInt32(out var errorNumber))
                        {
                            specificSetting.ErrorLimit = errorNumber;
                        }
                        else if (errorLimit.ValueKind == JsonValueKind.String && int.TryParse(errorLimit.GetString(), out var errorText))
                        {
                            specificSetting.ErrorLimit = errorText;
                        }
                    }

                    if (root.TryGetProperty("warningTimeSpan", out var warningTimeSpan))
                    {
                        // GetString on a non-string value throws and goes to the outer catch; a
                        // blank or unparsable string keeps the old value.
                        var value = warningTimeSpan.GetString();
                        // TimeSpan.TryParse uses the current culture; "1.02:00:00" is one day and
                        // two hours, and a bare "30" is read as 30 days, not minutes.
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedWarning))
                        {
                            specificSetting.WarningTimeSpan = parsedWarning;
                        }
                    }

                    if (root.TryGetProperty("errorTimeSpan", out var errorTimeSpan))
                    {
                        var value = errorTimeSpan.GetString();
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedError))
                        {
                            specificSetting.ErrorTimeSpan = parsedError;
                        }
                    }
                }
                catch (JsonException jsonEx)
                {
                    // Malformed JSON is only logged; the method carries on, saves (including any
                    // entry created above) and reports success.
                    _logger.LogWarning(jsonEx, "Failed to parse form data JSON for queue '{QueueName}'", queueName);
                }
            }

            // An exception from saving is caught below and turns into a Failed result with the
            // exception message.
            await _saveProtectedSettingsService.SaveAsync(settings);

            _logger.LogInformation(
                "Specific queue settings saved for '{QueueName}' in '{StorageAccountName}'",
                queueName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                storageAccountName,
                queueName,
                "Queue settings saved successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to save specific queue settings for '{QueueName}' in '{StorageAccountName}'",
                queueName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                queueName ?? string.Empty,
                "Failed to save queue settings",
                ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> SaveSpecificFileAsync(
        string storageAccountName,
        string fileShareName,
        string subscriptionId,
        string resourceGroupName,
        string? formData = null,
        CancellationToken cancellationToken = default)
    {
        // Same flow as SaveSpecificQueueAsync, applied to the account's FileShares list; here the
        // JSON keys warningLimit and errorLimit feed CountWarningLimit and CountErrorLimit.
        _logger.LogInformation(
            "Saving specific file share settings for '{FileShareName}' in '{StorageAccountName}'",
            fileShareName,
            storageAccountName);

        try
        {
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
            // Storage entry lookup limited to the matched subscription, AccountName before Name,
            // as in the queue save.
            var storageConfig = subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.AccountName, storageAccountName, StringComparison.OrdinalIgnoreCase))
                                ?? subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.Name, storageAccountName, StringComparison.OrdinalIgnoreCase));

            if (subscription == null || storageConfig == null)
            {
                return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName ?? string.Empty,
                    fileShareName ?? string.Empty,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings.");
            }

            // File shares are matched on Name, ignoring case, whereas the file-share view-model
            // builders look entries up by DisplayName.
            var specificSetting = storageConfig.FileShares
                .FirstOrDefault(fs => string.Equals(fs.Name, fileShareName, StringComparison.OrdinalIgnoreCase));

            if (specificSetting == null)
            {
                // A new entry carries only its name, so its limits and time spans keep their type
                // defaults until form fields set them.
                specificSetting = new FileShareSettings { Name = fileShareName };
                storageConfig.FileShares.Add(specificSetting);
            }

            if (!string.IsNullOrWhiteSpace(formData))
            {
                try
                {
                    using var document = JsonDocument.Parse(formData);
                    var root = document.RootElement;

                    if (root.TryGetProperty("description", out var description))
                    {
                        specificSetting.Description = description.GetString() ?? string.Empty;
                    }

                    if (root.TryGetProperty("warningLimit", out var warningLimit))
                    {
                        // Number-or-string rule as for queues: 10 and "10" both set the count
                        // warning limit, anything else leaves it unchanged.
                        if (warningLimit.ValueKind == JsonValueKind.Number && warningLimit.TryGetInt32(out var warningNumber))
                        {
                            specificSetting.CountWarningLimit = warningNumber;
                        }
                        else if (warningLimit.ValueKind == JsonValueKind.String && int.TryParse(warningLimit.GetString(), out var warningText))
                        {
                            specificSetting.CountWarningLimit = warningText;
                        }
                    }

                    if (root.TryGetProperty("errorLimit", out var errorLimit))
                    {
                        if (errorLimit.ValueKind == JsonValueKind.Number && errorLimit.TryGetInt32(out var errorNumber))
                        {
                            specificSetting.CountErrorLimit = errorNumber;
                        }
                        else if (errorLimit.ValueKind == JsonValueKind.String && int.TryParse(errorLimit.GetString(), out var errorText))
                        {
                            specificSetting.CountErrorLimit = errorText;
                        }
                    }

                    if (root.TryGetProperty("warningTimeSpan", out var warningTimeSpan))
                    {
                        var value = warningTimeSpan.GetString();
                        // Same TimeSpan.TryParse rule as for queues: a bare integer is read as
                        // days.
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedWarning))
                        {
                            specificSetting.WarningTimeSpan = parsedWarning;
                        }
                    }

                    if (root.TryGetProperty("errorTimeSpan", out var errorTimeSpan))
                    {
                        var value = errorTimeSpan.GetString();
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedError))
                        {
                            specificSetting.ErrorTimeSpan = parsedError;
                        }
                    }
                }
                catch (JsonException jsonEx)
                {
                    // The parse failure is logged only; the save and the success result still
                    // follow.
                    _logger.LogWarning(jsonEx, "Failed to parse form data JSON for file share '{FileShareName}'", fileShareName);
                }
            }

            await _saveProtectedSettingsService.SaveAsync(settings);

            _logger.LogInformation(
                "Specific file share settings saved for '{FileShareName}' in '{StorageAccountName}'",
                fileShareName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                storageAccountName,
                fileShareName,
                "File share settings saved successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to save specific file share settings for '{FileShareName}' in '{StorageAccountName}'",
                fileShareName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                fileShareName ?? string.Empty,
                "Failed to save file share settings",
                ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> SaveSpecificBlobAsync(
        string storageAccountName,
        string blobContainerName,
        string subscriptionId,
        string resourceGroupName,
        string? formData = null,
        CancellationToken cancellationToken = default)
    {
        // Same flow for the account's BlobContainers list; as with file shares, the JSON limit
        // keys set the count limits.
        _logger.LogInformation(
            "Saving specific blob container settings for '{BlobContainerName}' in '{StorageAccountName}'",
            blobContainerName,
            storageAccountName);

        try
        {
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
            var storageConfig = subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.AccountName, storageAccountName, StringComparison.OrdinalIgnoreCase))
                                ?? subscription?.Storages.FirstOrDefault(s =>
                                    string.Equals(s.Name, storageAccountName, StringComparison.OrdinalIgnoreCase));

            if (subscription == null || storageConfig == null)
            {
                return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName ?? string.Empty,
                    blobContainerName ?? string.Empty,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings.");
            }

            // Blob containers are matched on Name here, while the blob view-model builders look
            // entries up by DisplayName.
            var specificSetting = storageConfig.BlobContainers
                .FirstOrDefault(bc => string.Equals(bc.Name, blobContainerName, StringComparison.OrdinalIgnoreCase));

            if (specificSetting == null)
            {
                // The new entry is added before the JSON is read, so it persists even when parsing
                // fails.
                specificSetting = new BlobContainerSettings { Name = blobContainerName };
                storageConfig.BlobContainers.Add(specificSetting);
            }

            if (!string.IsNullOrWhiteSpace(formData))
            {
                try
                {
                    using var document = JsonDocument.Parse(formData);
                    var root = document.RootElement;

                    if (root.TryGetProperty("description", out var description))
                    {
                        specificSetting.Description = description.GetString() ?? string.Empty;
                    }

                    if (root.TryGetProperty("warningLimit", out var warningLimit))
                    {
                        // Integer or numeric string only; a value like "1e3" fails int.TryParse
                        // and is ignored.
                        if (warningLimit.ValueKind == JsonValueKind.Number && warningLimit.TryGetInt32(out var warningNumber))
                        {
                            specificSetting.CountWarningLimit = warningNumber;
                        }
                        else if (warningLimit.ValueKind == JsonValueKind.String && int.TryParse(warningLimit.GetString(), out var warningText))
                        {
                            specificSetting.CountWarningLimit = warningText;
                        }
                    }

                    if (root.TryGetProperty("errorLimit", out var errorLimit))
                    {
                        if (errorLimit.ValueKind == JsonValueKind.Number && errorLimit.TryGetInt32(out var errorNumber))
                        {
                            specificSetting.CountErrorLimit = errorNumber;
                        }
                        else if (errorLimit.ValueKind == JsonValueKind.String && int.TryParse(errorLimit.GetString(), out var errorText))
                        {
                            specificSetting.CountErrorLimit = errorText;
                        }
                    }

                    if (root.TryGetProperty("warningTimeSpan", out var warningTimeSpan))
                    {
                        var value = warningTimeSpan.GetString();
                        // Blank or unparsable time spans keep the existing threshold; a bare
                        // integer means days.
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedWarning))
                        {
                            specificSetting.WarningTimeSpan = parsedWarning;
                        }
                    }

                    if (root.TryGetProperty("errorTimeSpan", out var errorTimeSpan))
                    {
                        var value = errorTimeSpan.GetString();
                        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParse(value, out var parsedError))
                        {
                            specificSetting.ErrorTimeSpan = parsedError;
                        }
                    }
                }
                catch (JsonException jsonEx)
                {
                    _logger.LogWarning(jsonEx, "Failed to parse form data JSON for blob container '{BlobContainerName}'", blobContainerName);
                }
            }

            await _saveProtectedSettingsService.SaveAsync(settings);

            _logger.LogInformation(
                "Specific blob container settings saved for '{BlobContainerName}' in '{StorageAccountName}'",
                blobContainerName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                storageAccountName,
                blobContainerName,
                "Blob container settings saved successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to save specific blob container settings for '{BlobContainerName}' in '{StorageAccountName}'",
                blobContainerName,
                storageAccountName);

            return Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                blobContainerName ?? string.Empty,
                "Failed to save blob container settings",
                ex.Message);
        }
    }

    /// <inheritdoc />
    public Task<object> GetStorageDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        // Unlike the action methods, this builder lets errors outside the guarded Azure fetch
        // escape after logging them.
        _logger.LogDebug("Getting Storage Account details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            // The application name supplies the subscription and its second name part; the account
            // entry is then looked up by resourceName itself rather than by the third part.
            var (subscription, actualStorageAccountName, storageConfigName) = ResolveStorageApplication(applicationName, resourceName);
            var storageConfig = FindStorageConfig(resourceName);

            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            // Live data is fetched only when both the subscription and the account entry exist;
            // otherwise every Azure-derived field below falls back to an empty string or an empty
            // tag list.
            if (subscription != null && storageConfig != null)
            {
                try
                {
                    // Connection creation sits inside this try, so any Azure-side failure here,
                    // building the connection included, only logs a warning and the view model is
                    // still returned.
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                    cachedStorageAccount = storageManager.GetStorageAccount(actualStorageAccountName, resourceName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get storage account '{StorageAccountName}' from Azure", resourceName);
                }
            }

            // Null tags become an empty array; hidden-link tags are dropped and the rest sorted by
            // key.
            var storageTags = BuildStorageTags(cachedStorageAccount?.Tags);

            // resourceGroupName is filled from the second application-name part, the same value
            // passed as the account argument to GetStorageAccount and to the portal-link service.
            var viewModel = new
            {
                resourceName = resourceName,
                displayName = resourceName,
                resourceType = "Storage Account",
                portalUrl = _portalLinkService.GetStorageAccountPortalUrl(subscription?.SubscriptionId, actualStorageAccountName, resourceName) ?? string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                azureRegion = cachedStorageAccount?.Location ?? string.Empty,
                resourceGroupName = actualStorageAccountName,
                primaryLocationStatus = cachedStorageAccount?.Properties?.StatusOfPrimary ?? string.Empty,
                accessTier = cachedStorageAccount?.Properties?.AccessTier ?? string.Empty,
                cachedKind = cachedStorageAccount?.Kind ?? string.Empty,
                tags = storageTags
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            // Failures outside the guarded fetch, such as in name resolution or link building, are
            // logged and rethrown to the caller.
            _logger.LogError(ex, "Error getting Storage Account details view model for {ResourceName}", resourceName);
            throw;
        }
    }


    /// <inheritdoc />
    public Task<object> GetQueueDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Queue details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            // Here the third application-name part, or resourceName when there is none, names the
            // storage entry, while resourceName itself is the queue name.
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);

            // Thresholds come, in this order, from the per-queue entry matching resourceName, the
            // account's queue defaults, then a fresh QueueSettings; the cast gives the ?? chain
            // one common type.
            QueueThresholdSettings queueSettings = (QueueThresholdSettings?)storageConfig?.Queue.SpecificQueues
                .FirstOrDefault(q => string.Equals(q.Name, resourceName, StringComparison.OrdinalIgnoreCase))
                ?? storageConfig?.Queue
                ?? new QueueSettings();

            Gallerel.Libraries.Azure.Models.Storage.Queue? cachedQueue = null;
            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            if (subscription != null && storageConfig != null)
            {
                // The connection and manager are built outside the inner try blocks, so a failure
                // there reaches the outer catch and is rethrown, while failures of the two fetches
                // only log.
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                try
                {
                    // Queue and account fetches have separate try blocks, so a failed queue fetch
                    // still leaves the account's region, tags and SKU available.
                    cachedQueue = storageManager.GetQueue(resourceName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get queue '{QueueName}' from Azure", resourceName);
                }

                try
                {
                    cachedStorageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get storage account '{StorageAccountName}' from Azure", storageAccountName);
                }
            }

            // Evaluate status (OK, Warning, Error)
            int messageCount = cachedQueue?.Length ?? 0;
            // With no queue data the count is 0 and the age null, which leads to status OK.
            var now = DateTimeOffset.UtcNow;
            // The oldest message's age is now minus its insertion time; without an insertion time
            // the age stays null and both age checks below are off.
            TimeSpan? oldestMessageAge = cachedQueue?.FirstMessageInsertionTime is { } firstInsert ? now - firstInsert : null;

            // A limit of 0 or below disables its check; counts compare with >=, so an ErrorLimit
            // of 100 flags a queue holding exactly 100 messages.
            bool errorCount = queueSettings.ErrorLimit > 0 && messageCount >= queueSettings.ErrorLimit;
            // Warning is raised only when the count error is not: with WarningLimit 50 and
            // ErrorLimit 100, 60 messages give a count warning and 150 give the count error alone.
            bool warningCount = !errorCount && queueSettings.WarningLimit > 0 && messageCount >= queueSettings.WarningLimit;
            // Age checks work the same way with >=: with WarningTimeSpan 1 hour and ErrorTimeSpan
            // zero, a message three hours old sets warningTime only, because the zero error
            // threshold is off.
            bool errorTime = oldestMessageAge is { } msgAge && queueSettings.ErrorTimeSpan > TimeSpan.Zero && msgAge >= queueSettings.ErrorTimeSpan;
            bool warningTime = !errorTime && oldestMessageAge is { } msgAge2 && queueSettings.WarningTimeSpan > TimeSpan.Zero && msgAge2 >= queueSettings.WarningTimeSpan;

            string status;
            string statusIcon;
            // Count and age flags combine, so either error flag wins over any warning flag.
            if (errorCount || errorTime)
            {
                status = "Error";
                statusIcon = MapStatusIcon("Error");
            }
            else if (warningCount || warningTime)
            {
                status = "Warning";
                statusIcon = MapStatusIcon("Warning");
            }
            else
            {
                status = "OK";
                statusIcon = MapStatusIcon("OK");
            }

            var tags = cachedStorageAccount?.Tags;

            // The four cachedIs flags expose the raw count and age results, so cachedIsWarning can
            // be false while the status is Warning because of age.
            var viewModel = new
            {
                resourceName = resourceName,
                displayName = resourceName,
                queueName = resourceName,
                storageAccountName,
                bindExtData = storageAccountName,
                resourceType = "Storage - Queue",
                description = queueSettings.Description,
                cachedStatusIcon = statusIcon,
                cachedStatus = status,
                cachedMessageCount = messageCount,
                cachedQueueLength = messageCount,
                cachedAgeOfOldestMessage = FormatTimeSpanDisplay(oldestMessageAge),
                cachedIsError = errorCount,
                cachedIsWarning = warningCount,
                cachedIsOldestMessageError = errorTime,
                cachedIsOldestMessageWarning = warningTime,
                cachedTier = cachedStorageAccount?.SKU?.Tier ?? string.Empty,
                cachedKind = cachedStorageAccount?.SKU?.Name ?? string.Empty,
                cachedUrl = cachedQueue?.Uri?.ToString() ?? string.Empty,
                cachedUri = cachedQueue?.Uri?.ToString() ?? string.Empty,
                cachedEncryptionEnabled = cachedQueue?.EncodeMessage ?? false,
                cachedFirstMessageInsertionTime = FormatDateTime(cachedQueue?.FirstMessageInsertionTime),
                cachedFirstMessageExpirationTime = FormatExpirationTime(cachedQueue?.FirstMessageExpirationTime),
                cachedWarningMessageCount = queueSettings.WarningLimit,
                cachedErrorMessageCount = queueSettings.ErrorLimit,
                cachedWarningMessageAge = FormatThresholdTimeSpan(queueSettings.WarningTimeSpan),
                cachedErrorMessageAge = FormatThresholdTimeSpan(queueSettings.ErrorTimeSpan),
                cachedPerformanceAlertMessageCount = queueSettings.WarningLimit,
                cachedPerformanceCriticalMessageCount = queueSettings.ErrorLimit,
                cachedPerformanceAlertMessageAge = FormatThresholdTimeSpan(queueSettings.WarningTimeSpan),
                cachedPerformanceCriticalMessageAge = FormatThresholdTimeSpan(queueSettings.ErrorTimeSpan),
                cachedHasCustomMetadata = cachedQueue?.Metadata?.Count > 0,
                cachedCustomMetadata = cachedQueue?.Metadata?.Select(kv => new { key = kv.Key, value = kv.Value }).ToArray() ?? Array.Empty<object>(),
                cachedTags = BuildStorageTags(tags),
                cachedRegion = cachedStorageAccount?.Location ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                cachedSubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                cachedSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedTenantId = subscription?.TenantId ?? string.Empty,
                cachedPortalUrl = _portalLinkService.GetStorageQueuePortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, resourceName) ?? string.Empty
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Queue details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetQueueEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        // Builds the settings form for one queue, showing the values that would apply now and
        // whether they come from a per-queue entry.
        _logger.LogDebug("Getting Queue edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);

            var specificSetting = storageConfig?.Queue.SpecificQueues
                .FirstOrDefault(q => string.Equals(q.Name, resourceName, StringComparison.OrdinalIgnoreCase));

            // True when no per-queue entry exists; the form then shows the account's queue
            // defaults, or QueueSettings defaults when the account entry is missing too.
            var isDefaultConfig = specificSetting == null;
            // Same fallback chain as the details builder, so both views judge a queue by the same
            // thresholds.
            QueueThresholdSettings queueSettings = (QueueThresholdSettings?)specificSetting
                ?? storageConfig?.Queue
                ?? new QueueSettings();

            Gallerel.Libraries.Azure.Models.Storage.Queue? cachedQueue = null;
            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            if (subscription != null && storageConfig != null)
            {
                // As in the details builder, building the connection is not guarded locally and
                // failures there are rethrown.
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                try
                {
                    cachedQueue = storageManager.GetQueue(resourceName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get queue '{QueueName}' from Azure", resourceName);
                }

                try
                {
                    cachedStorageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get storage account '{StorageAccountName}' from Azure", storageAccountName);
                }
            }

            var tags = cachedStorageAccount?.Tags;
            var tagObjects = BuildStorageTags(tags);

            // The time thresholds go out through TimeSpan.ToString(), the constant "c" format,
            // e.g. 90 minutes becomes "01:30:00", a form the Save methods' TimeSpan.TryParse can
            // read back.
            var viewModel = new
            {
                isDefaultConfig,
                storageAccountName,
                resourceName,
                resourceType = "Storage - Queue",
                portalUrl = _portalLinkService.GetStorageQueuePortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, resourceName) ?? string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                cachedRegion = cachedStorageAccount?.Location ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                cachedPrimaryLocationStatus = cachedStorageAccount?.Properties?.StatusOfPrimary ?? string.Empty,
                cachedAccessTier = cachedStorageAccount?.Properties?.AccessTier ?? string.Empty,
                cachedKind = cachedStorageAccount?.Kind ?? string.Empty,
                cachedUri = cachedQueue?.Uri?.ToString() ?? string.Empty,
                cachedEncryptionEnabled = cachedQueue?.EncodeMessage ?? false,
                cachedMessageCount = cachedQueue?.Length ?? 0,
                cachedFirstMessageInsertionTime = FormatDateTime(cachedQueue?.FirstMessageInsertionTime),
                cachedFirstMessageExpirationTime = FormatExpirationTime(cachedQueue?.FirstMessageExpirationTime),
                queueName = resourceName,
                tags = tagObjects,
                settings = new
                {
                    description = queueSettings.Description,
                    warningTimeSpan = queueSettings.WarningTimeSpan.ToString(),
                    errorTimeSpan = queueSettings.ErrorTimeSpan.ToString(),
                    warningLimit = queueSettings.WarningLimit,
                    errorLimit = queueSettings.ErrorLimit
                }
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Queue edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetQueueListViewModelAsync(
        string resourceName,
        string applicationName,
        object paginationParams,
        CancellationToken cancellationToken = default)
    {
        // Builds one page of peeked queue messages plus queue header data for the message list.
        _logger.LogDebug("Getting Queue list view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);

            // Find specific queue settings or use queue defaults (same as details view model)
            QueueThresholdSettings queueSettings = (QueueThresholdSettings?)storageConfig?.Queue.SpecificQueues
                .FirstOrDefault(q => string.Equals(q.Name, resourceName, StringComparison.OrdinalIgnoreCase))
                ?? storageConfig?.Queue
                ?? new QueueSettings();

            // Extract pagination parameters
            var page = 1;
            // Page size is fixed at 25; only the page number can come from the request.
            var pageSize = 25;
            
            // Only StorageQueuePaginationParameters supplies a page; any other object, null
            // included, and any page of 0 or below give page 1. A page past the end is passed on
            // unchanged.
            if (paginationParams is Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageQueuePaginationParameters queueParams)
            {
                page = queueParams.Page > 0 ? queueParams.Page : 1;
            }

            // Fetch messages from Azure using peek operation
            List<object> messages = [];
            // Filled through the peek call's out parameter; stays 0 when the peek fails or is
            // skipped.
            int totalMessages = 0;
            
            Gallerel.Libraries.Azure.Models.Storage.Queue? cachedQueue = null;
            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            if (subscription != null && storageConfig != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                try
                {
                    // The manager receives page size and page and returns just that page,
                    // reporting the overall count through totalMessages.
                    var peekedMessages = storageManager.PeekQueueMessagesWithPagination(resourceName, out totalMessages, pageSize, page);

                    // Map messages to UI view model with status evaluation
                    var now = DateTimeOffset.UtcNow;

                    for (int i = 0; i < peekedMessages.Count; i++)
                    {
                        var message = peekedMessages[i];
                        // Rows are judged by age only, through EvaluateAgeStatus, which uses a
                        // strict comparison; the count limits play no part per row.
                        var status = EvaluateAgeStatus(
                            message.FirstMessageInsertionTime,
                            queueSettings.WarningTimeSpan,
                            queueSettings.ErrorTimeSpan);

                        // Age is measured from the message's insertion time; without it the column
                        // reads "N/A".
                        var age = message.FirstMessageInsertionTime is { } firstInsert
                            ? FormatTimeSpanDisplay(now - firstInsert)
                            : "N/A";

                        // deepLink is "queue,messageId" escaped as one data string, the comma form
                        // DownloadStorageContentAsync splits into queue name and message ID.
                        // rowIndex counts across pages: page 2, fifth row (i = 4) gives 25 + 4 =
                        // 29.
                        messages.Add(new
                        {
                            id = message.Id,
                            deepLink = Uri.EscapeDataString(resourceName + "," + (message.Id ?? string.Empty)),
                            age,
                            size = FormatSizeDisplay(message.Length ?? 0),
                            lastModifiedUtc = FormatDateTime(message.FirstMessageInsertionTime, includeOffset: true),
                            lastModified = FormatDateTime(message.FirstMessageInsertionTime),
                            state = GetState(status),
                            stateIcon = GetQueueIcon(status),
                            rowIndex = ((page - 1) * pageSize) + i,
                            peekLink = Uri.EscapeDataString(message.Id ?? string.Empty),
                            peekId = Uri.EscapeDataString(message.Id ?? string.Empty)
                        });
                    }

                    // These fetches share the peek's try and run after it, so a peek failure also
                    // leaves the queue and account data null and those header fields empty or
                    // zero.
                    cachedQueue = storageManager.GetQueue(resourceName);
                    cachedStorageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to peek messages from queue '{QueueName}'", resourceName);
                }
            }

            // Computed once and reused for both portalUrl and cachedUrl below.
            var portalUrl = _portalLinkService.GetStorageQueuePortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, resourceName) ?? string.Empty;

            // Build the view model
            var viewModel = new
            {
                resourceName = applicationName,
                queueName = resourceName,
                pagination = BuildPagination(totalMessages, page, pageSize, messages.Count),
                messagesHeaderText = totalMessages > 32 ? $"Found 32 of totally {totalMessages} messages(s)" : $"Found {totalMessages} messages(s)",
                resourceType = "Storage - Queue",
                storageAccountName,
                tenantId = subscription?.TenantId ?? string.Empty,
                portalUrl,
                cachedUrl = portalUrl,
                cachedRegion = cachedStorageAccount?.Location ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                cachedSubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                cachedSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedUri = cachedQueue?.Uri?.ToString() ?? string.Empty,
                cachedEncryptionEnabled = cachedQueue?.EncodeMessage ?? false,
                cachedMessageCount = cachedQueue?.Length ?? 0,
                cachedFirstMessageInsertionTime = FormatDateTime(cachedQueue?.FirstMessageInsertionTime),
                cachedFirstMessageExpirationTime = FormatExpirationTime(cachedQueue?.FirstMessageExpirationTime),
                cachedPerformanceAlertMessageCount = queueSettings.WarningLimit,
                cachedPerformanceCriticalMessageCount = queueSettings.ErrorLimit,
                cachedPerformanceAlertMessageAge = FormatThresholdTimeSpan(queueSettings.WarningTimeSpan),
                cachedPerformanceCriticalMessageAge = FormatThresholdTimeSpan(queueSettings.ErrorTimeSpan),
                cachedTags = BuildStorageTags(cachedStorageAccount?.Tags),
                messages = messages.ToArray()
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Queue list view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetBlobDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        // Lists the newest blobs of a container, judges the container by blob count and each row
        // by age.
        _logger.LogDebug("Getting Blob container details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);
            // Containers are matched on DisplayName against resourceName; the entry's Name, or
            // resourceName when there is none, is what the Azure calls use. Without an entry the
            // list is unfiltered and every threshold is off.
            var blobContainer = storageConfig?.BlobContainers.FirstOrDefault(bc => string.Equals(bc.DisplayName, resourceName, StringComparison.OrdinalIgnoreCase));

            List<Gallerel.Libraries.Azure.Models.Storage.StorageBlob> blobs = [];
            int totalBlobCount = 0;
            long totalSize = 0;
            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            Gallerel.Libraries.Azure.Models.Storage.BlobContainerInfo? cachedContainerInfo = null;
            if (subscription != null && storageConfig != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                try
                {
                    // Lists under the configured VirtualPath, or from the container root when
                    // there is no entry.
                    blobs = storageManager.ListBlobs(blobContainer?.Name ?? resourceName, blobContainer?.VirtualPath ?? string.Empty);
                    // Filtering runs before the newest-first sort, so count, size and the 25-item
                    // cut all see only matching blobs.
                    blobs = [.. ApplyBlobFilters(blobs, blobContainer).OrderByDescending(blob => blob.LastModifiedDate)];
                    // The count is taken before the cut to 25, so thresholds judge every matching
                    // blob, not only the ones shown.
                    totalBlobCount = blobs.Count;
                    totalSize = blobs.Sum(b => b.Length);
                    // Only the newest 25 blobs are kept for display; the total size above covers
                    // all filtered blobs.
                    blobs = [.. blobs.Take(25)];
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to list blobs for container '{ContainerName}'", resourceName);
                }

                try
                {
                    // Separate try blocks let the account and container info still load when
                    // listing fails, and the other way round.
                    cachedStorageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get storage account '{StorageAccountName}' from Azure", storageAccountName);
                }

                try
                {
                    cachedContainerInfo = storageManager.GetBlobContainerInfo(blobContainer?.Name ?? resourceName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get container info for '{ContainerName}'", resourceName);
                }
            }

            // A missing container entry gives thresholds of 0, which turn both count checks off.
            int warningCountThreshold = blobContainer?.CountWarningLimit ?? 0;
            int errorCountThreshold = blobContainer?.CountErrorLimit ?? 0;

            // Counts compare with >=, so a CountErrorLimit of 500 is hit by exactly 500 blobs.
            // Only counts decide the container status; ages only colour the rows.
            bool errorCount = errorCountThreshold > 0 && totalBlobCount >= errorCountThreshold;
            bool warningCount = !errorCount && warningCountThreshold > 0 && totalBlobCount >= warningCountThreshold;

            string status;
            string statusIcon;
            if (errorCount)
            {
                status = "Error";
                statusIcon = MapStatusIcon("Error");
            }
            else if (warningCount)
            {
                status = "Warning";
                statusIcon = MapStatusIcon("Warning");
            }
            else
            {
                status = "OK";
                statusIcon = MapStatusIcon("OK");
            }

            // Example: Name "data" and VirtualPath "in/" give "data/in/" and then "data/in"; an
            // empty VirtualPath gives "data/" and then "data"; a VirtualPath starting with "/"
            // makes "//", which Replace collapses.
            string blobPath = $"{blobContainer?.Name ?? resourceName}/{blobContainer?.VirtualPath ?? string.Empty}".Replace("//", "/").TrimEnd('/');

            // Map blobs — include deepLink, URIs, durations (LastModified + Created), and tooltip-ready fields
            var blobsArray = blobs.Select(b =>
            {
                // The age basis comes from TimeEvaluationType: Created uses CreateDate, any other
                // value or no entry uses LastModifiedDate; zero thresholds leave every row OK.
                var evalStatus = EvaluateAgeStatus(
                    GetEvaluationDate(b.LastModifiedDate, b.CreateDate, blobContainer?.TimeEvaluationType),
                    blobContainer?.WarningTimeSpan ?? TimeSpan.Zero,
                    blobContainer?.ErrorTimeSpan ?? TimeSpan.Zero);
                // deepLink is "container,fullName" in the comma form that the delete and download
                // actions split, using the real container name rather than the display name.
                return new
                {
                    name = b.Name,
                    fullName = b.FullName,
                    deepLink = Uri.EscapeDataString((blobContainer?.Name ?? resourceName) + "," + b.FullName),
                    url = b.Uri?.AbsolutePath ?? string.Empty,
                    encodedUrl = Uri.EscapeDataString(b.Uri?.AbsolutePath ?? string.Empty),
                    size = FormatSizeDisplay(b.Length),
                    lastModified = FormatDateTime(b.LastModifiedDate),
                    lastModifiedUtc = FormatDateTime(b.LastModifiedDate, includeOffset: true),
                    created = FormatDateTime(b.CreateDate),
                    createdUtc = FormatDateTime(b.CreateDate, includeOffset: true),
                    lastModifiedDuration = FormatDurationSince(b.LastModifiedDate),
                    createdDuration = FormatDurationSince(b.CreateDate),
                    state = GetState(evalStatus),
                    stateIcon = GetBlobIcon(evalStatus)
                };
            }).ToArray();

            // displayName joins subscription display name, account entry name and container
            // display name with slashes; without a subscription it starts with "/" since only
            // trailing slashes are trimmed. cachedIncludeChildFoldersDetail parses as
            // (IncludeChildFolders ?? false) ? ... : ..., because ?? binds tighter than ?:.
            // Pagination always says page 1 of size 25, matching the cut above.
            var viewModel = new
            {
                // Identity fields for action links/buttons
                resourceName,
                displayName = $"{subscription?.DisplayName}/{storageConfig?.Name ?? storageAccountName}/{blobContainer?.DisplayName ?? resourceName}".TrimEnd('/'),
                blobContainerName = blobContainer?.Name ?? resourceName,
                storageAccountName,
                resourceType = "Storage - Blob Container",
                description = blobContainer?.Description ?? string.Empty,
                cachedStatusIcon = statusIcon,
                cachedStatus = status,
                cachedBlobCount = totalBlobCount,
                cachedSize = FormatSizeDisplay(totalSize),
                cachedIsError = errorCount,
                cachedIsWarning = warningCount,
                cachedTier = cachedStorageAccount?.SKU?.Tier ?? string.Empty,
                cachedKind = cachedStorageAccount?.SKU?.Name ?? string.Empty,
                cachedPublicAccess = cachedContainerInfo?.PublicAccessLevel ?? string.Empty,
                cachedWarningCount = warningCountThreshold,
                cachedErrorCount = errorCountThreshold,
                cachedContainerUrl = cachedContainerInfo?.Uri?.ToString() ?? string.Empty,
                cachedLastModified = cachedContainerInfo?.LastModified.ToString("o") ?? string.Empty,
                cachedHasCustomMetadata = cachedContainerInfo?.Metadata?.Count > 0,
                cachedCustomMetadata = cachedContainerInfo?.Metadata?.Select(kv => new { key = kv.Key, value = kv.Value }).ToArray() ?? Array.Empty<object>(),
                cachedRegion = cachedStorageAccount?.Location ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                cachedSubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                cachedSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedTenantId = subscription?.TenantId ?? string.Empty,
                cachedPortalUrl = _portalLinkService.GetBlobContainerPortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, blobContainer?.Name ?? resourceName) ?? string.Empty,
                cachedContainerPortalUrl = _portalLinkService.GetBlobContainerPortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, blobContainer?.Name ?? resourceName) ?? string.Empty,
                cachedContainerNameDisplay = blobPath,
                cachedIncludeChildFoldersDetail = blobContainer?.IncludeChildFolders ?? false ? " (including child folders)" : " (NOT including child folders)",
                cachedWarningAgeThreshold = FormatThresholdTimeSpan(blobContainer?.WarningTimeSpan ?? TimeSpan.Zero),
                cachedErrorAgeThreshold = FormatThresholdTimeSpan(blobContainer?.ErrorTimeSpan ?? TimeSpan.Zero),
                minimumAgeEvaluationType = blobContainer?.TimeEvaluationType.ToString() ?? string.Empty,
                filter = blobContainer?.Filter ?? string.Empty,
                fileShareName = storageConfig?.Name ?? string.Empty,
                containerName = storageAccountName,
                blobName = blobContainer?.Name ?? string.Empty,
                virtualPath = blobContainer?.VirtualPath ?? string.Empty,
                tags = BuildStorageTags(cachedStorageAccount?.Tags),
                blobs = blobsArray,
                pagination = BuildPagination(totalBlobCount, 1, 25, blobsArray.Length)
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Blob container details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetBlobEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        // Builds the container settings form; only account tags are fetched from Azure, everything
        // else comes from settings.
        _logger.LogDebug("Getting Blob container edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);
            // Matched on DisplayName, as in the details builder, so the form and the details page
            // read the same entry.
            var blobContainer = storageConfig?.BlobContainers.FirstOrDefault(bc => string.Equals(bc.DisplayName, resourceName, StringComparison.OrdinalIgnoreCase));

            // True when no container entry exists; the form then shows empty fields rather than
            // defaults.
            bool isDefaultConfig = blobContainer == null;

            Gallerel.Libraries.Azure.Models.Storage.StorageAccount? cachedStorageAccount = null;
            if (subscription != null && storageConfig != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                try
                {
                    cachedStorageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to get storage account '{StorageAccountName}' from Azure", storageAccountName);
                }
            }

            var tagObjects = BuildStorageTags(cachedStorageAccount?.Tags);

            // With no container entry the threshold strings and evaluation type are empty strings
            // rather than "00:00:00"; with an entry they use TimeSpan's default "c" format.
            var viewModel = new
            {
                resourceName,
                isDefaultConfig,
                bindExtData = storageConfig?.Name ?? string.Empty,
                storageAccountName = storageAccountName,
                portalUrl = _portalLinkService.GetBlobContainerPortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, resourceName) ?? string.Empty,
                resourceType = "Storage - Blob Container",
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                description = blobContainer?.Description ?? string.Empty,
                filter = blobContainer?.Filter ?? string.Empty,
                name = blobContainer?.Name ?? string.Empty,
                virtualPath = blobContainer?.VirtualPath ?? string.Empty,
                tags = tagObjects,
                thresholds = new
                {
                    resourceName = resourceName,
                    warningTimeSpan = blobContainer?.WarningTimeSpan.ToString() ?? string.Empty,
                    errorTimeSpan = blobContainer?.ErrorTimeSpan.ToString() ?? string.Empty,
                    description = blobContainer?.Description ?? string.Empty,
                    minimumAgeEvaluationType = blobContainer?.TimeEvaluationType.ToString() ?? string.Empty
                }
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Blob container edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetFileDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        object? paginationParams = null,
        CancellationToken cancellationToken = default)
    {
        // Lists a file share's files newest first, judges the share by file count and each row by
        // age, and pages the rows 25 at a time.
        _logger.LogDebug("Getting File Share details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);
            // File shares are matched on DisplayName against resourceName; Name, or resourceName,
            // is what the Azure calls use.
            var fileShareSettings = storageConfig?.FileShares
                .FirstOrDefault(fs => string.Equals(fs.DisplayName, resourceName, StringComparison.OrdinalIgnoreCase));

            // Fetch file counts and Azure Storage Account details from Azure
            int totalFileCount = 0;
            List<Gallerel.Libraries.Azure.Models.Storage.StorageFile> files = [];
            long totalSize = 0;
            long? quotaInGB = null;
            string uri = string.Empty;
            string lastModified = string.Empty;
            // Defaults used when Azure data is missing: empty strings, empty metadata and tags,
            // and a null quota shown as "N/A".
            IDictionary<string, string> metadata = new Dictionary<string, string>();
            string skuTier = string.Empty;
            string skuName = string.Empty;
            string storageAccountLocation = string.Empty;
            Dictionary<string, string> tags = new();
            if (subscription != null && storageConfig != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);

                // Fetch Azure Storage Account details
                try
                {
                    // A blank second application-name part skips the account fetch, leaving
                    // region, SKU and tags empty.
                    if (!string.IsNullOrWhiteSpace(resolved.actualAccountName))
                    {
                        var storageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                        if (storageAccount is not null)
                        {
                            storageAccountLocation = storageAccount.Location ?? string.Empty;
                            skuTier = storageAccount.SKU?.Tier ?? string.Empty;
                            skuName = storageAccount.SKU?.Name ?? string.Empty;
                            tags = storageAccount.Tags ?? new Dictionary<string, string>();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch storage account info for '{StorageAccountName}'", storageAccountName);
                }

                // Fetch File Share info
                try
                {
                    // Share info is fetched under its own try, so a missing share still lets the
                    // file listing be attempted.
                    var fileShareInfo = storageManager.GetFileShareInfo(fileShareSettings?.Name ?? resourceName);
                    if (fileShareInfo is not null)
                    {
                        quotaInGB = fileShareInfo.QuotaInGB;
                        uri = fileShareInfo.Uri?.ToString() ?? string.Empty;
                        lastModified = fileShareInfo.LastModified.ToString("o");
                        metadata = fileShareInfo.Metadata;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch file share info for '{ResourceName}'", resourceName);
                }

                // Fetch the file list using the configured folder and filter options
                try
                {
                    // Without an entry the share is read from "/" with the filter enabled but
                    // empty, child folders off and MaxDepth 0; how these options act is decided
                    // inside ListFiles.
                    var targetFolder = fileShareSettings?.Folder ?? "/";
                    var options = new Gallerel.Libraries.Azure.Models.Storage.AzureAgentFileShareOptions
                    {
                        Filter = fileShareSettings?.Filter ?? string.Empty,
                        FilterEnabled = fileShareSettings?.FilterEnabled ?? true,
                        IncludeChildFolders = fileShareSettings?.IncludeChildFolders ?? false,
                        MaxDepth = fileShareSettings?.MaxDepth ?? 0
                    };

                    // Files are sorted newest first before counting, so count and total size cover
                    // the whole listing, not the page shown.
                    files = [.. storageManager.ListFiles(fileShareSettings?.Name ?? resourceName, targetFolder, options).OrderByDescending(file => file.LastModifiedDate)];
                    totalFileCount = files.Count;
                    totalSize = files.Sum(f => f.Length);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to list files for file share '{ResourceName}'", resourceName);
                }
            }

            // Status evaluation (OK, Warning, Error)
            bool overWarningCountThreshold = fileShareSettings != null && fileShareSettings.CountWarningLimit > 0 && totalFileCount >= fileShareSettings.CountWarningLimit;
            // Both flags can be true together here, unlike the queue and blob builders; the status
            // below picks Error first. Example: limits 10 and 20 with 25 files set both flags and
            // give Error.
            bool overErrorCountThreshold = fileShareSettings != null && fileShareSettings.CountErrorLimit > 0 && totalFileCount >= fileShareSettings.CountErrorLimit;

            var fileShareStatus = overErrorCountThreshold ? "Error" :
                          overWarningCountThreshold ? "Warning" :
                          "OK";

            // Icon chosen from the count-based status only; row icons come from the age checks
            // below.
            var statusIcon = MapStatusIcon(fileShareStatus);

            // Check if paginationParams is StorageFileSharePaginationParameters and extract page number
            var page = 1;
            var pageSize = 25;
            // Same page rule as the queue list. Example: page 3 skips 50 files and takes the next
            // 25; a page past the end gives an empty array while the counts stay.
            if (paginationParams is Gallerel.Agent.Azure.Templates.AdditionalParameters.StorageFileSharePaginationParameters fileParams)
            {
                page = fileParams.Page > 0 ? fileParams.Page : 1;
            }

            // Take the requested page of files for display
            files = [.. files.Skip((page - 1) * pageSize).Take(pageSize)];

            // Same path joining as for blobs: Name "share" and Folder "/logs/" give
            // "share//logs/", then "share/logs/", then "share/logs".
            string filePath = $"{fileShareSettings?.Name ?? resourceName}/{fileShareSettings?.Folder ?? string.Empty}".Replace("//", "/").TrimEnd('/');
            // Map the page of files to the view model shape
            var filesArray = files.Select(file =>
            {
                // Created selects CreateDate, anything else LastModifiedDate; zero thresholds
                // leave the row OK.
                var fileEvaluationDate = GetEvaluationDate(file.LastModifiedDate, file.CreateDate, fileShareSettings?.TimeEvaluationType);
                var fileStatus = EvaluateAgeStatus(fileEvaluationDate, fileShareSettings?.WarningTimeSpan ?? TimeSpan.Zero, fileShareSettings?.ErrorTimeSpan ?? TimeSpan.Zero);
                return new
                {
                    name = file.Name,
                    deepLink = Uri.EscapeDataString((fileShareSettings?.Name ?? resourceName) + "," + file.Path),
                    url = file.Uri?.AbsolutePath ?? string.Empty,
                    encodedUrl = Uri.EscapeDataString(file.Uri?.AbsolutePath ?? string.Empty),
                    path = file.Path,
                    lastModified = FormatDateTime(file.LastModifiedDate),
                    lastModifiedUtc = FormatDateTime(file.LastModifiedDate, includeOffset: true),
                    created = FormatDateTime(file.CreateDate),
                    createdUtc = FormatDateTime(file.CreateDate, includeOffset: true),
                    lastModifiedDuration = FormatDurationSince(file.LastModifiedDate),
                    createdDuration = FormatDurationSince(file.CreateDate),
                    size = FormatSizeDisplay((long)file.Length),
                    state = GetState(fileStatus),
                    stateIcon = GetFileIcon(fileStatus)
                };
            }).ToArray();

            // fileShareName carries the joined path and fileShareName2 the raw share name; the
            // count threshold texts read "Not set" when a limit is 0 or below or no entry exists.
            var viewModel = new
            {
                resourceName,
                fileShareDisplayName = fileShareSettings?.DisplayName ?? resourceName,
                fileShareName = filePath,
                cachedIncludeChildFoldersDetail = fileShareSettings?.IncludeChildFolders ?? false ? " (including child folders)" : " (NOT including child folders)",
                cachedStatusIcon = statusIcon,
                cachedStatus = fileShareStatus,
                resourceType = "Storage - File Share",
                storageAccountName = storageAccountName,
                fileShareName2 = fileShareSettings?.Name ?? resourceName,
                tenantId = subscription?.TenantId ?? string.Empty,
                portalUrl = _portalLinkService.GetFileSharePortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, fileShareSettings?.Name ?? resourceName) ?? string.Empty,
                cachedSubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                cachedSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                cachedRegion = storageAccountLocation,
                cachedFileCount = totalFileCount,
                cachedStatusError = overErrorCountThreshold,
                cachedStatusWarning = overWarningCountThreshold,
                cachedSize = FormatSizeDisplay(totalSize),
                cachedMaxSize = quotaInGB.HasValue ? $"{quotaInGB.Value} GB" : "N/A",
                cachedTier = skuTier,
                cachedKind = skuName,
                cachedWarningCountThreshold = fileShareSettings?.CountWarningLimit > 0 ? fileShareSettings.CountWarningLimit.ToString() : "Not set",
                cachedErrorCountThreshold = fileShareSettings?.CountErrorLimit > 0 ? fileShareSettings.CountErrorLimit.ToString() : "Not set",
                cachedUri = uri,
                cachedLastModified = lastModified,
                cachedHasCustomMetadata = metadata.Count > 0,
                cachedCustomMetadata = metadata.Select(kvp => new { key = kvp.Key, value = kvp.Value }).ToArray(),
                description = fileShareSettings?.Description ?? string.Empty,
                filter = fileShareSettings?.Filter ?? string.Empty,
                storageName = storageConfig?.Name ?? string.Empty,
                containerName = storageAccountName,
                name = fileShareSettings?.Name ?? string.Empty,
                folder = fileShareSettings?.Folder ?? string.Empty,
                warningAgeThreshold = FormatThresholdTimeSpan(fileShareSettings?.WarningTimeSpan ?? TimeSpan.Zero),
                errorAgeThreshold = FormatThresholdTimeSpan(fileShareSettings?.ErrorTimeSpan ?? TimeSpan.Zero),
                minimumAgeEvaluationType = fileShareSettings?.TimeEvaluationType.ToString() ?? string.Empty,
                cachedTags = BuildStorageTags(tags),
                files = filesArray,
                pagination = BuildPagination(totalFileCount, page, 25, filesArray.Length)
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting File Share details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<object> GetFileShareEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        // Builds the file share settings form from the DisplayName-matched entry, with account
        // tags from Azure.
        _logger.LogDebug("Getting File Share edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var resolved = ResolveStorageApplication(applicationName, resourceName);
            var subscription = resolved.subscription;
            var storageAccountName = resolved.storageConfigName;
            var storageConfig = FindStorageConfig(storageAccountName);
            var fileShareSettings = storageConfig?.FileShares
                .FirstOrDefault(fs => string.Equals(fs.DisplayName, resourceName, StringComparison.OrdinalIgnoreCase));

            // Fetch storage account info from Azure (tags + location are not in local settings)
            Dictionary<string, string> tags = new();
            string location = string.Empty;
            // Holds the account entry's Name, sent to the form as bindExtData.
            string actualStorageAccountName = storageConfig?.Name ?? string.Empty;
            try
            {
                // All Azure work, connection creation included, sits in this try, so any failure
                // just leaves the tags empty.
                if (subscription != null && storageConfig != null && !string.IsNullOrWhiteSpace(resolved.actualAccountName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var storageManager = new Gallerel.Libraries.Azure.Managers.StorageManager(connection, subscription.SubscriptionId, storageConfig.ConnectionString);
                    var storageAccount = storageManager.GetStorageAccount(resolved.actualAccountName, storageAccountName);
                    if (storageAccount is not null)
                    {
                        tags = storageAccount.Tags ?? new Dictionary<string, string>();
                        location = storageAccount.Location ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch storage account info for edit '{StorageAccountName}'", storageAccountName);
            }

            // Without a share entry the form offers Created as the evaluation type.
            var evaluationType = fileShareSettings?.TimeEvaluationType.ToString() ?? Settings.Enums.TimeEvaluationType.Created.ToString();

            // Thresholds use d.hh:mm:ss, e.g. one day two hours becomes "1.02:00:00" and zero
            // becomes "0.00:00:00", the same text shown when no entry exists.
            var viewModel = new
            {
                resourceName = resourceName,
                storageAccountName = storageAccountName,
                portalUrl = _portalLinkService.GetFileSharePortalUrl(subscription?.SubscriptionId, resolved.actualAccountName, storageAccountName, resourceName) ?? string.Empty,
                resourceType = "Storage - File Share",
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                cachedResourceGroup = resolved.actualAccountName,
                bindExtData = actualStorageAccountName,
                folder = fileShareSettings?.Folder ?? string.Empty,
                name = fileShareSettings?.Name ?? string.Empty,
                filter = fileShareSettings?.Filter ?? string.Empty,
                tags = BuildStorageTags(tags),
                thresholds = new
                {
                    resourceName = resourceName,
                    description = fileShareSettings?.Description ?? string.Empty,
                    minimumAgeEvaluationType = evaluationType,
                    warningTimeSpan = fileShareSettings?.WarningTimeSpan.ToString("d\\.hh\\:mm\\:ss") ?? "0.00:00:00",
                    errorTimeSpan = fileShareSettings?.ErrorTimeSpan.ToString("d\\.hh\\:mm\\:ss") ?? "0.00:00:00"
                }
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting File Share edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> DeleteMessageAsync(
        string storageAccountName,
        string queueName,
        string subscriptionId,
        string resourceGroupName,
        string messageId,
        string popReceipt,
        CancellationToken cancellationToken = default)
    {
        // Deletes one queue message by ID after the same settings lookup as the other actions.
        _logger.LogInformation(
            "Deleting message '{MessageId}' from Queue '{QueueName}' in Storage Account '{StorageAccountName}'",
            messageId,
            queueName,
            storageAccountName);

        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                queueName ?? string.Empty,
                "Storage account name is required",
                "The storageAccountName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(queueName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName ?? string.Empty,
                "Queue name is required",
                "The queueName parameter cannot be null or empty."));
        }

        // The ID is checked because it is also the key looked up in the delete result below.
        if (string.IsNullOrWhiteSpace(messageId))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName,
                "Message ID is required",
                "The messageId parameter cannot be null or empty."));
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            var storageConfig = FindStorageConfig(storageAccountName);

            if (subscription == null || storageConfig == null)
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    queueName,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings."));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new Gallerel.Libraries.Azure.Managers.StorageManager(
                connection,
                subscription.SubscriptionId,
                storageConfig.ConnectionString);

            // The result is keyed by message ID; a missing key or false gives a Failed result with
            // the already-processed hint.
            var result = manager.DeleteQueueMessage(queueName, messageId);

            if (result.TryGetValue(messageId, out var success) && success)
            {
                _logger.LogInformation("Message '{MessageId}' deleted from Queue '{QueueName}'", messageId, queueName);
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Succeeded(
                    storageAccountName,
                    queueName,
                    $"Message '{messageId}' deleted successfully"));
            }

            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName,
                $"Message '{messageId}' could not be deleted",
                "The message may have already been processed or does not exist."));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to delete message '{MessageId}' from Queue '{QueueName}'",
                messageId,
                queueName);

            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                queueName,
                $"Failed to delete message '{messageId}'",
                ex.Message));
        }
    }

    /// <inheritdoc />
    public Task<Gallerel.Agent.Azure.Models.Actions.StorageActionResult> DownloadStorageContentAsync(
        string storageAccountName,
        string itemPath,
        string subscriptionId,
        string resourceGroupName,
        string? categoryName = null,
        CancellationToken cancellationToken = default)
    {
        // Flow: check names, look up settings, split itemPath, map display names to real names by
        // category, download and compress the item, return it as base64.
        _logger.LogInformation(
            "Downloading content '{ItemPath}' from Storage Account '{StorageAccountName}' (category: {CategoryName})",
            itemPath,
            storageAccountName,
            categoryName);

        if (string.IsNullOrWhiteSpace(storageAccountName))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName ?? string.Empty,
                itemPath ?? string.Empty,
                "Storage account name is required",
                "The storageAccountName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(itemPath))
        {
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                itemPath ?? string.Empty,
                "Item path is required",
                "The itemPath parameter cannot be null or empty."));
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            var storageConfig = FindStorageConfig(storageAccountName);

            if (subscription == null || storageConfig == null)
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    "Configuration not found",
                    $"Could not find subscription '{subscriptionId}' or storage account '{storageAccountName}' in settings."));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new Gallerel.Libraries.Azure.Managers.StorageManager(
                connection,
                subscription.SubscriptionId,
                storageConfig.ConnectionString);

            // Parse itemPath: prefer comma separator (UI format), fall back to slash for backward compatibility.
            string containerOrShareName = string.Empty;
            string blobPath = string.Empty;
            // Same split as in DeleteStorageItemAsync: comma first, then the first slash, and
            // index 0 does not count as a separator.
            int commaIndex = itemPath.IndexOf(',', StringComparison.Ordinal);
            if (commaIndex > 0)
            {
                containerOrShareName = itemPath.Substring(0, commaIndex);
                blobPath = itemPath.Substring(commaIndex + 1);
            }
            else
            {
                int slashIndex = itemPath.IndexOf('/', StringComparison.Ordinal);
                if (slashIndex > 0)
                {
                    containerOrShareName = itemPath.Substring(0, slashIndex);
                    blobPath = itemPath.Substring(slashIndex + 1);
                }
            }

            if (string.IsNullOrWhiteSpace(containerOrShareName) || string.IsNullOrWhiteSpace(blobPath))
            {
                return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                    storageAccountName,
                    itemPath,
                    "Invalid item path",
                    "Item path should be in the format 'containerOrShareName,itemPath' or 'containerOrShareName/itemPath'."));
            }

            // The path segment often contains display names (from the UI tree), but the Azure SDK
            // requires real Azure resource names. Resolve display names to actual names using
            // the storage settings configuration.
            switch (categoryName)
            {
                // Categories are matched exactly, case included, unlike the file-share check in
                // DeleteStorageItemAsync; an entry matches on DisplayName or Name, and an
                // unmatched name is passed on as given.
                case "Storage - Blob Container":
                {
                    var blobContainerSettings = storageConfig.BlobContainers
                        .FirstOrDefault(bc =>
                            string.Equals(bc.DisplayName, containerOrShareName, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(bc.Name, containerOrShareName, StringComparison.OrdinalIgnoreCase));

                    containerOrShareName = blobContainerSettings?.Name ?? containerOrShareName;
                    break;
                }
                // For shares the display name from the UI tree is swapped for the entry's Name
                // before the download call.
                case "Storage - File Share":
                {
                    var fileShareSettings = storageConfig.FileShares
                        .FirstOrDefault(fs =>
                            string.Equals(fs.DisplayName, containerOrShareName, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(fs.Name, containerOrShareName, StringComparison.OrdinalIgnoreCase));

                    containerOrShareName = fileShareSettings?.Name ?? containerOrShareName;
                    break;
                }
            }

            // Delegate to the appropriate download helper based on storage category.
            string base64Content;
            long contentLength;
            string mimeType;

            // Queue items and unknown or null categories skip name resolution; any category not
            // listed below is downloaded as a blob. For queues the part after the comma is taken
            // as the message ID.
            switch (categoryName)
            {
                case "Storage - File Share":
                    (base64Content, contentLength, mimeType) = DownloadFileShareContent(manager, containerOrShareName, blobPath);
                    break;
                case "Storage - Blob Container":
                    (base64Content, contentLength, mimeType) = DownloadBlobContent(manager, containerOrShareName, blobPath);
                    break;
                case "Storage - Queue":
                    (base64Content, contentLength, mimeType) = DownloadQueueMessageContent(manager, containerOrShareName, blobPath);
                    break;
                default:
                    (base64Content, contentLength, mimeType) = DownloadBlobContent(manager, containerOrShareName, blobPath);
                    break;
            }

            _logger.LogInformation("Content downloaded successfully from '{ItemPath}'", itemPath);

            // The returned length is that of the compressed bytes, not of the item itself, and the
            // inner path is passed as the item's name.
            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.DownloadSucceeded(
                storageAccountName,
                itemPath,
                blobPath, // BlobName = file path
                base64Content,
                contentLength,
                mimeType,
                "ZIP"));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to download content '{ItemPath}' from Storage Account '{StorageAccountName}'",
                itemPath,
                storageAccountName);

            return Task.FromResult(Gallerel.Agent.Azure.Models.Actions.StorageActionResult.Failed(
                storageAccountName,
                itemPath,
                "Failed to download content",
                ex.Message));
        }
    }

    // ---- Helper methods for template view model mapping ----

    /// <summary>Maps internal status name to Font Awesome icon class.</summary>
    private static string MapStatusIcon(string status)
    {
        // Any status other than Error or Warning, unexpected text included, maps to the success
        // icon.
        return status switch
        {
            "Error" => "fa-times-circle text-danger",
            "Warning" => "fa-exclamation-triangle text-warning",
            _ => "fa-check-circle text-success"
        };
    }

    /// <summary>Formats a TimeSpan as a human-readable string for the age column.</summary>
    private static string FormatTimeSpanDisplay(TimeSpan? ts)
    {
        // Shows only the largest unit, except hours, which carry minutes: 1 day 5 hours gives "1
        // day", 2 h 30 min gives "2 hours 30 minutes", 90 s gives "1 minute", 45 s gives "45
        // seconds".
        if (ts == null)
        {
            return "N/A";
        }

        var span = ts.Value;
        if (span.TotalDays >= 1)
        {
            // The cast truncates, so 2.9 days show as "2 days".
            int days = (int)span.TotalDays;
            return days == 1 ? "1 day" : $"{days} days";
        }

        if (span.TotalHours >= 1)
        {
            int hours = (int)span.TotalHours;
            // Minutes is the 0 to 59 component, not total minutes, so 1 h 0 min 40 s prints "1
            // hour".
            if (span.Minutes == 0)
            {
                return hours == 1 ? "1 hour" : $"{hours} hours";
            }

            string minutesPart = span.Minutes == 1 ? "1 minute" : $"{span.Minutes} minutes";
            return hours == 1 ? $"1 hour {minutesPart}" : $"{hours} hours {minutesPart}";
        }

        if (span.TotalMinutes >= 1)
        {
            int minutes = (int)span.TotalMinutes;
            return minutes == 1 ? "1 minute" : $"{minutes} minutes";
        }

        // Spans under a minute and all negative spans end here; a date 5 seconds in the future
        // shows "-5 seconds".
        int seconds = (int)span.TotalSeconds;
        return seconds == 1 ? "1 second" : $"{seconds} seconds";
    }

    /// <summary>
    /// Formats a configured threshold TimeSpan for display in detail/edit views.
    /// Returns "Not set" for zero/default values. Uses the same human-readable format
    /// as FormatTimeSpanDisplay.
    /// </summary>
    private static string FormatThresholdTimeSpan(TimeSpan ts)
    {
        // Zero marks a threshold as off throughout this class, hence "Not set"; other values
        // follow the same ladder as FormatTimeSpanDisplay.
        if (ts == TimeSpan.Zero)
        {
            return "Not set";
        }

        if (ts.TotalDays >= 1)
        {
            int days = (int)ts.TotalDays;
            return days == 1 ? "1 day" : $"{days} days";
        }

        if (ts.TotalHours >= 1)
        {
            int hours = (int)ts.TotalHours;
            if (ts.Minutes == 0)
            {
                return hours == 1 ? "1 hour" : $"{hours} hours";
            }

            string minutesPart = ts.Minutes == 1 ? "1 minute" : $"{ts.Minutes} minutes";
            return hours == 1 ? $"1 hour {minutesPart}" : $"{hours} hours {minutesPart}";
        }

        if (ts.TotalMinutes >= 1)
        {
            int minutes = (int)ts.TotalMinutes;
            return minutes == 1 ? "1 minute" : $"{minutes} minutes";
        }

        int seconds = (int)ts.TotalSeconds;
        return seconds == 1 ? "1 second" : $"{seconds} seconds";
    }

    /// <summary>Formats bytes into a human-readable size string (e.g., "1.5 KB").</summary>
    private static string FormatSizeDisplay(long bytes)
    {
        // Example: 1536 bytes gives log base 1024 of about 1.06, index 1, 1536 / 1024 = 1.5, so
        // "1.5 KB"; 1023 bytes gives index 0 and "1023 B".
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        if (bytes == 0)
        {
            return "0 B";
        }

        int index = (int)Math.Floor(Math.Log(bytes, 1024));
        // Capped at TB, so 2^50 bytes shows as "1024 TB".
        index = Math.Min(index, sizes.Length - 1);
        double readable = bytes / Math.Pow(1024, index);
        // Up to two decimals with trailing zeros dropped; the decimal separator follows the
        // current culture.
        return $"{readable:0.##} {sizes[index]}";
    }

    /// <summary>
    /// Builds the tags array for the view model from a raw dictionary, excluding "hidden-link" tags
    /// and ordered descending by key using ordinal comparison.
    /// </summary>
    private static object[] BuildStorageTags(IEnumerable<KeyValuePair<string, string>>? tags)
        => [.. (tags ?? [])
                .Where(tag => !tag.Key.Contains("hidden-link", StringComparison.Ordinal))
                .OrderByDescending(tag => tag.Key, StringComparer.Ordinal)
                .Select(tag => new { key = tag.Key, value = tag.Value })
               ];

    /// <summary>
    /// Builds a pagination model object for the result list view model.
    /// </summary>
    private static object BuildPagination(int totalItems, int page, int pageSize, int showingItems)
    {
        // Example: 51 items at 25 per page give 3 pages; 0 items give 0 pages. A page size of 0 or
        // below gives 0 pages instead of dividing by zero.
        int totalPages = pageSize > 0 ? (int)Math.Ceiling((double)totalItems / pageSize) : 0;
        return new
        {
            totalItems,
            showingItems,
            page,
            totalPages,
            pages = BuildPaginationPages(page, totalPages)
        };
    }

    /// <summary>Builds a pagination page link list with the current page centred (up to 10 pages around it).</summary>
    private static List<object> BuildPaginationPages(int currentPage, int totalPages)
    {
        var pages = new List<object>();
        // The previous arrow points at currentPage - 1 and is disabled on page 1 or below; page 1
        // is always listed.
        pages.Add(new { page = currentPage - 1, text = "«", cssClass = currentPage <= 1 ? "disabled" : string.Empty });
        pages.Add(new { page = 1, text = "1", cssClass = currentPage == 1 ? "active" : string.Empty });

        // A window of ten pages each side. Example page 15 of 40: « 1 .. 5 to 25 .. 40 »; page 1
        // of 3: « 1 2 3 ».
        int start = currentPage - 10;
        int end = currentPage + 10;

        if (start > 2)
        {
            pages.Add(new { page = -1, text = "..", cssClass = "disabled" });
        }

        // Starts at 2 at the lowest, since page 1 was already added above.
        int i = start <= 0 ? 2 : start == 1 ? 2 : start;
        for (; i <= currentPage; ++i)
        {
            // The last page is skipped here and appended once after the ellipsis check.
            if (i > 1 && i != totalPages)
            {
                pages.Add(new { page = i, text = i.ToString(), cssClass = i == currentPage ? "active" : string.Empty });
            }
        }

        // The right side runs to currentPage + 10 or to totalPages - 1, whichever is smaller.
        if (currentPage != totalPages)
        {
            int j = end >= totalPages ? totalPages - 1 : end;
            for (int k = currentPage + 1; k <= j; ++k)
            {
                pages.Add(new { page = k, text = k.ToString(), cssClass = k == currentPage ? "active" : string.Empty });
            }
        }

        // The ellipsis appears only when the window ends before totalPages - 1.
        if (end < totalPages - 1)
        {
            pages.Add(new { page = -1, text = "..", cssClass = "disabled" });
        }

        // A last-page link is added only when there is more than one page, so a single page shows
        // « 1 ».
        if (totalPages > 1)
        {
            pages.Add(new { page = totalPages, text = totalPages.ToString(), cssClass = currentPage == totalPages ? "active" : string.Empty });
        }

        // Next is disabled at or past the last page and when there are no pages: 0 items on page 1
        // give « 1 » with both arrows disabled.
        pages.Add(new { page = currentPage + 1, text = "»", cssClass = (currentPage >= totalPages || totalPages == 0) ? "disabled" : string.Empty });
        return pages;
    }

    /// <summary>Formats a nullable datetime offset for display in different modes (local time or UTC).</summary>
    private static string FormatDateTime(DateTimeOffset? value, bool includeOffset = false)
    {
        if (value == null)
        {
            return "N/A";
        }

        // true converts to UTC and false to the host's local time zone; neither output carries an
        // offset, and the pattern is culture-invariant.
        var dt = includeOffset ? value.Value.UtcDateTime : value.Value.LocalDateTime;
        return dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Formats a message expiration DateTimeOffset as a human-readable duration from now.</summary>
    private static string FormatExpirationTime(DateTimeOffset? value)
    {
        if (value == null)
        {
            return "N/A";
        }

        // Duration() drops the sign, so a message expiring in 3 hours and one that expired 3 hours
        // ago both show "3 hours".
        var ts = (value.Value.UtcDateTime - DateTime.UtcNow).Duration();
        return FormatTimeSpanDisplay(ts);
    }

    /// <summary>Formats the time elapsed since a past date using the same human-readable format as TimeSpan display.</summary>
    private static string FormatDurationSince(DateTimeOffset? value)
    {
        if (value == null)
        {
            return "N/A";
        }

        // A future date gives a negative span, which FormatTimeSpanDisplay prints in negative
        // seconds, e.g. two hours ahead gives "-7200 seconds".
        var ts = DateTimeOffset.UtcNow - value.Value;
        return FormatTimeSpanDisplay(ts);
    }

    /// <summary>Returns the relevant evaluation date base on the configured TimeEvaluationType.</summary>
    private static DateTimeOffset? GetEvaluationDate(DateTimeOffset? modifiedDate, DateTimeOffset? createdDate, Settings.Enums.TimeEvaluationType? evaluationType)
    {
        // Only Created selects the creation date; null or any other value uses the modification
        // date.
        return evaluationType == Settings.Enums.TimeEvaluationType.Created ? createdDate : modifiedDate;
    }

    /// <summary>Evaluates the age of a resource and returns a status string based on configured thresholds.</summary>
    private static string EvaluateAgeStatus(DateTimeOffset? evaluationDate, TimeSpan warningTimeSpan, TimeSpan errorTimeSpan)
    {
        if (evaluationDate.HasValue)
        {
            // Comparisons are strict and Error is checked first: with ErrorTimeSpan 1 hour, an
            // item exactly 1 hour old is not an error. No date means OK.
            var ts = DateTimeOffset.UtcNow - evaluationDate;
            if (errorTimeSpan > TimeSpan.Zero && errorTimeSpan < ts) return "Error";
            if (warningTimeSpan > TimeSpan.Zero && warningTimeSpan < ts) return "Warning";
        }

        return "OK";
    }

    /// <summary>Derives the Results table State column value from an evaluated status.</summary>
    private static string GetState(string status) =>
        status switch
        {
            "Warning" => "Warning",
            "Error" => "Error",
            "Unavailable" => "Unavailable",
            _ => string.Empty
        };

    /// <summary>Maps an evaluated status to the blob row icon CSS class.</summary>
    private static string GetBlobIcon(string status) =>
        status switch
        {
            "Warning" => "fa-exclamation-triangle text-warning",
            "Error" => "fa-times-circle text-danger",
            "Unavailable" => "fa-times-circle",
            _ => "fa-circle-check text-success"
        };

    /// <summary>Maps an evaluated status to the file-share row icon CSS class.</summary>
    private static string GetFileIcon(string status) =>
        status switch
        {
            "Warning" => "fa-exclamation-triangle text-warning",
            "Error" => "fa-times-circle text-danger",
            "Unavailable" => "fa-times-circle",
            _ => "fa-circle-check text-success"
        };

    /// <summary>Maps an evaluated status to the queue message row icon CSS class.</summary>
    private static string GetQueueIcon(string status) =>
        status switch
        {
            "Warning" => "fa-exclamation-triangle text-warning",
            "Error" => "fa-times-circle text-danger",
            "Unavailable" => "fa-times-circle",
            _ => "fa-circle-check text-success"
        };

    /// <summary>
    /// Filters the blob list according to BlobContainerSettings blob filter, exclude child folders, and
    /// include child folders flags.
    /// </summary>
    private static List<Gallerel.Libraries.Azure.Models.Storage.StorageBlob> ApplyBlobFilters(
        List<Gallerel.Libraries.Azure.Models.Storage.StorageBlob> blobs, BlobContainerSettings? settings)
    {
        // Without settings every blob passes, zero-length ones included; with settings,
        // zero-length blobs are dropped first.
        if (settings is null)
        {
            return blobs;
        }

        var filteredBlobs = new List<Gallerel.Libraries.Azure.Models.Storage.StorageBlob>();
        foreach (var blob in blobs)
        {
            if (blob.Length == 0)
            {
                continue;
            }

            // When including child folders, also check the blob's full path against ExcludeChildFolders entries.
            if (settings.IncludeChildFolders && settings.ExcludeChildFolders is not null && settings.ExcludeChildFolders.Count > 0 && !string.IsNullOrEmpty(blob.FullName))
            {
                bool isExcludeChildFolder = false;
                foreach (var exclFolder in settings.ExcludeChildFolders)
                {
                    // Prefixing "/" to the full name and wrapping the trimmed folder name in
                    // slashes makes "logs" match "x/logs/a.txt" but not "catalogs/a.txt".
                    int start = ("/" + blob.FullName).IndexOf("/" + exclFolder.Name.TrimEnd('/') + "/");
                    // When the name is not found the whole full name is compared, so a blob is
                    // then excluded only if its full path equals the folder name (ignoring case).
                    // When found, the matched slice is compared, so the check matches a whole
                    // folder segment anywhere in the path, not only a folder prefix.
                    string sub = start < 0 ? blob.FullName : blob.FullName.Substring(start, exclFolder.Name.Length);
                    if (string.Equals(exclFolder.Name, sub, StringComparison.CurrentCultureIgnoreCase))
                    {
                        isExcludeChildFolder = true;
                        break;
                    }
                }

                if (isExcludeChildFolder)
                {
                    continue;
                }
            }

            // A blob is a child when its full name differs from VirtualPath plus its own name.
            bool isChildFolder = IsNestedChildBlob(blob, settings.VirtualPath);

            // Blobs in subfolders go on to the filters only when IncludeChildFolders is set;
            // direct children always do.
            if (settings.IncludeChildFolders || !isChildFolder)
            {
                // The regex tests the blob's Name, not its full path, with default options, so it
                // is case-sensitive and unanchored: "\.csv$" keeps "a.csv" but not "a.CSV".
                if (settings.FilterEnabled && !string.IsNullOrEmpty(settings.Filter) && !Regex.Match(blob.Name ?? string.Empty, settings.Filter).Success)
                {
                    continue;
                }

                // FilterSizeMin is an inclusive lower bound and a FilterSizeMax of 0 means no
                // upper bound; with Min 100 and Max 0, a 50-byte blob is dropped and a 5000-byte
                // one kept.
                if (settings.FilterSizeEnabled && (blob.Length < settings.FilterSizeMin || (settings.FilterSizeMax > 0 && blob.Length > settings.FilterSizeMax)))
                {
                    continue;
                }

                filteredBlobs.Add(blob);
            }
        }

        return filteredBlobs;
    }

    /// <summary>Returns true when the blob is nested within a child folder under the virtual path.</summary>
    private static bool IsNestedChildBlob(Gallerel.Libraries.Azure.Models.Storage.StorageBlob blob, string virtualPath)
    {
        // Example: VirtualPath "logs" and Name "a.txt" give "logs/a.txt"; FullName "logs/a.txt" is
        // then direct, "logs/archive/a.txt" nested.
        var searchedChildFolderPath = virtualPath + "/" + blob.Name;
        if (string.IsNullOrEmpty(virtualPath) || virtualPath == "/")
        {
            // An empty or root VirtualPath compares the full name with the bare name, so any blob
            // with a folder in its path counts as nested.
            searchedChildFolderPath = blob.Name;
        }

        // An empty FullName never counts as nested; the comparison ignores case under the current
        // culture.
        return !string.IsNullOrEmpty(blob.FullName) && !string.Equals(blob.FullName, searchedChildFolderPath, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>Downloads blob content and returns a base64-encoded copy with content length and content type.</summary>
    private static (string Base64Content, long ContentLength, string ContentType) DownloadBlobContent(
        Gallerel.Libraries.Azure.Managers.StorageManager manager,
        string containerName,
        string blobPath)
    {
        // The gzip stream must be disposed before ToArray so its final block and trailer reach
        // memory; ToArray still works on the MemoryStream after the gzip stream has closed it.
        using var streamMemory = new MemoryStream();

        // Compression
        using (var gzipStream = new System.IO.Compression.GZipStream(streamMemory, System.IO.Compression.CompressionMode.Compress))
        {
            // The blob is written straight into the gzip stream, so it is compressed on the way
            // in, and the whole compressed result is held in memory.
            manager.DownloadBlob(gzipStream, containerName, blobPath);
        }

        byte[] content = streamMemory.ToArray();
        // The length is the compressed size; base64 grows it by a third, e.g. 300 bytes become 400
        // characters.
        return (Convert.ToBase64String(content), content.Length, "application/octet-stream");
    }

    /// <summary>Downloads file share file content and returns a base64-encoded copy with content length and content type.</summary>
    private static (string Base64Content, long ContentLength, string ContentType) DownloadFileShareContent(
        Gallerel.Libraries.Azure.Managers.StorageManager manager,
        string shareName,
        string filePath)
    {
        // The content stream and content type come from the share; the type reported falls back to
        // application/octet-stream when none is given.
        var downloadInfo = manager.GetDownloadFileInfo(shareName, filePath);
        using var streamMemory = new MemoryStream();

        // Compression
        using (var gzipStream = new System.IO.Compression.GZipStream(streamMemory, System.IO.Compression.CompressionMode.Compress))
        {
            // The source stream is disposed inside the block, before the gzip stream closes and
            // flushes.
            using var fileStream = downloadInfo.Content;
            fileStream.CopyTo(gzipStream);
        }
        
        byte[] content = streamMemory.ToArray();
        return (Convert.ToBase64String(content), content.Length, downloadInfo.ContentType ?? "application/octet-stream");
    }

    /// <summary>Downloads queue message content and returns a base64-encoded copy with content length and content type.</summary>
    private static (string Base64Content, long ContentLength, string ContentType) DownloadQueueMessageContent(
        Gallerel.Libraries.Azure.Managers.StorageManager manager,
        string queueName,
        string messageId)
    {
        using var streamMemory = new MemoryStream();

        // Compression
        using (var gzipStream = new System.IO.Compression.GZipStream(streamMemory, System.IO.Compression.CompressionMode.Compress))
        {
            // The message is written into the gzip stream by the manager, and the result is
            // compressed like the blob and file downloads.
            manager.DownloadQueueMessage(gzipStream, queueName, messageId);
        }

        byte[] content = streamMemory.ToArray();
        return (Convert.ToBase64String(content), content.Length, "application/octet-stream");
    }
    
    /// <summary>
    /// Finds a subscription by subscription ID (GUID).
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        // Thin wrapper over AgentHelper.GetSubscriptionById using the monitored settings.
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Resolves the storage application name parts and the best matching subscription.
    /// </summary>
    private (SubscriptionSettings? subscription, string actualAccountName, string storageConfigName) ResolveStorageApplication(string applicationName, string fallbackStorageAccountName)
    {
        // AgentHelper splits applicationName and matches a subscription. Example: parts A, B, C
        // give actualAccountName B and storageConfigName C; a single part gives an empty account
        // name and the fallback as config name.
        var (applicationNameParts, matchedSubscription) = AgentHelper.ParseApplicationName(applicationName, _settings, true);
        var storageAccountNameFromApp = applicationNameParts.Length >= 2 ? applicationNameParts[1] : string.Empty;
        var storageConfigName = applicationNameParts.Length >= 3 ? applicationNameParts[2] : fallbackStorageAccountName;

        return (matchedSubscription, storageAccountNameFromApp, storageConfigName);
    }

    /// <summary>
    /// Finds a subscription by display name.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    /// <summary>
    /// Finds storage account configuration by account name, matching either the real Azure
    /// resource name (AccountName) or the display/config name (Name).
    /// </summary>
    private StorageAccountConfiguration? FindStorageConfig(string storageAccountName)
    {
        // A blank name gives null without searching.
        if (string.IsNullOrWhiteSpace(storageAccountName)) return null;
        // Searches every monitored subscription, not one in particular; an AccountName match
        // anywhere wins over a Name match, and among duplicates the first in settings order is
        // taken.
        var allStorages = _settings.CurrentValue.Monitoring.Subscriptions
            .SelectMany(sub => sub.Storages);

        return allStorages.FirstOrDefault(s =>
                   string.Equals(s.AccountName, storageAccountName, StringComparison.OrdinalIgnoreCase))
               ?? allStorages.FirstOrDefault(s =>
                   string.Equals(s.Name, storageAccountName, StringComparison.OrdinalIgnoreCase));
    }
}
