using System.Collections.Concurrent;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Services;

namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring;

using System.Threading;
using System.Threading.Channels;
using DataPipelines.Mule.Monitoring.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Settings;

/// <summary>
/// Collects data from Mule Applications.
/// </summary>
public class MuleMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<MuleMonitorDataCollector> _logger;
    private AgentSettingsModel _settings;
    private readonly IMuleHelperService _helperService;
    private readonly CategoryTypeService _categoryTypes;

    // Deletion detection constants
    private const int DELETION_THRESHOLD = 3; // Resource must be missing for 3 cycles before deletion
    
    // Deletion detection state - tracks which resources we've seen and how many cycles they've been missing
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new ConcurrentDictionary<ResourceKeyForDeletion, int>();
    
    // Tracks if we've completed the initial scan after startup
    private bool _initialCollectionComplete = false;
    
    // Track when each resource was last processed to support per-resource intervals
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();

    // Keys reported by each Mule's last scan, counted as seen while that Mule is not rescanned
    private readonly ConcurrentDictionary<string, ResourceKeyForDeletion[]> _lastSeenKeysByMule = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="MuleMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="options">The options.</param>
    /// <param name="helperService">The Mule helper service for querying Mule resources.</param>
    /// <param name="categoryTypes">The category type service.</param>
    public MuleMonitorDataCollector(
        ILogger<MuleMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IMuleHelperService helperService,
        CategoryTypeService categoryTypes)
    {
        _logger = logger;
        _settings = options.Value;
        _helperService = helperService;
        _categoryTypes = categoryTypes;
    }

    /// <summary>
    /// Uses a channel to queue items for processing.
    /// Channel can be written to by many threads and read by a single thread
    /// </summary>
    /// <param name="writer">Where you place the datamodel to be sent to Gallerel as a message in the desired version</param>
    /// <param name="stoppingToken">The stopping token.</param>
    /// <returns>
    /// A task that represents the asynchronous operation.
    /// </returns>
    /// <remarks>
    /// It is how we decouple transports from the messages sent to Gallerel.
    /// </remarks>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var monitoring = _settings.Monitoring;
        // With no monitoring settings the cycle returns before the first-scan marker is written,
        // so the marker waits until Mules are configured.
        if (monitoring?.Mules == null || monitoring.Mules == null)
        {
            return true;
        }

        // Track all resources seen in this cycle for deletion detection
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();

        int globalInterval = monitoring.IntervalInSeconds;

        // Process each Mule configuration
        foreach (var muleConfig in monitoring.Mules.Where(m => m.Enabled))
        {
            if (stoppingToken.IsCancellationRequested)
                break;

            // Name is assumed non-null; it is the key for both interval tracking and the Mule's
            // deletion key.
            string muleName = muleConfig.Name!;

            try
            {
                // Check if this Mule should be processed based on its interval
                DateTime startTs = DateTime.UtcNow;
                // A Mule with no entry is processed immediately; entries are cleared on Reload, so
                // every enabled Mule is rescanned on the next cycle after a settings change.
                if (_lastProcessedTime.TryGetValue(muleName, out DateTime lastProcessed))
                {
                    // Elapsed time is measured from the previous cycle's start timestamp, so scan
                    // duration does not push the next scan later.
                    if (startTs - lastProcessed < TimeSpan.FromSeconds(globalInterval))
                    {
                        // Skip - not time to process this Mule yet
                        if (_lastSeenKeysByMule.TryGetValue(muleName, out var skippedKeys))
                        {
                            foreach (var skippedKey in skippedKeys)
                            {
                                seenThisCycle.Add(skippedKey);
                            }
                        }
                        continue;
                    }
                }
                
                // Initialize data container
                MuleMonitoringUnionType muleData = new MuleMonitoringUnionType
                {
                    MuleName = muleName
                };

                MonitorUnionType message;
                try
                {
                    // Get all applications from this Mule
                    var applications = _helperService.GetApplications(muleConfig.Address);
                    // A null application list is treated as empty, so the Mule itself is still
                    // reported and marked as seen.
                    _logger.LogDebug("Found {Count} applications for Mule {MuleName}", applications?.Count ?? 0, muleName);

                    // Process each application
                    foreach (var muleApplication in applications ?? new List<MuleApplication>())
                    {
                        MuleApplicationData appData = new MuleApplicationData
                        {
                            MuleApplication = muleApplication
                        };

                        // Collect all resources for this application (endpoints, flows, connectors)
                        var endpoints = _helperService.GetEndPoints(muleApplication.Name ?? string.Empty, muleConfig.Address ?? string.Empty);
                        foreach (var endpoint in endpoints)
                        {
                            appData.EndPoints.Add(endpoint);
                        }

                        var flows = _helperService.GetFlows(muleApplication.Name ?? string.Empty, muleConfig.Address ?? string.Empty);
                        foreach (var flow in flows)
                        {
                            appData.Flows.Add(flow);
                        }

                        var connectors = _helperService.GetConnectors(muleApplication.Name ?? string.Empty, muleConfig.Address ?? string.Empty);
                        foreach (var connector in connectors)
                        {
                            appData.Connectors.Add(connector);
                        }
                        
                        muleData.Applications.Add(appData);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error collecting mule data for {Mule}", muleName);

                    // A partial collection is still sent and still marks whatever was gathered as
                    // seen; keys from the Mule's previous scan are kept as seen as well, so resources
                    // not reached before the failure do not count toward deletion.
                    muleData.HasCollectionError = true;
                    muleData.CollectionErrorMessage = @$"Could not get all the data from Mule '{muleName}', please review the diagnostics.";
                }

                message = new MonitorUnionType
                {
                    Type = SourceType.MonitoringMule,
                    TimeItTookToCreate = DateTime.UtcNow - startTs,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(globalInterval),
                    MuleMonitoringType = muleData
                };
                
                // The Mule is recorded as processed and its resources as seen only after the write
                // succeeds; a failed write leaves it due again next cycle and does not reset its
                // missing counts.
                await writer.WriteAsync(message, stoppingToken);
                
                // Mark this Mule as processed
                _lastProcessedTime[muleName] = startTs;

                // Mark this Mule as seen for deletion detection
                ConcurrentBag<ResourceKeyForDeletion> seenForMule = new ConcurrentBag<ResourceKeyForDeletion>();
                MarkResourcesAsSeen(muleData, seenForMule);
                if (muleData.HasCollectionError && _lastSeenKeysByMule.TryGetValue(muleName, out var keptKeys))
                {
                    foreach (var keptKey in keptKeys)
                    {
                        seenForMule.Add(keptKey);
                    }
                }
                ResourceKeyForDeletion[] muleKeys = seenForMule.Distinct().ToArray();
                _lastSeenKeysByMule[muleName] = muleKeys;
                foreach (var muleKeyItem in muleKeys)
                {
                    seenThisCycle.Add(muleKeyItem);
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the write or the seen-marking so one Mule does not stop the
                // remaining ones in this cycle.
                _logger.LogError(ex, "Error collecting mule data for {Mule}", muleName);
            }
        }
        
        // Check if this is the initial collection cycle after startup
        if (!_initialCollectionComplete)
        {
            // The first cycle only announces completion and skips deletion detection, so nothing
            // can be reported deleted before the tracking state has been filled once.
            _initialCollectionComplete = true;
            
            // Send special message to indicate initial collection is complete
            // Clear sets in consumer if Gallerel Server where restarted.
            var message = new MonitorUnionType
            {
                Type = SourceType.MonitoringMule,
                MuleMonitoringType = new MuleMonitoringUnionType
                {
                    InitialCollectionComplete = true
                }
            };
            
            // This marker carries no Mule name or resources; the consumer uses it to rebuild its
            // state when the server side has restarted.
            await writer.WriteAsync(message, stoppingToken).ConfigureAwait(false);
        }
        else
        {
            // Handle resource deletion detection (only after initial collection)
            await HandleResourceDeletionsAsync(writer, seenThisCycle, stoppingToken);
        }

        // Always returns true; errors are logged per Mule rather than surfaced to the caller.
        return true;
    }

    /// <summary>
    /// Reloads the settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="stoppingToken">The stopping token.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading Mule configuration...");
        // Deletion-tracking counts are kept across reloads, so resources of a Mule that was
        // removed or disabled are reported deleted after three further cycles.
        _settings = settings;
        
        // Clear tracking dictionaries to force re-scan
        _lastProcessedTime.Clear();
        
        _logger.LogInformation("Configuration reloaded successfully");
    }
    
    /// <summary>
    /// Resets the last processed timestamp for a specific configuration.
    /// </summary>
    /// <param name="Id">The configuration ID.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Mule doesn't track by configuration ID, so this is a no-op
        // Mule tracks by Mule instance name instead
        _logger.LogDebug("ResetLastProcessedTimeForConfiguration called with {Id}, but Mule uses name-based tracking", Id);
    }

    /// <summary>
    /// Marks all resources (Mule, Apps, Endpoints, Flows, Connectors) as seen in the current cycle.
    /// Used for deletion detection.
    /// </summary>
    private void MarkResourcesAsSeen(
        MuleMonitoringUnionType muleData, 
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle)
    {
        // Mark Mule as seen - Mule's ApplicationName is the Mule instance name itself
        ResourceKeyForDeletion muleKey = new ResourceKeyForDeletion(
            name: muleData.MuleName,
            categoryType: _categoryTypes.Server.Name,
            applicationName: muleData.MuleName
        );
        // The Mule itself is tracked as a server-category resource whose application name is its
        // own name, so a vanished Mule produces its own deletion message.
        seenThisCycle.Add(muleKey);
        // Resetting to 0 on every sighting means a resource must miss consecutive cycles to be
        // deleted; a single reappearance restarts its count.
        _lastSeenResources.AddOrUpdate(muleKey, 0, (_, _) => 0);

        foreach (var appData in muleData.Applications)
        {
            // Applications, endpoints, flows and connectors are keyed only by application name,
            // not by Mule name, so identically named applications on two Mules share one tracking
            // entry and are seen if either reports them.
            string appName = appData.MuleApplication.Name!;
            
            // Mark Application as seen
            ResourceKeyForDeletion appKey = new ResourceKeyForDeletion(
                name: appName,
                categoryType: _categoryTypes.Application.Name,
                applicationName: appName
            );
            seenThisCycle.Add(appKey);
            _lastSeenResources.AddOrUpdate(appKey, 0, (_, _) => 0);

            // Mark EndPoints as seen
            if (appData.EndPoints != null)
            {
                foreach (var endpoint in appData.EndPoints)
                {
                    ResourceKeyForDeletion endpointKey = new ResourceKeyForDeletion(
                        name: endpoint.Name!,
                        categoryType: _categoryTypes.EndPoint.Name,
                        applicationName: appName
                    );
                    seenThisCycle.Add(endpointKey);
                    _lastSeenResources.AddOrUpdate(endpointKey, 0, (_, _) => 0);
                }
            }

            // Mark Flows as seen
            if (appData.Flows != null)
            {
                foreach (var flow in appData.Flows)
                {
                    ResourceKeyForDeletion flowKey = new ResourceKeyForDeletion(
                        name: flow.Name!,
                        categoryType: _categoryTypes.Flow.Name,
                        applicationName: appName
                    );
                    seenThisCycle.Add(flowKey);
                    _lastSeenResources.AddOrUpdate(flowKey, 0, (_, _) => 0);
                }
            }

            // Mark Connectors as seen
            if (appData.Connectors != null)
            {
                foreach (var connector in appData.Connectors)
                {
                    ResourceKeyForDeletion connectorKey = new ResourceKeyForDeletion(
                        name: connector.Name!,
                        categoryType: _categoryTypes.Connector.Name,
                        applicationName: appName
                    );
                    seenThisCycle.Add(connectorKey);
                    _lastSeenResources.AddOrUpdate(connectorKey, 0, (_, _) => 0);
                }
            }
        }
    }

    /// <summary>
    /// Detects resources that have been missing for the threshold number of cycles
    /// and sends deletion messages for them.
    /// </summary>
    private async Task HandleResourceDeletionsAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        // Deletions are collected first and sent afterwards so every tracked key has its count
        // updated even if sending is cancelled partway.
        List<ResourceKeyForDeletion> toDelete = new List<ResourceKeyForDeletion>();
        
        // Increment missing count for all previously seen resources that weren't seen this cycle
        foreach (var (resourceKey, _) in _lastSeenResources.ToArray())
        {
            // A key is counted missing whenever it is absent from this cycle's bag, including
            // Mules whose write failed; Mules skipped because their interval has not elapsed
            // contribute the keys of their last scan.
            if (!seenThisCycle.Contains(resourceKey))
            {
                // This resource was seen in the past but not this cycle - increment missing count
                int missingCount = _lastSeenResources.AddOrUpdate(resourceKey, 1, (_, oldCount) => oldCount + 1);                
                // Check if it's been missing for the threshold number of cycles
                if (missingCount >= DELETION_THRESHOLD)
                {
                    // Resource has been missing for long enough - mark for deletion
                    toDelete.Add(resourceKey);
                    
                    _logger.LogInformation(
                        "Mule: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        resourceKey,
                        missingCount);
                }
                else
                {
                    _logger.LogDebug(
                        "Mule: Resource '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        resourceKey,
                        missingCount,
                        DELETION_THRESHOLD);
                }
            }
        }
        
        // Send deletion messages
        foreach (var resourceKey in toDelete)
        {
            try
            {
                _logger.LogInformation("Mule: Sending deletion message for '{Key}'", resourceKey);
                var deletionMessage = new MonitorUnionType
                {
                    Type = SourceType.MonitoringMule,
                    TimeItTookToCreate = TimeSpan.Zero,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_settings.Monitoring?.IntervalInSeconds ?? 60),
                    MuleMonitoringType = new MuleMonitoringUnionType
                    {
                        MuleName = resourceKey.Name, // Resource name
                        IsDelete = true,
                        CategoryType = resourceKey.CategoryType,
                        ApplicationName = resourceKey.ApplicationName, // Parent application
                    }
                };
                
                // The key is dropped only after the write succeeds; if it throws, the key stays
                // tracked with its count at or above the threshold, so the deletion is sent again
                // on the next cycle it is still missing.
                await writer.WriteAsync(deletionMessage, ct);
                
                // Remove from tracking after deletion
                _lastSeenResources.TryRemove(resourceKey, out _);

                _logger.LogDebug("Mule: Removed '{Key}' from tracking after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Mule: Error sending deletion message for '{Key}'",
                    resourceKey);
            }
        }
    }
}
