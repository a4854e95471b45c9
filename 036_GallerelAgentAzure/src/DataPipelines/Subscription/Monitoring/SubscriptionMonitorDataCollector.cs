/*
 * Polls each enabled configured subscription, and its enabled resource groups, through Azure
 * Resource Manager on every call to GetDataAsync, and writes one channel message per item,
 * including not-found and error results. GetDataAsync runs the subscription pass and then the
 * resource-group pass. Both passes hand each result to a write helper that records a string key
 * for the item in a per-cycle bag and resets its miss counter in a dictionary kept across cycles.
 * The first call ends with an initial-collection-complete marker. Every later call ends instead by
 * raising the counter of each key not written that cycle, and sends a single delete message once a
 * counter reaches three. Reload swaps the configuration between cycles.
 */
using Azure.Identity;
using Azure.ResourceManager;
using SubscriptionResource = Azure.ResourceManager.Resources.SubscriptionResource;
using Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring.Models;
using Gallerel.Agent.Azure.Resilience;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Microsoft.Extensions.Options;
using Polly;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.Azure.DataPipelines.Subscription.Monitoring;

using Microsoft.Extensions.Logging;

/// <summary>
/// Implements the IDataCollector interface to collect Azure Subscription state data periodically.
/// </summary>
public class SubscriptionMonitorDataCollector : Gallerel.Libraries.Agent.Abstractions.IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Typed logger shared by every pass, including the deletion pass.
    /// </summary>
    private readonly ILogger<SubscriptionMonitorDataCollector> _logger;
    /// <summary>
    /// Replaced as a whole by Reload, so each pass reads whatever subscription list is current when
    /// its loop starts.
    /// </summary>
    private Gallerel.Agent.Azure.Settings.Monitoring _monitoringConfig;
    /// <summary>
    /// Interval in seconds, stamped as ResourceUpdateInterval on every message this class writes,
    /// including deletion and initial-completion messages.
    /// </summary>
    private int _globalInterval;
    /// <summary>
    /// Set after the first GetDataAsync call, whether that call succeeded or failed; until then no
    /// deletion processing runs.
    /// </summary>
    private bool _initialCollectionComplete = false;
    /// <summary>
    /// Filled on every successful subscription read, mapping the configured display name and id to
    /// the name Azure reports.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// A key is deleted on the third consecutive missed cycle: seen gives 0, then misses give 1, 2
    /// and 3, and the delete message goes out when the count reaches 3.
    /// </summary>
    private const int DELETION_THRESHOLD = 3; // How many cycles until we send deletion

    // Separator for dictionary keys to avoid collisions
    // Key format: "Subscription>>>subscriptionId>>>tenantId>>>settingsDisplayName>>>subscriptionName"
    // or "ResourceGroup>>>subscriptionId>>>subscriptionDisplayName>>>resourceGroupName"
    private const string KeySeparator = ">>>";

    // Track resources seen in each cycle to detect deletions
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
    /// <summary>
    /// Within this class only ResetLastProcessedTimeForConfiguration reads or writes this
    /// dictionary, and it only overwrites existing entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    /// <summary>
    /// Optional; when null, Reload skips cache invalidation.
    /// </summary>
    private readonly IAzureActionCacheInvalidator? _actionCacheInvalidator;

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="options">Options for accessing client settings.</param>
    /// <param name="subscriptionDisplayNameCache">Cache for subscription display names to resolve LogicAppStandard host.json.</param>
    /// <param name="actionCacheInvalidator">Optional cache invalidator for subscription-scoped action caches.</param>
    public SubscriptionMonitorDataCollector(
        ILogger<SubscriptionMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzureActionCacheInvalidator? actionCacheInvalidator = null)
    {
        // All of these dependencies are held for the life of the collector.
        _logger = logger;
        _actionCacheInvalidator = actionCacheInvalidator;
        // The options value is read once here, and later settings changes reach this instance only
        // through Reload.
        _monitoringConfig = options.Value.Monitoring;
        _globalInterval = _monitoringConfig.IntervalInSeconds;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
    }

    /// <summary>
    /// Asynchronously collects Azure Subscription and Resource Group data and writes it to the provided output channel.
    /// Includes deletion detection by tracking which resources were seen in this cycle.
    /// </summary>
    /// <param name="writer">Output channel for writing collected monitoring data.</param>
    /// <param name="stoppingToken">Token observed for cooperative cancellation.</param>
    /// <returns>True if collection succeeds; otherwise, false.</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, System.Threading.CancellationToken stoppingToken)
    {
        // Track what resources we see in this cycle
        var seenThisCycle = new System.Collections.Concurrent.ConcurrentBag<string>();

        // Any exception from either pass, cancellation included, ends in the catch below and
        // yields false, but the finally block still runs.
        try
        {
            // Collect subscription data
            await CollectSubscriptionDataAsync(writer, seenThisCycle, stoppingToken);

            // Collect resource group data
            await CollectResourceGroupDataAsync(writer, seenThisCycle, stoppingToken);

            // The subscription pass always completes before the resource-group pass starts, so
            // subscription messages for a cycle precede resource-group messages on the channel.
            return true;
        }
        catch (Exception ex)
        {
            // Per-item failures are caught inside the passes, so reaching here means a pass
            // stopped early, usually through cancellation or a failed channel write.
            _logger.LogError(ex, "An error occurred while collecting Azure Subscription and Resource Group data.");
            // Items the stopped cycle never reached are absent from the bag and will count as
            // missed in the finally block below.
            return false;
        }
        finally
        {
            // On the first call the marker below replaces the deletion check, so no counter can
            // rise before every item has had one chance to be seen.
            if (!_initialCollectionComplete)
            {
                // The marker carries empty subscription and resource-group lists, so consumers
                // receive only the completion flag and the interval from it.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringSubscription,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                    SubscriptionMonitoringType = new SubscriptionMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        Subscriptions = new List<SubscriptionData>(),
                        ResourceGroups = new List<ResourceGroupData>()
                    }
                }, stoppingToken);

                // The flag is set only after the marker write succeeds; if that write throws, the
                // next call sends the marker again.
                _initialCollectionComplete = true;
                // Logged once per collector instance, unless the marker write failed.
                _logger.LogInformation("Initial collection cycle for Azure Subscription and Resource Group monitoring completed.");
            }
            else
            {
                // Process deletions at the END of each cycle
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Collects Subscription state data from configured Azure Subscriptions.
    /// </summary>
    private async Task CollectSubscriptionDataAsync(ChannelWriter<MonitorUnionType> writer, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle, System.Threading.CancellationToken stoppingToken)
    {
        // Each enabled subscription is read independently, and one failing subscription does not
        // stop the others.
        _logger.LogDebug("Collecting Subscription state data from Azure...");

        // A fresh retry policy is built on each pass; its retry rules live in
        // AzureResiliencePolicies.
        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(_logger);

        // Disabled subscriptions are skipped entirely, so their keys from earlier cycles go unseen
        // and move toward deletion.
        foreach (var subscription in _monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            // The catch order matters: stop-driven failures are rethrown before the general
            // handler can turn them into error messages.
            try
            {
                // Check for cancellation early
                stoppingToken.ThrowIfCancellationRequested();

                // Use the shared Azure credentials
                var credential = AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
                // A new client secret credential and ArmClient are built for every subscription on
                // every cycle, from that subscription's own tenant, client id and secret.
                var client = AzureCredentialHelper.CreateArmClient(credential);

                // Get subscription resource
                var subscriptionResource = client.GetSubscriptionResource(SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId));
                // Polly passes stoppingToken into the delegate as ct, so each attempt made by the
                // retry policy observes cancellation.
                var response = await retryPolicy.ExecuteAsync(
                    async (ct) => await subscriptionResource.GetAsync(ct),
                    stoppingToken);

                // The reported fields come from Azure's data; only the id and the configured
                // display name come from settings.
                var subscriptionResourceData = response.Value.Data;

                // TenantId, State and SpendingLimit may be null here, and a null becomes an empty
                // segment when the tracking key is built.
                var subscriptionData = new SubscriptionData
                {
                    SubscriptionId = subscription.SubscriptionId,
                    SubscriptionName = subscriptionResourceData.DisplayName,
                    SettingsDisplayName = subscription.DisplayName,
                    TenantId = subscriptionResourceData.TenantId?.ToString(),
                    State = subscriptionResourceData.State?.ToString(),
                    SpendingLimit = subscriptionResourceData.SubscriptionPolicies?.SpendingLimit?.ToString(),
                    AuthorizationSource = subscriptionResourceData.AuthorizationSource,
                    CollectedAtUtc = DateTimeOffset.UtcNow
                };

                // Cache the subscription name for LogicAppStandard host.json resolution
                _subscriptionDisplayNameCache.CacheSubscriptionName(
                    subscription.DisplayName,
                    subscription.SubscriptionId,
                    subscriptionResourceData.DisplayName);

                // Writing also marks the key as seen, keyed partly on the Azure-reported name, so
                // a rename in Azure produces a new key and the old key ages toward deletion.
                await WriteSubscriptionDataAsync(writer, subscriptionData, seenThisCycle, stoppingToken);

                // A key left by an earlier error result under the same name is replaced by the
                // entry written above, so it is no longer tracked. Under another name it still
                // ages toward deletion, which removes that stale entry.
                var successKey = $"Subscription{KeySeparator}{subscriptionData.SubscriptionId}{KeySeparator}{subscriptionData.TenantId}{KeySeparator}{subscriptionData.SettingsDisplayName}{KeySeparator}{subscriptionData.SubscriptionName}";
                var errorPathKey = $"Subscription{KeySeparator}{subscription.SubscriptionId}{KeySeparator}{subscription.TenantId}{KeySeparator}{subscription.DisplayName}{KeySeparator}{subscription.DisplayName}";
                if (errorPathKey != successKey && subscriptionData.SubscriptionName == subscription.DisplayName)
                {
                    _lastSeenResources.TryRemove(errorPathKey, out _);
                }

                // Only logged after the channel write has returned.
                _logger.LogDebug("Collected subscription data for '{SubscriptionName}' ({SubscriptionId}): State={State}",
                    subscriptionData.SubscriptionName, subscriptionData.SubscriptionId, subscriptionData.State);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Propagate cancellation - don't log as error
                throw;
            }
            catch (Exception) when (stoppingToken.IsCancellationRequested)
            {
                // Cancellation occurred - propagate it
                stoppingToken.ThrowIfCancellationRequested();
                throw;
            }
            catch (Exception ex)
            {
                // Reaching this handler means the failure was not caused by stopping, so the
                // subscription is still reported with HasException set and its message text.
                _logger.LogError(ex, "Error collecting subscription data for '{SubscriptionName}' ({SubscriptionId})",
                    subscription.DisplayName, subscription.SubscriptionId);

                // The fallback uses the configured display name and tenant id, so this key differs
                // from the success-path key whenever Azure's name or tenant differs, and the two
                // forms are tracked separately.
                var subscriptionData = new SubscriptionData
                {
                    SubscriptionId = subscription.SubscriptionId,
                    SubscriptionName = subscription.DisplayName,
                    SettingsDisplayName = subscription.DisplayName,
                    TenantId = subscription.TenantId,
                    HasException = true,
                    ExceptionMessage = ex.Message,
                    CollectedAtUtc = DateTimeOffset.UtcNow
                };

                // An error result still counts as seen, so a subscription that keeps failing never
                // reaches the deletion threshold.
                await WriteSubscriptionDataAsync(writer, subscriptionData, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Collects Resource Group existence data from configured Azure Subscriptions.
    /// </summary>
    private async Task CollectResourceGroupDataAsync(ChannelWriter<MonitorUnionType> writer, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle, System.Threading.CancellationToken stoppingToken)
    {
        // Resource groups are checked by name per subscription, and each check reports exists, not
        // found, or error.
        _logger.LogDebug("Collecting Resource Group existence data from Azure...");

        // Separate policy instance from the subscription pass, built the same way.
        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(_logger);

        foreach (var subscription in _monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            // A subscription with a null or empty group list writes nothing in this pass.
            if (subscription.ResourceGroups == null || subscription.ResourceGroups.Count == 0)
            {
                continue; // No resource groups to check for this subscription
            }

            // The outer try covers client setup; each group check has its own try inside.
            try
            {
                // Use the shared Azure credentials
                var credential = AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
                // Built again here rather than reused from the subscription pass, since each pass
                // loops over the configuration separately.
                var client = AzureCredentialHelper.CreateArmClient(credential);

                // Get subscription resource once
                var subscriptionResource = client.GetSubscriptionResource(SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId));
                // The collection is obtained once and shared by every group lookup for this
                // subscription.
                var resourceGroupCollection = subscriptionResource.GetResourceGroups();

                // Disabled groups write nothing, so their keys age toward deletion like removed
                // ones.
                foreach (var rgSettings in subscription.ResourceGroups.Where(rg => rg.Enabled))
                {
                    // The handlers run in order: rethrow on stop, treat HTTP 404 as not found,
                    // convert other failures during stop into cancellation, and otherwise report
                    // an error result.
                    try
                    {
                        // Check for cancellation early
                        stoppingToken.ThrowIfCancellationRequested();

                        // Check if resource group exists using retry policy
                        var response = await retryPolicy.ExecuteAsync(
                            async (ct) => await resourceGroupCollection.GetAsync(rgSettings.Name, ct),
                            stoppingToken);
                        // Reaching this line means the group lookup succeeded, and the group is
                        // reported with Exists set to true.
                        var rgResource = response.Value;
                        var rgAzureData = rgResource.Data;

                        // SubscriptionDisplayName comes from settings, so the key for a group
                        // stays stable even if Azure renames the subscription.
                        var resourceGroupData = new ResourceGroupData
                        {
                            ResourceGroupName = rgSettings.Name,
                            SubscriptionId = subscription.SubscriptionId,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Exists = true,
                            ProvisioningState = rgAzureData.ResourceGroupProvisioningState,
                            Location = rgAzureData.Location.Name,
                            ManagedBy = rgAzureData.ManagedBy,
                            ClientId = subscription.ClientId,
                            CollectedAtUtc = DateTimeOffset.UtcNow
                        };

                        // Marks the key ResourceGroup, subscription id, configured display name
                        // and group name as seen.
                        await WriteResourceGroupDataAsync(writer, resourceGroupData, seenThisCycle, stoppingToken);

                        // Only logged after the channel write has returned.
                        _logger.LogDebug("Collected resource group data for '{ResourceGroupName}' in subscription '{SubscriptionId}': Exists=true, ProvisioningState={ProvisioningState}",
                            rgSettings.Name, subscription.SubscriptionId, rgAzureData.ResourceGroupProvisioningState);
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        // Propagate cancellation - don't log as error
                        throw;
                    }
                    catch (global::Azure.RequestFailedException ex) when (ex.Status == 404)
                    {
                        // Resource group does not exist
                        var resourceGroupData = new ResourceGroupData
                        {
                            ResourceGroupName = rgSettings.Name,
                            SubscriptionId = subscription.SubscriptionId,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Exists = false,
                            ClientId = subscription.ClientId,
                            CollectedAtUtc = DateTimeOffset.UtcNow
                        };

                        // A not-found result still marks the group as seen, so a missing group is
                        // reported each cycle with Exists false rather than through the deletion
                        // messages.
                        await WriteResourceGroupDataAsync(writer, resourceGroupData, seenThisCycle, stoppingToken);

                        // Debug only, since a missing group is an expected result here.
                        _logger.LogDebug("Resource group '{ResourceGroupName}' does not exist in subscription '{SubscriptionId}'",
                            rgSettings.Name, subscription.SubscriptionId);
                    }
                    catch (Exception) when (stoppingToken.IsCancellationRequested)
                    {
                        // Cancellation occurred - propagate it
                        stoppingToken.ThrowIfCancellationRequested();
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any non-404 failure that is not caused by stopping is reported per
                        // group, and the remaining groups are still checked.
                        _logger.LogError(ex, "Error checking resource group '{ResourceGroupName}' in subscription '{SubscriptionId}'",
                            rgSettings.Name, subscription.SubscriptionId);

                        // HasException is set and Exists is left at its default, so consumers must
                        // check HasException before reading Exists.
                        var resourceGroupData = new ResourceGroupData
                        {
                            ResourceGroupName = rgSettings.Name,
                            SubscriptionId = subscription.SubscriptionId,
                            SubscriptionDisplayName = subscription.DisplayName,
                            HasException = true,
                            ExceptionMessage = ex.Message,
                            ClientId = subscription.ClientId,
                            CollectedAtUtc = DateTimeOffset.UtcNow
                        };

                        // Error results count as seen, so a group that keeps failing is never sent
                        // a delete message.
                        await WriteResourceGroupDataAsync(writer, resourceGroupData, seenThisCycle, stoppingToken);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Propagate cancellation - don't log as error
                throw;
            }
            catch (Exception ex)
            {
                // No message is written for a setup failure, so none of this subscription's group
                // keys are marked seen this cycle and their counters rise.
                _logger.LogError(ex, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting resource groups",
                    subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Writes collected subscription monitoring data to the output channel.
    /// </summary>
    protected async Task WriteSubscriptionDataAsync(ChannelWriter<MonitorUnionType> writer, SubscriptionData subscriptionData, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle, System.Threading.CancellationToken stoppingToken)
    {
        // Each message carries a single-item list, and the resource-group list is left unset.
        var monitoringUnion = new SubscriptionMonitoringUnionType
        {
            Subscriptions = new List<SubscriptionData> { subscriptionData }
        };

        // Every message shares the same Type, and consumers distinguish subscription from group by
        // which list is filled.
        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringSubscription,
            SubscriptionMonitoringType = monitoringUnion,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        // The key is marked only after the write returns; if the write throws, the item counts as
        // unseen this cycle.
        await writer.WriteAsync(message, stoppingToken);

        // Track this resource as seen in this cycle
        var key = $"Subscription{KeySeparator}{subscriptionData.SubscriptionId}{KeySeparator}{subscriptionData.TenantId}{KeySeparator}{subscriptionData.SettingsDisplayName}{KeySeparator}{subscriptionData.SubscriptionName}";
        // Segments follow the order subscription id, tenant id, settings display name,
        // subscription name, and ProcessMissingResourcesAsync splits them back in that order. A
        // null tenant gives "Subscription>>>id>>>>>>Prod>>>Name", whose third part is empty.
        MarkResourceAsSeen(key, seenThisCycle);
    }

    /// <summary>
    /// Writes collected resource group monitoring data to the output channel.
    /// </summary>
    protected async Task WriteResourceGroupDataAsync(ChannelWriter<MonitorUnionType> writer, ResourceGroupData resourceGroupData, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle, System.Threading.CancellationToken stoppingToken)
    {
        // Mirror of the subscription writer, with only the resource-group list set.
        var monitoringUnion = new SubscriptionMonitoringUnionType
        {
            ResourceGroups = new List<ResourceGroupData> { resourceGroupData }
        };

        // Same Type and interval as subscription messages.
        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringSubscription,
            SubscriptionMonitoringType = monitoringUnion,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        // As in the subscription writer, a failed write skips the marking below.
        await writer.WriteAsync(message, stoppingToken);

        // Track this resource as seen in this cycle
        var key = $"ResourceGroup{KeySeparator}{resourceGroupData.SubscriptionId}{KeySeparator}{resourceGroupData.SubscriptionDisplayName}{KeySeparator}{resourceGroupData.ResourceGroupName}";
        // The key has four parts: type, subscription id, configured display name and group name.
        MarkResourceAsSeen(key, seenThisCycle);
    }

    /// <summary>
    /// Reloads the monitoring settings for the subscription monitor data collector.
    /// </summary>
    /// <param name="settings">Agent settings model with monitoring configuration.</param>
    /// <param name="stoppingToken">Token observed for cooperative cancellation.</param>
    public void Reload(AgentSettingsModel settings, System.Threading.CancellationToken stoppingToken)
    {
        // The new configuration takes effect when the next pass starts, and items dropped from it
        // go unseen and are sent delete messages after three cycles.
        _monitoringConfig = settings.Monitoring;
        // Later messages, including pending deletions, carry the new interval.
        _globalInterval = settings.Monitoring.IntervalInSeconds;
        // Cached actions in the subscription category families are invalidated so they are rebuilt
        // against the new settings.
        _actionCacheInvalidator?.InvalidateCategoryFamilies("subscription");
        // Only configuration is replaced; seen counters and the initial-collection flag are kept.
        _logger.LogInformation("Azure Subscription monitor data collector configuration reloaded.");
    }

    /// <summary>
    /// Resets the last processed time for a given configuration/subscription ID.
    /// Forces immediate collection on next cycle.
    /// </summary>
    /// <param name="id">The subscription configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // Matches any key containing the Guid in its default lowercase hyphenated form, and the
        // list snapshot lets the entries be overwritten while looping.
        var keysToUpdate = _lastProcessedTime.Keys
            .Where(k => k.Contains(id.ToString()))
            .ToList();

        foreach (var key in keysToUpdate)
        {
            // MinValue makes the stored time older than any real time.
            _lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    #region Deletion Detection Methods

    /// <summary>
    /// Marks a resource as seen in the current collection cycle.
    /// </summary>
    private void MarkResourceAsSeen(string key, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle)
    {
        // The bag records membership for this cycle only, and duplicates are harmless because it
        // is only searched.
        seenThisCycle.Add(key);
        // Adds the key at 0 or resets an existing count to 0, so a single sighting cancels any
        // misses counted so far.
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0); // Reset counter when resource is seen
    }

    /// <summary>
    /// Processes resources that were not seen in this cycle (deleted).
    /// Sends deletion messages before losing reference to these resources.
    /// Only sends deletion message once (when counter hits threshold), then removes from tracking to stop further messages.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, System.Collections.Concurrent.ConcurrentBag<string> seenThisCycle, System.Threading.CancellationToken stoppingToken)
    {
        // Keys are collected first and messages sent afterwards, so counting is finished before
        // any channel write.
        var missingResources = new List<string>();

        // Find resources not seen this cycle
        foreach (var kvp in _lastSeenResources.ToArray())
        {
            // Iterates over a snapshot array, so removals later in this method do not disturb the
            // loop. Each lookup in the bag is a linear scan.
            var key = kvp.Key;

            // If this resource was NOT seen in this cycle
            if (!seenThisCycle.Contains(key))
            {
                // Increment counter
                int cycles = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                // If it hasn't been seen for DELETION_THRESHOLD cycles, it's deleted
                if (cycles >= DELETION_THRESHOLD)
                {
                    // The threshold test uses greater-or-equal, so a key left at 3 or more after a
                    // failed send qualifies again on the next cycle with a count of 4 or more.
                    missingResources.Add(key);
                    _logger.LogInformation("Subscription: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key, cycles);
                }
            }
        }

        // Send deletion messages for missing resources
        foreach (var key in missingResources)
        {
            // Each deletion is handled on its own, so one failure does not stop the others.
            try
            {
                // Splits on the full separator string; a subscription key yields five parts and a
                // group key four.
                var parts = key.Split(KeySeparator);
                // A key with fewer than two parts is skipped here and stays tracked.
                if (parts.Length < 2) continue;

                // The first part is the literal type label written by the write helpers.
                var resourceType = parts[0];
                // Logged before the write, so this line appears even when the send then fails.
                _logger.LogInformation("Subscription: Sending deletion message for '{Key}'", key);

                // Build monitoring union with deletion data
                var monitoringUnion = new SubscriptionMonitoringUnionType();

                // A key whose type or part count matches neither branch still sends a union with
                // both lists unset.
                if (resourceType == "Subscription" && parts.Length >= 5)
                {
                    // Format: Subscription>>>subscriptionId>>>tenantId>>>settingsDisplayName>>>subscriptionName
                    var subscriptionId = parts[1];
                    // Empty tenant and name parts come from null values when the key was built,
                    // and they are turned back into null below.
                    var tenantId = parts[2];
                    var settingsDisplayName = parts[3];
                    var subscriptionName = parts[4];

                    monitoringUnion.Subscriptions = new List<SubscriptionData>
                    {
                        new SubscriptionData
                        {
                            // Delete is set and the state fields are left at their defaults, so
                            // the message identifies the item only by its key parts.
                            Delete = true,
                            SubscriptionId = subscriptionId,
                            TenantId = string.IsNullOrEmpty(tenantId) ? null : tenantId,
                            SettingsDisplayName = settingsDisplayName,
                            SubscriptionName = string.IsNullOrEmpty(subscriptionName) ? null : subscriptionName
                        }
                    };
                }
                else if (resourceType == "ResourceGroup" && parts.Length >= 4)
                {
                    // Format: ResourceGroup>>>subscriptionId>>>subscriptionDisplayName>>>resourceGroupName
                    var subscriptionId = parts[1];
                    // The configured display name, which is empty if the setting was null.
                    var subscriptionDisplayName = parts[2];
                    var resourceGroupName = parts[3];

                    // Only the resource-group list is set for a group deletion.
                    monitoringUnion.ResourceGroups = new List<ResourceGroupData>
                    {
                        new ResourceGroupData
                        {
                            // The group's name and subscription id identify which tracked group is
                            // gone.
                            Delete = true,
                            ResourceGroupName = resourceGroupName,
                            SubscriptionId = subscriptionId,
                            SubscriptionDisplayName = string.IsNullOrEmpty(subscriptionDisplayName) ? null : subscriptionDisplayName
                        }
                    };
                }

                // Write deletion message to channel
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringSubscription,
                    SubscriptionMonitoringType = monitoringUnion,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
                }, stoppingToken);

                // Remove from tracking dictionary to stop sending deletion messages
                _lastSeenResources.TryRemove(key, out _);
                // The key is removed only after the write succeeds, which is what limits each
                // deletion to one message.
                _logger.LogDebug("Subscription: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                // A failed send leaves the key in the dictionary with its count still at or above
                // the threshold, so the deletion is attempted again next cycle.
                _logger.LogError(ex, "Subscription: Error processing deletion for '{Key}'", key);
            }
        }
    }

    #endregion
}
