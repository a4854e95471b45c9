/*
 * Polls each enabled Mule 4 account and environment pair that is set up for CloudHub monitoring.
 * For each pair it fetches the application list from CloudHub 2.0 or classic CloudHub, writes one
 * MonitorUnionType to the channel and publishes the pair's servers and applications to the shared
 * runtime state store. A map of per-pair timestamps holds each pair back until the monitoring
 * interval has passed. A second map counts, for each resource key, the consecutive calls in which
 * it was missing: a key seen in a call is reset to zero, and an unseen key counts up until a
 * deletion message is written. The first call ends with a one-off initial-collection marker
 * instead of a deletion pass. Reload swaps the settings and clears the timestamps, so the next
 * call collects every pair.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.Models;
using Gallerel.Agent.Mule.Extensions;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent.Abstractions;
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring;

public class CloudHubsMonitorDataCollector : IDataCollector<MonitorUnionType, Settings.AgentSettingsModel>
{
    /// <summary>
    /// Number of consecutive calls a tracked resource may be missing before its deletion message is
    /// sent. With 3, a resource last seen on call 1 counts 1, 2 and 3 on calls 2, 3 and 4, and is
    /// deleted on call 4.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    private readonly ILogger<CloudHubsMonitorDataCollector> _logger;
    /// <summary>
    /// Not readonly: Reload replaces it, and GetDataAsync reads the current value on each call. The
    /// constructor takes the options value only once.
    /// </summary>
    private Settings.AgentSettingsModel _settings;
    private readonly Services.IMuleHelperService _muleHelperService;
    private readonly CategoryTypeService _categoryTypes;
    /// <summary>
    /// Receives each processed pair's servers and applications. On Reload it loses the entries for
    /// mule names that are no longer configured.
    /// </summary>
    private readonly RuntimeStateStore _runtimeState;

    // Track resources seen in current collection cycle (for deletion detection)
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    // Track whether initial collection has completed
    private bool _initialCollectionComplete = false;

    // Track last processed time per configuration to implement interval checking
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();

    public CloudHubsMonitorDataCollector(
        ILogger<CloudHubsMonitorDataCollector> logger,
        IOptions<Settings.AgentSettingsModel> options,
        IMuleHelperService muleHelperService,
        CategoryTypeService categoryTypes,
        RuntimeStateStore runtimeState)
    {
        _logger = logger;
        _settings = options.Value;
        _muleHelperService = muleHelperService;
        _categoryTypes = categoryTypes;
        _runtimeState = runtimeState;
    }

    /// <summary>
    /// Returns true whenever it completes. After cancellation stops the pair loops, the initial
    /// marker or the deletion pass below still runs, using the same token for its writes.
    /// </summary>
    public async Task<bool> GetDataAsync(
    ChannelWriter<MonitorUnionType> writer,
    CancellationToken stoppingToken)
    {

        // Without a Mules4 list nothing is written, not even the initial-collection marker, and
        // the call still reports success.
        if (_settings.Monitoring?.Mules4 is null)
        {
            return true;
        }

        // Track what CloudHub resources are alive this cycle
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
        // One value serves as both the per-pair time limit and the ResourceUpdateInterval on every
        // message.
        var globalInterval = _settings.Monitoring.IntervalInSeconds;

        // Get all enabled Mule4 configurations
        foreach (var muleObj in _settings.Monitoring.Mules4.Where(e => e.Enabled))
        {
            if (stoppingToken.IsCancellationRequested)
            {
                // Breaking here still lets the deletion pass run. Pairs not reached in this call
                // are absent from seenThisCycle, so their tracked resources each take a missed
                // count.
                break;
            }

            foreach (var environment in muleObj.Environments.Where(env => env.Enabled))
            {
                // Check cancellation before each environment
                if (stoppingToken.IsCancellationRequested)
                {
                    break;
                }

                // The timestamp key is user name plus environment, e.g. "ops/Production".
                // Configurations that share a user name and environment share one timing entry.
                var configKey = $"{muleObj.UserName}/{environment.Environment}";

                // Taken before the fetch, so it serves both to measure TimeItTookToCreate and as
                // the pair's last-processed time.
                var timeStart = DateTime.UtcNow;

                // Check if enough time has passed since last processing for this configuration
                if (_lastProcessedTime.TryGetValue(muleObj.UserName + "/" + environment.Environment, out var lastTime) &&
                    timeStart - lastTime < TimeSpan.FromSeconds(globalInterval))
                {
                    // Skipped pairs keep their tracked resources as seen, so a skip never counts
                    // toward the deletion threshold.
                    var pairPrefix = $"{muleObj.Name}/{environment.Environment}";
                    // Keys are matched by configured name and environment. The instance key equals
                    // the prefix and application keys extend it after a "/", so "a/dev" matches
                    // "a/dev/<hub>/x" but not "a/dev2".
                    foreach (var trackedKey in _lastSeenResources.Keys.Where(k => k.Name == pairPrefix || k.Name.StartsWith(pairPrefix + "/")))
                    {
                        seenThisCycle.Add(trackedKey);
                    }
                    continue; // Skip this configuration - not time yet
                }

                // Collect servers, resource-APIs and Mule-Applications separately
                var envServers = new List<Gallerel.Agent.Mule.Models.Settings.InternalResource>();
                var envResourceApplications = new List<Gallerel.Agent.Mule.Models.Settings.InternalResource>();
                // Deduplicated by domain below, unlike envResourceApplications, which gets one
                // entry for every fetched application.
                var envMuleApplications = new List<Gallerel.Agent.Mule.Models.Settings.InternalApplication>();

                // Created before the try, so a failed fetch still produces a message for the pair,
                // carrying the error flags instead of applications.
                var muleData = new CloudHubMonitoringUnionType
                {
                    MuleName = muleObj.Name,
                    Environment = environment.Environment,
                    IsCloudhub20 = muleObj.UseCloudHub2,
                };

                try
                {
                    List<Gallerel.Agent.Mule.Models.CloudHubs.CloudHubsApplication>? applications = null;

                    // Both branches block on .Result, so a failure arrives wrapped in an
                    // AggregateException, and that wrapper's message is what the catch stores.
                    if (muleObj.UseCloudHub2)
                    {
                        applications = _muleHelperService.GetCloudHub2ApplicationsAsync(
                        muleObj.UserName ?? string.Empty,
                        muleObj.Password?.ToString() ?? string.Empty,
                        muleObj.OrganizationId ?? string.Empty,
                        environment.EnvironmentId ?? string.Empty,
                        muleObj.IsEUPanel).Result;
                    }
                    else
                    {
                        var password = muleObj.Password?.ToString() ?? string.Empty;
                        applications = _muleHelperService.GetCloudhubApplicationsAsync(
                        muleObj.UserName ?? string.Empty,
                        password,
                        muleObj.OrganizationId ?? string.Empty,
                        environment.EnvironmentId ?? string.Empty,
                        environment.Environment ?? string.Empty,
                        muleObj.IsEUPanel,
                        muleObj.UseConnectedAppsAuth).Result;
                    }

                    // A null list throws here, inside the try, and is reported like a failed
                    // fetch.
                    foreach (var app in applications)
                    {
                        // Status is compared upper-cased. "running" gives Started true but keeps
                        // "running" as LogText. "Started" gives true with empty LogText. A null
                        // status gives false and a null LogText.
                        muleData.Applications.Add(new CloudHubApplicationData
                        {
                            ApplicationDomain = app.Domain,
                            Started = app.Status?.ToUpper() == "STARTED" || app.Status?.ToUpper() == "RUNNING",
                            LogText = app.Status?.ToUpper() == "STARTED" ? string.Empty : app.Status,
                            Status = app.Status
                        });

                        var existingMuleApp = envMuleApplications.FirstOrDefault(a => a.Name == app.Domain);

                        if (existingMuleApp is null)
                        {
                            envMuleApplications.Add(new Gallerel.Agent.Mule.Models.Settings.InternalApplication
                            {
                                CloudHub2Id = app.VersionId,
                                Name = app.Domain
                            });
                        }

                        // The name uses Constants.CloudHubName for both CloudHub versions.
                        envResourceApplications.Add(new Gallerel.Agent.Mule.Models.Settings.InternalResource
                        {
                            Name = $"{muleObj.Name}/{environment.Environment}/{Constants.CloudHubName}/{app.Domain}",
                        });
                    }

                    // Add the CloudHub instance itself as a server
                    envServers.Add(new Gallerel.Agent.Mule.Models.Settings.InternalResource
                    {
                        Name = $"{muleObj.Name}/{environment.Environment}",
                    });
                }
                catch (Exception ex)
                {
                    // Logged with the user name. The message is still written, flagged with
                    // HasCollectionError, and the runtime state for the pair is replaced with
                    // whatever lists were filled before the failure.
                    _logger.LogError(ex, "Error collecting CloudHub data for {Mule}/{Environment}", muleObj.UserName, environment.Environment);
                    muleData.HasCollectionError = true;
                    muleData.CollectionErrorMessage = ex.Message;
                }

                // Enqueue result
                var message = new MonitorUnionType
                {
                    Type = SourceType.MonitoringCloudHub,
                    TimeItTookToCreate = DateTime.UtcNow - timeStart,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(globalInterval),
                    CloudHubMonitoringType = muleData
                };

                // The write comes before the state update and tracking, so a cancelled or failing
                // write leaves this pair's timestamp and seen marks unchanged.
                await writer.WriteAsync(message, stoppingToken);

                // Update runtime state for endpoint collector to use
                _runtimeState.UpdateMule4State(muleObj.Name, "CloudHub", environment.Environment, new Services.Mule4RuntimeState
                {
                    Servers = envServers,
                    ResourceApplications = envResourceApplications,
                    Applications = envMuleApplications
                });

                // Update tracking for deletion detection
                _lastProcessedTime[configKey] = timeStart;
                // After a failed fetch, muleData has no applications, so only the instance key is
                // marked. The application keys then take missed counts, and three failing calls in
                // a row lead to their deletion messages.
                MarkResourcesAsSeen(muleData, seenThisCycle);
            }
        }

        // Send initial collection complete message once (only first time)
        if (!_initialCollectionComplete)
        {
            // Set before the write, so the marker is attempted only once even if the write throws.
            // Because the first call skips deletion checks, missed counts start on the second
            // call.
            _initialCollectionComplete = true;

            var initialMessage = new MonitorUnionType
            {
                Type = SourceType.MonitoringCloudHub,
                CloudHubMonitoringType = new CloudHubMonitoringUnionType
                {
                    InitialCollectionComplete = true
                }
            };

            await writer.WriteAsync(initialMessage, stoppingToken).ConfigureAwait(false);
        }
        else
        {
            // Handle resource deletions after data collection (only when not initial collection)
            await HandleResourceDeletionsAsync(writer, seenThisCycle, stoppingToken);
        }

        return true;
    }

    /// <summary>
    /// Swaps the settings used by later GetDataAsync calls. Deletion counts are kept, so resources
    /// of configurations that are no longer listed stop being marked seen and are deleted once they
    /// reach the threshold.
    /// </summary>
    public void Reload(Settings.AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading CloudHub configuration...");
        _settings = settings;

        // Clear timing cache as configurations have changed
        _lastProcessedTime.Clear();

        // Every configured name, enabled or not, keeps its runtime state. A null Monitoring or
        // Mules4 section passes an empty list.
        var activeMules = settings.Monitoring?.Mules4?
            .Select(m => m.Name) ?? Enumerable.Empty<string>();
        _runtimeState.RemoveStaleEntries(activeMules);

        _logger.LogInformation("Configuration reloaded successfully");
    }

    /// <summary>
    /// Only writes a debug log; no timing entry is cleared for the id.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        _logger.LogDebug("ResetLastProcessedTimeForConfiguration called with {Id}, but CloudHub uses name-based tracking", Id);
    }

    /// <summary>
    /// Mark all resources in this cloudHub data as seen in current cycle
    /// </summary>
    private void MarkResourcesAsSeen(CloudHubMonitoringUnionType cloudHubData, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // Mark CloudHub instance as seen
        var cloudHubKey = new ResourceKeyForDeletion(
            name: $"{cloudHubData.MuleName}/{cloudHubData.Environment}",
            categoryType: _categoryTypes.Mule_CloudHub.Name,
            applicationName: cloudHubData.MuleName
        );
        // The name and application values must match what the processor builds, because its
        // deletion handler finds resources by name, application and category.
        seenThisCycle.Add(cloudHubKey);

        // CRITICAL: Also update _lastSeenResources immediately so deletion detection works
        _lastSeenResources.AddOrUpdate(cloudHubKey, 0, (_, _) => 0);

        // Mark all applications as seen
        foreach (var app in cloudHubData.Applications)
        {
            // Chooses CloudHub20Name or CloudHubName from IsCloudhub20, the same choice the
            // processor makes for resource names, so a later deletion finds the processor's entry.
            var appKey = new ResourceKeyForDeletion(
                name: $"{cloudHubData.MuleName}/{cloudHubData.Environment}/{(cloudHubData.IsCloudhub20 ? Constants.CloudHub20Name : Constants.CloudHubName)}/{app.ApplicationDomain}",
                categoryType: _categoryTypes.Mule_Application.Name,
                applicationName: app.ApplicationDomain
            );
            seenThisCycle.Add(appKey);

            // CRITICAL: Also update _lastSeenResources immediately for applications
            _lastSeenResources.AddOrUpdate(appKey, 0, (_, _) => 0);
        }
    }

    /// <summary>
    /// Check for resources that weren't seen this cycle and delete after threshold
    /// </summary>
    private async Task HandleResourceDeletionsAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle, CancellationToken ct)
    {
        var resourcesToDelete = new List<ResourceKeyForDeletion>();

        // Iterates a snapshot so the counters can change during the loop. Every key missing from
        // this call's bag gets one more miss; keys seen in this call were already reset to zero by
        // MarkResourcesAsSeen.
        foreach (var (resourceKey, lastSeenCycles) in _lastSeenResources.ToArray())
        {
            // Contains scans the bag linearly, so the cost grows with the number of tracked keys
            // times the number of seen keys.
            if (!seenThisCycle.Contains(resourceKey))
            {
                // Resource not seen this cycle - increment counter
                var notSeenCycles = _lastSeenResources.AddOrUpdate(
                    resourceKey,
                    1, // First time NOT seen
                    (_, oldCount) => oldCount + 1
                );

                // If resource hasn't been seen for threshold cycles, mark for deletion
                if (notSeenCycles >= DELETION_THRESHOLD)
                {
                    // A key stays at or above the threshold until its message is written, so a key
                    // whose write failed is sent again on the next call.
                    resourcesToDelete.Add(resourceKey);
                    _logger.LogInformation(
                        "CloudHub: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        resourceKey, notSeenCycles);
                }
                else
                {
                    _logger.LogDebug(
                        "CloudHub: Resource '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        resourceKey, notSeenCycles, DELETION_THRESHOLD);
                }
            }
        }

        // Send deletion messages for resources that have been gone too long
        foreach (var resourceKey in resourcesToDelete)
        {
            try
            {
                _logger.LogInformation("CloudHub: Sending deletion message for '{Key}'", resourceKey);

                // MuleName carries the key's full resource name here rather than the mule name,
                // and the processor matches it against resource names.
                var deletionData = new CloudHubMonitoringUnionType
                {
                    MuleName = resourceKey.Name,
                    IsDelete = true,
                    CategoryType = resourceKey.CategoryType,
                    ApplicationName = resourceKey.ApplicationName
                };

                var deletionMessage = new MonitorUnionType
                {
                    Type = SourceType.MonitoringCloudHub,
                    TimeItTookToCreate = TimeSpan.Zero,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_settings.Monitoring?.IntervalInSeconds ?? 60),
                    CloudHubMonitoringType = deletionData
                };

                // Tracking is removed only after this write, so a cancelled or failed write leaves
                // the key tracked. The catch logs the error and moves on to the next key.
                await writer.WriteAsync(deletionMessage, ct);

                // Remove from tracking AFTER successful deletion
                _lastSeenResources.TryRemove(resourceKey, out _);
                _logger.LogDebug("CloudHub: Removed '{Key}' from tracking after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CloudHub: Error sending deletion message for '{Key}'", resourceKey);
            }
        }
    }
}
