using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Libraries.Agent.Services;

/// <summary>
/// Tracks lifecycle of external resources (LogicApps, Azure Functions, etc) across discovery cycles.
/// Thread-safe implementation that handles resource activation/deactivation to clean up orchestration agent resources.
/// </summary>
/// <typeparam name="TKey">The type of resource key used for tracking (unique identifier for resources).</typeparam>
/// <remarks>
/// <para>Thread-Safety Guarantees:</para>
/// <para>- Multiple concurrent calls to MarkAsSeen are safe and atomic.</para>
/// <para>- Multiple concurrent calls to ProcessMissingResourcesAsync are safe.</para>
/// <para>- Thread-safe via ConcurrentDictionary for resource tracking and ownership maps.</para>
///
/// <para>Multi-Configuration Handling (RV01):</para>
/// <para>- Per-resource ownership tracking via ConfigurationId prevents configuration thrashing.</para>
/// <para>- Multiple configurations processing the same resource do not conflict.</para>
/// <para>- Only deletes resources whose owning configuration ran in THIS cycle without reporting them, or is no longer enabled.</para>
/// <para>- Resources owned by enabled configurations that did not run this cycle are protected from deletion.</para>
/// </remarks>
public class ResourceLifecycleTracker<TKey> : IResourceLifecycleTracker<TKey>
{
    // Comparer used to match keys by logical identity (not byte-equality) when deciding which tracker
    // entries a report supersedes. Optional to preserve backwards compatibility in unit tests that
    // construct the tracker with a logger only. Production discovery workers pass their tool's own
    // comparer so that e.g. RelayEntityName "MyApp.QueueWatcher" and "MyApp_QueueWatcher" collapse
    // to the same logical key, even though HybridCache and dictionary lookups remain byte-exact.
    private readonly IEqualityComparer<TKey>? _collisionComparer;

    /// <summary>
    /// Number of consecutive discovery cycles a resource must be missing before it is deleted.
    /// </summary>
    /// <remarks>
    /// Prevents false-positive deletions from transient network blips during discovery.
    /// Increase for slow/unreliable infrastructure; decrease for rapid cleanup requirements.
    /// </remarks>
    private const int DeletionThreshold = 3;
    private readonly ILogger<ResourceLifecycleTracker<TKey>> _logger;

    /// <summary>
    /// Dictionary to store last seen cycle count for each resource.
    /// Key: resource identifier, Value: number of cycles resource has been missing.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, int> _lastSeenResources = new();

    /// <summary>
    /// Per-resource owner registry (RV01 pattern).
    /// Maps each resource key to the ConfigurationId (Guid) that currently owns/reported it.
    /// Key: resource identifier, Value: Guid of owning configuration.
    /// </summary>
    /// <remarks>
    /// Guarantees thread-safe deletion decisions even with multiple concurrent configurations.
    ///</remarks>
    private readonly ConcurrentDictionary<TKey, Guid> _resourceOwners = new();

    /// <summary>
    /// Keys whose deletion has been forced by ForceExpire. Consumed at deletion time so a forced key
    /// is deleted even if it reappears later in the same cycle (force wins over re-report).
    /// </summary>
    private readonly ConcurrentDictionary<TKey, byte> _pendingForceDeletes = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceLifecycleTracker{TKey}"/> class.
    /// </summary>
    /// <param name="logger">Logger instance for diagnostics.</param>
    /// <exception cref="ArgumentNullException">Thrown when logger is null.</exception>
    public ResourceLifecycleTracker(
        ILogger<ResourceLifecycleTracker<TKey>> logger,
        IEqualityComparer<TKey>? collisionComparer = null)
    {
        // The comparer may be null; superseded-key retirement is then skipped and only the
        // three-cycle counter retires keys.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _collisionComparer = collisionComparer;
    }

    /// <summary>
    /// Snapshot of keys currently tracked by the tracker (i.e. reported by at least one cycle whose
    /// resources have not yet been retired). Used by retention-window cleanup passes.
    /// </summary>
    public IReadOnlyCollection<TKey> TrackedKeys => _lastSeenResources.Keys.ToArray();

    /// <inheritdoc/>
    public ICycleSession<TKey> NewCycle<TOption>(
        IEnumerable<TOption> options,
        Func<TOption, Guid> configurationIdSelector)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(configurationIdSelector);

        // Duplicate configuration ids collapse in the set; an empty options list gives a session
        // in which no configuration counts as having run.
        var ran = options.Select(configurationIdSelector).ToHashSet();
        return new CycleSession<TKey>(this, ran);
    }

    /// <summary>
    /// Records a resource as seen in the current cycle and resets its missed counter. Prefer
    /// <see cref="ICycleSession{TKey}.Report"/> from discovery code; this direct API is for
    /// non-cycle callers and tests.
    /// </summary>
    /// <param name="key">The resource identifier to mark as seen (e.g., Resource instance name).</param>
    /// <param name="configurationId">
    /// The ConfigurationId (Guid) of the configuration that owns this resource.
    /// Pass <see cref="Guid.Empty"/> if not tracking a specific configuration (fallback for non-configuration use cases).
    /// </param>
    public void MarkAsSeen(TKey key, Guid configurationId)
    {
        // Resetting to 0 undoes any earlier misses or ForceExpire, so one sighting restarts the
        // full three-cycle grace.
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
        _resourceOwners[key] = configurationId;
        // Clearing the pending force here means a later report cancels an earlier ForceExpire; one
        // made after the report still wins at deletion.
        _pendingForceDeletes.TryRemove(key, out _);
    }

    public void ForceExpire(TKey key)
    {
        // Setting the count to the threshold means the next increment goes past it, so an eligible
        // key is deleted on the next pass, not three cycles later.
        _pendingForceDeletes.TryAdd(key, 0);
        _lastSeenResources.AddOrUpdate(key, DeletionThreshold, (_, _) => DeletionThreshold);
    }

    /// <inheritdoc/>
    public async Task ProcessMissingResourcesAsync(
        ICycleSession<TKey> session,
        Func<TKey, CancellationToken, Task> onDeleteAsync,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(session);
        if (session is not CycleSession<TKey> cycle)
        {
            throw new ArgumentException("Session must be created via NewCycle.", nameof(session));
        }

        // The session is closed before its seen set is read, so the snapshot used for every
        // decision below stays fixed for the whole pass.
        cycle.Close();
        var seenSet = cycle.SeenThisCycle;

        // Superseded keys are retired first so the missing-count loop below never counts or
        // deletes them a second time.
        await RetireSupersededKeysAsync(seenSet, onDeleteAsync, cancellationToken).ConfigureAwait(false);

        var resourcesToDelete = new List<TKey>();

        // Iterating a snapshot lets entries be removed or updated during the loop without
        // disturbing the enumeration.
        foreach (var (key, _) in _lastSeenResources.ToArray())
        {
            if (seenSet.ContainsKey(key))
            {
                continue;
            }

            // Verify the resource's owning configuration allows deletion in this cycle
            if (!IsEligibleForDeletion(key, cycle))
            {
                continue;
            }

            // The first miss of a key removed by another caller since the snapshot starts at 1.
            var newCount = _lastSeenResources.AddOrUpdate(
                key,
                1,
                (_, oldCount) => oldCount + 1);

            // With a threshold of 3, a key missed in three eligible cycles reaches 1, 2, 3 and is
            // deleted on the third.
            if (newCount >= DeletionThreshold)
            {
                resourcesToDelete.Add(key);
                _logger.LogInformation(
                    "Resource {Key} not seen for {Cycles} cycles, marking for deletion",
                    key, newCount);
            }
            else
            {
                _logger.LogDebug(
                    "Resource {Key} not seen this cycle ({MissedCount}/{Threshold})",
                    key, newCount, DeletionThreshold);
            }
        }

        // Entries are removed only after onDeleteAsync returns, so a throwing delete leaves the
        // key tracked and retried next pass.
        foreach (var key in resourcesToDelete)
        {
            _pendingForceDeletes.TryRemove(key, out _);
            await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);

            _lastSeenResources.TryRemove(key, out _);
            _resourceOwners.TryRemove(key, out _);

            _logger.LogDebug("Processed deletion for Resource {Key}", key);
        }

        // Forced keys are deleted here even if ownership protection skipped them above; only a
        // sighting this cycle spares them.
        foreach (var key in _pendingForceDeletes.Keys.ToArray())
        {
            if (seenSet.ContainsKey(key))
            {
                continue;
            }

            // Unlike the loop above, tracker state is cleared before the callback, so a failed
            // delete here is not retried.
            _pendingForceDeletes.TryRemove(key, out _);
            _lastSeenResources.TryRemove(key, out _);
            _resourceOwners.TryRemove(key, out _);

            _logger.LogInformation(
                "Force-deleting Resource {Key} (ForceExpire was called and resource was not seen this cycle)",
                key);

            await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);
        }
    }

    // v101: When the plugin reports a resource under an alternate RelayEntityName/Queue/Topic (e.g. the user
    // changed the name), the new key is seen this cycle but the tracker would otherwise keep counting the
    // OLD key as missing — and delete it 3 cycles later. That old-key deletion reaches the server with
    // OldValue:true and collides GallerelRelayWorkerID (a second URI for the same MessageEndpoint), so the
    // whole SetEndpoints batch fails and ERROR 148 / 500 follows. Retire such a superseded key NOW — on this
    // very cycle, before close/flush — evicting the server's colliding row first (OldValue:true pass) and
    // removing it from the tracker so the three-cycle counter never runs for it. A resource that is really
    // gone (disabled/deleted from the config) does not collide with anything reported, so it keeps the
    // three-cycle grace and its cleanup marks ride along on the next flush. Skipped when this cycle is
    // enumerating nothing (no reporter targets) or when no comparer is configured.
    private async Task RetireSupersededKeysAsync(
        ConcurrentDictionary<TKey, byte> seenSet,
        Func<TKey, CancellationToken, Task> onDeleteAsync,
        CancellationToken cancellationToken)
    {
        if (_collisionComparer is null)
        {
            return;
        }

        // This set matches by logical identity, while seenSet matches byte-exactly; a key in the
        // second and not the first was reported under a different spelling.
        var seenByIdentity = new HashSet<TKey>(seenSet.Keys, _collisionComparer);

        foreach (var (key, _) in _lastSeenResources.ToArray())
        {
            if (seenSet.ContainsKey(key))
            {
                continue; // not superseded — the reporter really enumerated this exact key
            }

            if (!seenByIdentity.Contains(key))
            {
                continue; // disappeared for real; keep the three-cycle cleanup grace
            }

            // A key freshly reported by the same logical resource — retire this superseded entry now.
            _pendingForceDeletes.TryRemove(key, out _);
            // The callback runs before the tracker entries are dropped, so if it throws the old
            // key is still tracked and tried again next cycle.
            await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);

            _lastSeenResources.TryRemove(key, out _);
            _resourceOwners.TryRemove(key, out _);

            _logger.LogInformation(
                "Resource {Key} superseded this cycle by a colliding key that was reported; retiring it immediately to avoid a server-side duplicate",
                key);
        }
    }

    /// <summary>
    /// Determines if a resource is eligible for deletion based on ownership rules (RV01 pattern).
    /// </summary>
    /// <remarks>
    /// <para>A resource may be deleted ONLY if at least one of these conditions is met:</para>
    /// <para>1. The owning configuration is no longer enabled, or it ran in this cycle (RanConfigurationIds.Contains(ownerId)).</para>
    /// <para>2. No configuration is registered as owner (backward compatibility with non-configuration use cases).</para>
    /// <para>This prevents configuration thrashing: one configuration cannot delete resources owned by another configuration.</para>
    /// </remarks>
    /// <param name="key">The resource identifier to evaluate.</param>
    /// <param name="cycle">The cycle session containing enabled configurations and the RanConfigurationIds ledger.</param>
    /// <returns>True if resource is safe to delete; false if protected by configuration ownership rules.</returns>
    private bool IsEligibleForDeletion(TKey key, CycleSession<TKey> cycle)
    {
        // Backwards compatibility: if resource has no registered owner, assume no configuration is protecting it.
        if (!_resourceOwners.TryGetValue(key, out var ownerId))
        {
            // Keys added only through ForceExpire have no owner and always pass this check.
            return true;
        }

        // If owner is enabled but didn't run this cycle, protect the resource from deletion.
        return !cycle.EnabledConfigurationIds.Contains(ownerId) || cycle.RanConfigurationIds.ContainsKey(ownerId);
    }
}
