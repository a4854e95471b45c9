/*
 * Polls the configured Azure Storage accounts once per call and writes one channel message for
 * each queue, blob container, file share and storage account it reports. Each pass walks the
 * enabled subscriptions and resolves accounts through the ARM listing to learn their resource
 * groups. It then reads the data plane with the account connection string and records per-service
 * error text. The final storage-account pass attaches that text to each account record. Every
 * written record marks a composite key as seen in shared tracking state. The first call ends with
 * empty completion markers; later calls count missed keys and send a deletion message after three
 * consecutive misses.
 */
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Resilience;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Storage;

using System.Collections.Concurrent;
using System.Threading.Channels;
using Azure.Storage.Queues;
using static Azure.ResourceManager.Storage.StorageExtensions;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring;
/// <summary>
/// Data collector responsible for gathering Azure Storage performance data.
/// </summary>
public class AzureStorageMonitorDataCollector : Gallerel.Libraries.Agent.Abstractions.IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly Microsoft.Extensions.Logging.ILogger<AzureStorageMonitorDataCollector> _logger;
    /// <summary>
    /// Replaced as a whole by Reload; every collection pass re-reads it at its start, so a reload
    /// between calls takes effect on the next cycle.
    /// </summary>
    private Settings.Monitoring _monitoringConfig;
    /// <summary>
    /// Seconds copied from the monitoring settings and stamped as ResourceUpdateInterval on every
    /// message this class writes, including completion markers and deletions.
    /// </summary>
    private int _globalInterval;
    /// <summary>
    /// Maps each resource key that has been written to the number of consecutive cycles it has gone
    /// unseen. MarkResourceAsSeen resets the count to 0, and ProcessMissingResourcesAsync
    /// increments it or removes the entry once a deletion is sent.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
    /// <summary>
    /// Values are timestamps keyed by strings; ResetLastProcessedTimeForConfiguration sets matching
    /// entries to DateTime.MinValue.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    /// <summary>
    /// False until the first GetDataAsync call has written all four completion markers; it decides
    /// whether the finally block sends markers or runs missing-resource processing.
    /// </summary>
    private bool _initialCollectionComplete = false;
    /// <summary>
    /// Number of consecutive unseen cycles that triggers a deletion message. A key seen in cycle N
    /// and missing in cycles N+1, N+2 and N+3 reaches counts 1, 2 and 3, and is deleted in cycle
    /// N+3.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// Joins the segments of both error-map keys and resource-tracking keys.
    /// ProcessMissingResourcesAsync splits resource keys on it and reads the segments back by
    /// position.
    /// </summary>
    private const string KeySeparator = ">>>";
    /// <summary>
    /// May be null when none is supplied; Reload calls it only through a null-conditional.
    /// </summary>
    private readonly Services.IAzureActionCacheInvalidator? _actionCacheInvalidator;

    /// <summary>
    /// Tracks per-storage-account collection failures so that queue, blob, and file-share
    /// exceptions are reported independently rather than overwriting each other.
    /// Key: subscriptionId + '>>>' + storageAccountName.
    /// </summary>
    private sealed class StorageAccountExceptions
    {
        /// <summary>
        /// Builds the key shared by the three error maps. Subscription 's1' and account 'acct' give
        /// 's1&gt;&gt;&gt;acct'; a null account name interpolates as empty text, giving
        /// 's1&gt;&gt;&gt;'.
        /// </summary>
        public static string Key(string subscriptionId, string accountName)
            => $"{subscriptionId}{KeySeparator}{accountName}";

        /// <summary>
        /// Each map holds one message per account key, assigned with the indexer. A later failure
        /// in the same service overwrites an earlier one, so only the last message per account
        /// survives the cycle.
        /// </summary>
        public ConcurrentDictionary<string, string> Blob { get; } = [];
        public ConcurrentDictionary<string, string> File { get; } = [];
        public ConcurrentDictionary<string, string> Queue { get; } = [];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureStorageMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="options">Agent settings containing Azure Storage configuration.</param>
    /// <param name="actionCacheInvalidator">Optional action cache invalidator for triggering Config Service cache refreshes.</param>
    public AzureStorageMonitorDataCollector(
        Microsoft.Extensions.Logging.ILogger<AzureStorageMonitorDataCollector> logger,
        Microsoft.Extensions.Options.IOptions<AgentSettingsModel> options,
        Services.IAzureActionCacheInvalidator? actionCacheInvalidator = null)
    {
        this._logger = logger;
        this._actionCacheInvalidator = actionCacheInvalidator;
        // Settings are read once here; later changes arrive only through Reload.
        this._monitoringConfig = options.Value.Monitoring;
        // Copied separately so message intervals follow the same snapshot as the configuration
        // until the next Reload.
        this._globalInterval = this._monitoringConfig.IntervalInSeconds;
    }

    /// <summary>
    /// Collects Azure Storage data from all configured accounts and writes it to the channel.
    /// </summary>
    public async Task<bool> GetDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken)
    {
        // Created fresh on every call to hold the keys written during this cycle; the finally
        // block compares it against the long-lived tracking map.
        var seenThisCycle = new ConcurrentBag<string>();
        // Holds error text for this cycle only; the queue, blob and file passes fill it, and the
        // storage-account pass reads it.
        var accountExceptions = new StorageAccountExceptions();

        try
        {
            // The order matters. The storage-account pass runs last so its records can carry the
            // error messages the three earlier passes recorded. Each pass catches its own
            // subscription- and account-level failures and rethrows cancellation, which then lands
            // in the catch below.
            await CollectQueueDataAsync(writer, seenThisCycle, accountExceptions, stoppingToken);
            await CollectBlobDataAsync(writer, seenThisCycle, accountExceptions, stoppingToken);
            await CollectFileShareDataAsync(writer, seenThisCycle, accountExceptions, stoppingToken);
            await CollectStorageAccountDataAsync(writer, seenThisCycle, accountExceptions, stoppingToken);

            return true;
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, is logged and turned into a false result; the
            // finally block still runs afterwards.
            this._logger.LogError(ex, "An error occurred while collecting Azure Storage data.");
            return false;
        }
        finally
        {
            // This block runs whether collection succeeded or failed, so the first call sends the
            // completion markers even after a failure. They use the same token, so a cancelled
            // token can make these writes throw out of the finally block.
            if (!this._initialCollectionComplete)
            {
                // Sends one marker per resource type, each carrying InitialCollectionComplete and
                // an empty list for its type: account, queue, blob and file share.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringStorageAccount,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    StorageMonitoringType = new StorageMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        StorageAccounts = []
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringStorageQueue,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    StorageMonitoringType = new StorageMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        Queues = []
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringStorageBlob,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    StorageMonitoringType = new StorageMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        Blobs = []
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringStorageFile,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    StorageMonitoringType = new StorageMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        FileShares = []
                    }
                }, stoppingToken);

                // Set only after all four markers are written. If one of those writes throws, the
                // flag stays false and the next call sends the markers again.
                this._initialCollectionComplete = true;
                this._logger.LogInformation("Initial collection cycle for Azure Storage monitoring completed.");
            }
            else
            {
                // Later cycles reconcile tracking instead. This also runs after a failed or
                // partial cycle, so resources that were not reached in that cycle count as missed.
                await this.ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Retrieves all storage accounts in a subscription via ARM management plane in a single call.
    /// Returns a dictionary keyed by account name with the ARM resource.
    /// </summary>
    private static async Task<Dictionary<string, global::Azure.ResourceManager.Storage.StorageAccountResource>> GetArmStorageAccountsAsync(
        global::Azure.ResourceManager.ArmClient armClient,
        string subscriptionId,
        CancellationToken stoppingToken)
    {
        var subscriptionIdentifier = global::Azure.ResourceManager.Resources.SubscriptionResource.CreateResourceIdentifier(subscriptionId);
        var subscriptionResource = armClient.GetSubscriptionResource(subscriptionIdentifier);

        // The dictionary ignores case, so configured names in any casing match the ARM names. If
        // two ARM names differed only by case, the later one would replace the earlier.
        var armAccounts = new Dictionary<string, global::Azure.ResourceManager.Storage.StorageAccountResource>(StringComparer.OrdinalIgnoreCase);
        // A single paged enumeration lists every storage account in the subscription; the caller
        // decides whether a retry policy wraps it.
        await foreach (var account in subscriptionResource.GetStorageAccountsAsync(stoppingToken))
        {
            armAccounts[account.Data.Name] = account;
        }

        return armAccounts;
    }

    /// <summary>
    /// Collects storage account information including metadata and error states.
    /// </summary>
    private async Task CollectStorageAccountDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        StorageAccountExceptions accountExceptions,
        CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Collecting storage account data...");

        // Disabled subscriptions, and subscriptions with no storage entries, produce no account
        // records. Keys tracked for them earlier therefore count toward deletion.
        foreach (var subscription in this._monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            if (subscription.Storages == null || subscription.Storages.Count == 0)
            {
                continue;
            }

            try
            {
                // The credential and ARM client are built from this subscription's own tenant and
                // client identity. They are rebuilt in each of the four passes.
                var credential = AzureCredentialHelper.CreateCredential(
                    subscription.TenantId,
                    subscription.ClientId,
                    subscription.ClientSecret);
                var armClient = AzureCredentialHelper.CreateArmClient(credential);

                // Unlike the other three passes, this listing is not wrapped in the retry policy.
                // A failure here skips every account of the subscription for this cycle through
                // the outer catch.
                var armAccounts = await GetArmStorageAccountsAsync(armClient, subscription.SubscriptionId, stoppingToken);

                foreach (var storageConfig in subscription.Storages.Where(sa => sa.Enabled))
                {
                    var accountName = storageConfig.AccountName;

                    try
                    {
                        // Checked for each account so a long subscription stops promptly; the
                        // filtered catch below rethrows the cancellation.
                        stoppingToken.ThrowIfCancellationRequested();

                        string? resourceGroupName = null;
                        Exception? storageException = null;

                        // An empty name, or a name absent from the ARM listing, does not skip the
                        // account. A record is still written, carrying an
                        // InvalidOperationException as StorageException and no resource group.
                        if (!string.IsNullOrEmpty(accountName) && armAccounts.TryGetValue(accountName, out var arm))
                        {
                            // Lower-cased in every pass, so the resource-group segment of keys and
                            // records agrees regardless of how ARM cases it.
                            resourceGroupName = arm.Id.ResourceGroupName?.ToLowerInvariant();
                        }
                        else
                        {
                            storageException = new InvalidOperationException(
                                $"Storage account '{accountName}' not found in subscription '{subscription.SubscriptionId}'");
                            this._logger.LogWarning(
                                "Storage account '{StorageAccountName}' not found in subscription '{SubscriptionId}'",
                                accountName,
                                subscription.SubscriptionId);
                        }

                        // Uses the same key form the queue, blob and file passes used when
                        // recording errors, so their messages are found here.
                        var accountKey = StorageAccountExceptions.Key(subscription.SubscriptionId, accountName!);
                        // A service with no recorded failure this cycle leaves its error message
                        // null. Message text is attached as-is from whichever failure was recorded
                        // last.
                        var storageAccountData = new StorageAccountData
                        {
                            DisplayName = storageConfig.Name,
                            AccountName = accountName,
                            Description = storageConfig.Description,
                            ResourceGroupName = resourceGroupName,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Enabled = storageConfig.Enabled,
                            StorageException = storageException,
                            BlobErrorMessage = accountExceptions.Blob.TryGetValue(accountKey, out var blobErr) ? blobErr : null,
                            FileErrorMessage = accountExceptions.File.TryGetValue(accountKey, out var fileErr) ? fileErr : null,
                            QueueErrorMessage = accountExceptions.Queue.TryGetValue(accountKey, out var queueErr) ? queueErr : null,
                        };

                        await this.WriteStorageAccountDataAsync(writer, storageAccountData, seenThisCycle, stoppingToken);

                        this._logger.LogDebug(
                            "Collected storage account data for '{StorageAccountName}' (ResourceGroup: {ResourceGroup})",
                            accountName,
                            resourceGroupName ?? "N/A");

                        resourceGroupName = null;
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogWarning(
                            ex,
                            "Error collecting storage account data for '{StorageAccountName}'",
                            accountName);

                        // The fallback record omits ResourceGroupName. Its tracking key therefore
                        // has an empty resource-group segment and differs from the key of a
                        // successful record for the same account.
                        var storageAccountData = new StorageAccountData
                        {
                            DisplayName = storageConfig.Name,
                            AccountName = accountName,
                            Description = storageConfig.Description,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Enabled = storageConfig.Enabled,
                            StorageException = ex
                        };

                        await this.WriteStorageAccountDataAsync(writer, storageAccountData, seenThisCycle, stoppingToken);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(
                    ex,
                    "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting storage accounts",
                    subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Collects Azure Storage Queue data including message counts and age information.
    /// </summary>
    private async Task CollectQueueDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        StorageAccountExceptions accountExceptions,
        CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Collecting queue data from Azure Storage accounts...");

        // The retry policy wraps only the ARM listing below; the data-plane queue calls run once
        // per cycle without it.
        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(this._logger);

        foreach (var subscription in this._monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            if (subscription.Storages == null || subscription.Storages.Count == 0)
            {
                continue;
            }

            try
            {
                var credential = AzureCredentialHelper.CreateCredential(
                    subscription.TenantId,
                    subscription.ClientId,
                    subscription.ClientSecret);
                var armClient = AzureCredentialHelper.CreateArmClient(credential);

                var armAccounts = await retryPolicy.ExecuteAsync(async ct =>
                    await GetArmStorageAccountsAsync(armClient, subscription.SubscriptionId, ct),
                    stoppingToken);

                foreach (var storageConfig in subscription.Storages.Where(sa => sa.Enabled))
                {
                    var queueSettings = storageConfig.Queue;
                    // Accounts whose queue settings are disabled are skipped silently and write no
                    // queue records.
                    if (!queueSettings.Enabled)
                    {
                        continue;
                    }

                    var accountName = storageConfig.AccountName;
                    // Computed before the try so the per-queue and per-account catch blocks record
                    // errors under the same key.
                    var exceptionKey = StorageAccountExceptions.Key(subscription.SubscriptionId, accountName!);

                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // Unlike the account pass, a missing account here only logs and skips
                        // queue collection. The missing-account error reaches the consumer through
                        // the storage-account pass.
                        if (string.IsNullOrEmpty(accountName) || !armAccounts.TryGetValue(accountName, out var armAccount))
                        {
                            this._logger.LogWarning(
                                "Storage account '{StorageAccountName}' not found in subscription '{SubscriptionId}', skipping queue collection",
                                accountName,
                                subscription.SubscriptionId);
                            continue;
                        }

                        var storageResourceGroupName = armAccount.Id.ResourceGroupName?.ToLowerInvariant();
                        // The data-plane client is built from the configured connection string,
                        // not from the ARM credential. ARM supplies only the existence check and
                        // the resource group.
                        var queueServiceClient = new QueueServiceClient(storageConfig.ConnectionString);

                        // Names of the enabled specific-queue entries. Any of these that do not
                        // turn up in the listing get a not-found record after the enumeration.
                        var specificQueueNames = queueSettings.SpecificQueues
                            .Where(sq => sq.Enabled)
                            .Select(sq => sq.Name)
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);

                        // A disabled specific entry suppresses the matching queue entirely; it
                        // does not fall back to the account-level thresholds.
                        var disabledSpecificQueueNames = queueSettings.SpecificQueues
                            .Where(sq => !sq.Enabled)
                            .Select(sq => sq.Name)
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);

                        // Collects the specific names that were listed, or excluded, for
                        // comparison against specificQueueNames after the loop.
                        var foundSpecificQueues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        // Lists every queue in the account. Each iteration has its own try, so one
                        // failing queue does not stop the others.
                        await foreach (var queueItem in queueServiceClient.GetQueuesAsync(cancellationToken: stoppingToken))
                        {
                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                // Exclusion is checked first and wins over specific entries. The
                                // name is still added to foundSpecificQueues, so an excluded
                                // specific queue is not reported as not found.
                                if (this.IsQueueExcluded(queueItem.Name, queueSettings.ExcludeFilters))
                                {
                                    this._logger.LogDebug(
                                        "Queue '{QueueName}' excluded by filter in storage account '{StorageAccountName}'",
                                        queueItem.Name,
                                        storageConfig.Name);
                                    foundSpecificQueues.Add(queueItem.Name);
                                    continue;
                                }

                                if (disabledSpecificQueueNames.Contains(queueItem.Name))
                                {
                                    this._logger.LogDebug(
                                        "Queue '{QueueName}' skipped because its specific queue configuration is disabled in storage account '{StorageAccountName}'",
                                        queueItem.Name,
                                        storageConfig.Name);
                                    continue;
                                }

                                // Matching ignores case to agree with the hash sets; the first
                                // enabled entry with the queue's name supplies the thresholds.
                                var specificQueue = queueSettings.SpecificQueues
                                    .FirstOrDefault(sq => sq.Enabled &&
                                        string.Equals(sq.Name, queueItem.Name, StringComparison.OrdinalIgnoreCase));

                                // Falls back to the account-level queue settings when no specific
                                // entry matches; both are read through the QueueThresholdSettings
                                // shape.
                                var thresholds = (QueueThresholdSettings?)specificQueue ?? queueSettings;

                                if (specificQueue != null)
                                {
                                    foundSpecificQueues.Add(queueItem.Name);
                                }

                                var queueClient = queueServiceClient.GetQueueClient(queueItem.Name);
                                var properties = await queueClient.GetPropertiesAsync(stoppingToken);

                                // This is the approximate count the service reports in the queue
                                // properties.
                                int messageCount = properties.Value.ApproximateMessagesCount;
                                DateTimeOffset? firstMessageInsertionTime = null;

                                // A single message is peeked, without dequeuing it, only when the
                                // count is positive. A zero count, or an empty peek result, leaves
                                // FirstMessageInsertionTime null.
                                if (messageCount > 0)
                                {
                                    var peekResult = await queueClient.PeekMessagesAsync(1, cancellationToken: stoppingToken);
                                    if (peekResult.Value.Length > 0)
                                    {
                                        firstMessageInsertionTime = peekResult.Value[0].InsertedOn;
                                    }
                                }

                                // Thresholds come from the chosen specific entry or from the
                                // account settings. Resource group and subscription display name
                                // go into the tracking key.
                                var queueData = new QueueMonitoringData
                                {
                                    QueueName = queueItem.Name,
                                    StorageAccountName = accountName,
                                    ResourceGroupName = storageResourceGroupName,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    MessageCount = messageCount,
                                    FirstMessageInsertionTime = firstMessageInsertionTime,
                                    WarningLimit = thresholds.WarningLimit,
                                    ErrorLimit = thresholds.ErrorLimit,
                                    WarningTimeSpan = thresholds.WarningTimeSpan,
                                    ErrorTimeSpan = thresholds.ErrorTimeSpan,
                                };

                                await this.WriteQueueDataAsync(writer, queueData, seenThisCycle, stoppingToken);

                                this._logger.LogDebug(
                                    "Collected queue data for '{QueueName}' in storage account '{StorageAccountName}': MessageCount={MessageCount}",
                                    queueItem.Name,
                                    storageConfig.Name,
                                    messageCount);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // A per-queue failure writes no record for that queue. Only the
                                // error text reaches the account record, and the queue's key is
                                // not marked seen this cycle.
                                accountExceptions.Queue[exceptionKey] = ex.Message;
                                this._logger.LogWarning(
                                    ex,
                                    "Error collecting data for queue '{QueueName}' in storage account '{StorageAccountName}'",
                                    queueItem.Name,
                                    accountName);
                            }
                        }

                        // Reports enabled specific entries that were neither listed nor excluded.
                        // Entries 'orders' and 'audit' with only 'orders' listed yield one
                        // not-found record, for 'audit'.
                        foreach (var missingQueueName in specificQueueNames.Except(foundSpecificQueues))
                        {
                            // The not-found record carries only identity and
                            // IsSpecificQueueNotFound, with no counts or thresholds, and it is
                            // marked seen like any other queue record.
                            var queueData = new QueueMonitoringData
                            {
                                QueueName = missingQueueName,
                                StorageAccountName = accountName,
                                ResourceGroupName = storageResourceGroupName,
                                SubscriptionDisplayName = subscription.DisplayName,
                                IsSpecificQueueNotFound = true
                            };

                            await this.WriteQueueDataAsync(writer, queueData, seenThisCycle, stoppingToken);

                            this._logger.LogWarning(
                                "Specific queue '{QueueName}' not found in storage account '{StorageAccountName}'",
                                missingQueueName,
                                storageConfig.Name);
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Account-level failures, such as client construction or listing errors,
                        // overwrite any per-queue message recorded earlier for the account. They
                        // write no queue records, so that account's queues count as unseen.
                        accountExceptions.Queue[exceptionKey] = ex.Message;
                        this._logger.LogWarning(
                            ex,
                            "Error collecting queue data for storage account '{StorageAccountName}' in subscription '{SubscriptionId}'",
                            accountName,
                            subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Credential, client or ARM listing failures, after retries, skip the whole
                // subscription for queues. They are logged but not stored in accountExceptions, so
                // account records show no queue error for them.
                this._logger.LogError(
                    ex,
                    "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting queues",
                    subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Collects Azure Storage Blob container data including name, container path, and blob list.
    /// </summary>
    private async Task CollectBlobDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        StorageAccountExceptions accountExceptions,
        CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Collecting blob container data from Azure Storage accounts...");

        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(this._logger);

        foreach (var subscription in this._monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            if (subscription.Storages == null || subscription.Storages.Count == 0)
            {
                continue;
            }

            try
            {
                var credential = AzureCredentialHelper.CreateCredential(
                    subscription.TenantId,
                    subscription.ClientId,
                    subscription.ClientSecret);
                var armClient = AzureCredentialHelper.CreateArmClient(credential);

                var armAccounts = await retryPolicy.ExecuteAsync(async ct =>
                    await GetArmStorageAccountsAsync(armClient, subscription.SubscriptionId, ct),
                    stoppingToken);

                foreach (var storageConfig in subscription.Storages.Where(sa => sa.Enabled))
                {
                    // Accounts without configured containers are skipped. Blob monitoring covers
                    // only listed containers, while queues are discovered by enumeration.
                    var blobContainers = storageConfig.BlobContainers;
                    if (blobContainers == null || blobContainers.Count == 0)
                    {
                        continue;
                    }

                    var accountName = storageConfig.AccountName;
                    var exceptionKey = StorageAccountExceptions.Key(subscription.SubscriptionId, accountName!);

                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        if (string.IsNullOrEmpty(accountName) || !armAccounts.TryGetValue(accountName, out var armAccount))
                        {
                            this._logger.LogWarning(
                                "Storage account '{StorageAccountName}' not found in subscription '{SubscriptionId}', skipping blob collection",
                                accountName,
                                subscription.SubscriptionId);
                            continue;
                        }

                        var storageResourceGroupName = armAccount.Id.ResourceGroupName?.ToLowerInvariant();
                        var blobServiceClient = new global::Azure.Storage.Blobs.BlobServiceClient(storageConfig.ConnectionString);

                        foreach (var blobContainerConfig in blobContainers.Where(blobContainer => blobContainer.Enabled))
                        {
                            // The display name falls back to the container name. The same value
                            // ends the tracking key, so changing the display name in config
                            // produces a new key and the old key ages out toward deletion.
                            var displayName = string.IsNullOrWhiteSpace(blobContainerConfig.DisplayName)
                                ? blobContainerConfig.Name
                                : blobContainerConfig.DisplayName;

                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                var containerClient = blobServiceClient.GetBlobContainerClient(blobContainerConfig.Name);

                                // A missing container becomes an ordinary exception, so the catch
                                // below writes an error record instead of an empty listing.
                                var exists = await containerClient.ExistsAsync(cancellationToken: stoppingToken);
                                if (!exists)
                                {
                                    throw new Exception("Blob Container: " + blobContainerConfig.Name + " does not exist.");
                                }

                                // A VirtualPath that is empty or '/' means the whole container;
                                // otherwise it is passed as a name prefix. For example, 'in/'
                                // lists both 'in/a.csv' and 'in/sub/b.csv'.
                                var prefix = string.IsNullOrWhiteSpace(blobContainerConfig.VirtualPath) || blobContainerConfig.VirtualPath == "/"
                                    ? null
                                    : blobContainerConfig.VirtualPath;

                                var blobInfoList = new List<StorageBlobInfo>();
                                // This is a flat listing with no traits or states, so metadata,
                                // tags, snapshots and deleted blobs are not requested.
                                await foreach (var blob in containerClient.GetBlobsAsync(global::Azure.Storage.Blobs.Models.BlobTraits.None, global::Azure.Storage.Blobs.Models.BlobStates.None, prefix, stoppingToken))
                                {
                                    var name = blob.Name;
                                    // The full path goes in FullName and the last segment in Name:
                                    // 'in/sub/b.csv' gives Name 'b.csv', and a name with no slash
                                    // is used as is. A missing content length is stored as 0.
                                    var lastSlash = name.LastIndexOf('/');
                                    blobInfoList.Add(new StorageBlobInfo
                                    {
                                        FullName = blob.Name,
                                        Name = lastSlash >= 0 ? name[(lastSlash + 1)..] : name,
                                        LastModifiedDate = blob.Properties.LastModified,
                                        CreateDate = blob.Properties.CreatedOn,
                                        Size = blob.Properties.ContentLength ?? 0
                                    });
                                }

                                // Filtering happens after the full listing, so BlobCount reports
                                // the filtered count, not the number of blobs in the container.
                                blobInfoList = StorageFilterHelper.FilterBlobsList(blobInfoList, blobContainerConfig);

                                var blobData = new BlobMonitoringData
                                {
                                    ContainerName = blobContainerConfig.Name,
                                    DisplayName = displayName,
                                    Description = blobContainerConfig.Description,
                                    StorageAccountName = accountName,
                                    ResourceGroupName = storageResourceGroupName,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    BlobCount = blobInfoList.Count,
                                    StorageBlob = blobInfoList,
                                    WarningTimeSpan = blobContainerConfig.WarningTimeSpan,
                                    ErrorTimeSpan = blobContainerConfig.ErrorTimeSpan,
                                    TimeEvaluationType = blobContainerConfig.TimeEvaluationType,
                                    CountWarningLimit = blobContainerConfig.CountWarningLimit,
                                    CountErrorLimit = blobContainerConfig.CountErrorLimit,
                                };

                                await this.WriteBlobDataAsync(writer, blobData, seenThisCycle, stoppingToken);

                                this._logger.LogDebug(
                                    "Collected blob data for container '{ContainerName}' in storage account '{StorageAccountName}': BlobCount={BlobCount}",
                                    blobContainerConfig.Name,
                                    accountName,
                                    blobInfoList.Count);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // Besides recording the error text for the account record, an
                                // error record is written with the same display name. It keeps the
                                // container's tracking key alive, so a container that keeps
                                // failing is not deleted.
                                accountExceptions.Blob[exceptionKey] = ex.Message;
                                this._logger.LogWarning(
                                    ex,
                                    "Error collecting data for blob container '{ContainerName}' in storage account '{StorageAccountName}'",
                                    blobContainerConfig.Name,
                                    accountName);

                                var errorBlobData = new BlobMonitoringData
                                {
                                    ContainerName = blobContainerConfig.Name,
                                    DisplayName = displayName,
                                    Description = blobContainerConfig.Description,
                                    StorageAccountName = accountName,
                                    ResourceGroupName = storageResourceGroupName,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    BlobCount = 0,
                                    StorageBlob = null,
                                    BlobException = ex,
                                    WarningTimeSpan = blobContainerConfig.WarningTimeSpan,
                                    ErrorTimeSpan = blobContainerConfig.ErrorTimeSpan,
                                    TimeEvaluationType = blobContainerConfig.TimeEvaluationType,
                                    CountWarningLimit = blobContainerConfig.CountWarningLimit,
                                    CountErrorLimit = blobContainerConfig.CountErrorLimit,
                                };

                                await this.WriteBlobDataAsync(writer, errorBlobData, seenThisCycle, stoppingToken);
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // An account-level failure writes no container records, so every container
                        // of that account counts as unseen this cycle.
                        accountExceptions.Blob[exceptionKey] = ex.Message;
                        this._logger.LogWarning(
                            ex,
                            "Error collecting blob data for storage account '{StorageAccountName}' in subscription '{SubscriptionId}'",
                            accountName,
                            subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(
                    ex,
                    "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting blobs",
                    subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Collects Azure Storage File Share data including name, folder path, and file list.
    /// </summary>
    private async Task CollectFileShareDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        StorageAccountExceptions accountExceptions,
        CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Collecting file share data from Azure Storage accounts...");

        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(this._logger);

        foreach (var subscription in this._monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            if (subscription.Storages == null || subscription.Storages.Count == 0)
            {
                continue;
            }

            try
            {
                var credential = AzureCredentialHelper.CreateCredential(
                    subscription.TenantId,
                    subscription.ClientId,
                    subscription.ClientSecret);
                var armClient = AzureCredentialHelper.CreateArmClient(credential);

                var armAccounts = await retryPolicy.ExecuteAsync(async ct =>
                    await GetArmStorageAccountsAsync(armClient, subscription.SubscriptionId, ct),
                    stoppingToken);

                foreach (var storageConfig in subscription.Storages.Where(sa => sa.Enabled))
                {
                    var fileShares = storageConfig.FileShares;
                    if (fileShares == null || fileShares.Count == 0)
                    {
                        continue;
                    }

                    var accountName = storageConfig.AccountName;
                    // Computed before the try so the per-share and per-account catch blocks record
                    // errors under the same key.
                    var exceptionKey = StorageAccountExceptions.Key(subscription.SubscriptionId, accountName!);

                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        if (string.IsNullOrEmpty(accountName) || !armAccounts.TryGetValue(accountName, out var armAccount))
                        {
                            this._logger.LogWarning(
                                "Storage account '{StorageAccountName}' not found in subscription '{SubscriptionId}', skipping file share collection",
                                accountName,
                                subscription.SubscriptionId);
                            continue;
                        }

                        var storageResourceGroupName = armAccount.Id.ResourceGroupName?.ToLowerInvariant();
                        var shareServiceClient = new global::Azure.Storage.Files.Shares.ShareServiceClient(storageConfig.ConnectionString);

                        foreach (var fileShareConfig in fileShares.Where(fileShare => fileShare.Enabled))
                        {
                            var displayName = string.IsNullOrWhiteSpace(fileShareConfig.DisplayName)
                                ? fileShareConfig.Name
                                : fileShareConfig.DisplayName;

                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                // A blank share name is skipped without writing any record, so
                                // such an entry is never tracked.
                                var shareName = fileShareConfig.Name;
                                if (string.IsNullOrWhiteSpace(shareName))
                                {
                                    continue;
                                }

                                var shareClient = shareServiceClient.GetShareClient(shareName);
                                // Without a Folder setting the walk starts at the share root;
                                // otherwise it starts at that directory, given as a path inside
                                // the share.
                                var directoryClient = string.IsNullOrWhiteSpace(fileShareConfig.Folder)
                                    ? shareClient.GetRootDirectoryClient()
                                    : shareClient.GetDirectoryClient(fileShareConfig.Folder);

                                var fileInfoList = new List<StorageFileInfo>();
                                // Fills fileInfoList in place starting at depth 0. A file whose
                                // properties fail is skipped inside the walk instead of failing
                                // the whole share.
                                await this.CollectFilesRecursiveAsync(directoryClient, fileInfoList, fileShareConfig, 0, stoppingToken);

                                // As with blobs, FileCount reflects the filtered list.
                                fileInfoList = StorageFilterHelper.FilterFiles(fileInfoList, fileShareConfig);

                                var fileShareData = new FileShareMonitoringData
                                {
                                    ShareName = shareName,
                                    DisplayName = displayName,
                                    Description = fileShareConfig.Description,
                                    StorageAccountName = accountName,
                                    ResourceGroupName = storageResourceGroupName,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    Folder = fileShareConfig.Folder,
                                    FileCount = fileInfoList.Count,
                                    Files = fileInfoList,
                                    WarningTimeSpan = fileShareConfig.WarningTimeSpan,
                                    ErrorTimeSpan = fileShareConfig.ErrorTimeSpan,
                                    TimeEvaluationType = fileShareConfig.TimeEvaluationType,
                                    CountWarningLimit = fileShareConfig.CountWarningLimit,
                                    CountErrorLimit = fileShareConfig.CountErrorLimit,
                                };

                                await this.WriteFileShareDataAsync(writer, fileShareData, seenThisCycle, stoppingToken);

                                this._logger.LogDebug(
                                    "Collected file share data for '{ShareName}' in storage account '{StorageAccountName}': FileCount={FileCount}",
                                    shareName,
                                    accountName,
                                    fileInfoList.Count);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // A missing share or folder surfaces here from the first listing
                                // call. The error record that follows shares the success record's
                                // tracking key, keeping the share tracked while it fails.
                                accountExceptions.File[exceptionKey] = ex.Message;
                                this._logger.LogWarning(
                                    ex,
                                    "Error collecting data for file share '{ShareName}' in storage account '{StorageAccountName}'",
                                    fileShareConfig.Name,
                                    accountName);

                                var errorFileShareData = new FileShareMonitoringData
                                {
                                    ShareName = fileShareConfig.Name,
                                    DisplayName = displayName,
                                    Description = fileShareConfig.Description,
                                    StorageAccountName = accountName,
                                    ResourceGroupName = storageResourceGroupName,
                                    SubscriptionDisplayName = subscription.DisplayName,
                                    Folder = fileShareConfig.Folder,
                                    FileCount = 0,
                                    Files = null,
                                    FileException = ex,
                                    WarningTimeSpan = fileShareConfig.WarningTimeSpan,
                                    ErrorTimeSpan = fileShareConfig.ErrorTimeSpan,
                                    TimeEvaluationType = fileShareConfig.TimeEvaluationType,
                                    CountWarningLimit = fileShareConfig.CountWarningLimit,
                                    CountErrorLimit = fileShareConfig.CountErrorLimit,
                                };

                                await this.WriteFileShareDataAsync(writer, errorFileShareData, seenThisCycle, stoppingToken);
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // An account-level failure writes no share records, so the account's
                        // shares count as unseen this cycle.
                        accountExceptions.File[exceptionKey] = ex.Message;
                        this._logger.LogWarning(
                            ex,
                            "Error collecting file share data for storage account '{StorageAccountName}' in subscription '{SubscriptionId}'",
                            accountName,
                            subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(
                    ex,
                    "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting file shares",
                    subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Recursively collects files from a share directory.
    /// </summary>
    private async Task CollectFilesRecursiveAsync(
        global::Azure.Storage.Files.Shares.ShareDirectoryClient directoryClient,
        List<StorageFileInfo> fileInfoList,
        FileShareSettings settings,
        int currentDepth,
        CancellationToken stoppingToken)
    {
        // Enumerates one directory level and descends into each subdirectory as soon as it is met.
        // The order of fileInfoList therefore follows this depth-first walk.
        await foreach (var item in directoryClient.GetFilesAndDirectoriesAsync(cancellationToken: stoppingToken))
        {
            stoppingToken.ThrowIfCancellationRequested();

            if (item.IsDirectory)
            {
                // A MaxDepth below 0 means unlimited depth. Otherwise descent happens only while
                // currentDepth < MaxDepth: with 1 the start folder's children are read but not
                // their children, and with 0 no subfolders are read. IncludeChildFolders set to
                // false disables descent entirely.
                if (settings.IncludeChildFolders && (settings.MaxDepth < 0 || currentDepth < settings.MaxDepth))
                {
                    if (!string.IsNullOrWhiteSpace(settings.ExcludeFolderPattern))
                    {
                        try
                        {
                            // The pattern is matched against the folder's own name, not its path,
                            // ignoring case; a match skips that folder's whole subtree.
                            if (Regex.IsMatch(item.Name, settings.ExcludeFolderPattern, RegexOptions.IgnoreCase))
                            {
                                continue;
                            }
                        }
                        catch (RegexParseException)
                        {
                            // An invalid pattern only logs, once for every directory met, and the
                            // folder is then descended into as if it did not match.
                            this._logger.LogWarning(
                                "Invalid ExcludeFolderPattern regex: '{Pattern}'",
                                settings.ExcludeFolderPattern);
                        }
                    }

                    var subdirectoryClient = directoryClient.GetSubdirectoryClient(item.Name);
                    await this.CollectFilesRecursiveAsync(subdirectoryClient, fileInfoList, settings, currentDepth + 1, stoppingToken);
                }
            }
            else
            {
                try
                {
                    var fileClient = directoryClient.GetFileClient(item.Name);
                    // One properties call per file supplies the size, last-modified time and SMB
                    // creation time.
                    var properties = await fileClient.GetPropertiesAsync(stoppingToken);

                    // Only the file name is stored, not its folder path inside the share.
                    fileInfoList.Add(new StorageFileInfo
                    {
                        Name = item.Name,
                        Size = properties.Value.ContentLength,
                        LastModifiedDate = properties.Value.LastModified,
                        CreateDate = properties.Value.SmbProperties.FileCreatedOn
                    });
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    this._logger.LogWarning(
                        ex,
                        "Error getting file properties for '{FileName}', skipping",
                        item.Name);
                }
            }
        }
    }

    /// <summary>
    /// Writes queue monitoring data to the channel.
    /// </summary>
    protected async Task WriteQueueDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        QueueMonitoringData queueData,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        // Each record is sent in its own message with a one-element list.
        var metadata = new StorageMonitoringUnionType
        {
            Queues = [queueData]
        };

        MonitorUnionType monitorData = new()
        {
            Type = SourceType.MonitoringStorageQueue,
            StorageMonitoringType = metadata,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
        };

        // The key is marked seen only after the write succeeds; a failed write leaves the resource
        // counted as unseen.
        await writer.WriteAsync(monitorData, stoppingToken);

        // An example key is 'Queue>>>Prod>>>rg1>>>acct>>>orders': five segments in the order
        // ProcessMissingResourcesAsync reads them back.
        var resourceKey = $"Queue{KeySeparator}{queueData.SubscriptionDisplayName}{KeySeparator}{queueData.ResourceGroupName}{KeySeparator}{queueData.StorageAccountName}{KeySeparator}{queueData.QueueName}";
        this.MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Writes blob container monitoring data to the channel.
    /// </summary>
    protected async Task WriteBlobDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        BlobMonitoringData blobData,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        var metadata = new StorageMonitoringUnionType
        {
            Blobs = [blobData]
        };

        MonitorUnionType monitorData = new()
        {
            Type = SourceType.MonitoringStorageBlob,
            StorageMonitoringType = metadata,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
        };

        await writer.WriteAsync(monitorData, stoppingToken);

        // The last segment is the display name when set, otherwise the container name.
        // ProcessMissingResourcesAsync later uses that segment as both names.
        var resourceKey = $"Blob{KeySeparator}{blobData.SubscriptionDisplayName}{KeySeparator}{blobData.ResourceGroupName}{KeySeparator}{blobData.StorageAccountName}{KeySeparator}{(string.IsNullOrEmpty(blobData.DisplayName) ? blobData.ContainerName : blobData.DisplayName)}";
        this.MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Writes file share monitoring data to the channel.
    /// </summary>
    protected async Task WriteFileShareDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        FileShareMonitoringData fileShareData,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        var metadata = new StorageMonitoringUnionType
        {
            FileShares = [fileShareData]
        };

        MonitorUnionType monitorData = new()
        {
            Type = SourceType.MonitoringStorageFile,
            StorageMonitoringType = metadata,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
        };

        await writer.WriteAsync(monitorData, stoppingToken);

        // Uses the same five-segment layout as the blob key, ending with the display name when set
        // and otherwise the share name.
        var resourceKey = $"FileShare{KeySeparator}{fileShareData.SubscriptionDisplayName}{KeySeparator}{fileShareData.ResourceGroupName}{KeySeparator}{fileShareData.StorageAccountName}{KeySeparator}{(string.IsNullOrEmpty(fileShareData.DisplayName) ? fileShareData.ShareName : fileShareData.DisplayName)}";
        this.MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Writes storage account monitoring data to the channel.
    /// </summary>
    protected async Task WriteStorageAccountDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        StorageAccountData storageAccountData,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        var metadata = new StorageMonitoringUnionType
        {
            StorageAccounts = [storageAccountData]
        };

        MonitorUnionType monitorData = new()
        {
            Type = SourceType.MonitoringStorageAccount,
            StorageMonitoringType = metadata,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
        };

        await writer.WriteAsync(monitorData, stoppingToken);

        // The key has five segments: type, subscription display name, resource group, account name
        // (or display name when the account name is empty), and display name. The last two become
        // AccountName and DisplayName in a deletion message.
        var resourceKey = $"StorageAccount{KeySeparator}{storageAccountData.SubscriptionDisplayName}{KeySeparator}{storageAccountData.ResourceGroupName}{KeySeparator}{(string.IsNullOrEmpty(storageAccountData.AccountName) ? storageAccountData.DisplayName : storageAccountData.AccountName)}{KeySeparator}{storageAccountData.DisplayName}";
        this.MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Checks if a queue name matches any of the configured exclude filters.
    /// </summary>
    /// <param name="queueName">The queue name to check.</param>
    /// <param name="excludeFilters">List of exclude filters to check against.</param>
    /// <returns>True if the queue should be excluded; otherwise, false.</returns>
    private bool IsQueueExcluded(string queueName, List<QueueExcludeFilter> excludeFilters)
    {
        // Disabled or blank filters are ignored, and the first filter that matches decides.
        foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
        {
            try
            {
                // Matched case-sensitively and without anchors, so a filter 'tmp' excludes 'tmp-1'
                // and 'old-tmp' but not 'TMP'.
                if (Regex.IsMatch(queueName, filter.Filter))
                {
                    return true;
                }
            }
            catch (System.Text.RegularExpressions.RegexParseException)
            {
                // An invalid pattern is logged on every check and treated as not matching, so
                // evaluation moves on to the next filter.
                this._logger.LogWarning(
                    "Invalid queue exclude filter regex: '{Filter}'",
                    filter.Filter);
            }
        }

        return false;
    }

    /// <summary>
    /// Reloads the collector configuration after a settings update.
    /// </summary>
    /// <param name="settings">The updated agent settings containing new configuration.</param>
    /// <param name="stoppingToken">Cancellation token for the operation.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Only configuration is replaced and the tracking maps are kept. Resources dropped from
        // the new config stop being marked seen and receive deletion messages after
        // DELETION_THRESHOLD further cycles.
        this._monitoringConfig = settings.Monitoring;
        this._globalInterval = settings.Monitoring.IntervalInSeconds;

        // Clear stale cached action discovery results after config change.
        this._actionCacheInvalidator?.InvalidateCategoryFamilies("storage");

        this._logger.LogInformation("Azure Storage monitor data collector configuration reloaded.");
    }

    /// <summary>
    /// Resets tracking data for a specific configuration (subscription in Storage case) to force resending.
    /// </summary>
    /// <param name="id">The ID (GUID) of the subscription whose tracking data should be reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // Guid.ToString() yields the lowercase hyphenated form, and Contains is a case-sensitive
        // substring search. Only keys containing that exact text are reset, and they are set to
        // DateTime.MinValue rather than removed.
        var keysToReset = this._lastProcessedTime.Keys.Where(k => k.Contains(id.ToString())).ToList();
        foreach (var key in keysToReset)
        {
            this._lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Marks a resource as seen in the current monitoring cycle for delta detection.
    /// </summary>
    /// <param name="key">The composite key identifying the resource.</param>
    /// <param name="seenThisCycle">Thread-safe collection tracking seen resources in the current cycle.</param>
    private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
    {
        // Adds the key to this cycle's bag and resets its miss count to 0, inserting it if it is
        // new.
        seenThisCycle.Add(key);
        this._lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    /// <summary>
    /// Processes resources that were not seen in the current cycle and marks them for deletion after threshold.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        var toDelete = new List<string>();

        // Iterates a snapshot, so entries can be updated and removed during the pass.
        foreach (var kvp in this._lastSeenResources.ToArray())
        {
            var key = kvp.Key;
            if (!seenThisCycle.Contains(key))
            {
                // Increments the miss count. A key last seen two cycles ago now goes from 1 to 2,
                // and reaches the threshold of 3 on its next miss.
                var count = this._lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                if (count >= DELETION_THRESHOLD)
                {
                    toDelete.Add(key);
                    this._logger.LogInformation(
                        "Storage: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key,
                        count);
                }
            }
        }

        // Each deletion is handled separately. A failure is logged and the key stays tracked, so
        // its count keeps rising and the deletion is retried on the next cycle.
        foreach (var key in toDelete)
        {
            try
            {
                // Splits on the three-character separator; the segments come back in the order the
                // Write methods built them.
                var parts = key.Split(KeySeparator);
                // A key with fewer than two segments is skipped but left in tracking.
                if (parts.Length < 2) continue;

                var resourceType = parts[0];

                this._logger.LogInformation(
                    "Storage: Sending deletion message for '{Key}'",
                    key);

                // The deletion message carries Delete together with a one-element list that names
                // the resource as it was reported.
                var metadata = new StorageMonitoringUnionType
                {
                    Delete = true
                };

                SourceType sourceType;

                switch (resourceType)
                {
                    case "StorageAccount":
                        // Too few segments route to default, which drops the key without sending
                        // anything.
                        if (parts.Length < 4) { goto default; }
                        // Segment 1 holds the subscription display name, not an id, and goes back
                        // into SubscriptionDisplayName.
                        var accountSubId = parts[1];
                        var accountRgName = parts[2];
                        var accountName = parts[3];
                        // Falls back to the account name when the display-name segment is absent.
                        var accountDisplayName = parts.Length >= 5 ? parts[4] : accountName;

                        metadata.StorageAccounts = [new StorageAccountData
                        {
                            AccountName = accountName,
                            DisplayName = accountDisplayName,
                            ResourceGroupName = accountRgName,
                            SubscriptionDisplayName = accountSubId
                        }];
                        sourceType = SourceType.MonitoringStorageAccount;
                        break;

                    case "Queue":
                        // Queue, blob and file-share keys need five segments: type, subscription
                        // display name, resource group, account and name.
                        if (parts.Length < 5) { goto default; }
                        var queueSubId = parts[1];
                        var queueRgName = parts[2];
                        var queueAccountName = parts[3];
                        var queueName = parts[4];

                        metadata.Queues = [new QueueMonitoringData
                        {
                            QueueName = queueName,
                            StorageAccountName = queueAccountName,
                            ResourceGroupName = queueRgName,
                            SubscriptionDisplayName = queueSubId
                        }];
                        sourceType = SourceType.MonitoringStorageQueue;
                        break;

                    case "Blob":
                        if (parts.Length < 5) { goto default; }
                        var blobSubId = parts[1];
                        var blobRgName = parts[2];
                        var blobAccountName = parts[3];
                        var containerName = parts[4];

                        metadata.Blobs = [new BlobMonitoringData
                        {
                            // The key keeps only one name, so both ContainerName and DisplayName
                            // get it; for a container with a display name this is the display
                            // name.
                            ContainerName = containerName,
                            DisplayName = containerName,
                            StorageAccountName = blobAccountName,
                            ResourceGroupName = blobRgName,
                            SubscriptionDisplayName = blobSubId
                        }];
                        sourceType = SourceType.MonitoringStorageBlob;
                        break;

                    case "FileShare":
                        if (parts.Length < 5) { goto default; }
                        var fileSubId = parts[1];
                        var fileRgName = parts[2];
                        var fileAccountName = parts[3];
                        var shareName = parts[4];

                        metadata.FileShares = [new FileShareMonitoringData
                        {
                            // As with blobs, the single name segment fills both ShareName and
                            // DisplayName and may hold the configured display name.
                            ShareName = shareName,
                            DisplayName = shareName,
                            StorageAccountName = fileAccountName,
                            ResourceGroupName = fileRgName,
                            SubscriptionDisplayName = fileSubId
                        }];
                        sourceType = SourceType.MonitoringStorageFile;
                        break;

                    default:
                        this._logger.LogWarning(
                            "Storage: Unknown resource type '{ResourceType}' in key '{Key}'",
                            resourceType,
                            key);
                        // Unknown or short keys are removed from tracking so they are not examined
                        // again in every cycle.
                        this._lastSeenResources.TryRemove(key, out _);
                        continue;
                }

                // Wrapped in the same message shape as regular records, so the consumer routes the
                // deletion by Type.
                var data = new MonitorUnionType
                {
                    Type = sourceType,
                    StorageMonitoringType = metadata,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
                };

                await writer.WriteAsync(data, stoppingToken);

                // Removed from tracking only after the deletion message is written, so a failed
                // write keeps the key for a retry.
                this._lastSeenResources.TryRemove(key, out _);

                this._logger.LogDebug(
                    "Storage: Removed '{Key}' from tracking dictionary after deletion",
                    key);
            }
            catch (Exception ex)
            {
                // Catches everything, cancellation included, so the remaining deletions are still
                // attempted; each later write then fails on the same cancelled token.
                this._logger.LogError(
                    ex,
                    "Storage: Error processing deletion for '{Key}'",
                    key);
            }
        }
    }
}
