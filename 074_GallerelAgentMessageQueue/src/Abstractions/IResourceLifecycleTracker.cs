using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.MessageQueue.Abstractions;

/// <summary>
/// Represents a single scan cycle for resource lifecycle tracking.
/// Records which policy configurations ran and which resources they observed.
/// </summary>
/// <typeparam name="TKey">The type of unique resource identifier.</typeparam>
public interface ICycleSession<in TKey>
{
    /// <summary>
    /// Records that a policy configuration successfully ran during this cycle,
    /// including ownership reporting for that configuration.
    /// </summary>
    /// <param name="configurationId">The stable ID of the policy configuration.</param>
    void RanThisCycle(Guid configurationId);

    /// <summary>
    /// Marks a resource as seen in the current cycle.
    /// </summary>
    /// <param name="key">The resource key.</param>
    /// <param name="configurationId">The ID of the policy configuration that owns the resource.</param>
    void MarkResourceAsSeen(TKey key, Guid configurationId);
}

/// <summary>
/// Tracks whether resources discovered in repeated cycles are still present.
/// Consumers use <see cref="NewCycle{TOption}"/> to group observations
/// by scan cycle rather than by wall-clock gaps between individual deliveries.
/// </summary>
/// <typeparam name="TKey">The type of unique resource identifier.</typeparam>
public interface IResourceLifecycleTracker<TKey>
{
    /// <summary>
    /// Gets the resources currently being tracked.
    /// </summary>
    public IReadOnlyCollection<TKey> TrackedKeys { get; }

    /// <summary>
    /// Starts a new scan cycle for the specified policy configurations.
    /// </summary>
    /// <typeparam name="TOption">
    /// The configuration option type.
    /// </typeparam>
    /// <param name="options">
    /// The active policy configurations that define the set of transports this cycle covers.
    /// </param>
    /// <param name="configurationIdSelector">
    /// Selects the stable configuration ID for each option (e.g. <c>x => x.Id</c>).
    /// </param>
    /// <returns>The cycle session.</returns>
    ICycleSession<TKey> NewCycle<TOption>(
        IEnumerable<TOption> options,
        Func<TOption, Guid> configurationIdSelector);

    /// <summary>
    /// Marks a resource as seen in the current cycle.
    /// </summary>
    /// <param name="key">The resource key.</param>
    /// <param name="configurationId">The ID of the policy configuration that owns the resource.</param>
    void MarkAsSeen(TKey key, Guid configurationId);

    /// <summary>
    /// Processes missing resources for the completed cycle.
    /// Missing resources are counted as consecutive misses. Resources missed for a threshold number
    /// of consecutive cycles are deleted and removed from tracking.
    /// </summary>
    /// <param name="session">The completed scan cycle.</param>
    /// <param name="onDeleteAsync">Action to perform when a resource is deleted.</param>
    /// <param name="cancellationToken">Token to observe while waiting for the operation to complete.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task ProcessMissingResourcesAsync(
        ICycleSession<TKey> session,
        Func<TKey, CancellationToken, Task> onDeleteAsync,
        CancellationToken cancellationToken);

    /// <summary>
    /// Forces immediate deletion of a resource on the next <see cref="ProcessMissingResourcesAsync"/> call,
    /// bypassing the normal multi-cycle threshold.
    /// </summary>
    /// <param name="key">The resource key to force-expire.</param>
    void ForceExpire(TKey key);
}
