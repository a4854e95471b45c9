using System.Collections.Concurrent;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.ApplicationInsights.Monitoring;

/// <summary>
/// Polls Azure Application Insights components and produces monitoring data.
/// </summary>
public class ApplicationInsightsMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<ApplicationInsightsMonitorDataCollector> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    private Settings.Monitoring _monitoringConfig;
    private int _globalInterval;
    private bool _initialCollectionComplete = false;

    // Resource-deletion tracking: detect missing resources across N collection
    // cycles and emit a Delete = true message.
    private const int DELETION_THRESHOLD = 3;
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    private const string KeySeparator = ">>>";

    private readonly IAzureActionCacheInvalidator _actionCacheInvalidator;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationInsightsMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger instance used for logging operations in the data collector.</param>
    /// <param name="connectionFactory">Factory for creating Azure connections per subscription.</param>
    /// <param name="options">The configuration options containing Agent settings and monitoring preferences.</param>
    /// <param name="actionCacheInvalidator">Optional invalidator used to clear the Application Insights action cache on Reload.</param>
    public ApplicationInsightsMonitorDataCollector(
        ILogger<ApplicationInsightsMonitorDataCollector> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptions<AgentSettingsModel> options,
        IAzureActionCacheInvalidator actionCacheInvalidator = null)
    {
        this._logger = logger;
        this._actionCacheInvalidator = actionCacheInvalidator;
        this._connectionFactory = connectionFactory;
        this._monitoringConfig = options.Value.Monitoring;
        this._globalInterval = this._monitoringConfig.IntervalInSeconds;
    }

    /// <summary>
    /// Collects Azure Application Insights data and writes it to the processing channel.
    /// </summary>
    /// <param name="writer">A ChannelWriter to write collected MonitorUnionType data to the processing pipeline.</param>
    /// <param name="stoppingToken">Cancellation token that can be used to cancel the data collection operation.</param>
    /// <returns>Task representing the asynchronous collection operation.</returns>
    /// <remarks>
    /// Auto-discovers all Application Insights instances in the enabled subscriptions
    /// and writes each discovered resource to the channel.
    /// </remarks>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Collects the deletion-tracking keys written during this cycle. It is created fresh on
        // every call, so a key missing from it means the resource was not written this cycle.
        var seenThisCycle = new ConcurrentBag<string>();

        try
        {
            await this.CollectApplicationInsightsDataAsync(writer, seenThisCycle, stoppingToken);
            return true;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "An error occurred while collecting Azure Application Insights data.");
            return false;
        }
        finally
        {
            // The finally block runs even when collection threw. On the first cycle a failed run
            // still marks initial collection complete. On later cycles a failed run counts every
            // resource as missing for that cycle.
            if (!this._initialCollectionComplete)
            {
                // On the first collection cycle write a zero-resource
                // placeholder that signals the initial collection is complete.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringApplicationInsights,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    ApplicationInsightsMonitoringType = new ApplicationInsightsMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        ApplicationInsights = [],
                    },
                }, stoppingToken);

                // Set only after the placeholder write returns. If that write is cancelled, the
                // next cycle sends the placeholder again and skips deletion detection.
                this._initialCollectionComplete = true;
                this._logger.LogInformation("Initial collection cycle for Azure Application Insights monitoring completed.");
            }
            else
            {
                // Handle resource deletion detection after each collection cycle
                await this.ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Collects Application Insights data from configured subscriptions.
    /// </summary>
    private async Task CollectApplicationInsightsDataAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Auto-discovering Application Insights instances from Azure...");

        // Dedup spans all subscriptions in one cycle, compared case-insensitively. A component
        // returned by two subscriptions is written only for the first one. Components with a null
        // Id all share the empty key, so only the first of them is written.
        var processedAppInsights = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Process each configured subscription
        var enabledSubscriptions = this._monitoringConfig.Subscriptions
            .Where(s => s.Enabled);

        foreach (var subscription in enabledSubscriptions)
        {
            // Skip subscription-level Application Insights discovery if disabled
            if (subscription.ApplicationInsightsConfiguration == null || !subscription.ApplicationInsightsConfiguration.Enabled)
            {
                continue;
            }

            // Process each subscription independently
            try
            {
                // Cancellation is rethrown by the filtered catch below, so stopping ends the whole
                // cycle and does not fall into the per-subscription error log.
                stoppingToken.ThrowIfCancellationRequested();

                var connection = this._connectionFactory.CreateForSubscription(subscription);
                var appInsightsManager = new ApplicationInsightsManager(connection, subscription.SubscriptionId);

                // Enabled exclude filters
                var filters = subscription.ApplicationInsightsConfiguration.ExcludeFilters
                    .Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter))
                    .Select(f => f.Filter).ToList();

                // An empty filter list is passed as null rather than as an empty list.
                var appInsightsComponents = appInsightsManager.GetComponents(filters.Count > 0 ? filters : null);
                if (appInsightsComponents == null || appInsightsComponents.Count == 0)
                {
                    this._logger.LogDebug("No Application Insights components found in subscription '{SubscriptionId}'", subscription.SubscriptionId);
                    continue;
                }

                foreach (var component in appInsightsComponents)
                {
                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // Lower-cased here, so both the resource group check and the deletion key
                        // use the lower-case form.
                        var resourceGroupName = (component.ResourceGroupName ?? string.Empty).ToLowerInvariant();

                        // Check if this component's resource group is enabled for monitoring
                        if (!string.IsNullOrEmpty(resourceGroupName) && !subscription.IsResourceGroupEnabled(resourceGroupName))
                        {
                            continue;
                        }

                        // Skip if already processed (dedup)
                        var resourceId = component.Id ?? string.Empty;
                        if (!processedAppInsights.Add(resourceId))
                        {
                            continue;
                        }

                        var appInsightsData = new ApplicationInsightsData
                        {
                            Name = component.Name ?? string.Empty,
                            ResourceId = resourceId,
                            ResourceGroup = resourceGroupName,
                            SubscriptionId = subscription.SubscriptionId,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Location = component.Location,
                            InstrumentationKey = component.Properties?.InstrumentationKey,
                            ConnectionString = component.Properties?.ConnectionString,
                            AppId = component.Properties?.AppId
                        };

                        // A failure inside this write is caught below as a per-component warning.
                        // In that case the key is not marked as seen, so the component counts as
                        // missing for this cycle.
                        await this.WriteApplicationInsightsDataAsync(writer, appInsightsData, seenThisCycle, stoppingToken);

                        this._logger.LogDebug("Collected Application Insights '{Name}' in resource group '{ResourceGroup}'",
                            appInsightsData.Name, appInsightsData.ResourceGroup);
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogWarning(ex, "Error processing Application Insights component '{Name}' in subscription '{SubscriptionId}'",
                            component.Name, subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error auto-discovering Application Insights for subscription '{SubscriptionId}'", subscription.SubscriptionId);

                // Keep this subscription's tracked resources from counting as missing when discovery failed.
                var subscriptionPrefix = $"ApplicationInsights{KeySeparator}{subscription.DisplayName}{KeySeparator}";
                foreach (var trackedKey in this._lastSeenResources.Keys.Where(k => k.StartsWith(subscriptionPrefix, StringComparison.Ordinal)))
                {
                    seenThisCycle.Add(trackedKey);
                }
            }
        }
    }

    /// <summary>
    /// Writes Application Insights data to the channel.
    /// </summary>
    protected async Task WriteApplicationInsightsDataAsync(ChannelWriter<MonitorUnionType> writer, ApplicationInsightsData appInsightsData, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        var appInsightsUnionType = new ApplicationInsightsMonitoringUnionType
        {
            ApplicationInsights = [appInsightsData],
        };

        var monitorUnionType = new MonitorUnionType
        {
            Type = SourceType.MonitoringApplicationInsights,
            ApplicationInsightsMonitoringType = appInsightsUnionType,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
        };

        await writer.WriteAsync(monitorUnionType, stoppingToken);

        // The key is built from display names, not from the resource ID. A renamed subscription
        // therefore looks like a new resource, and the old key is deleted after three cycles. The
        // name parts must not contain the separator, or the parsing during deletion will misread
        // them.
        var key = $"ApplicationInsights{KeySeparator}{appInsightsData.SubscriptionDisplayName}{KeySeparator}{appInsightsData.ResourceGroup}{KeySeparator}{appInsightsData.Name}";
        // Marked only after WriteAsync returns, so a resource whose message never reached the
        // channel is not reset to zero misses.
        this.MarkResourceAsSeen(key, seenThisCycle);
    }

    /// <summary>
    /// Reloads the data collector configuration from updated settings.
    /// </summary>
    /// <param name="settings">The updated agent settings containing revised monitoring configuration.</param>
    /// <param name="stoppingToken">Cancellation token that can be used to cancel the reload operation.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Both fields are replaced without a lock. A cycle that is already running keeps the
        // subscription sequence it has started enumerating, but later writes pick up the new
        // interval.
        this._monitoringConfig = settings.Monitoring;
        // Deletion-tracking state survives a reload. Resources that fall outside the new
        // configuration are reported deleted after three cycles.
        this._globalInterval = settings.Monitoring.IntervalInSeconds;

        // Invalidate cached Application Insights action results from the prior configuration.
        _actionCacheInvalidator?.InvalidateCategoryFamilies("applicationinsights");

        this._logger.LogInformation("Azure Application Insights monitor data collector configuration reloaded.");
    }

    /// <summary>
    /// Resets the last processed time for data associated with the specified resource configuration, forcing the next
    /// polling cycle to re-evaluate all resources for the configuration.
    /// </summary>
    /// <param name="id">The unique identifier of the resource configuration for which to reset processing times.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // Matches by substring against the GUID's default "D" format. Keys that store the GUID in
        // another format never match.
        var keysToReset = this._lastProcessedTime.Keys.Where(k => k.Contains(id.ToString())).ToList();
        foreach (var key in keysToReset)
        {
            this._lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    #region Resource Deletion Detection

    private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
    {
        seenThisCycle.Add(key);
        // A stored value of 0 means the resource was seen in the most recent cycle. Each later
        // cycle without it adds one miss.
        this._lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0); // Reset counter when seen
    }

    /// <summary>
    /// Processes resources that haven't been seen for DELETION_THRESHOLD cycles and sends DELETE messages.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        var seenHashSet = new HashSet<string>(seenThisCycle);
        var toDelete = new List<string>();

        // Works on a snapshot, so keys marked as seen during the loop do not change which keys are
        // counted.
        foreach (var kvp in this._lastSeenResources.ToArray())
        {
            var key = kvp.Key;

            if (!seenHashSet.Contains(key))
            {
                var missingCount = this._lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                // With a threshold of 3, a resource seen in cycle N and missing in N+1, N+2 and
                // N+3 has its deletion sent at the end of N+3.
                if (missingCount >= DELETION_THRESHOLD)
                {
                    toDelete.Add(key);
                    this._logger.LogInformation("Application Insights: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion", key, missingCount);
                }
            }
        }

        // If a deletion write fails, the key stays in the dictionary. Its count keeps rising, and
        // the deletion is retried in every later cycle.
        foreach (var key in toDelete)
        {
            try
            {
                // Parse key components: ApplicationInsights>>>subscriptionDisplayName>>>resourceGroupName>>>name
                var parts = key.Split(KeySeparator, StringSplitOptions.None);
                // Split with the separator, a well-formed key gives exactly 4 parts. An empty
                // resource group still gives an empty part, not a missing one. A malformed key is
                // skipped without being removed, so it is retried every cycle.
                if (parts.Length < 4) continue;

                var subscriptionDisplayName = parts[1];
                var resourceGroupName = parts[2];
                var name = parts[3];

                this._logger.LogInformation("Application Insights: Sending deletion message for '{Name}' in resource group '{ResourceGroup}'", name, resourceGroupName);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringApplicationInsights,
                    ApplicationInsightsMonitoringType = new ApplicationInsightsMonitoringUnionType
                    {
                        ApplicationInsights =
                        [
                            new ApplicationInsightsData
                            {
                                // Only name, resource group and subscription display name survive
                                // in the key. The processor matches on these, so the deletion
                                // message needs no resource ID.
                                Name = name,
                                ResourceId = string.Empty,
                                ResourceGroup = resourceGroupName,
                                SubscriptionDisplayName = subscriptionDisplayName,
                                Delete = true
                            }
                        ]
                    },
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
                }, stoppingToken);

                this._lastSeenResources.TryRemove(key, out _);
                this._logger.LogDebug("Application Insights: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Application Insights: Error processing deletion for '{Key}'", key);
            }
        }
    }

    #endregion Resource Deletion Detection
}
