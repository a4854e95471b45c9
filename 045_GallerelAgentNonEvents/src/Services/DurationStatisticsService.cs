/*
 * Collects query-duration samples, clear requests and the configured view set from any thread into
 * one channel, and folds them into per-view rows on a single dispatcher. The dispatcher is
 * expected to loop on WaitForUpdatesAsync and then ApplyPendingUpdates. Nothing is applied until
 * it does, so Current lags behind the latest reports. Updates are applied strictly in queue order.
 * This matters because whether a sample creates a new row depends on whether a configured view set
 * has already been applied.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Singleton in-memory aggregator of the slowest and the last observed query duration per
/// (<see cref="ViewType"/>, view name). Also serves as <see cref="IMonitoredViewReporter"/> — reconciles
/// the rows with the configured set of views, keeping the numbers of views that are still configured
/// and dropping the rows of views that are no longer configured.
///
/// WRITES come from the monitoring runners, possibly many concurrently: reports, the clear request and
/// the configured view set are posted to an unbounded channel. The in-memory data is only ever mutated
/// by <see cref="ApplyPendingUpdates"/>, which the single dispatcher calls - so it is touched from
/// exactly one thread.
///
/// READS never see the mutable dictionary: after a pass that changed something the dispatcher
/// publishes one immutable <see cref="DurationStatistics"/> snapshot, which readers take through
/// <see cref="Current"/>.
/// </summary>
public sealed class DurationStatisticsService : IMonitoredViewReporter, IDurationStatisticsPipeline, IDurationStatisticsActions, IDurationStatisticsUpdater
{
    private readonly ILogger<DurationStatisticsService> _logger;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// With synchronous continuations turned off, a writer's TryWrite never runs the dispatcher's
    /// waiting continuation inline on the reporting thread. SingleReader is a promise the channel
    /// may rely on, so only the dispatcher may read from it.
    /// </summary>
    private readonly Channel<DurationStatisticsUpdate> _pendingUpdatesChannel = Channel.CreateUnbounded<DurationStatisticsUpdate>(new UnboundedChannelOptions
    {
        SingleReader = true, // only the statistics dispatcher reads the channel - it is the only one that mutates the rows
        SingleWriter = false,
        AllowSynchronousContinuations = false
    });
    /// <summary>
    /// Keyed by view type and name together, so a NonEvents view and a view of another type with
    /// the same name keep separate rows. The row objects are changed in place and never handed out;
    /// Publish copies them.
    /// </summary>
    private readonly Dictionary<(ViewType ViewType, string ViewName), DurationStatistic> _rows = new();
    /// <summary>
    /// Null until the first configured view set is applied, and never set back to null afterwards.
    /// While it is null, any reported view gets a row.
    /// </summary>
    private IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> _configuredViews;
    private DateTimeOffset _since;              // UTC - when the numbers started counting
    private bool _clearedSinceStart;            // true once the rows have been cleared
    private DurationStatistics _published;      // the last published snapshot - swapped as a whole by the dispatcher, handed to readers as-is

    /// <param name="timeProvider">Clock used for the clearing timestamp; defaults to the system clock (tests inject a fake one).</param>
    public DurationStatisticsService(ILogger<DurationStatisticsService> logger, TimeProvider timeProvider = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _timeProvider = timeProvider ?? TimeProvider.System;
        _since = _timeProvider.GetUtcNow();
        // Seeds Current with a snapshot carrying only the start time, so readers get a value
        // before the first pass.
        _published = new DurationStatistics { Since = _since };
    }

    /// <inheritdoc />
    public void ReportDuration(QueryDurationSample sample)
    {
        ArgumentNullException.ThrowIfNull(sample);
        // Only queues the sample. It shows in Current after the dispatcher's next
        // ApplyPendingUpdates pass, and only if its view has a row or may still get one.
        _pendingUpdatesChannel.Writer.TryWrite(sample); // unbounded and never completed
    }

    /// <inheritdoc />
    public void RequestClear() => _pendingUpdatesChannel.Writer.TryWrite(ClearStatisticsRequest.Instance);

    /// <inheritdoc />
    public void SetConfiguredViews(IReadOnlyDictionary<(ViewType ViewType, string Name), MonitoredViewFacts> configuredViews)
    {
        ArgumentNullException.ThrowIfNull(configuredViews);
        // Queued behind any earlier samples, which are applied first. Rows they create for views
        // missing from this set are then dropped by the sync.
        _pendingUpdatesChannel.Writer.TryWrite(new ConfiguredViewSet(configuredViews));
    }

    /// <summary>
    /// The last published snapshot - an immutable view of the numbers. Safe to read from any thread.
    /// </summary>
    public DurationStatistics Current => Volatile.Read(in _published);

    /// <summary>
    /// Waits until there are pending updates to be applied. Owned by the single dispatcher.
    /// </summary>
    public ValueTask<bool> WaitForUpdatesAsync(CancellationToken cancellationToken) => _pendingUpdatesChannel.Reader.WaitToReadAsync(cancellationToken);

    /// <summary>
    /// Applies everything reported since the last drain and publishes a new snapshot when anything
    /// changed. Owned by the single dispatcher (see <see cref="WaitForUpdatesAsync"/>).
    /// Returns the number of updates applied.
    /// </summary>
    public int ApplyPendingUpdates()
    {
        // Drains until the channel is momentarily empty, so items written while the loop runs are
        // taken in the same pass. For example, three samples, one of them for an unconfigured
        // view, return 3 and publish once.
        var applied = 0;
        var changed = false;
        while (_pendingUpdatesChannel.Reader.TryRead(out var update))
        {
            applied++;
            changed |= ApplyUpdate(update);
        }

        // Publishes at most once per pass, and not at all when every update was ignored, so
        // readers keep the previous snapshot instance.
        if (changed) Publish();
        return applied;
    }

    /// <summary>
    /// An update type with no arm throws out of ApplyPendingUpdates. Updates read earlier in that
    /// pass stay applied, but they are only published by a later pass that changes something.
    /// </summary>
    private bool ApplyUpdate(DurationStatisticsUpdate update) => update switch
    {
        QueryDurationSample sample    => RecordDuration(sample),
        ClearStatisticsRequest        => Clear(),
        ConfiguredViewSet viewSet     => SyncRowsWithConfiguredViews(viewSet.ConfiguredViews),
        _ => throw new NotSupportedException($"Unknown duration update '{update.GetType().Name}'.")
    };

    private bool RecordDuration(QueryDurationSample sample)
    {
        // Once a configured set exists, samples for views outside it stop here instead of adding
        // rows.
        var row = FindConfiguredRow((sample.ViewType, sample.ViewName));
        if (row is null)
        {
            _logger.LogDebug(
                "Ignored a {DurationMs}ms query duration reported for {ViewType} view '{ViewName}' - it is not a configured view",
                sample.DurationMs, sample.ViewType, sample.ViewName);
            return false; // not a configured view
        }

        // MaxDuration only grows. With a max of 120 ms, an 80 ms sample leaves it at 120 and sets
        // LastDuration to 80.
        if (sample.DurationMs > row.MaxDuration) row.MaxDuration = sample.DurationMs;
        row.Measured = true;
        row.LastDuration = sample.DurationMs;
        row.LastRunAt = sample.MeasuredAtUtc;
        // The result of ApplyFacts is not needed here, because a recorded sample always changes
        // the row and the method returns true either way.
        ApplyFacts(row, sample.Facts);
        return true;
    }

    /// <summary>
    /// The row <paramref name="key"/> should be recorded against. Returns the existing row when there
    /// is one. Once the configured views have been set (<see cref="SetConfiguredViews"/>) no new row is
    /// created and null is returned; before that, a report creates its row on first sight.
    /// </summary>
    private DurationStatistic FindConfiguredRow((ViewType ViewType, string ViewName) key)
    {
        if (_rows.TryGetValue(key, out var existing)) return existing;
        if (_configuredViews is not null) return null;
        return _rows[key] = new DurationStatistic { Name = key.ViewName };
    }

    /// <summary>
    /// Copies the monitored view's facts onto the row. Returns true when any fact differs from what was
    /// stored.
    /// </summary>
    private static bool ApplyFacts(DurationStatistic row, MonitoredViewFacts facts)
    {
        // The comparison runs before the assignments below; done afterwards, it would always
        // report no change.
        var changed = row.HasSchedule != facts.HasSchedule
            || row.IsFullInterval != facts.IsFullInterval
            || row.HasPartialIntervals != facts.HasPartialIntervals
            || row.HasMonthlyIntervals != facts.HasMonthlyIntervals;

        row.HasSchedule = facts.HasSchedule;
        row.IsFullInterval = facts.IsFullInterval;
        row.HasPartialIntervals = facts.HasPartialIntervals;
        row.HasMonthlyIntervals = facts.HasMonthlyIntervals;
        return changed;
    }

    private bool Clear()
    {
        // Drops every row, including its facts, and moves Since to the current time, so the
        // snapshot shows when counting restarted.
        _rows.Clear();
        _since = _timeProvider.GetUtcNow();
        _clearedSinceStart = true;
        _logger.LogInformation("Cleared Non-Events duration statistics");

        // Give the configured views their rows straight away (max 0, never measured) rather than
        // leaving them out until the next monitoring run per view.
        if (_configuredViews is not null) AddMissingRows(_configuredViews);
        // Always reports a change, so a clear is published even when there were no rows to remove.
        return true;
    }

    private bool SyncRowsWithConfiguredViews(IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> configuredViews)
    {
        // Stored before the rows are touched, so later samples are judged against this set.
        _configuredViews = configuredViews;
        var tracked = _rows.Count;
        // Adding runs first, so rows created for new views never appear in the stale list.
        // Example: rows {A, B} and configured {B, C} add C, then drop A, and B keeps its numbers.
        var changed = AddMissingRows(configuredViews);
        var added = _rows.Count - tracked;

        // Drop the rows of every view that is no longer configured.
        var stale = _rows.Keys.Where(key => !configuredViews.ContainsKey(key)).ToList();
        _logger.LogDebug(
            "Syncing query duration statistics to {ConfiguredCount} configured views - {RowsBefore} rows before, {AddedCount} added, {StaleCount} to drop",
            configuredViews.Count, tracked, added, stale.Count);

        // The stale keys were copied into a list because removing entries while enumerating the
        // dictionary's Keys would throw.
        foreach (var key in stale)
        {
            _rows.Remove(key);
            changed = true;
            _logger.LogInformation(
                "Dropped the query duration statistics of {ViewType} view '{ViewName}' - it is no longer configured",
                key.ViewType, key.ViewName);
        }

        return changed;
    }

    /// <summary>
    /// Tracks every configured view no row matches yet. Returns true when at least one row was added
    /// or one already tracked changed a fact.
    /// </summary>
    private bool AddMissingRows(IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> configuredViews)
    {
        var changed = false;
        // A view that already has a row keeps its durations; only its facts are refreshed.
        foreach (var ((viewType, viewName), facts) in configuredViews)
        {
            if (!_rows.TryGetValue((viewType, viewName), out var row))
            {
                row = new DurationStatistic { Name = viewName };
                _rows[(viewType, viewName)] = row;
                changed = true;
            }

            changed |= ApplyFacts(row, facts);
        }

        return changed;
    }

    /// <summary>
    /// Builds and publishes a new immutable snapshot from copies of the current rows. Runs on the
    /// single dispatcher thread after a pass that changed something.
    /// </summary>
    private void Publish()
    {
        // Both lists are sized for all rows, because the split between them is only known while
        // iterating.
        var row = new DurationStatistics
        {
            NonEvents = new List<DurationStatistic>(_rows.Count),
            AckNaks = new List<DurationStatistic>(_rows.Count),
            Since = _since,
            ClearedSinceStart = _clearedSinceStart
        };

        // Rows of any view type other than NonEvents go to AckNaks. No sort is applied, so the
        // lists follow the dictionary's enumeration.
        foreach (var ((viewType, _), statistic) in _rows)
        {
            // The with expression makes a new DurationStatistic, so later in-place updates by
            // RecordDuration or ApplyFacts cannot change a snapshot already given to readers.
            var entry = statistic with { };
            (viewType == ViewType.NonEvent ? row.NonEvents : row.AckNaks).Add(entry);
        }

        // Pairs with the Volatile.Read in Current, so a reader on another thread sees the snapshot
        // only after it is fully built.
        Volatile.Write(ref _published, row);
    }
}
