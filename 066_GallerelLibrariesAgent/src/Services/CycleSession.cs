using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Exceptions;

namespace Gallerel.Libraries.Agent.Services;

/// <summary>
/// Tracks which policy configurations ran and which keys were observed during one scan cycle.
/// Detects both disabled policies and policies that ran without reporting a key, so disabled
/// policies cannot keep keys alive forever.
/// </summary>
internal sealed class CycleSession<TKey> : ICycleSession<TKey>
{
    private readonly ResourceLifecycleTracker<TKey> _tracker;
    private volatile bool _closed;

    /// <summary>
    /// Gets the policy configuration IDs that were enabled when the cycle was created.
    /// </summary>
    internal HashSet<Guid> EnabledConfigurationIds { get; }

    /// <summary>
    /// Gets the policy configuration IDs that reported ownership during this cycle.
    /// </summary>
    internal ConcurrentDictionary<Guid, byte> RanConfigurationIds { get; } = new();

    /// <summary>
    /// Gets the keys observed during this cycle.
    /// </summary>
    internal ConcurrentDictionary<TKey, byte> SeenThisCycle { get; } = new();

    internal CycleSession(ResourceLifecycleTracker<TKey> tracker, HashSet<Guid> enabledConfigurationIds)
    {
        // Only the tracker that creates the session may process it; ProcessMissingResourcesAsync
        // rejects any other ICycleSession implementation.
        _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
        EnabledConfigurationIds = enabledConfigurationIds ?? throw new ArgumentNullException(nameof(enabledConfigurationIds));
    }

    /// <inheritdoc/>
    public void RanThisCycle(Guid configurationId)
    {
        // Without this entry, keys owned by an enabled configuration are never counted as missed,
        // so a policy that ran but found nothing must still call this.
        if (_closed) throw new CycleSessionClosedException(nameof(RanThisCycle));
        RanConfigurationIds.TryAdd(configurationId, 0);
    }

    /// <inheritdoc/>
    public void MarkResourceAsSeen(TKey key, Guid configurationId)
    {
        // Recording the key here keeps it out of this cycle's miss count even if another session
        // or ForceExpire touches the tracker meanwhile.
        if (_closed) throw new CycleSessionClosedException(nameof(MarkResourceAsSeen));
        SeenThisCycle.TryAdd(key, 0);
        _tracker.MarkAsSeen(key, configurationId);
    }

    /// <summary>
    /// Ends the cycle; ProcessMissingResourcesAsync calls it before reading SeenThisCycle.
    /// </summary>
    internal void Close() => _closed = true;
}
