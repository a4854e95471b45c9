/*
 * Holds at most one report snapshot per view name behind a single lock. Store writes the latest
 * snapshot and prunes expired ones. Find returns a snapshot only when its settings generation
 * matches and it is younger than sixty seconds.
 */
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Bounded cache of expensive AckNak segments reports keyed by configured view.
/// </summary>
/// <param name="timeProvider">Time provider used for cache-entry expiration.</param>
public sealed class AckNakSegmentsReportCache(TimeProvider timeProvider)
{
    private readonly TimeProvider _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    /// <summary>
    /// Keys are ordinal, so view names that differ only in case are cached separately, and a null
    /// view name uses the same entry as an empty one.
    /// </summary>
    private readonly Dictionary<string, SegmentsReportSnapshot> _entries = new(StringComparer.Ordinal);
    private readonly Lock _entriesLock = new();

    /// <summary>Lifetime of a cached snapshot.</summary>
    public static readonly TimeSpan EntryLifetime = TimeSpan.FromSeconds(60);

    /// <summary>Returns a fresh snapshot for the selected view and settings generation.</summary>
    /// <param name="view">Selected AckNak view.</param>
    /// <param name="settingsGeneration">Settings generation required for a cache hit.</param>
    /// <returns>The fresh snapshot, or <see langword="null"/> when absent, stale, or scoped to different settings.</returns>
    internal SegmentsReportSnapshot Find(AckNackView view, long settingsGeneration)
    {
        var now = _timeProvider.GetUtcNow();
        using var scope = _entriesLock.EnterScope();
        // Freshness is strict: a snapshot stamped 12:00:00 is served until just before 12:01:00
        // and misses from 12:01:00 on, the same instant Store's <= test prunes it. A generation
        // mismatch misses even while fresh, but the entry stays until it is replaced or expires.
        return _entries.TryGetValue(view.Name ?? string.Empty, out var snapshot)
            && snapshot.SettingsGeneration == settingsGeneration
            && (snapshot.UtcNow + EntryLifetime) > now
                ? snapshot
                : null;
    }

    /// <summary>Stores a snapshot and removes entries whose lifetime has expired.</summary>
    /// <param name="view">Selected AckNak view.</param>
    /// <param name="snapshot">Cacheable snapshot. Callers must never pass page-specific actions or filter state.</param>
    internal void Store(AckNackView view, SegmentsReportSnapshot snapshot)
    {
        var now = _timeProvider.GetUtcNow();
        using var scope = _entriesLock.EnterScope();
        _entries[view.Name ?? string.Empty] = snapshot;
        // Pruning happens only on Store, and Dictionary allows Remove during enumeration in
        // current .NET, so one pass is enough.
        foreach (var entry in _entries)
        {
            if ((entry.Value.UtcNow + EntryLifetime) <= now)
                _ = _entries.Remove(entry.Key);
        }
    }
}
