/*
 * Scans each enabled Azure blob container configuration in bounded parallel and writes a UnionType
 * message to a channel for each listed blob not seen recently, apart from access-check blobs.
 * Container and batch clients are built once per configuration set and held in immutable maps that
 * RebuildClientMaps replaces as a whole. Reload hashes the enabled, ordered configs and only
 * rebuilds clients and drops continuation tokens when that hash changes. GetDataAsync runs
 * ProcessOnePageAsync for each healthy config against a copy of the continuation tokens and writes
 * the copy back only after all configs finish. IsBlobNewRead uses the cache so a blob is not
 * emitted twice within five minutes.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Batch;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Core.Utilities;
using Gallerel.Agent.PickupService.Core.Utilities.Enums;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Helpers;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource;

/// <summary>
/// Service processing Azure Blob Container messages.
/// </summary>
public class BlobContainersSourceService : ISourceService, IDisposable
{
    /// <summary>
    /// Gets the source name for the BlobContainerSourceService.
    /// </summary>
    public string SourceName => "BlobContainer";

    private readonly ICacheService _cacheService;
    private readonly ILogger<BlobContainersSourceService> _logger;
    private readonly ISequenceNumberGenerator _sequenceNumberGenerator;
    private readonly BlobContainerHelper _blobContainerHelper;
    /// <summary>
    /// Enabled configs sorted by SourceConfigId. The constructor stores every enabled one, while
    /// Reload stores only those GetHealthyConfigurationAsync returns. RebuildClientMaps builds its
    /// clients from exactly this list.
    /// </summary>
    private ImmutableList<AzureBlobStorageSourceConfiguration> _enabledBlobConfigs;
    /// <summary>
    /// Hash of the enabled, ordered config list last applied. Reload compares against it to skip
    /// rebuilding when the hash is unchanged.
    /// </summary>
    private string _prevHash;

    // BlobContainerClient and the BatchClient are thread-safe and share the underlying connection pool, so they
    // are safe to reuse across scans.
    private ImmutableDictionary<string, BlobContainerClient> _containerClients = ImmutableDictionary<string, BlobContainerClient>.Empty;
    /// <summary>
    /// Keyed by SourceConfigId, one batch client per config. It is built in the same loop as the
    /// container clients, so every config with a main client also has an entry here.
    /// </summary>
    private ImmutableDictionary<Guid, BlobBatchClient> _batchClients = ImmutableDictionary<Guid, BlobBatchClient>.Empty;

    // Per-config continuation tokens
    private readonly ConcurrentDictionary<Guid, string?> _continuationTokens = new();
    /// <summary>
    /// Used only as an argument to GetHealthyConfigurationAsync.
    /// </summary>
    private ILogApiService _logApiService;

    /// <summary>
    /// Initializes a new instance of the BlobContainerSourceService
    /// </summary>
    /// <param name="settingsOptions"></param>
    /// <param name="cacheService"></param>
    /// <param name="logger"></param>
    /// <param name="sequenceNumberGenerator"></param>
    /// <param name="blobContainerHelper"></param>
    /// <param name="logApiService"></param>
    public BlobContainersSourceService(
        IOptionsMonitor<SettingsModel> settingsOptions,
        ICacheService cacheService,
        ILogger<BlobContainersSourceService> logger,
        ISequenceNumberGenerator sequenceNumberGenerator,
        BlobContainerHelper blobContainerHelper,
        ILogApiService logApiService)
    {
        _cacheService = cacheService;
        _logger = logger;
        _sequenceNumberGenerator = sequenceNumberGenerator;
        _blobContainerHelper = blobContainerHelper;
        _logApiService = logApiService;

        // Disabled entries are dropped and the rest are sorted by SourceConfigId, the same way
        // Reload does it, so both hashes are taken over the same ordering.
        _enabledBlobConfigs = settingsOptions.CurrentValue.BlobContainers
            .Where(c => c.Enabled)
            .OrderBy(c => c.SourceConfigId)
            .ToImmutableList();

        _prevHash = SettingsHasher.ComputeHash(_enabledBlobConfigs);
        // Clients must exist before the first GetDataAsync, because ProcessOnePageAsync only looks
        // clients up and never creates them.
        RebuildClientMaps();
    }

    /// <summary>
    /// Handles reloading of Blob Container configurations when settings change.
    /// </summary>
    /// <param name="newSettings"></param>
    /// <param name="stoppingToken"></param>
    /// <returns></returns>
    public async Task Reload(
        SettingsModel newSettings,
        CancellationToken stoppingToken)
    {
        // This is kept as a lazy query: the hash enumerates it once, and the health check
        // enumerates it again.
        var enabled = newSettings.BlobContainers
            .Where(c => c.Enabled)
            .OrderBy(c => c.SourceConfigId);

        var hash = SettingsHasher.ComputeHash(enabled);
        // An equal hash is treated as an unchanged enabled set, so the existing clients and
        // continuation tokens are kept and scanning resumes where it was.
        if (hash == _prevHash)
        {
            return;
        }

        _prevHash = hash;
        _enabledBlobConfigs = await enabled.GetHealthyConfigurationAsync(
            _logApiService, _logger, SourceName, stoppingToken);

        // Drop any stale continuation tokens for configs that were removed.
        _continuationTokens.Clear();
        // The maps are rebuilt after _enabledBlobConfigs is replaced, because they are built from
        // that field.
        RebuildClientMaps();
    }

    /// <summary>
    /// Retrieves data from Azure Blob Containers, enqueues messages for later processing
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="stoppingToken"></param>
    /// <returns></returns>
    public async Task<bool> GetDataAsync(
        ChannelWriter<UnionType> writer,
        CancellationToken stoppingToken)
    {
        // Only this scan uses the result; the field keeps every enabled config for later scans.
        var healthyConfigs = await _enabledBlobConfigs.GetHealthyConfigurationAsync(
            _logApiService, _logger, SourceName, stoppingToken);

        // With no healthy config there is nothing to scan, and false tells the caller that no
        // message was written.
        if (healthyConfigs.Count == 0)
        {
            return false;
        }

        // One task per source config; bounded so we don't hammer the storage account with N×M concurrent
        // requests.
        var parallelism = Math.Min(4, healthyConfigs.Count);
        // Example: 10 healthy configs run at most 4 at a time, and 2 configs give a degree of 2.
        // The stopping token also cancels the loop.
        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = parallelism,
            CancellationToken = stoppingToken
        };

        // Each scan works on a copy, so the shared tokens change only after every config finishes.
        // If the loop throws, the copy is discarded and the next scan reuses the tokens from
        // before this one.
        var continuation = new ConcurrentDictionary<Guid, string?>(_continuationTokens);
        // This is an int rather than a bool so parallel tasks can set it with Interlocked. It only
        // ever moves from 0 to 1.
        var anyEmitted = 0;

        try
        {
            await Parallel.ForEachAsync(healthyConfigs, parallelOptions, async (cfg, ct) =>
            {
                var emitted = await ProcessOnePageAsync(cfg, writer, continuation, ct);
                if (emitted)
                {
                    Interlocked.Exchange(ref anyEmitted, 1);
                }
            });

            // Tokens are copied back for configs that still have one. ProcessOnePageAsync has
            // already removed the entry of any config whose listing reached its last page.
            foreach (var kv in continuation)
            {
                _continuationTokens[kv.Key] = kv.Value;
            }

            // Shared tokens missing from the copy are then dropped, so a config that finished its
            // listing starts from the top of its container on the next scan. Removing while
            // enumerating a ConcurrentDictionary is allowed.
            foreach (var key in _continuationTokens.Keys)
            {
                if (!continuation.ContainsKey(key))
                {
                    _continuationTokens.TryRemove(key, out _);
                }
            }

            return Volatile.Read(ref anyEmitted) == 1;
        }
        catch (Exception ex)
        {
            // Cancellation rethrown by ProcessOnePageAsync also lands here, so a stopped scan
            // returns false instead of throwing.
            _logger.LogError(ex, "Unhandled exception in blob container source service");
            return false;
        }
    }

    /// <summary>
    /// Despite its name, this enumerates every page from the config's saved token to the end of the
    /// listing and writes one message per new blob. It returns true if at least one message was
    /// written. Errors other than cancellation are logged and yield false.
    /// </summary>
    private async Task<bool> ProcessOnePageAsync(
        AzureBlobStorageSourceConfiguration configuration,
        ChannelWriter<UnionType> writer,
        ConcurrentDictionary<Guid, string?> continuation,
        CancellationToken ct)
    {
        try
        {
            var wroteAny = false;
            var cfgId = configuration.SourceConfigId;

            var (exists, containerClient) = TryGetContainerClient(cfgId, configuration.ContainerName);
            var (backExists, backoutClient) = TryGetContainerClient(cfgId, configuration.BackoutContainerName);

            // A config with a blank BackoutContainerName never gets a backout client in
            // RebuildClientMaps, so it is skipped here on every scan.
            if (!exists || !backExists)
            {
                return false;
            }

            // ACL checks issue a request to the storage account on every scan when enabled (default for
            // back-compat); operators can opt out via DisableCheckAccessRights=true in config.
            if (!configuration.DisableCheckAccessRights)
            {
                // Both containers are checked before listing. A failure on either one skips the
                // config for this scan only.
                var okMain = await _blobContainerHelper
                    .CheckContainerAccess(containerClient, configuration.ContainerName, ct);
                var okBack = await _blobContainerHelper
                    .CheckContainerAccess(backoutClient, configuration.BackoutContainerName, ct);
                if (!okMain || !okBack)
                {
                    _logger.LogWarning(
                        "Access check failed for container {Name} or backout {Backout}",
                        configuration.ContainerName, configuration.BackoutContainerName);
                    return false;
                }
            }

            // One BlobBatchClient per storage account/connection-string, reused across every processed
            // blob in this scan and across scans.
            var batchClient = _batchClients[cfgId];

            // A missing entry leaves token null, and AsPages then starts from the first page.
            continuation.TryGetValue(cfgId, out var token);

            // NormalizePrefix("") returns the empty string, so the whole container is listed.
            // Metadata comes with each item, and up to 256 items are requested per page.
            await foreach (var page in containerClient
                .GetBlobsAsync(BlobTraits.Metadata, BlobStates.None, NormalizePrefix(""), ct)
                .AsPages(token, pageSizeHint: 256)
                .WithCancellation(ct))
            {
                // The timer covers handling every blob in the page as well as saving the page's
                // continuation token.
                using (BlobProcessingMetrics.StartEnumeratePageTimer())
                {
                    foreach (var blobItem in page.Values)
                    {
                        try
                        {
                            // Blobs whose names start with the access-check prefix constant are
                            // skipped instead of emitted.
                            if (blobItem.Name
                                .StartsWith(Core.Models.Constants.ACCESSCHECKGALLERELPICKUPSERVICEPREFIX))
                            {
                                continue;
                            }

                            // Names already in the cache are skipped, so a blob still present on a
                            // scan within five minutes is not sent twice.
                            if (!await IsBlobNewRead(configuration, blobItem, ct))
                            {
                                continue;
                            }

                            var blobClient = containerClient.GetBlobClient(blobItem.Name);

                            // Each message carries its own container client, the backout container
                            // client and the batch client, so later steps act on the blob without
                            // looking them up again. A null ContentLength is recorded as 0.
                            var message = new UnionType
                            {
                                Type = SourceType.BlobContainer,
                                SourceConfigId = configuration.SourceConfigId,
                                EventNumber = _sequenceNumberGenerator.GetNext(),
                                StorageBlobType = new StorageBlobType
                                {
                                    StorageBlob = new StorageBlob
                                    {
                                        FullName = blobItem.Name,
                                        Uri = blobClient.Uri,
                                        Length = blobItem.Properties.ContentLength ?? 0
                                    },
                                    InProcessBlobContainerClient = containerClient,
                                    InProcessBlobClient = blobClient,
                                    BatchClient = batchClient,
                                    BackoutBlobContainerClient = backoutClient
                                }
                            };

                            // If the channel is bounded and full, WriteAsync waits, so a slow
                            // consumer slows this listing.
                            await writer.WriteAsync(message, ct);
                            BlobProcessingMetrics.IncrementBlobsRead();
                            wroteAny = true;
                        }
                        catch (Exception ex)
                        {
                            // A failure on one blob is logged, and the loop moves on to the next
                            // blob in the page.
                            _logger.LogError(ex, "Error processing blob {BlobName}", blobItem.Name);
                        }
                    }

                    // Persist the continuation token at every page so the next scan picks up where it left
                    // off instead of replaying the whole container from the top.
                    if (!string.IsNullOrEmpty(page.ContinuationToken))
                    {
                        // The token is saved into the per-scan copy. If a later page throws, the
                        // outer catch returns false and GetDataAsync still keeps this token, so
                        // the next scan resumes after the last completed page.
                        continuation[cfgId] = page.ContinuationToken;
                    }
                    else
                    {
                        // An empty token means this was the last page. Removing the entry lets the
                        // next scan start at the top.
                        continuation.TryRemove(cfgId, out _);
                    }
                }
            }

            return wroteAny;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so Parallel.ForEachAsync stops the remaining configs
            // instead of counting it as an ordinary scan failure.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Unhandled exception scanning container {SourceConfigId}/{ContainerName}",
                configuration.SourceConfigId, configuration.ContainerName);
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the cache had no entry for the blob name, which is the only case
    /// where GetOrCreateAsync runs the factory that sets isNew. The key is the blob name alone, so
    /// equal names in different configs share one entry. Entries are tagged with InFlightBlobs and
    /// the config id.
    /// </summary>
    private async Task<bool> IsBlobNewRead(
        AzureBlobStorageSourceConfiguration configuration,
        BlobItem blobItem,
        CancellationToken stoppingToken)
    {
        var isNew = false;

        // With the five-minute expiration set here, a blob that is still listed after its entry
        // lapses counts as new and is emitted again.
        await _cacheService.GetOrCreateAsync(
            blobItem.Name,
            _ =>
            {
                isNew = true;
                return ValueTask.FromResult(true);
            },
            new CacheEntryOptions
            {
                Expiration = TimeSpan.FromMinutes(5),
                LocalCacheExpiration = TimeSpan.FromMinutes(5),
                Flags = HybridCacheEntryFlags.None,
                Tags = ["InFlightBlobs", configuration.SourceConfigId.ToString()]
            },
            stoppingToken);

        return isNew;
    }

    /// <summary>
    /// Examples: null, blank or "/" give ""; "logs" gives "logs/"; "logs/" is returned unchanged.
    /// </summary>
    private static string NormalizePrefix(string? prefix)
    {
        if (string.IsNullOrWhiteSpace(prefix) || prefix == "/")
        {
            return string.Empty;
        }

        if (!prefix.EndsWith("/"))
        {
            return prefix + "/";
        }

        return prefix;
    }

    /// <summary>
    /// Looks up a client by the same "{SourceConfigId}_{containerName}" key that RebuildClientMaps
    /// uses. It logs an error and returns (false, null) when no client was built.
    /// </summary>
    private (bool Success, BlobContainerClient? Client) TryGetContainerClient(
        Guid sourceConfigId,
        string containerKey)
    {
        var key = $"{sourceConfigId}_{containerKey}";
        if (_containerClients.TryGetValue(key, out var client))
        {
            return (true, client);
        }

        _logger.LogError("Container client not found for {Container}.", containerKey);
        return (false, null);
    }

    private static BlobContainerClient CreateBlobContainerClient(
        AzureBlobStorageSourceConfiguration cfg,
        string containerName)
    {
        var connectionString = cfg.BlobStorageConnectionString;
        var containerKey = containerName;

        // Retries are exponential, with at most 2 per request, starting at 1 second and capped at
        // 2 seconds. The client is pinned to a fixed service API version.
        var options = new BlobClientOptions(
            BlobClientOptions.ServiceVersion.V2025_05_05)
        {
            Retry =
            {
                Mode = Azure.Core.RetryMode.Exponential,
                MaxRetries = 2,
                Delay = TimeSpan.FromSeconds(1),
                MaxDelay = TimeSpan.FromSeconds(2),
            }
        };

        return new BlobContainerClient(connectionString, containerKey, options);
    }

    /// <summary>
    /// Rebuilds the client maps based on the current enabled configurations.
    /// </summary>
    private void RebuildClientMaps()
    {
        // New builders are filled and then swapped into the fields at the end, so code that
        // already read the old maps keeps a complete map instead of a partly built one.
        var containerClients = ImmutableDictionary.CreateBuilder<string, BlobContainerClient>();
        var batchClients = ImmutableDictionary.CreateBuilder<Guid, BlobBatchClient>();

        foreach (var cfg in _enabledBlobConfigs)
        {
            var mainKey = $"{cfg.SourceConfigId}_{cfg.ContainerName}";
            // If ContainerName equals BackoutContainerName, both map to the same key and the later
            // assignment replaces this client.
            containerClients[mainKey] = CreateBlobContainerClient(cfg, cfg.ContainerName);

            if (!string.IsNullOrWhiteSpace(cfg.BackoutContainerName))
            {
                var backoutKey = $"{cfg.SourceConfigId}_{cfg.BackoutContainerName}";
                containerClients[backoutKey] = CreateBlobContainerClient(cfg, cfg.BackoutContainerName);
            }

            // BlobBatchClient is per-storage-account; reused so the account-level connection pool is shared
            // across every per-blob backout move instead of being torn down each time.
            var batchClient = new BlobServiceClient(cfg.BlobStorageConnectionString).GetBlobBatchClient();
            // A new BlobServiceClient and batch client are made for each config, even when configs
            // share a connection string.
            batchClients[cfg.SourceConfigId] = batchClient;
        }

        _containerClients = containerClients.ToImmutable();
        _batchClients = batchClients.ToImmutable();
    }

    /// <summary>
    /// Disposes resources used by the BlobContainerSourceService.
    /// </summary>
    public void Dispose()
    {
        // BlobContainerClient and BlobBatchClient do not implement IDisposable, so releasing them
        // means dropping the references held here.
        _containerClients = ImmutableDictionary<string, BlobContainerClient>.Empty;
        _batchClients = ImmutableDictionary<Guid, BlobBatchClient>.Empty;
        _continuationTokens.Clear();
        _enabledBlobConfigs = [];
    }
}
