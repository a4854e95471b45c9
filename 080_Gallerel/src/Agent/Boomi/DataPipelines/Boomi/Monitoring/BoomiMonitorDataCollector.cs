using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Helpers;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring;

/// <summary>
/// Polls every enabled account each cycle, fanning accounts out in parallel, and writes monitoring
/// records to a shared channel. Slow-changing metadata is refreshed only once the global interval
/// has passed; cycles in between reuse the cached data and only collect executions and cluster
/// status. Resources missing for DeletionThreshold consecutive cycles get a Delete message.
/// </summary>
public class BoomiMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<BoomiMonitorDataCollector> _logger;
    private readonly BoomiApiService _boomiApiService;
    private double _globalIntervalMinutes;
    private double _executionIntervalMinutes;
    private Settings.Monitoring _monitoringConfig;

    // Configuration deletion threshold - resources must be unseen for this many consecutive cycles before deletion
    private const int DeletionThreshold = 3;

    // Track previously seen resources to detect deletions: (AccountId, ResourceType, ResourceId) -> missed cycle count
    private ConcurrentDictionary<(string AccountId, SourceType ResourceType, string ResourceId), int> _lastSeenResources = new();
    /// <summary>
    /// Keyed by account Name rather than AccountId, so renaming an account in configuration looks
    /// like a removal plus a new account, and the old name's resources get cleared.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string Hash, string AccountId)> _configurationHashes = new();

    // Track whether initial data collection has been completed for each account
    // This ensures subscription activations happen after resources are available in dropdowns
    private readonly ConcurrentDictionary<string, bool> _initialCollectionComplete = new();

    // Track last metadata collection time per account for flat-rate metadata collection
    private readonly ConcurrentDictionary<string, DateTime> _lastMetadataCollectionTime = new();

    // Cached data from metadata collection cycles (reused during execution-only cycles)
    private readonly ConcurrentDictionary<string, List<Atom>> _cachedAtoms = new();
    private readonly ConcurrentDictionary<string, List<BoomiEnvironment>> _cachedEnvironments = new();
    private readonly ConcurrentDictionary<string, List<EnvironmentAtomAttachment>> _cachedAttachments = new();
    private readonly ConcurrentDictionary<string, List<ProcessScheduleStatus>> _cachedProcessScheduleStatuses = new();
    private readonly ConcurrentDictionary<string, Dictionary<Guid, ComponentMetadata>> _cachedComponentMetadata = new();
    private readonly ConcurrentDictionary<string, Dictionary<string, Folder>> _cachedFolders = new();

    // Track API errors per account for reporting in Account resources
    private readonly ConcurrentDictionary<string, ConcurrentBag<string>> _accountApiErrors = new();

    public BoomiMonitorDataCollector(
         ILogger<BoomiMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        BoomiApiService boomiApiService)
    {
        _logger = logger;
        _boomiApiService = boomiApiService;
        _monitoringConfig = options.Value.Monitoring;
        _globalIntervalMinutes = _monitoringConfig.GlobalRateOfApiRequests;
        _executionIntervalMinutes = _monitoringConfig.ExecutionRecordsRateOfApiRequests;

        // Initialize configuration hashes for all accounts
        InitializeConfigurationHashes();

        _logger.LogInformation("BoomiMonitorDataCollector initialized with GlobalInterval={GlobalInterval}min, ExecutionInterval={ExecutionInterval}min",
            _globalIntervalMinutes, _executionIntervalMinutes);
    }

    private void InitializeConfigurationHashes()
    {
        _configurationHashes.Clear();
        foreach (var account in _monitoringConfig.Accounts)
        {
            var hash = ComputeConfigurationHash(account);
             _configurationHashes[account.Name] = (hash, account.AccountId);
        }
    }

    /// <summary>
    /// Only AccountId, Username, PasswordToken and UseTokenAuthentication are hashed, so changing
    /// certificate or lookback settings never clears the cache. The hash is used only for equality
    /// between reloads.
    /// </summary>
    private string ComputeConfigurationHash(BoomiAccount account)
    {
        // Note: GlobalInterval and lookback settings are monitoring-level settings, not per-account
        // Only account-specific settings (credentials) are included in the hash
        var settings = $"{account.AccountId}|{account.Username}|{account.PasswordToken}|{account.UseTokenAuthentication}";
        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(settings));
        return Convert.ToBase64String(hashBytes);
    }

    /// <summary>
    /// Returns false when no accounts are configured or the pipeline throws. In every case,
    /// including that early return, the finally block still writes the completion markers.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        try
        {
            if (_monitoringConfig?.Accounts == null || !_monitoringConfig.Accounts.Any())
            {
                _logger.LogDebug("No Boomi accounts configured for monitoring");
                return false;
            }

            // Track resources seen in this fetch cycle to detect deletions
            var seenThisCycle = new ConcurrentDictionary<(string AccountId, SourceType ResourceType, string ResourceId), byte>();

            // Fan-out pattern: process accounts in parallel
            var collectionTasks = new List<Task>();
            foreach (var account in _monitoringConfig.Accounts.Where(a => a.Enabled))
            {
                collectionTasks.Add(CollectAccountDataAsync(writer, account, seenThisCycle, ct));
            }

            // Deletion detection has to wait for every account, because seenThisCycle is only
            // complete once all of them have finished.
            await Task.WhenAll(collectionTasks);

            // Check for missing resources and send deletion messages
            await ProcessMissingResourcesAsync(writer, seenThisCycle, ct);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Critical error in Boomi data collection pipeline.");
            return false;
        }
        finally
        {
            // Send completion signal for metadata channel to ensure pending activations are processed
            // Even if collection failed or channel was modified concurrently, workers need this signal
            try
            {
                // These markers carry no AccountId and use the global interval, unlike the
                // per-account markers in CollectAccountDataAsync. The type list must match the one
                // there.
                foreach (var type in new[] { SourceType.Atom, SourceType.Molecule, SourceType.Process, SourceType.FailedExecution, SourceType.Environment, SourceType.Account, SourceType.Certificate })
                {
                    // Cancellation during this write is caught below and logged. Without this
                    // marker, the log message says, the source may return 304 until the next
                    // cycle.
                    await writer.WriteAsync(new MonitorUnionType()
                    {
                        Type = type,
                        ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                        BoomiMonitoringType = new BoomiMonitoringUnionType()
                        {
                            InitialCollectionComplete = true
                        }
                    }, ct);
                }
            }
            catch (Exception completionEx)
            {
                _logger.LogError(completionEx, "Failed to send completion message - source may return 304 until next collection cycle");
            }
        }
    }

    /// <summary>
    /// Replaces the configuration in place. The interval fields are not updated atomically with
    /// _monitoringConfig, so a cycle running at the same time may see a mix of old and new values.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading Boomi configuration and checking for account changes");

        _monitoringConfig = settings.Monitoring;
        _globalIntervalMinutes = settings.Monitoring.GlobalRateOfApiRequests;
        _executionIntervalMinutes = settings.Monitoring.ExecutionRecordsRateOfApiRequests;

        _logger.LogDebug("Updated intervals: GlobalInterval={GlobalInterval}min, ExecutionInterval={ExecutionInterval}min",
            _globalIntervalMinutes, _executionIntervalMinutes);

        int clearedCount = 0;

        // Detect changes in existing accounts or new accounts
        foreach (var account in _monitoringConfig.Accounts)
        {
            var currentHash = ComputeConfigurationHash(account);

            // Disabled accounts still get their hash stored. Without that, re-enabling one would
            // be treated as a new account and its cache would not be cleared.
            if (!account.Enabled)
            {
                // Clears only on the first reload that sees the account disabled, or on every
                // reload while it stays disabled, because the key is kept below.
                if (_configurationHashes.ContainsKey(account.Name))
                {
                    // Account disabled? Clear cache to stop monitoring
                    ClearAccountResources(account.AccountId);
                    _logger.LogInformation("Boomi Account '{Name}' disabled. Clearing resource cache.", account.Name);
                    clearedCount++;
                }
                // Update hash to reflect disabled state (or keep tracking it as disabled)
                _configurationHashes[account.Name] = (currentHash, account.AccountId);
                continue;
            }

            if (_configurationHashes.TryGetValue(account.Name, out var oldInfo))
            {
                if (oldInfo.Hash != currentHash)
                {
                    _logger.LogInformation("Configuration changed for Boomi Account '{Name}'. Clearing resource cache.", account.Name);
                    if (oldInfo.AccountId != account.AccountId)
                    {
                        ClearAccountResources(oldInfo.AccountId);
                    }
                    ClearAccountResources(account.AccountId);
                    _configurationHashes[account.Name] = (currentHash, account.AccountId);
                    clearedCount++;
                }
            }
            else
            {
                // New account detected
                _logger.LogInformation("New Boomi Account detected: '{Name}'", account.Name);
                _configurationHashes[account.Name] = (currentHash, account.AccountId);
            }
        }

        // Detect deleted accounts (accounts that were present before but are now gone)
        var currentNames = new HashSet<string>(_monitoringConfig.Accounts.Select(a => a.Name));
        // ToList takes a snapshot of the keys before TryRemove changes the dictionary inside the
        // loop.
        var removedAccountNames = _configurationHashes.Keys.Where(k => !currentNames.Contains(k)).ToList();
        foreach (var removedName in removedAccountNames)
        {
            if (_configurationHashes.TryRemove(removedName, out var removedInfo))
            {
                ClearAccountResources(removedInfo.AccountId);
                _logger.LogInformation("Boomi Account removed from configuration: '{Name}' (AccountId: {AccountId}). Cleared resource cache.", removedName, removedInfo.AccountId);
                clearedCount++;
            }
        }

        if (clearedCount > 0)
        {
            _logger.LogDebug("Configuration reload complete: {ClearedCount} account(s) cleared and will reconnect with new settings", clearedCount);
        }
        else
        {
            _logger.LogDebug("Configuration reload complete: No account changes detected");
        }
    }

    /// <summary>
    /// Removing the _lastSeenResources entries means no deletion messages are ever sent for these
    /// resources; they simply stop being tracked. Removing the cached atoms forces the next cycle
    /// to do a full metadata collection.
    /// </summary>
    private void ClearAccountResources(string accountId)
    {
        // Clear all tracked resources for the account
        var keysToRemove = _lastSeenResources.Keys.Where(k => k.AccountId == accountId).ToList();
        foreach (var key in keysToRemove)
        {
            _lastSeenResources.TryRemove(key, out _);
        }

        // Reset initial collection flag so subscriptions are re-activated after reload
        _initialCollectionComplete.TryRemove(accountId, out _);

        // Reset metadata collection timestamp so full collection runs again after configuration change
        _lastMetadataCollectionTime.TryRemove(accountId, out _);

        // Clear cached data from metadata collection cycles
        _cachedAtoms.TryRemove(accountId, out _);
        _cachedEnvironments.TryRemove(accountId, out _);
        _cachedAttachments.TryRemove(accountId, out _);
        _cachedProcessScheduleStatuses.TryRemove(accountId, out _);
        _cachedComponentMetadata.TryRemove(accountId, out _);
        _cachedFolders.TryRemove(accountId, out _);

        _logger.LogDebug("Cleared {Count} tracked resources, initial collection flag, and cached data for account {AccountId}", keysToRemove.Count, accountId);
    }


    private async Task CollectAccountDataAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            // Clear API errors for this cycle (fresh start each collection)
            _accountApiErrors.AddOrUpdate(
                account.AccountId,
                _ => new ConcurrentBag<string>(),
                (_, _) => new ConcurrentBag<string>()); // Always start fresh

            var now = DateTime.UtcNow;
            // Decided once per account per cycle, so the execution-only branch and the
            // initial-completion check below agree.
            var shouldCollectMetadata = ShouldCollectMetadata(account.AccountId, now);

            if (shouldCollectMetadata)
            {
                // FULL COLLECTION: collect metadata AND executions
                _logger.LogInformation("Starting FULL data collection (metadata + executions) for Boomi Account: {AccountName} ({AccountId})",
                    account.Name, account.AccountId);

                // Always send metadata resources as a complete refresh cycle
                await CollectMetadataAsync(writer, account, seenThisCycle, ct);

                // Update last collection time
                _lastMetadataCollectionTime.AddOrUpdate(account.AccountId, now, (_, _) => now);
            }
            else
            {
                // EXECUTION-ONLY COLLECTION: mark cached resources as seen and collect executions
                _logger.LogInformation("Starting EXECUTION-ONLY data collection for Boomi Account: {AccountName} ({AccountId})",
                    account.Name, account.AccountId);

                // Mark all previously seen resources as still alive to prevent false deletion detection
                MarkCachedResourcesAsSeen(account.AccountId, seenThisCycle);
            }

            // Get all atoms from cache (populated during metadata cycles)
            var atoms = GetCachedAtomsForAccount(account.AccountId);

            // An account with no atoms, for example after a failed atom fetch, gets no execution,
            // process or cluster records. Those resources then start missing cycles.
            if (atoms.Count > 0)
            {
                // Collect failed execution records (uses cached atoms)
                await CollectFailedExecutionsAsync(writer, account, atoms, seenThisCycle, ct);

                // Collect molecule cluster status for molecules (if any) - uses cached atoms
                await CollectMoleculeClusterStatusAsync(writer, account, atoms, seenThisCycle, ct);
            }
            else
            {
                _logger.LogWarning("No cached atoms available for account {AccountName}, skipping execution collection. Metadata will be collected on next cycle.", account.Name);
            }

            // Send InitialCollectionComplete=true after first metadata collection
            // This allows subscription requests to be activated once resources are available in JSON API
            if (shouldCollectMetadata && _initialCollectionComplete.TryAdd(account.AccountId, true))
            {
                _logger.LogInformation("Sending InitialCollectionComplete=true for Boomi Account '{AccountName}' ({AccountId})", account.Name, account.AccountId);
                // Send InitialCollectionComplete for each resource type
                foreach (var resourceType in new[] { SourceType.Atom, SourceType.Molecule, SourceType.Process, SourceType.FailedExecution, SourceType.Environment, SourceType.Account, SourceType.Certificate })
                {
                    await writer.WriteAsync(new MonitorUnionType()
                    {
                        Type = resourceType,
                        ResourceUpdateInterval = TimeSpan.FromMinutes(_executionIntervalMinutes),
                        BoomiMonitoringType = new BoomiMonitoringUnionType()
                        {
                            AccountId = account.AccountId,
                            AccountName = account.Name,
                            ResourceType = resourceType,
                            InitialCollectionComplete = true
                        }
                    }, ct);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting data for Boomi Account '{AccountName}' ({AccountId})", account.Name, account.AccountId);
            // The Account resource for this cycle may already have been written, so errors
            // recorded here may only reach a later cycle's Account resource, or never, if the bag
            // is replaced first.
            TrackApiError(account.AccountId, $"Critical collection failure: {ex.Message}");
        }
    }

    /// <summary>
    /// Determines whether metadata collection (atoms, environments, attachments, certificates, account info)
    /// should be performed this cycle based on GlobalRateOfApiRequests interval.
    /// </summary>
    private bool ShouldCollectMetadata(string accountId, DateTime now)
    {
        // Always collect metadata if we have no cached data yet (first run)
        if (!_cachedAtoms.TryGetValue(accountId, out var cachedAtoms) || cachedAtoms.Count == 0)
        {
            _logger.LogDebug("Metadata collection due for account {AccountId}: first collection (no cached atoms)", accountId);
            return true;
        }

        // Check if enough time has elapsed since last metadata collection
        if (_lastMetadataCollectionTime.TryGetValue(accountId, out var lastCollection))
        {
            var elapsed = (now - lastCollection).TotalMinutes;
            // Example: with a 15-minute global interval, executions polled every 5 minutes, and
            // the last metadata run at 10:00, runs at 10:05 and 10:10 are execution-only and the
            // run at 10:15 is full again.
            if (elapsed >= _globalIntervalMinutes)
            {
                _logger.LogDebug("Metadata collection due for account {AccountId}: {Elapsed:F1}min elapsed >= {Interval}min interval",
                    accountId, elapsed, _globalIntervalMinutes);
                return true;
            }

            _logger.LogDebug("Metadata collection NOT due for account {AccountId}: {Elapsed:F1}min elapsed < {Interval}min interval",
                accountId, elapsed, _globalIntervalMinutes);
            return false;
        }

        // Reached when atoms are cached but no timestamp exists. In the shown code the two are
        // written and removed together, so this is only a fallback.
        _logger.LogDebug("Metadata collection due for account {AccountId}: no last collection time recorded", accountId);
        return true;
    }

    private List<Atom> GetCachedAtomsForAccount(string accountId)
    {
        if (_cachedAtoms.TryGetValue(accountId, out var cached))
        {
            // Returns the cached list instance itself. LinkAtomsToEnvironments changes Environment
            // on these same objects during later metadata cycles.
            return cached;
        }

        // Return empty list if no cache available yet
        return new List<Atom>();
    }

    private Dictionary<Guid, ComponentMetadata> GetCachedComponentMetadata(string accountId)
    {
        if (_cachedComponentMetadata.TryGetValue(accountId, out var cached))
        {
            return cached;
        }

        return new Dictionary<Guid, ComponentMetadata>();
    }

    private Dictionary<string, Folder> GetCachedFolders(string accountId)
    {
        if (_cachedFolders.TryGetValue(accountId, out var cached))
        {
            return cached;
        }

        return new Dictionary<string, Folder>();
    }

    /// <summary>
    /// The five fetches run in parallel and each catches its own errors, returning an empty list,
    /// the previously cached list, or null. WhenAll therefore does not throw for API failures, and
    /// the caches below are overwritten with whatever came back, even empty lists.
    /// </summary>
    private async Task CollectMetadataAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        _logger.LogDebug("Starting parallel metadata collection for account {AccountName}", account.Name);

        // Parallel fetch all metadata types - API supports only one filter per request, so these are independent calls
        var atomsTask = CollectAtomsAsync(writer, account, seenThisCycle, ct);
        var environmentsTask = CollectEnvironmentsAsync(writer, account, seenThisCycle, ct);
        var attachmentsTask = CollectAttachmentsAsync(account);
        var certificatesTask = CollectExpiredCertificatesAsync(writer, account, seenThisCycle, ct);
        var accountInfoTask = GetAccountInfoAsync(account);

        await Task.WhenAll(atomsTask, environmentsTask, attachmentsTask, certificatesTask, accountInfoTask);

        _logger.LogDebug("Parallel metadata collection complete for account {AccountName}", account.Name);

        // Get results from parallel tasks
        var atoms = await atomsTask;
        var environments = await environmentsTask;
        var attachments = await attachmentsTask;
        var accountInfo = await accountInfoTask;

        // Link atoms to environments using attachments
        LinkAtomsToEnvironments(atoms, environments, attachments);

        // Cache atoms, environments, and attachments for subsequent execution-only cycles
        _cachedAtoms.AddOrUpdate(account.AccountId, atoms, (_, _) => atoms);
        _cachedEnvironments.AddOrUpdate(account.AccountId, environments, (_, _) => environments);
        _cachedAttachments.AddOrUpdate(account.AccountId, attachments, (_, _) => attachments);

        _logger.LogDebug("Cached {AtomCount} atoms, {EnvCount} environments, {AttachmentCount} attachments for account {AccountName}",
            atoms.Count, environments.Count, attachments.Count, account.Name);

        // Write environments and atoms to channel
        await WriteEnvironmentsToChannelAsync(writer, account, environments, attachments, seenThisCycle, ct);
        // Environments are written before atoms. The shown code gives no reason that requires this
        // order.
        await WriteAtomsToChannelAsync(writer, account, atoms, seenThisCycle, ct);

        // Collect ProcessMetadata - schedule statuses, component metadata, and folders
        await CollectProcessMetadataAsync(account, ct);

        // Write account information (already fetched in parallel above)
        await WriteAccountInfoToChannelAsync(writer, account, accountInfo, seenThisCycle, ct);
    }

    private async Task CollectProcessMetadataAsync(BoomiAccount account, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Fetching process metadata (schedules, component metadata, folders) for account {AccountName}", account.Name);

            // 1. Get process schedule statuses to get list of ProcessIds
            var processScheduleStatuses = await _boomiApiService.GetProcessScheduleStatusAsync(account);
            _logger.LogDebug("Retrieved {Count} process schedule statuses for account {AccountName}", processScheduleStatuses.Count, account.Name);

            // Empty results are still cached, so component and folder lookups in this account's
            // execution collection find empty dictionaries instead of stale ones.
            if (!processScheduleStatuses.Any())
            {
                _logger.LogDebug("No process schedules found for account {AccountName}", account.Name);
                // Cache empty results to avoid repeated API calls
                _cachedProcessScheduleStatuses.AddOrUpdate(account.AccountId, processScheduleStatuses, (_, _) => processScheduleStatuses);
                _cachedComponentMetadata.AddOrUpdate(account.AccountId, new Dictionary<Guid, ComponentMetadata>(), (_, _) => new Dictionary<Guid, ComponentMetadata>());
                _cachedFolders.AddOrUpdate(account.AccountId, new Dictionary<string, Folder>(), (_, _) => new Dictionary<string, Folder>());
                return;
            }

            // Extract unique ProcessIds from schedule statuses using LINQ
            var processIds = processScheduleStatuses
                .Select(ps => ps.ProcessId.ToString())
                .Distinct()
                .ToList();

            // 2. Get ComponentMetadata for the ProcessIds
            // API already filters by processIds so all returned records are valid
            var componentMetadataList = await _boomiApiService.GetComponentMetadataAsync(account, processIds);
            _logger.LogDebug("Retrieved ComponentMetadata for {Count} processes for account {AccountName}", componentMetadataList.Count, account.Name);

            // 3. Get folders if any processes have FolderIds using LINQ
            var folderIds = componentMetadataList
                .Select(cm => cm.FolderId)
                .Where(fid => !string.IsNullOrEmpty(fid))
                .Distinct()
                .ToList();

            var folders = folderIds.Any()
                ? await _boomiApiService.GetFoldersAsync(account, folderIds)
                : new List<Folder>();

            // Cache the metadata for reuse in execution-only cycles
            var componentMetadataDict = componentMetadataList
                .GroupBy(cm => cm.ComponentId)
                .ToDictionary(g => g.Key, g => g.First());

            var folderDict = folders
                .Where(f => !string.IsNullOrEmpty(f.Id))
                .GroupBy(f => f.Id!)
                .ToDictionary(g => g.Key, g => g.First());

            _logger.LogDebug("Retrieved {Count} folders for account {AccountName}", folders.Count, account.Name);

            // Cache all metadata for subsequent execution-only cycles
            _cachedProcessScheduleStatuses.AddOrUpdate(account.AccountId, processScheduleStatuses, (_, _) => processScheduleStatuses);
            _cachedComponentMetadata.AddOrUpdate(account.AccountId, componentMetadataDict, (_, _) => componentMetadataDict);
            _cachedFolders.AddOrUpdate(account.AccountId, folderDict, (_, _) => folderDict);

            _logger.LogInformation("Cached process metadata for account {AccountName}: {ScheduleCount} schedules, {MetadataCount} component metadata, {FolderCount} folders",
                account.Name, processScheduleStatuses.Count, componentMetadataDict.Count, folderDict.Count);

            // Note: ProcessMetadata is not sent independently anymore
            // It's included in ExecutionRecord as ExecutionFullFolderPath for error messages
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting process metadata for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get process metadata: {ex.Message}");
        }
    }

    /// <summary>
    /// The writer and seenThisCycle parameters are unused; atoms are written later, after
    /// environment linking.
    /// </summary>
    private async Task<List<Atom>> CollectAtomsAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Fetching atoms for account {AccountName}", account.Name);
            var atoms = await _boomiApiService.GetAtomsAsync(account);
            _logger.LogInformation("Retrieved {Count} atoms for account {AccountName}", atoms.Count, account.Name);

            // Return atoms without writing yet - caller will handle environment linking and writing
            return atoms;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting atoms for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get atoms: {ex.Message}");
            return new List<Atom>();
        }
    }

    private async Task WriteAtomsToChannelAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, List<Atom> atoms, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Writing {Count} atoms to channel for account {AccountName}", atoms.Count, account.Name);

            foreach (var atom in atoms)
            {
                // Determine if this is an Atom or Molecule based on WelcomeType
                var resourceType = string.Equals(atom.WelcomeType, "Molecule", StringComparison.OrdinalIgnoreCase)
                    ? SourceType.Molecule
                    : SourceType.Atom;

                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = resourceType,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = resourceType,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        Atom = atom,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                // Track this resource - use mirrored ID format for consistency
                var atomResourceId = resourceType == SourceType.Molecule
                    ? ResourceIdHelper.ForMolecule(account.AccountId, atom.Environment?.Name, atom.Name)
                    : ResourceIdHelper.ForAtom(account.AccountId, atom.Environment?.Name, atom.Name);
                MarkResourceAsSeen(account.AccountId, resourceType, atomResourceId, seenThisCycle);

                _logger.LogDebug("Written {ResourceType} {AtomName} ({AtomId}) to channel for account {AccountName}, Environment={EnvironmentName}",
                    resourceType, atom.Name, atom.Id, account.Name, atom.Environment?.Name ?? "Detached");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing atoms to channel for account {AccountName}", account.Name);
        }
    }

    /// <summary>
    /// Resets the missed count to 0 even for resources first seen now, so every write starts a
    /// fresh threshold window.
    /// </summary>
    private void MarkResourceAsSeen(string accountId, SourceType resourceType, string resourceId, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle)
    {
        var key = (accountId, resourceType, resourceId);
        // Track in seenThisCycle to prevent false deletion detection
        seenThisCycle.TryAdd(key, 0);
        // Reset missed cycle count - resource is alive
        _lastSeenResources.AddOrUpdate(key, 0, (_, __) => 0);
    }

    /// <summary>
    /// Marks all previously seen resources for an account as still alive.
    /// Used during execution-only cycles to prevent false deletion detection.
    /// </summary>
    private void MarkCachedResourcesAsSeen(string accountId, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle)
    {
        var count = 0;

        // Mark cached atoms as seen
        if (_cachedAtoms.TryGetValue(accountId, out var atoms))
        {
            foreach (var atom in atoms)
            {
                var type = string.Equals(atom.WelcomeType, "Molecule", StringComparison.OrdinalIgnoreCase)
                    ? SourceType.Molecule
                    : SourceType.Atom;
                // Must stay identical to the ID logic in WriteAtomsToChannelAsync, otherwise
                // execution-only cycles would re-mark IDs that were never written, and the real
                // ones would drift toward deletion.
                var id = type == SourceType.Molecule
                    ? ResourceIdHelper.ForMolecule(accountId, atom.Environment?.Name, atom.Name)
                    : ResourceIdHelper.ForAtom(accountId, atom.Environment?.Name, atom.Name);
                MarkResourceAsSeen(accountId, type, id, seenThisCycle);
                count++;
            }
        }

        // Mark cached environments as seen
        if (_cachedEnvironments.TryGetValue(accountId, out var environments))
        {
            foreach (var env in environments)
            {
                MarkResourceAsSeen(accountId, SourceType.Environment, ResourceIdHelper.ForEnvironment(accountId, env.Name), seenThisCycle);
                count++;
            }
        }

        // Mark Account resource as seen
        MarkResourceAsSeen(accountId, SourceType.Account, ResourceIdHelper.ForAccount(accountId), seenThisCycle);
        count++;

        // Mark all Certificate resources previously seen for this account as still alive
        var certificateKeys = _lastSeenResources.Keys
            .Where(k => k.AccountId == accountId && k.ResourceType == SourceType.Certificate)
            .ToList();
        foreach (var certKey in certificateKeys)
        {
            MarkResourceAsSeen(certKey.AccountId, certKey.ResourceType, certKey.ResourceId, seenThisCycle);
            count++;
        }

        _logger.LogDebug("Marked {Count} cached resources as seen for account {AccountId} during execution-only cycle", count, accountId);
    }

    /// <summary>
    /// Links atoms to their environments using environment-atom attachments.
    /// Populates the atom.Environment property for all atoms that are attached to environments.
    /// </summary>
    private void LinkAtomsToEnvironments(
        List<Atom> atoms,
        List<BoomiEnvironment> environments,
        List<EnvironmentAtomAttachment> attachments)
    {
        // If any list is empty, atoms keep whatever Environment they had. Freshly fetched atoms
        // then stay unlinked and get resource IDs without an environment.
        if (atoms.Count == 0 || environments.Count == 0 || attachments.Count == 0)
        {
            _logger.LogDebug("Skipping atom-environment linking: atoms={AtomCount}, environments={EnvCount}, attachments={AttachmentCount}",
                atoms.Count, environments.Count, attachments.Count);
            return;
        }

        // Build dictionary for O(1) environment lookup by ID
        var environmentById = environments.GroupBy(e => e.Id).ToDictionary(g => g.Key, g => g.First());
        var linkedCount = 0;

        foreach (var attachment in attachments)
        {
            // Find the atom by ID
            var atom = atoms.FirstOrDefault(a => a.Id == attachment.AtomId);
            if (atom == null)
            {
                _logger.LogDebug("Attachment references AtomId {AtomId} which was not found in atoms list", attachment.AtomId);
                continue;
            }

            // Find the environment by ID
            if (environmentById.TryGetValue(attachment.EnvironmentId, out var environment))
            {
                atom.Environment = environment;
                linkedCount++;

                _logger.LogDebug("Linked Atom {AtomName} ({AtomId}) to Environment {EnvironmentName} ({EnvironmentId})",
                    atom.Name, atom.Id, environment.Name, environment.Id);
            }
            else
            {
                _logger.LogDebug("Attachment references EnvironmentId {EnvironmentId} which was not found in environments list", attachment.EnvironmentId);
            }
        }

        _logger.LogInformation("Linked {LinkedCount} of {AtomCount} atoms to environments using {AttachmentCount} attachments",
            linkedCount, atoms.Count, attachments.Count);
    }

    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentDictionary<(string AccountId, SourceType ResourceType, string ResourceId), byte> seenThisCycle, CancellationToken ct)
    {
        // Find resources that were previously seen but not found in this cycle
        var toDelete = new List<(string AccountId, SourceType ResourceType, string ResourceId)>();

        // Works on a snapshot. Resources added after the snapshot by another thread are not
        // counted this round.
        foreach (var kvp in _lastSeenResources.ToArray())
        {
            var key = kvp.Key;
            if (!seenThisCycle.ContainsKey(key))
            {
                // Increment missed cycle count
                var missedCycles = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                if (missedCycles >= DeletionThreshold)
                {
                    toDelete.Add(key);
                    _logger.LogInformation("Boomi: Resource '{ResourceType}/{ResourceId}' in account '{AccountId}' not seen for {Cycles} cycles, marking for deletion",
                        key.ResourceType, key.ResourceId, key.AccountId, missedCycles);
                }
                else
                {
                    _logger.LogDebug("Boomi: Resource '{ResourceType}/{ResourceId}' in account '{AccountId}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        key.ResourceType, key.ResourceId, key.AccountId, missedCycles, DeletionThreshold);
                }
            }
        }

        // Send deletion messages and remove from tracking
        foreach (var key in toDelete)
        {
            try
            {
                _logger.LogInformation("Boomi: Sending deletion message for {ResourceType} '{ResourceId}' in account '{AccountId}'",
                    key.ResourceType, key.ResourceId, key.AccountId);

                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = key.ResourceType,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        AccountId = key.AccountId,
                        ResourceType = key.ResourceType,
                        ResourceId = key.ResourceId,
                        Delete = true
                    }
                }, ct);

                // Removed only after a successful write. If the write fails, the key stays and its
                // count keeps rising, so the deletion is retried every cycle.
                _lastSeenResources.TryRemove(key, out _);
                _logger.LogDebug("Boomi: Removed '{ResourceType}/{ResourceId}' from tracking dictionary after deletion", key.ResourceType, key.ResourceId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Boomi: Error sending deletion message for resource '{ResourceType}/{ResourceId}'", key.ResourceType, key.ResourceId);
            }
        }
    }

    /// <summary>
    /// Collects environment metadata for an account using the EnvironmentQuery API.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task<List<BoomiEnvironment>> CollectEnvironmentsAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Fetching environments for account {AccountName}", account.Name);
            var environments = await _boomiApiService.GetEnvironmentsAsync(account);
            _logger.LogInformation("Retrieved {Count} environments for account {AccountName}", environments.Count, account.Name);
            return environments;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting environments for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get environments: {ex.Message}");
            return _cachedEnvironments.TryGetValue(account.AccountId, out var cachedEnvironments) ? cachedEnvironments : new List<BoomiEnvironment>();
        }
    }

    /// <summary>
    /// Gets environment-atom attachments for an account using the EnvironmentAtomAttachmentQuery API.
    /// </summary>
    /// <param name="account">Boomi account configuration.</param>
    private async Task<List<EnvironmentAtomAttachment>> CollectAttachmentsAsync(BoomiAccount account)
    {
        try
        {
            _logger.LogDebug("Fetching environment-atom attachments for account {AccountName}", account.Name);
            var attachments = await _boomiApiService.GetEnvironmentAtomAttachmentsAsync(account);
            _logger.LogInformation("Retrieved {Count} environment-atom attachments for account {AccountName}", attachments.Count, account.Name);
            return attachments;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting environment-atom attachments for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get environment-atom attachments: {ex.Message}");
            return _cachedAttachments.TryGetValue(account.AccountId, out var cachedAttachments) ? cachedAttachments : new List<EnvironmentAtomAttachment>();
        }
    }

    /// <summary>
    /// Writes environment data to the monitoring channel.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="environments">List of environments to write.</param>
    /// <param name="attachments">List of attachments to determine which environments have atoms.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task WriteEnvironmentsToChannelAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, List<BoomiEnvironment> environments, List<EnvironmentAtomAttachment> attachments, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            // Create a set of environment IDs that have atoms attached
            var environmentsWithAtoms = new HashSet<Guid>(attachments.Select(a => a.EnvironmentId).Distinct());

            _logger.LogDebug("Writing {Count} environments to channel, {WithAtoms} have attached atoms",
                environments.Count, environmentsWithAtoms.Count);

            foreach (var environment in environments)
            {
                var hasAttachedAtoms = environmentsWithAtoms.Contains(environment.Id);

                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.Environment,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.Environment,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        Environment = environment,
                        HasAttachedAtoms = hasAttachedAtoms,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                // Track this resource
                MarkResourceAsSeen(account.AccountId, SourceType.Environment, ResourceIdHelper.ForEnvironment(account.AccountId, environment.Name), seenThisCycle);

                _logger.LogDebug("Written Environment {EnvironmentName} ({EnvironmentId}) to channel for account {AccountName}, HasAttachedAtoms={HasAtoms}",
                    environment.Name, environment.Id, account.Name, hasAttachedAtoms);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing environments to channel for account {AccountName}", account.Name);
        }
    }

    /// <summary>
    /// Collects ProcessExecutionData for all processes in an account.
    /// Creates one ProcessExecutionData per ProcessSchedule (from ProcessScheduleStatus),
    /// grouping their respective execution data together.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="atoms">List of atoms for molecule lookup.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task CollectFailedExecutionsAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, List<Atom> atoms, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Collecting process failed execution data for account {AccountName}", account.Name);

            // Get process schedule statuses - unique process+atom combinations with Enabled status
            var processScheduleStatuses = await _boomiApiService.GetProcessScheduleStatusAsync(account);
            _logger.LogDebug("Retrieved {Count} process schedule statuses for account {AccountName}", processScheduleStatuses.Count, account.Name);

            if (!processScheduleStatuses.Any())
            {
                _logger.LogDebug("No process schedules found for account {AccountName}, skipping failed execution collection", account.Name);
                return;
            }

            // Get cached metadata from metadata collection cycle
            var componentMetadataDict = GetCachedComponentMetadata(account.AccountId);
            _logger.LogDebug("Using cached ComponentMetadata with {Count} entries for account {AccountName}", componentMetadataDict.Count, account.Name);

            var folderDict = GetCachedFolders(account.AccountId);
            _logger.LogDebug("Using cached Folders with {Count} entries for account {AccountName}", folderDict.Count, account.Name);

            // Get Execution Records with ERROR and INPROCESS status from the last X hour(s)
            var statusList = new List<ExecutionRecordStatus> { ExecutionRecordStatus.ERROR, ExecutionRecordStatus.INPROCESS };
            // A single query returns both statuses. The matching below uses the literal strings
            // "ERROR" and "INPROCESS", and any other Status value is dropped.
            var executionRecords = await _boomiApiService.GetExecutionRecordsAsync(account, statusList, account.MaxLookbackTime);
            var failedExecutions = executionRecords.Where(e => e.Status == "ERROR").ToList();
            var inProcessExecutions = executionRecords.Where(e => e.Status == "INPROCESS").ToList();
            _logger.LogInformation("Retrieved {FailedCount} failed and {InProcessCount} in-process execution records for account {AccountName}",
                failedExecutions.Count, inProcessExecutions.Count, account.Name);

            // Attach ExecutionFullFolderPath to ExecutionRecords from ComponentMetadata using ProcessId
            foreach (var executionRecord in executionRecords)
            {
                var folderPath = GetFolderPathForProcessFromMetadata(executionRecord.ProcessId, componentMetadataDict, folderDict);
                executionRecord.ExecutionFullFolderPath = folderPath;
            }

            // Build dictionary for O(1) atom name lookup by AtomId
            var atomNameDict = atoms.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First().Name ?? string.Empty);

            // Build dictionary for O(1) atom environment lookup by AtomId (populated by the atom linking step earlier in the cycle)
            var atomEnvironmentDict = atoms.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First().Environment?.Name ?? string.Empty);

            // Group executions by process+atom for efficient lookup using LINQ
            var failedExecutionsByProcess = failedExecutions
                .GroupBy(fe => (fe.ProcessId, fe.AtomId))
                .ToDictionary(g => g.Key, g => g.ToList());

            var inProcessExecutionsByProcess = inProcessExecutions
                .GroupBy(ip => (ip.ProcessId, ip.AtomId))
                .ToDictionary(g => g.Key, g => g.ToList());

            // Create one ProcessExecutionData per ProcessSchedule with its execution data
            foreach (var processSchedule in processScheduleStatuses)
            {
                // Resolve process name from ComponentMetadata dictionary
                var processName = componentMetadataDict.TryGetValue(processSchedule.ProcessId, out var metadata)
                    ? metadata.Name ?? $"Process_{processSchedule.ProcessId}"
                    : $"Process_{processSchedule.ProcessId}";

                // Resolve atom name from atoms dictionary
                var atomName = atomNameDict.TryGetValue(processSchedule.AtomId, out var atomNameValue)
                    ? atomNameValue
                    : $"Atom_{processSchedule.AtomId}";

                // Resolve environment name from atoms dictionary (populated by atom-environment linking step)
                var environmentName = atomEnvironmentDict.TryGetValue(processSchedule.AtomId, out var environmentNameValue)
                    ? environmentNameValue
                    : string.Empty;

                // Resolve folder path from ComponentMetadata dictionary
                var folderPath = GetFolderPathForProcessFromMetadata(processSchedule.ProcessId, componentMetadataDict, folderDict);

                // Get execution data for this process+atom combination
                var key = (processSchedule.ProcessId, processSchedule.AtomId);
                // A schedule with no matching executions still gets records with empty lists,
                // which keeps its resources alive every cycle.
                var processFailures = failedExecutionsByProcess.TryGetValue(key, out var failures) ? failures : new List<ExecutionRecord>();
                var processInProgress = inProcessExecutionsByProcess.TryGetValue(key, out var inProgress) ? inProgress : new List<ExecutionRecord>();

                // Create ProcessExecutionData for this ProcessSchedule with its execution data
                var processExecutionData = new ProcessExecutionData
                {
                    ProcessId = processSchedule.ProcessId,
                    ProcessName = processName,
                    AtomId = processSchedule.AtomId,
                    AtomName = atomName,
                    EnvironmentName = environmentName,
                    FolderFullPath = folderPath ?? string.Empty,
                    FailedExecutions = processFailures,
                    InProcessExecutions = processInProgress
                };

                // Send ProcessExecutionData to Channel (FailedExecution resource type includes failed executions AND process schedule status)
                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.FailedExecution,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_executionIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.FailedExecution,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        ProcessExecutionData = processExecutionData,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                // Track this resource
                MarkResourceAsSeen(account.AccountId, SourceType.FailedExecution, ResourceIdHelper.ForFailedExecution(account.AccountId, environmentName, atomName, processName), seenThisCycle);

                _logger.LogDebug("Written ProcessExecutionData (ProcessName: {ProcessName}, AtomName: {AtomName}, Failures: {FailureCount}, InProcess: {InProcessCount}) to channel for account {AccountName}",
                    processName, atomName, processFailures.Count, processInProgress.Count, account.Name);

                // Send ProcessScheduleStatus to Channel for the Process resource type
                // Use same execution records as FailedExecution - no additional API calls needed

                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.Process,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_executionIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.Process,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        ProcessScheduleStatus = processSchedule,
                        ProcessName = processName,
                        AtomName = atomName,
                        EnvironmentName = environmentName,
                        FolderFullPath = folderPath ?? string.Empty,
                        InProcessExecutions = processInProgress,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                // Track this resource
                MarkResourceAsSeen(account.AccountId, SourceType.Process, ResourceIdHelper.ForProcess(account.AccountId, environmentName, atomName, processName), seenThisCycle);

                _logger.LogDebug("Written Process schedule status (ProcessName: {ProcessName}, AtomName: {AtomName}, Enabled: {Enabled}) to channel for account {AccountName}",
                    processName, atomName, processSchedule.Enabled, account.Name);
            }

            _logger.LogInformation("Created {Count} ProcessExecutionData resources for account {AccountName}", processScheduleStatuses.Count, account.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting process failed execution data for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get execution records: {ex.Message}");
        }
    }

    private string? GetFolderPathForProcessFromMetadata(Guid processId, Dictionary<Guid, ComponentMetadata> componentMetadataDict, Dictionary<string, Folder> folderDict)
    {
        // Get metadata from dictionary
        if (!componentMetadataDict.TryGetValue(processId, out var metadata) || string.IsNullOrEmpty(metadata.FolderId))
        {
            return null;
        }

        // Get folder path from dictionary
        if (!folderDict.TryGetValue(metadata.FolderId, out var folder) || string.IsNullOrEmpty(folder.FullPath))
        {
            return null;
        }

        // Apply path transform: Forward slash to Back slash
        return Helpers.FolderPathHelper.NormalizeBoomiPath(folder.FullPath);
    }

    /// <summary>
    /// Collects molecule cluster status for atoms with WelcomeType="Molecule".
    /// Creates unique resources per molecule with nested node status information.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="atoms">List of all atoms to filter for molecules.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task CollectMoleculeClusterStatusAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, List<Atom> atoms, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            // Filter atoms to find only molecules (WelcomeType = "Molecule")
            var molecules = atoms.Where(a => string.Equals(a.WelcomeType, "Molecule", StringComparison.OrdinalIgnoreCase)).ToList();

            if (!molecules.Any())
            {
                _logger.LogDebug("No molecules found for account {AccountName}, skipping cluster status collection", account.Name);
                return;
            }

            _logger.LogDebug("Found {Count} molecules for account {AccountName}, fetching cluster status", molecules.Count, account.Name);

            // Extract molecule IDs
            var moleculeIds = molecules.Select(m => m.Id).ToList();

            // Get cluster status for all molecules
            var clusterStatusList = await _boomiApiService.GetMoleculeClusterStatusAsync(account, moleculeIds);
            _logger.LogInformation("Retrieved cluster status for {Count} molecules in account {AccountName}", clusterStatusList.Count, account.Name);

            // Write each molecule cluster status to channel
            foreach (var moleculeCluster in clusterStatusList)
            {
                // Write molecule cluster status with nested node status information
                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.Molecule,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_executionIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.Molecule,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        Molecule = moleculeCluster,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                _logger.LogDebug("Written Molecule cluster status for {MoleculeName} ({MoleculeId}) with {NodeCount} nodes to channel for account {AccountName}",
                    moleculeCluster.Name, moleculeCluster.Id, moleculeCluster.Cluster?.Node?.Count ?? 0, account.Name);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting molecule cluster status for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get molecule cluster status: {ex.Message}");
        }
    }

    /// <summary>
    /// Collects deployed certificate expiration information for an account using the DeployedExpiredCertificateSearch API.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task CollectExpiredCertificatesAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Fetching deployed certificates for account {AccountName}", account.Name);
            var certificates = await _boomiApiService.GetDeployedExpiredCertificatesAsync(account);
            _logger.LogInformation("Retrieved {Count} deployed certificates for account {AccountName}", certificates.Count, account.Name);

            // Write each certificate to the channel
            foreach (var certificate in certificates)
            {
                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.Certificate,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.Certificate,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        Certificate = certificate,
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);
                // A null CertificateName becomes "Unknown", so all unnamed certificates in one
                // environment share a single resource ID.
                MarkResourceAsSeen(account.AccountId, SourceType.Certificate, ResourceIdHelper.ForCertificate(account.AccountId, certificate.EnvironmentName, certificate.CertificateName ?? "Unknown"), seenThisCycle);

                _logger.LogDebug("Written Certificate (CertificateName: {CertificateName}, CertificateId: {CertificateId}, ExpirationDate: {ExpirationDate}) to channel for account {AccountName}",
                    certificate.CertificateName, certificate.CertificateId, certificate.ExpirationDate, account.Name);
            }

            // Check for orphaned certificate configurations (configured but not found in Boomi)
            await CheckForOrphanedCertificateConfigsAsync(writer, account, certificates, seenThisCycle, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting deployed certificates for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get deployed certificates: {ex.Message}");
        }
    }

    /// <summary>
    /// Checks for certificate configurations that don't match any actual certificates in Boomi.
    /// This prevents monitoring failures when a certificate is removed but still in configuration.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="certificates">List of certificates found in Boomi.</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task CheckForOrphanedCertificateConfigsAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, List<DeployedExpiredCertificate> certificates, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        // Runs inside the certificate try block. If the certificate fetch throws, this check is
        // skipped for the cycle.
        if (account.CertificateSpecific == null || !account.CertificateSpecific.Any())
        {
            return;
        }

        _logger.LogDebug("Checking for orphaned certificate configurations for account {AccountName}", account.Name);

        foreach (var certConfig in account.CertificateSpecific)
        {
            // Look for a certificate that matches both the name AND environment
            var matchingCert = certificates.FirstOrDefault(c =>
                string.Equals(c.CertificateName, certConfig.Name, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(certConfig.EnvironmentName) || string.Equals(c.EnvironmentName, certConfig.EnvironmentName, StringComparison.OrdinalIgnoreCase)));

            if (matchingCert == null)
            {
                // Certificate name not found in Boomi - report as configuration error
                _logger.LogWarning("Orphaned certificate configuration detected for '{CertificateName}' in environment '{EnvironmentName}' for account {AccountName}. The certificate no longer exists in Boomi.",
                    certConfig.Name, certConfig.EnvironmentName ?? "(any)", account.Name);

                // Send a virtual certificate with error information
                // Include environment in ID to prevent collisions when same cert name exists in multiple environments
                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.Certificate,
                    ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                    BoomiMonitoringType = new BoomiMonitoringUnionType()
                    {
                        ResourceType = SourceType.Certificate,
                        AccountId = account.AccountId,
                        AccountName = account.Name,
                        IsOrphanedCertificateConfig = true,
                        OrphanedCertificateConfig = (certConfig.Name, certConfig.EnvironmentName ?? string.Empty),
                        Delete = false,
                        InitialCollectionComplete = false
                    }
                }, ct);

                MarkResourceAsSeen(account.AccountId, SourceType.Certificate, ResourceIdHelper.ForOrphanedCertificate(account.AccountId, certConfig.EnvironmentName, certConfig.Name), seenThisCycle);

                _logger.LogDebug("Written orphaned certificate configuration for '{CertificateName}' in environment '{EnvironmentName}' to channel for account {AccountName}",
                    certConfig.Name, certConfig.EnvironmentName ?? "(any)", account.Name);
            }
        }
    }

    /// <summary>
    /// Gets account information including status and expiration date.
    /// </summary>
    /// <param name="account">Boomi account configuration.</param>
    private async Task<Account?> GetAccountInfoAsync(BoomiAccount account)
    {
        try
        {
            _logger.LogDebug("Fetching account information for account {AccountName} ({AccountId})", account.Name, account.AccountId);
            var accountInfo = await _boomiApiService.GetAccountAsync(account);
            _logger.LogInformation("Retrieved account information for {AccountName} (Status: {Status}, Expiration: {ExpirationDate})",
                account.Name, accountInfo.Status, accountInfo.ExpirationDate);
            return accountInfo;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting account information for account {AccountName}", account.Name);
            TrackApiError(account.AccountId, $"Failed to get account information: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Writes account information (including API errors) to the monitoring channel.
    /// Always writes an Account resource to report API errors even when account info is null.
    /// </summary>
    /// <param name="writer">Channel writer for monitoring data.</param>
    /// <param name="account">Boomi account configuration.</param>
    /// <param name="accountInfo">Account information to write (can be null).</param>
    /// <param name="seenThisCycle">Tracking dictionary for deletion detection.</param>
    /// <param name="ct">Cancellation token.</param>
    private async Task WriteAccountInfoToChannelAsync(ChannelWriter<MonitorUnionType> writer, BoomiAccount account, Account? accountInfo, ConcurrentDictionary<(string, SourceType, string), byte> seenThisCycle, CancellationToken ct)
    {
        try
        {
            // Collect API errors for this account
            var apiErrors = GetAccountApiErrors(account.AccountId);

            // The Account resource is written even without account info, so API errors always
            // reach the channel and the account resource never goes missing while collection runs.
            if (accountInfo == null)
            {
                _logger.LogWarning("Account info is null for account {AccountName}, writing resource with API errors only", account.Name);
            }

            await writer.WriteAsync(new MonitorUnionType()
            {
                Type = SourceType.Account,
                ResourceUpdateInterval = TimeSpan.FromMinutes(_globalIntervalMinutes),
                BoomiMonitoringType = new BoomiMonitoringUnionType()
                {
                    ResourceType = SourceType.Account,
                    AccountId = account.AccountId,
                    AccountName = account.Name,
                    Account = accountInfo,
                    ApiErrors = apiErrors.Count > 0 ? apiErrors : null,
                    Delete = false,
                    InitialCollectionComplete = false
                }
            }, ct);

            // Track this resource
            MarkResourceAsSeen(account.AccountId, SourceType.Account, ResourceIdHelper.ForAccount(account.AccountId), seenThisCycle);

            _logger.LogDebug("Written Account (AccountId: {AccountId}, Name: {Name}, Status: {Status}, ApiErrors: {ErrorCount}) to channel",
                accountInfo?.AccountId ?? account.AccountId, accountInfo?.Name ?? account.Name, accountInfo?.Status ?? "Unknown", apiErrors.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing account information to channel for account {AccountName}", account.Name);
        }
    }

    /// <summary>
    /// Tracks an API error for a specific account.
    /// </summary>
    /// <param name="accountId">Boomi account ID.</param>
    /// <param name="errorMessage">Error message to track.</param>
    private void TrackApiError(string accountId, string errorMessage)
    {
        // GetOrAdd covers errors recorded before the per-cycle bag exists.
        var errorBag = _accountApiErrors.GetOrAdd(accountId, _ => new ConcurrentBag<string>());
        errorBag.Add(errorMessage);
        _logger.LogDebug("Tracked API error for account {AccountId}: {Error}", accountId, errorMessage);
    }

    /// <summary>
    /// Gets all tracked API errors for an account.
    /// </summary>
    /// <param name="accountId">Boomi account ID.</param>
    private List<string> GetAccountApiErrors(string accountId)
    {
        if (_accountApiErrors.TryGetValue(accountId, out var errors))
        {
            // Takes a snapshot; errors added after this call are not part of this cycle's Account
            // resource.
            return errors.ToList();
        }

        return new List<string>();
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }
}
