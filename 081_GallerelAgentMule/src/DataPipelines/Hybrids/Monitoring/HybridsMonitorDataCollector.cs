/*
 * Collects servers, applications and flows for every enabled Mule 4 hybrid runtime and each of its
 * enabled environments, and writes one MonitoringHybrids message per environment to the channel,
 * the source type HybridsMonitorDataProcessor handles. Each environment is collected at most once
 * per configured interval, tracked under a "mule/environment" key in _lastProcessedTime. The same
 * pass stores id and name lists in RuntimeStateStore. The first GetDataAsync call ends with a
 * single InitialCollectionComplete message. Each later call compares the resources seen against
 * _lastSeenResources and sends a delete message for any key missed on three counted calls. Reload
 * swaps the settings and clears the interval timestamps, so the next call collects everything
 * again.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Models.Hybrid;
using Gallerel.Agent.Mule.Models.Settings;
using Gallerel.Agent.Mule.Services;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring;

/// <summary>
/// Interval timestamps, miss counters and the initial flag live on the instance across calls, so
/// the same instance must be reused for throttling and deletion to work.
/// </summary>
public class HybridsMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<HybridsMonitorDataCollector> _logger;
    /// <summary>
    /// Not readonly because Reload replaces it; GetDataAsync reads Monitoring from it once at the
    /// start of each call.
    /// </summary>
    private AgentSettingsModel _settings;
    private readonly IMuleHelperService _helperSvc;
    private readonly CategoryTypeService _categoryTypes;
    private readonly RuntimeStateStore _runtimeState;

    // Track non-seen count per resource key
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    /// <summary>
    /// Keyed by "mule/environment" and holding the UTC start time of the last collection of that
    /// environment, which is used to skip the environment until the interval has passed.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    /// <summary>
    /// Consecutive counted misses at which a resource is reported deleted: a key at 0 goes to 1,
    /// then 2, then 3, and is sent for deletion on its third missed call.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;


    /// <summary>
    /// Deletion checks start only after this is set, so nothing is counted missing before one full
    /// pass has filled _lastSeenResources.
    /// </summary>
    private bool _initialCollectionComplete;

    public HybridsMonitorDataCollector(
        ILogger<HybridsMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IMuleHelperService helperSvc,
        CategoryTypeService categoryTypes,
        RuntimeStateStore runtimeState)
    {
        _logger = logger;
        _settings = options.Value;
        _helperSvc = helperSvc;
        _categoryTypes = categoryTypes;
        _runtimeState = runtimeState;
    }

    /// <summary>
    /// Always returns true. The caller learns about failures only through logs and the error flag
    /// on messages.
    /// </summary>
    public async Task<bool> GetDataAsync(System.Threading.Channels.ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var monitoring = _settings.Monitoring;
        // Returning here also skips the initial-complete message, so it is not sent while no
        // Mules4 section is configured.
        if (monitoring?.Mules4 == null)
        {
            return true;
        }

        // Track resources seen this cycle
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();

        // One interval applies to every environment. With 0, the elapsed-time check below never
        // skips anything.
        int globalInterval = monitoring.IntervalInSeconds;
        foreach (var muleObj in monitoring.Mules4.Where(e => e.Enabled))
        {
            if (stoppingToken.IsCancellationRequested)
            {
                break;
            }

            var muleName = muleObj.Name;

            try
            {
                var mule4SettingsAsJson = JsonConvert.SerializeObject(muleObj);

                foreach (var env in muleObj.Environments.Where(e => e.Enabled))
                {
                    if (stoppingToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // For example "muleA/Prod". The resource keys of this environment all start
                    // with this value plus "/".
                    var configKey = $"{muleName}/{env.Environment}";
                    var startTs = DateTime.UtcNow;

                    // Example: with an interval of 60 and the last collection 30 seconds ago, 30 <
                    // 60 and the environment is skipped without a message. Its tracked keys are
                    // still counted as seen so that skipping does not add misses.
                    if (_lastProcessedTime.TryGetValue(configKey, out var lastProcessed) &&
                        (startTs - lastProcessed) < TimeSpan.FromSeconds(globalInterval))
                    {
                        KeepTrackedResourcesAsSeen(configKey, seenThisCycle);
                        continue;
                    }

                    // These lists feed RuntimeStateStore only. The message itself carries the full
                    // objects in muleData.
                    List<InternalResource> envServers = new();
                    List<InternalResource> envResourceApplications = new();
                    List<InternalApplication> envMuleApplications = new();
                    List<InternalResource> envFlows = new();

                    var muleData = new HybridMonitoringUnionType
                    {
                        MuleName = muleName,
                        Environment = env.Environment
                    };

                    try
                    {
                        // Servers
                        var servers = _helperSvc.GetHybridsServers(muleObj, env);
                        // Each server's name becomes "mule/environment/server".
                        // MarkResourcesAsSeen and the processor build the same path.
                        foreach (var server in servers)
                        {
                            muleData.Servers.Add(server);

                            envServers.Add(new InternalResource
                            {
                                MuleResourceId = server.Id,
                                Name = $"{muleName}/{env.Environment}/{server.Name}"
                            });
                        }

                        // Applications + Flows
                        var applications = _helperSvc.GetHybridsApplications(muleObj, env);
                        foreach (var app in applications)
                        {
                            var appData = new HybridApplicationData
                            {
                                HybridApplication = app
                            };

                            // An application without a target gets an empty server segment, as in
                            // "muleA/Prod//orders". The same empty segment appears in the seen
                            // keys and the processor's names.
                            var serverName = app.Target?.Name ?? "";

                            // Deduplicated by application id, so an application on two servers
                            // appears once here but twice in envResourceApplications.
                            var mpplication = envMuleApplications.FirstOrDefault(a => a.MuleApplicationId == app.Id);
                            if (mpplication == null)
                            {
                                envMuleApplications.Add(new InternalApplication
                                {
                                    MuleApplicationId = app.Id,
                                    Name = app.Name
                                });
                            }

                            envResourceApplications.Add(new InternalResource
                            {
                                Name = $"{muleName}/{env.Environment}/{serverName}/{app.Name}"
                            });

                            // One flow lookup per application.
                            var flows = _helperSvc.GetHybridFlows(muleObj, env, app.Id);
                            foreach (var flow in flows)
                            {
                                appData.Flows.Add(flow);

                                envFlows.Add(new InternalResource
                                {
                                    MuleResourceId = flow.Id,
                                    Name = $"{muleName}/{env.Environment}/{serverName}/{app.Name}/{flow.Name}"
                                });
                            }

                            muleData.Applications.Add(appData);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caught per environment, so the remaining environments and mules still
                        // run. The message is still written with whatever was collected before the
                        // exception.
                        _logger.LogError(ex, "Error collecting hybrid data for {Mule} environment {Environment}",
                            muleName, env.Environment);
                        // Still send the message with error flag so dashboard shows the gateway is unreachable
                        muleData.HasCollectionError = true;
                        muleData.CollectionErrorMessage = ex.Message;
                        // Protects keys that were tracked earlier but not reached before the
                        // failure. Resources collected before the exception are still marked as
                        // seen after the write, and the timestamp is still updated, so a failing
                        // environment is retried only after a full interval.
                        KeepTrackedResourcesAsSeen(configKey, seenThisCycle);
                    }

                    // Measured from before the interval check through collection and any error
                    // handling, but before the channel write.
                    var timeItTookToCreate = DateTime.UtcNow - startTs;

                    // ResourceUpdateInterval tells the consumer how often this environment is
                    // refreshed.
                    var monitorUnionType = new MonitorUnionType
                    {
                        Type = SourceType.MonitoringHybrids,
                        TimeItTookToCreate = timeItTookToCreate,
                        ResourceUpdateInterval = TimeSpan.FromSeconds(globalInterval),
                        HybridMonitoringType = muleData
                    };

                    // Write data to the channel
                    await writer.WriteAsync(monitorUnionType, stoppingToken);

                    // Update runtime state (for settings UI dropdowns)
                    _runtimeState.UpdateMule4State(muleName, "Hybrid", env.Environment, new Mule4RuntimeState
                    {
                        Servers = envServers,
                        ResourceApplications = envResourceApplications,
                        Applications = envMuleApplications,
                        Flows = envFlows
                    });

                    // Update timestamp
                    _lastProcessedTime[configKey] = startTs;

                    // Mark all resources as seen
                    MarkResourcesAsSeen(muleData, seenThisCycle);
                }
            }
            catch (Exception ex)
            {
                // Catches what the per-environment catch does not, such as a failing channel write
                // or runtime-state update. The rest of this mule's environments are skipped for
                // this call, and the next mule still runs.
                _logger.LogError(ex, "Error collecting hybrid data for {Mule}", muleName);
            }
        }

        // Handle Initial Collection Complete
        if (!_initialCollectionComplete)
        {
            // Set before the write, so the initial message is attempted only once per instance.
            _initialCollectionComplete = true;

            // Carries no resources, only the flag the processor uses to set
            // InitialProsessingComplete.
            var initialCompleteMessage = new MonitorUnionType
            {
                Type = SourceType.MonitoringHybrids,
                HybridMonitoringType = new HybridMonitoringUnionType
                {
                    InitialCollectionComplete = true
                }
            };

            await writer.WriteAsync(initialCompleteMessage, stoppingToken).ConfigureAwait(false);
        }
        else
        {
            // Check for resources that should be deleted (only after initial collection)
            await HandleResourceDeletionsAsync(writer, seenThisCycle, stoppingToken);
        }

        return true;
    }

    /// <summary>
    /// Replaces the settings used by the next GetDataAsync call. _lastSeenResources is kept, so
    /// resources of mules removed from settings are never counted as seen again and leave through
    /// the three-miss deletion path.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading Hybrids configuration...");
        _settings = settings;

        // Clear caches to force fresh monitoring cycle
        _lastProcessedTime.Clear();

        // Clean up runtime state for removed configurations
        var activeMuleNames = settings.Monitoring?.Mules4?.Select(m => m.Name) ?? Enumerable.Empty<string>();
        // Passes every configured Mule 4 name, enabled or not, and an empty sequence when none are
        // configured.
        _runtimeState.RemoveStaleEntries(activeMuleNames);

        _logger.LogInformation("Configuration reloaded successfully");
    }

    /// <summary>
    /// The id is only logged. Tracking here is keyed by names, so there is nothing to reset.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        _logger.LogDebug("ResetLastProcessedTimeForConfiguration called with {Id}, but Hybrids uses name-based tracking", Id);
    }

    /// <summary>
    /// Counts already tracked resources of an environment as seen this cycle without resetting
    /// their miss counters.
    /// </summary>
    private void KeepTrackedResourcesAsSeen(string configKey, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // The trailing slash keeps "muleA/Prod" from matching keys under "muleA/Prod2/...".
        var prefix = $"{configKey}/";
        // Only reads keys. Miss counters stay as they are, neither reset nor incremented.
        foreach (var key in _lastSeenResources.Keys)
        {
            if (key.Name != null && key.Name.StartsWith(prefix, StringComparison.Ordinal))
            {
                seenThisCycle.Add(key);
            }
        }
    }

    /// <summary>
    /// Marks all resources in muleData as seen during the current cycle.
    /// </summary>
    private void MarkResourcesAsSeen(HybridMonitoringUnionType muleData, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // Mark servers as seen
        foreach (var server in muleData.Servers)
        {
            // For servers, applicationName is the mule name, matching the Application value the
            // processor sets on server resources, so a later delete finds the entry.
            var key = new ResourceKeyForDeletion(
                name: $"{muleData.MuleName}/{muleData.Environment}/{server.Name}",
                categoryType: _categoryTypes.Mule_Server.Name,
                applicationName: muleData.MuleName);

            seenThisCycle.Add(key);
            // Adds a new key at 0 or resets an existing one to 0.
            _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0); // seen now → reset count to 0
        }

        // Mark applications + flows as seen
        foreach (var appData in muleData.Applications)
        {
            // A null target or application name turns into an empty path segment, matching the
            // serverName fallback in GetDataAsync.
            var appKey = new ResourceKeyForDeletion(
                name: $"{muleData.MuleName}/{muleData.Environment}/{appData.HybridApplication?.Target?.Name}/{appData.HybridApplication?.Name}",
                categoryType: _categoryTypes.Mule_Application.Name,
                applicationName: appData.HybridApplication?.Name);

            seenThisCycle.Add(appKey);
            _lastSeenResources.AddOrUpdate(appKey, 0, (_, _) => 0);

            // Flows starts as an empty list in HybridApplicationData. This check only matters if
            // something assigned null.
            if (appData.Flows is not null)
            {
                foreach (var flow in appData.Flows)
                {
                    var flowKey = new ResourceKeyForDeletion(
                        name: $"{muleData.MuleName}/{muleData.Environment}/{appData.HybridApplication?.Target?.Name}/{appData.HybridApplication?.Name}/{flow.Name}",
                        categoryType: _categoryTypes.Mule_Flow.Name,
                        applicationName: appData.HybridApplication?.Name);

                    seenThisCycle.Add(flowKey);
                    _lastSeenResources.AddOrUpdate(flowKey, 0, (_, _) => 0);
                }
            }
        }
    }

    /// <summary>
    /// Checks for resources that should be deleted (3 strikes rule).
    /// </summary>
    private async Task HandleResourceDeletionsAsync(
        System.Threading.Channels.ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        // Collected first so all counters are updated in one pass before any delete message is
        // written.
        var toDelete = new List<ResourceKeyForDeletion>();

        // ToArray takes a snapshot, so AddOrUpdate and TryRemove can change the dictionary during
        // the loop. The snapshot's missedCount is not used; the new count comes back from
        // AddOrUpdate.
        foreach (var (key, missedCount) in _lastSeenResources.ToArray())
        {
            // A linear scan of the bag, whose match depends on ResourceKeyForDeletion's equality.
            if (seenThisCycle.Contains(key))
            {
                continue;
            }

            // Not seen this cycle → increment missed count
            var newCount = _lastSeenResources.AddOrUpdate(
                key,
                1,
                (_, oldCount) => oldCount + 1);

            // Example: a key at 2 that is missed again becomes 3, which reaches DELETION_THRESHOLD
            // and is queued for deletion.
            if (newCount >= DELETION_THRESHOLD)
            {
                toDelete.Add(key);
                _logger.LogInformation(
                    "Hybrids: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                    key, newCount);
            }
            else
            {
                _logger.LogDebug(
                    "Hybrids: Resource '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                    key, newCount, DELETION_THRESHOLD);
            }
        }

        // Send deletion messages for resources that hit threshold
        foreach (var resourceKey in toDelete)
        {
            try
            {
                _logger.LogInformation("Hybrids: Sending deletion message for '{Key}'", resourceKey);

                // MuleName carries the resource's full path here, not the mule name. The processor
                // compares it with Resource.Name.
                var deleteMessage = new HybridMonitoringUnionType
                {
                    MuleName = resourceKey.Name,
                    IsDelete = true,
                    CategoryType = resourceKey.CategoryType,
                    ApplicationName = resourceKey.ApplicationName
                };

                var monitorUnionType = new MonitorUnionType
                {
                    Type = SourceType.MonitoringHybrids,
                    TimeItTookToCreate = TimeSpan.Zero,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_settings.Monitoring?.IntervalInSeconds ?? 60),
                    HybridMonitoringType = deleteMessage
                };

                // The key is removed from tracking only after this write succeeds. If the write
                // throws, the key keeps its count, the next miss raises it again and the delete is
                // retried.
                await writer.WriteAsync(monitorUnionType, ct);

                // Remove from tracking (no longer need to track it)
                _lastSeenResources.TryRemove(resourceKey, out _);

                _logger.LogDebug("Hybrids: Removed '{Key}' from tracking after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Hybrids: Error sending deletion message for '{Key}'", resourceKey);
            }
        }
    }
}
