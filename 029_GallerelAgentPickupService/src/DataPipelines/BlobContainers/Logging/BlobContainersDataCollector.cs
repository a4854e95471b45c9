/*
 * Scans configured blob storage containers and writes a LogUnionType event to a channel for each
 * blob that is not already being processed. The constructor and Reload take the enabled
 * configurations in ConfigurationId order and hash them. RebuildClientMaps then builds immutable
 * maps of container clients, batch clients and per-configuration hashes, and swaps each map in as
 * a whole. GetDataAsync health-checks the configurations and runs ProcessContainerAsync on up to
 * four of them in parallel. Each emitted blob's key stays in _queuedBlobs until the event's
 * OnProcessingComplete callback releases it, and Reload, serialized by a semaphore, drops keys for
 * configurations that disappeared or whose connection details changed.
 */
using Azure.Identity;

using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging;

public class BlobContainersDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    private readonly ILogger<BlobContainersDataCollector> _logger;
    private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
    private readonly Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Abstractions.IBlobAdminService _blobAdminService;
    private readonly ISettingsHashService _settingsHashService;

    /// <summary>
    /// Enabled configurations in ConfigurationId order; the field is replaced as a whole, never
    /// changed in place, so a running scan keeps iterating whichever list it read.
    /// </summary>
    private ImmutableList<BlobStorageConfiguration> _enabledBlobConfigs;
    /// <summary>
    /// Hash of the enabled configuration list last applied; Reload compares new settings against it
    /// and returns early when they match.
    /// </summary>
    private string _prevHash;

    public string SourceName => "BlobContainer";

    /// <summary>
    /// Count of one, so only one Reload rebuilds the maps at a time; GetDataAsync does not take
    /// this lock.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);
    /// <summary>
    /// Keys are "{ConfigurationId}_{containerName}" for both main and backout containers, so two
    /// configurations naming the same container still get separate clients.
    /// </summary>
    private ImmutableDictionary<string, BlobContainerClient> _containerClients = ImmutableDictionary<string, BlobContainerClient>.Empty;
    private ImmutableDictionary<Guid, BlobBatchClient> _batchClients = ImmutableDictionary<Guid, BlobBatchClient>.Empty;
    /// <summary>
    /// Per-configuration hash of the connection fields, used by Reload to decide whether that
    /// configuration's tracked blob keys must be dropped.
    /// </summary>
    private ImmutableDictionary<Guid, string> _configHashes = ImmutableDictionary<Guid, string>.Empty;
    /// <summary>
    /// Used as a concurrent set of keys "{ConfigurationId}_{ContainerName}/{blobName}" for blobs
    /// written to the channel and not yet completed; the byte value is ignored.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _queuedBlobs = new();
    private ILogApiService _logApiService;

    public BlobContainersDataCollector(IOptionsMonitor<AgentSettingsModel> settingsOptions, ILogger<BlobContainersDataCollector> logger, ISequenceNumberGeneratorService sequenceNumberGenerator, Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Abstractions.IBlobAdminService blobAdminService, ILogApiService logApiService, ISettingsHashService settingsHashService)
    {
        _logger = logger;
        _sequenceNumberGenerator = sequenceNumberGenerator;
        _blobAdminService = blobAdminService;
        _logApiService = logApiService;

        // Same filter and order as Reload, so unchanged settings give the same hash and the first
        // Reload with identical settings is skipped.
        _enabledBlobConfigs = settingsOptions.CurrentValue.Logging.BlobContainers.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId).ToImmutableList();
        _settingsHashService = settingsHashService;
        _prevHash = _settingsHashService.ComputeHash(_enabledBlobConfigs);

        // A failure here is logged, not thrown, so the collector is still constructed; because
        // RebuildClientMaps assigns its maps only at the end, they stay empty and every container
        // is skipped with a warning until a successful Reload.
        try
        {
            RebuildClientMaps();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Constructor Error initializing BlobContainersDataCollector");
        }

        _logger.LogDebug("BlobContainersDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _enabledBlobConfigs.Count, _prevHash);
    }

    /// <summary>
    /// Returns true only when at least one container wrote at least one event during this call. It
    /// returns false when no configuration is healthy, when nothing new was found, or when an
    /// exception escapes the parallel loop.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for BlobContainers with {ConfigCount} configurations",
            _enabledBlobConfigs.Count);

        // The healthy result is kept for this call only, so the next call checks every enabled
        // source again; only Reload reads settings again.
        var healthyConfigs = await _enabledBlobConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

        if (healthyConfigs.Count == 0)
        {
            _logger.LogDebug("No {SourceName} sources configured or Enabled. Skipping.", SourceName);
            return false;
        }

        _logger.LogDebug("Found {HealthyCount} healthy BlobContainer configurations",
            healthyConfigs.Count);

        // Parallelism is capped at four and at the number of configurations: 2 healthy
        // configurations give 2, and 10 give 4.
        var options = new ParallelOptions
        {
            MaxDegreeOfParallelism = Math.Min(4, healthyConfigs.Count),
            CancellationToken = stoppingToken
        };

        _logger.LogDebug("Processing containers with max parallelism: {Parallelism}", options.MaxDegreeOfParallelism);

        int anyEmitted = 0;
        try
        {
            // ProcessContainerAsync catches everything except OperationCanceledException, so the
            // catch below mainly receives cancellation, which also ends in a false result.
            await Parallel.ForEachAsync(healthyConfigs, options, async (cfg, ct) =>
            {
                var emittedEvents = await ProcessContainerAsync(cfg, writer, ct);
                // The bodies run concurrently, so the flag is set atomically; once it is 1 it
                // never returns to 0.
                if (emittedEvents) Interlocked.Exchange(ref anyEmitted, 1);
            });
        }
        catch (Exception exOuter)
        {
            _logger.LogError(exOuter, "Unhandled exception in blob container source service");
            return false;
        }

        var result = Volatile.Read(ref anyEmitted) == 1;
        _logger.LogDebug("GetDataAsync completed, anyEmitted: {AnyEmitted}", result);

        return result;
    }

    /// <summary>
    /// The hash comparison runs before the lock is taken, so unchanged settings return without
    /// waiting for a reload that is already running.
    /// </summary>
    public async void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Reload called for BlobContainers");

        // A deferred query: ComputeHash and GetHealthyConfigurationAsync each enumerate it again
        // from newSettings.
        var enabled = newSettings.Logging.BlobContainers
            .Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId);

        var newHash = _settingsHashService.ComputeHash(enabled);

        _logger.LogDebug("Comparing hash {NewHash} with {OldHash}", newHash, _prevHash);

        if (newHash == _prevHash)
        {
            _logger.LogDebug("BlobContainers configuration unchanged, skipping reload");
            return;
        }

        try
        {
            // If cancellation happens while waiting, the lock was never acquired, so the method
            // returns without reaching the finally that releases it.
            await _reloadLock.WaitAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Reload of BlobContainers cancelled");
            return;
        }
        // Kept so the catch can restore it; the same settings then count as changed again and the
        // next Reload retries them.
        var previousHash = _prevHash;
        try
        {
            // The hash is stored before the health check, so repeating the same settings does not
            // trigger another reload unless this one fails.
            _prevHash = newHash;

            _logger.LogInformation("Configuration hash changed - reloading blob container configs");

            var healthyConfigs = await enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);
            _logger.LogDebug("Reloaded {ConfigCount} healthy BlobContainer configurations", healthyConfigs.Count);

            // Configurations that had a batch client before but are not healthy now; their tracked
            // keys are dropped, so their blobs are listed again if they return.
            var newIds = healthyConfigs.Select(c => c.ConfigurationId).ToHashSet();
            var current = _batchClients.Keys.ToHashSet();
            var removed = current.Except(newIds).ToList();

            foreach (var id in removed)
            {
                // The "_" after the id matches the key format built in ProcessContainerAsync; a
                // Guid's default string has a fixed length, so one id cannot be a prefix of
                // another.
                foreach (var key in _queuedBlobs.Keys.Where(k => k.StartsWith(id.ToString() + "_")).ToList())
                    _queuedBlobs.TryRemove(key, out _);
            }

            foreach (var cfg in healthyConfigs)
            {
                var cfgId = cfg.ConfigurationId;
                var newHashConfig = ComputeConfigurationHash(cfg);
                // Only a configuration already known with a different connection hash qualifies; a
                // new configuration has no stored hash and nothing tracked yet.
                if (_configHashes.TryGetValue(cfgId, out var oldHash) && oldHash != newHashConfig)
                {
                    foreach (var key in _queuedBlobs.Keys.Where(k => k.StartsWith(cfgId.ToString() + "_")).ToList())
                        _queuedBlobs.TryRemove(key, out _);
                }
            }

            // Assigned first because RebuildClientMaps reads _enabledBlobConfigs. If the rebuild
            // throws, the new list stays with the previous maps, and the restored hash lets the
            // same settings be tried again.
            _enabledBlobConfigs = healthyConfigs;
            RebuildClientMaps();

            _logger.LogInformation("Reload complete. Now tracking {ContainerCount} container clients, {BatchCount} batch clients",
                _containerClients.Count, _batchClients.Count);
        }
        catch (Exception ex)
        {
            _prevHash = previousHash;
            _logger.LogError(ex, "Error reloading blob container configs");
        }
        finally
        {
            // Reached only after WaitAsync succeeded, so every Release matches an acquired slot.
            _reloadLock.Release();
        }
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }

    /// <summary>
    /// Returns true if at least one event was written. Missing clients, failed access checks and
    /// unexpected errors return false, and only cancellation propagates to the caller.
    /// </summary>
    private async Task<bool> ProcessContainerAsync(BlobStorageConfiguration configuration, ChannelWriter<LogUnionType> writer, CancellationToken ct)
    {
        try
        {
            var wroteAny = false;
            var cfgId = configuration.ConfigurationId;
            var blobsQueued = 0;

            _logger.LogDebug("Starting scan of container {Container} (ConfigId: {ConfigId})",
                configuration.ContainerName, configuration.ConfigurationId);

            var (containerClientFound, containerClient) = TryGetContainerClient(cfgId, configuration.ContainerName);
            // RebuildClientMaps adds no client for a blank backout name, so such a configuration
            // always fails this lookup and is skipped.
            var (backoutClientFound, backoutClient) = TryGetContainerClient(cfgId, configuration.BackoutContainerName);

            if (!containerClientFound || !backoutClientFound)
            {
                _logger.LogWarning("Skipping container '{Container}' - client not found. Container client: {ContainerClient}, Backout client: {BackoutClient}",
                    configuration.ContainerName,
                    containerClient == null ? "null" : "found",
                    backoutClient == null ? "null" : "found");
                return false;
            }

            // The access checks run on every scan unless disabled, and the main and backout
            // containers must both pass.
            if (!configuration.DisableCheckAccessRights)
            {
                _logger.LogDebug("Performing access checks for container {Container}", configuration.ContainerName);

                var okMain = await _blobAdminService.CheckContainerAccess(
                    containerClient,
                    configuration.ContainerName,
                    ct);

                var okBackout = await _blobAdminService.CheckContainerAccess(
                    backoutClient,
                    configuration.BackoutContainerName,
                    ct);

                if (!okMain || !okBackout)
                {
                    _logger.LogWarning("Access check failed for container {Name} or backout {Backout}",
                        configuration.ContainerName, configuration.BackoutContainerName);
                    return false;
                }

                _logger.LogDebug("Access checks passed for container {Container}", configuration.ContainerName);
            }
            else
            {
                _logger.LogDebug("Access checks disabled for container {Container}", configuration.ContainerName);
            }

            // Indexed directly, so a missing entry throws KeyNotFoundException; the outer catch
            // turns that into a logged false.
            var batchClient = _batchClients[cfgId];

            _logger.LogDebug("Starting blob enumeration for container {Container} (Account: {Account})",
                configuration.ContainerName, containerClient.AccountName);

            var pageCount = 0;
            var totalBlobsSeen = 0;
            var skippedAccessCheck = 0;
            var skippedAlreadyQueued = 0;

            // NormalizePrefix("") gives an empty prefix, so every blob in the container is listed
            // with its metadata; 256 is only a hint, and the service may return smaller pages.
            await foreach (var page in containerClient
                                       .GetBlobsAsync(traits: BlobTraits.Metadata, states: BlobStates.None, prefix: NormalizePrefix(""), cancellationToken: ct)
                                       .AsPages(pageSizeHint: 256).WithCancellation(ct))
            {
                pageCount++;
                var blobsInPage = page.Values.Count;
                totalBlobsSeen += blobsInPage;

                _logger.LogDebug("Container {Container} page {PageNumber}: {BlobCount} blob(s) (running total: {TotalSeen})",
                    configuration.ContainerName, pageCount, blobsInPage, totalBlobsSeen);

                foreach (var blobItem in page.Values)
                {
                    try
                    {
                        // Blobs whose names start with the access-check prefix are neither emitted
                        // nor tracked.
                        if (blobItem.Name.StartsWith(BlobConstants.ACCESSCHECKGALLERELPICKUPSERVICEPREFIX))
                        {
                            skippedAccessCheck++;
                            continue;
                        }

                        // For container "logs" and blob "app/a.json" the key is
                        // "{ConfigurationId}_logs/app/a.json"; Reload's prefix removal depends on
                        // this layout.
                        var uniqueKey = $"{configuration.ConfigurationId}_{configuration.ContainerName}/{blobItem.Name}";

                        // TryAdd fails while the same blob is still in flight from an earlier or
                        // concurrent scan, so a blob that stays in the container is not emitted
                        // twice before its processing completes.
                        if (!_queuedBlobs.TryAdd(uniqueKey, 0))
                        {
                            skippedAlreadyQueued++;
                            _logger.LogDebug("Blob {BlobKey} already queued, skipping duplicate", uniqueKey);
                            continue;
                        }

                        var blobClient = containerClient.GetBlobClient(blobItem.Name);
                        var eventNumber = _sequenceNumberGenerator.GetNext();
                        // A missing content length becomes 0.
                        var blobSize = blobItem.Properties.ContentLength.GetValueOrDefault();

                        var evt = new LogUnionType
                        {
                            Type = SourceType.BlobContainer,
                            SourceConfigId = cfgId,
                            EventNumber = eventNumber,
                            BlobStorageMessageType = new Models.BlobStorageMessageType
                            {
                                StorageBlob = new Models.StorageBlob
                                {
                                    FullName = blobItem.Name,
                                    Uri = blobClient.Uri,
                                    Length = blobSize
                                },
                                InProcessBlobContainerClient = containerClient,
                                InProcessBlobClient = blobClient,
                                BatchClient = batchClient,
                                BackoutBlobContainerClient = backoutClient
                            },
                            OnProcessingComplete = () =>
                            {
                                // Called when the consumer finishes; removing the key lets a later
                                // scan emit the blob again if it is still in the container.
                                var removed = _queuedBlobs.TryRemove(uniqueKey, out _);
                                _logger.LogDebug("Released blob {BlobKey} from tracking (Success: {Removed})",
                                    uniqueKey, removed);
                            }
                        };

                        // Copies the blob length into the event's size field.
                        evt.Size = evt.BlobStorageMessageType.StorageBlob.Length;

                        try
                        {
                            await writer.WriteAsync(evt, ct);
                        }
                        catch
                        {
                            // Removing the key when the write fails or is cancelled lets the next
                            // scan retry the blob; the rethrow lets cancellation stop the scan,
                            // while other errors reach the per-blob catch.
                            _queuedBlobs.TryRemove(uniqueKey, out _);
                            throw;
                        }
                        wroteAny = true;
                        blobsQueued++;

                        _logger.LogDebug("Enqueued blob {BlobName} from {Container} (Size: {Size} bytes, EventNumber: {EventNumber})",
                            blobItem.Name, configuration.ContainerName, blobSize, eventNumber);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception exItem)
                    {
                        _logger.LogError(exItem, "Error processing blob {BlobName}", blobItem.Name);
                    }
                }
            }

            if (!wroteAny)
            {
                _logger.LogDebug("Completed scan of container {Container} - no new blobs (Pages: {PageCount}, BlobsSeen: {BlobsSeen}, SkippedAccessCheck: {SkippedAccessCheck}, SkippedAlreadyQueued: {SkippedQueued}, Total tracked: {TrackedCount})",
                    configuration.ContainerName, pageCount, totalBlobsSeen, skippedAccessCheck, skippedAlreadyQueued, _queuedBlobs.Count);
            }
            else
            {
                _logger.LogDebug("Completed scan of container {Container} - enqueued {Count} new blob(s) (Pages: {PageCount}, BlobsSeen: {BlobsSeen}, SkippedAccessCheck: {SkippedAccessCheck}, SkippedAlreadyQueued: {SkippedQueued}, Total tracked: {TrackedCount})",
                    configuration.ContainerName, blobsQueued, pageCount, totalBlobsSeen, skippedAccessCheck, skippedAlreadyQueued, _queuedBlobs.Count);
            }

            return wroteAny;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unhandled exception scanning container {SourceConfigId}/{ContainerName}",
                configuration.ConfigurationId, configuration.ContainerName);
            return false;
        }
    }

    /// <summary>
    /// Examples: "" or "/" gives "", "logs" gives "logs/", and "logs/" is returned unchanged.
    /// </summary>
    private static string NormalizePrefix(string prefix)
    {
        if (string.IsNullOrWhiteSpace(prefix) || prefix == "/") return string.Empty;
        return prefix.EndsWith("/") ? prefix : prefix + "/";
    }

    /// <summary>
    /// Reports a miss through the tuple instead of throwing, and logs an error for each miss.
    /// </summary>
    private (bool found, BlobContainerClient? client) TryGetContainerClient(Guid sourceConfigId, string containerKey)
    {
        var dictKey = $"{sourceConfigId}_{containerKey}";

        if (_containerClients.TryGetValue(dictKey, out var client))
            return (true, client);

        _logger.LogError("Container client not found for {Container}.", containerKey);
        return (false, null);
    }

    /// <summary>
    /// Builds all three maps in builders and assigns them only at the end, so an exception partway
    /// leaves the previous maps in place.
    /// </summary>
    private void RebuildClientMaps()
    {
        _logger.LogDebug("Rebuilding client maps for {ConfigCount} configurations", _enabledBlobConfigs.Count);

        var containerBuilder = ImmutableDictionary.CreateBuilder<string, BlobContainerClient>();
        var batchBuilder = ImmutableDictionary.CreateBuilder<Guid, BlobBatchClient>();
        var hashBuilder = ImmutableDictionary.CreateBuilder<Guid, string>();

        _blobAdminService.CleanupCredentialCache(_enabledBlobConfigs);

        foreach (var cfg in _enabledBlobConfigs)
        {
            _logger.LogDebug("Creating clients for config {ConfigId}, container: {Container}, UseAppRegistration: {UseAppRegistration}",
                cfg.ConfigurationId, cfg.ContainerName, cfg.AppRegistration.UseAppRegistration);

            var mainContainerKey = $"{cfg.ConfigurationId}_{cfg.ContainerName}";
            // The indexer overwrites existing entries, so when the backout name equals the
            // container name both keys are the same and the backout client replaces the main one.
            containerBuilder[mainContainerKey] = _blobAdminService.CreateBlobContainerClient(cfg, cfg.ContainerName);

            if (!string.IsNullOrWhiteSpace(cfg.BackoutContainerName))
            {
                _logger.LogDebug("Creating backout client for config {ConfigId}, backout container: {BackoutContainer}",
                    cfg.ConfigurationId, cfg.BackoutContainerName);

                var backoutContainerKey = $"{cfg.ConfigurationId}_{cfg.BackoutContainerName}";
                containerBuilder[backoutContainerKey] = _blobAdminService.CreateBlobContainerClient(cfg, cfg.BackoutContainerName);
            }

            var batchClient = CreateBlobBatchClient(cfg);
            batchBuilder[cfg.ConfigurationId] = batchClient;
            hashBuilder[cfg.ConfigurationId] = ComputeConfigurationHash(cfg);
        }

        _containerClients = containerBuilder.ToImmutable();
        _batchClients = batchBuilder.ToImmutable();
        _configHashes = hashBuilder.ToImmutable();

        _logger.LogDebug("Client maps rebuilt: {ContainerCount} container clients, {BatchCount} batch clients",
            _containerClients.Count, _batchClients.Count);
    }

    private BlobBatchClient CreateBlobBatchClient(BlobStorageConfiguration cfg)
    {
        // With an app registration, the batch client authenticates with a client secret against
        // the account endpoint; otherwise it uses the connection string.
        if (cfg.AppRegistration.UseAppRegistration)
        {
            if (cfg.AppRegistration is null) throw new ArgumentNullException(nameof(cfg.AppRegistration));

            _logger.LogDebug("Creating BlobBatchClient with App Registration");

            var credential = new ClientSecretCredential(
                cfg.AppRegistration.TenantId,
                cfg.AppRegistration.ClientId,
                cfg.AppRegistration.ClientSecret);

            var serviceUri = $"https://{cfg.StorageAccountName}.blob.core.windows.net";
            return new BlobServiceClient(new Uri(serviceUri), credential).GetBlobBatchClient();
        }
        else
        {
            _logger.LogDebug("Creating BlobBatchClient with SAS connection string");
            return new BlobServiceClient(cfg.BlobStorageConnectionString).GetBlobBatchClient();
        }
    }

    /// <summary>
    /// Hashes only the connection fields, with nulls when AppRegistration is null; changing any of
    /// them between reloads causes that configuration's tracked keys to be dropped.
    /// </summary>
    private string ComputeConfigurationHash(BlobStorageConfiguration cfg)
        => _settingsHashService.ComputeHash((
            cfg.BlobStorageConnectionString,
            cfg.StorageAccountName,
            cfg.ContainerName,
            cfg.BackoutContainerName,
            cfg.AppRegistration?.UseAppRegistration,
            cfg.AppRegistration?.TenantId,
            cfg.AppRegistration?.ClientId,
            cfg.AppRegistration?.ClientSecret
        ));

    /// <summary>
    /// Clearing _queuedBlobs means OnProcessingComplete callbacks for events still in the channel
    /// find nothing to remove.
    /// </summary>
    public void Dispose()
    {
        _logger.LogDebug("Disposing BlobContainersDataCollector, clearing {ContainerCount} container clients, {BatchCount} batch clients, {QueuedCount} tracked blobs",
            _containerClients.Count, _batchClients.Count, _queuedBlobs.Count);

        _containerClients = ImmutableDictionary<string, BlobContainerClient>.Empty;
        _batchClients = ImmutableDictionary<Guid, BlobBatchClient>.Empty;
        _queuedBlobs.Clear();
        _enabledBlobConfigs = ImmutableList<BlobStorageConfiguration>.Empty;
        _reloadLock?.Dispose();
    }
}
