using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Abstractions;

namespace Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Tracks whether resources discovered in repeated cycles are still present.
/// A cycle is represented by <see cref="ICycleSession{TKey}"/>.
/// Resources missing for <see cref="DeletionThreshold"/> consecutive completed cycles are deleted.
/// </summary>
public class ResourceLifecycleTracker<TKey> : IResourceLifecycleTracker<TKey>
{
    private readonly ILogger<ResourceLifecycleTracker<TKey>> _logger;
    private readonly ConcurrentDictionary<TKey, int> _lastSeenResources = new();
    private readonly ConcurrentDictionary<TKey, Guid> _resourceOwners = new();

    /// <summary>
    /// Keys explicitly marked for force deletion via <see cref="ForceExpire"/>.
    /// These are processed on the next <see cref="ProcessMissingResourcesAsync"/> call
    /// regardless of whether they were seen in the current cycle.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, byte> _pendingForceDeletes = new();
    private const int DeletionThreshold = 3;

    public ResourceLifecycleTracker(ILogger<ResourceLifecycleTracker<TKey>> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Gets the resources currently being tracked.
    /// </summary>
    public IReadOnlyCollection<TKey> TrackedKeys => _lastSeenResources.Keys.ToArray();

    /// <summary>
    /// Starts a new scan cycle for the specified policy configurations.
    /// </summary>
    /// <typeparam name="TOption">The configuration option type.</typeparam>
    /// <param name="options">The policy configurations that define which resources this cycle owns.</param>
    /// <param name="configurationIdSelector">Selects the stable configuration ID for each option.</param>
    /// <returns>The cycle session.</returns>
    public ICycleSession<TKey> NewCycle<TOption>(
        IEnumerable<TOption> options,
        Func<TOption, Guid> configurationIdSelector)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(configurationIdSelector);

        var enabledIds = options.Select(configurationIdSelector).ToHashSet();

        return new CycleSession<TKey>(this, enabledIds);
    }

    /// <summary>
    /// Marks a resource as seen in the current cycle.
    /// </summary>
    public void MarkAsSeen(TKey key, Guid configurationId)
    {
        // Any sighting resets the miss counter to zero, so misses must be consecutive to reach
        // DeletionThreshold.
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
        // Ownership follows the last configuration that reported the key; a key seen by two
        // policies belongs to whichever reported last.
        _resourceOwners[key] = configurationId;
        // A sighting cancels a pending force delete, so ForceExpire only removes keys that stay
        // absent.
        _pendingForceDeletes.TryRemove(key, out _);
    }

    /// <summary>
    /// Forces immediate deletion of a resource on the next <see cref="ProcessMissingResourcesAsync"/> call,
    /// bypassing the normal multi-cycle threshold.
    /// </summary>
    public void ForceExpire(TKey key)
    {
        _pendingForceDeletes.TryAdd(key, 0);
        // Setting the counter to the threshold makes the next counted miss reach 4, which is at
        // least 3, so deletion follows even if the force entry is later removed.
        _lastSeenResources.AddOrUpdate(key, DeletionThreshold, (_, _) => DeletionThreshold);
    }

    /// <summary>
    /// Processes resources that are missing from the cycle.
    /// Increments the miss counter for resources not seen this cycle.
    /// Resources missed for <see cref="DeletionThreshold"/> cycles are deleted and removed from tracking.
    /// </summary>
    /// <param name="session">The completed scan cycle.</param>
    /// <param name="onDeleteAsync">Delegate to delete a resource.</param>
    /// <param name="cancellationToken">Token to observe while waiting for the operation to complete.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="session"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">Thrown when <paramref name="session"/> was not created by <see cref="NewCycle{TOption}"/>.</exception>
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

        var seenSet = cycle.SeenThisCycle;

        var missingTracked = new List<TKey>();

        // Iterates a snapshot so counters can be updated and keys removed while looping.
        foreach (var (key, _) in _lastSeenResources.ToArray())
        {
            if (seenSet.ContainsKey(key))
            {
                continue;
            }

            // An enabled policy that did not run this cycle keeps its keys untouched.
            if (ShouldCountMiss(key, cycle) is false)
            {
                continue;
            }

            // Example: a key at 2 becomes 3, meets DeletionThreshold and is deleted this cycle; at
            // 0 it takes three counted misses.
            var newMissCount = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

            if (newMissCount >= DeletionThreshold)
            {
                missingTracked.Add(key);

                _logger.LogInformation(
                    "Resource {Key} not seen for {Cycles} cycles, marking for deletion",
                    key, newMissCount);
            }
            else
            {
                _logger.LogDebug(
                    "Resource {Key} not seen this cycle ({MissedCount}/{Threshold})",
                    key, newMissCount, DeletionThreshold);
            }
        }

        foreach (var key in missingTracked)
        {
            // Removed before the callback so the force-delete loop below cannot delete the same
            // key twice.
            _pendingForceDeletes.TryRemove(key, out _);

            // Tracking is dropped only after the callback returns; if it throws, the key stays
            // tracked with its count and is retried on a later cycle.
            await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);

            _lastSeenResources.TryRemove(key, out _);
            _resourceOwners.TryRemove(key, out _);

            _logger.LogDebug("Processed deletion for Resource {Key}", key);
        }

        // Handles forced keys whose miss was not counted above, such as keys held by an enabled
        // policy that did not run.
        foreach (var key in _pendingForceDeletes.Keys.ToArray())
        {
            if (seenSet.ContainsKey(key))
            {
                continue;
            }

            // Here tracking is dropped before the callback, so a failing delete is not retried.
            _pendingForceDeletes.TryRemove(key, out _);
            _lastSeenResources.TryRemove(key, out _);
            _resourceOwners.TryRemove(key, out _);

            _logger.LogInformation(
                "Force-deleting Resource {Key} (ForceExpire was called and resource was not seen this cycle)",
                key);

            await onDeleteAsync(key, cancellationToken).ConfigureAwait(false);
        }
    }

    private bool ShouldCountMiss(TKey key, CycleSession<TKey> session)
    {
        if (!_resourceOwners.TryGetValue(key, out var configurationId))
        {
            // A key with no recorded owner, such as one only added by ForceExpire, always counts
            // as missed.
            return true;
        }

        // A miss counts when the owner is no longer enabled, so disabled policies cannot keep keys
        // alive, or when the owner ran yet did not report the key.
        return !session.EnabledConfigurationIds.Contains(configurationId)
            || session.RanConfigurationIds.Contains(configurationId);
    }
}
