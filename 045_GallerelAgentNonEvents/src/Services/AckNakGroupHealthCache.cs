using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Remembers which ACK/NAK view groups the agent has already evaluated and found healthy,
/// so the next polling cycle can skip them instead of re-downloading every event.
/// </summary>
/// <remarks>
/// <para>
/// One entry per healthy group, keyed like the queue entries
/// (<c>{ViewName}_{GroupByValues}</c>): two views sharing a Log View are cached
/// independently, and two templates with the same name do not share entries.
/// </para>
/// <para>
/// Each entry stores the two numbers the agent's own data source returns for a
/// group - <see cref="Gallerel.Agent.NonEvents.Models.ViewModels.AckNakData.NumberOfEvents"/>
/// and <see cref="Gallerel.Agent.NonEvents.Models.ViewModels.AckNakData.LastLogDateTime"/>.
/// A group is served from cache only while those values still match.
/// </para>
/// <para>
/// Every entry also expires after <see cref="EntryLifetime"/>, so a healthy group is
/// evaluated again periodically. This is a safety net for time-driven outcomes that
/// the event fingerprint cannot see, for example a group sitting just under a warning
/// threshold on a quiet flow where no new events are added.
/// </para>
/// </remarks>
/// <seealso cref="IAckNakGroupHealthCache"/>
public sealed class AckNakGroupHealthCache : IAckNakGroupHealthCache
{
    /// <summary>How long a healthy group stays cached before it is evaluated again.</summary>
    public static readonly TimeSpan EntryLifetime = TimeSpan.FromMinutes(20);

    /// <summary>
    /// Keys are compared ordinally, so view names or group values that differ only in case get
    /// separate entries. The dictionary has no lock, so concurrent callers would have to be
    /// serialized by the caller.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);

    private readonly ILogger<AckNakGroupHealthCache> _logger;
    private readonly TimeProvider _timeProvider;

    /// <summary>Initializes a new instance of the <see cref="AckNakGroupHealthCache"/> class.</summary>
    /// <param name="logger">The logger.</param>
    /// <param name="timeProvider">Injected (not <see cref="TimeProvider.System"/>) so the tests can advance time.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="logger"/> or <paramref name="timeProvider"/> is null.</exception>
    public AckNakGroupHealthCache(ILogger<AckNakGroupHealthCache> logger, TimeProvider timeProvider)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    // the fingerprint of a healthy group and when its entry expires
    private readonly record struct Entry(long NumberOfEvents, DateTimeOffset LastLogDateTime, DateTimeOffset ExpiresAt);

    /// <summary>
    /// The key is plain concatenation with "_", so a view name ending, or group values starting,
    /// with "_" can make two different pairs produce the same key.
    /// </summary>
    private static string KeyOf(string viewName, string groupByValues) =>
        viewName + "_" + groupByValues;

    /// <inheritdoc />
    public bool IsHealthy(string viewName, string groupByValues, long numberOfEvents, DateTimeOffset lastLogDateTime)
    {
        if (!_entries.TryGetValue(KeyOf(viewName, groupByValues), out var entry))
            return false;

        // All three conditions must hold: an unexpired entry with a changed event count or last
        // log time counts as unhealthy, but it is left in place until overwritten, invalidated or
        // pruned.
        return entry.ExpiresAt > _timeProvider.GetUtcNow()
            && entry.NumberOfEvents == numberOfEvents
            && entry.LastLogDateTime == lastLogDateTime;
    }

    /// <inheritdoc />
    public void MarkHealthy(string viewName, string groupByValues, long numberOfEvents, DateTimeOffset lastLogDateTime)
    {
        var now = _timeProvider.GetUtcNow();

        // Writing the entry again always restarts the full lifetime; for example, marking a group
        // at 10:00 keeps it until 10:20, and marking it again at 10:15 extends it to 10:35.
        _entries[KeyOf(viewName, groupByValues)] = new Entry
        {
            NumberOfEvents = numberOfEvents,
            LastLogDateTime = lastLogDateTime,
            ExpiresAt = now + AckNakGroupHealthCache.EntryLifetime
        };

        // Pruning is only triggered by writes, so with no MarkHealthy calls expired entries stay
        // in memory; IsHealthy still rejects them by their expiry time.
        PruneExpired(now);
    }

    /// <inheritdoc />
    public void Invalidate(string viewName, string groupByValues)
    {
        if (_entries.Remove(KeyOf(viewName, groupByValues)))
        {
            _logger.LogDebug(
                "ACK/NAK healthy-group cache: group '{GroupByValues}' in view '{ViewName}' is no longer healthy; its entry was dropped.",
                groupByValues, viewName);
        }
    }

    /// <inheritdoc />
    public void InvalidateAll()
    {
        // The count is read before Clear so the log can report how many groups were dropped; an
        // empty cache logs nothing.
        var droppedGroups = _entries.Count;
        _entries.Clear();

        if (droppedGroups > 0)
        {
            _logger.LogDebug(
                "ACK/NAK healthy-group cache invalidated: dropped {DroppedGroups} cached group(s); every group is re-queried on the next cycle.",
                droppedGroups);
        }
    }

    // entries overwritten by a fingerprint change are replaced, but entries that are
    // never asked about again would linger forever - sweep them on every write
    private void PruneExpired(DateTimeOffset now)
    {
        var prunedGroups = 0;

        // Removing entries while enumerating is allowed for Dictionary on .NET Core 3.0 and later,
        // which this code relies on; any other change during the loop would throw.
        foreach (var keyValue in _entries)
        {
            // An entry expires exactly at ExpiresAt, the same boundary IsHealthy uses with its
            // strict comparison.
            if (keyValue.Value.ExpiresAt <= now)
            {
                _entries.Remove(keyValue.Key);
                prunedGroups++;
            }
        }

        if (prunedGroups > 0)
        {
            _logger.LogDebug(
                "ACK/NAK healthy-group cache: {ExpiredGroups} group(s) aged out of the {Lifetime} lifetime; {CachedGroups} group(s) still cached.",
                prunedGroups, AckNakGroupHealthCache.EntryLifetime, _entries.Count);
        }
    }
}
