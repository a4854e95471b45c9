using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Models;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Latest measured and configured durations of enabled Non-Events and ACK/NAK view queries agent-wide.
/// A single background task rebuilds the published snapshot from pending reported durations and
/// configured-view updates - readers share it lock-free, and reporters never block.
/// This is the only component mutating its state.
/// </summary>
public sealed class DurationStatisticsService :
   IMonitoredViewReporter,
   IDurationStatisticsPipeline,
   IDurationStatisticsActions,
   IDurationStatisticsUpdater
{
   private readonly ILogger<DurationStatisticsService> _logger;
   /// <summary>
   /// Unbounded, so TryWrite never fails while the writer stays open and reporters never wait.
   /// SingleReader matches the single updater task, and continuations run asynchronously so a
   /// writer never runs updater code inline.
   /// </summary>
   private readonly Channel<DurationStatisticsUpdate> _pendingUpdatesChannel = Channel.CreateUnbounded<DurationStatisticsUpdate>(
      new UnboundedChannelOptions
      {
         SingleReader = true,
         SingleWriter = false,
         AllowSynchronousContinuations = false
      });

   /// <summary>Measured state accumulated for every configured view - only the updater task mutates it.</summary>
   private readonly Dictionary<(ViewType ViewType, string ViewName), DurationStatistic> _rows = [];

   /// <summary>The snapshot published after the latest applied update - read lock-free by the views endpoint.</summary>
   private DurationStatistics _published = new();

   /// <summary>The desired set of configured views, or <c>null</c> while none has been posted yet.</summary>
   private IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts>? _configuredViews;

   public DurationStatisticsService(ILogger<DurationStatisticsService> logger)
   {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
   }

   /// <summary>
   /// Records a view query duration reported by a monitoring pipeline.
   /// Drops the duration when the view is not configured - see <see cref="ApplyUpdate"/>.
   /// </summary>
   public void ReportDuration(QueryDurationSample sample)
   {
      ArgumentNullException.ThrowIfNull(sample);

      // The write result is ignored; with an unbounded channel that is never completed it always
      // succeeds.
      _pendingUpdatesChannel.Writer.TryWrite(sample);
   }

   /// <summary>
   /// Requests that all measured durations be cleared.
   /// </summary>
   public void RequestClear()
   {
      _pendingUpdatesChannel.Writer.TryWrite(ClearStatisticsRequest.Instance);
   }

   /// <summary>
   /// Replaces the set of currently configured views. Measured state of views that turned out
   /// unconfigured is dropped, and configured views that have never been measured are listed with
   /// no duration.
   /// </summary>
   public void SetConfiguredViews(IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> configuredViews)
   {
      ArgumentNullException.ThrowIfNull(configuredViews);

      // The updater task is the only writer of the observable rows - funneling the configured
      // views here keeps the stale state gone before the next scan reads it.
      _pendingUpdatesChannel.Writer.TryWrite(new ConfiguredViewSet(configuredViews));
   }

   /// <summary>
   /// The latest durations and configured-view state - lock-free read of the latest applied snapshot.
   /// In-place edits to the exposed rows are allowed, see <see cref="DurationStatistics"/>.
   /// </summary>
   public DurationStatistics Current => Volatile.Read(ref _published);

   public ValueTask<bool> WaitForUpdatesAsync(CancellationToken cancellationToken)
   {
      return _pendingUpdatesChannel.Reader.WaitToReadAsync(cancellationToken);
   }

   /// <summary>
   /// Applies every pending update and publishes the resulting snapshot when anything changed.
   /// Single-consumer - only <see cref="DurationStatisticsUpdateService"/> drains the channel.
   /// Returns the number of updates applied.
   /// </summary>
   public int ApplyPendingUpdates()
   {
      // Drains everything that is queued and publishes at most once per call, so a burst costs one
      // snapshot rebuild.
      var updatesApplied = 0;
      var changed = false;

      while (_pendingUpdatesChannel.Reader.TryRead(out var update))
      {
         updatesApplied++;
         changed |= ApplyUpdate(update);
      }

      if (changed)
      {
         Publish();
      }

      return updatesApplied;
   }

   /// <summary>
   /// Applies one update - runs on the updater task only. Duration samples of views that are
   /// not (any longer) configured are dropped.
   /// </summary>
   private bool ApplyUpdate(DurationStatisticsUpdate update)
   {
      return update switch
      {
         QueryDurationSample sample => RecordDuration(sample),
         ClearStatisticsRequest => Clear(),
         ConfiguredViewSet configuredViewSet => SyncRowsWithConfiguredViews(configuredViewSet.ConfiguredViews),
         _ => throw new NotSupportedException($"Unknown duration update '{update.GetType().Name}'.")
      };
   }

   private bool RecordDuration(QueryDurationSample sample)
   {
      var row = FindConfiguredRow((sample.ViewType, sample.ViewName));

      if (row is null)
      {
         _logger.LogDebug("Ignored a {DurationMs}ms query duration reported for {ViewType} view '{ViewName}' - it is not a configured view",
            sample.DurationMs,
            sample.ViewType,
            sample.ViewName);

         return false;
      }

      // MaxDuration only grows until a clear or a resync drops the row.
      if (sample.DurationMs > row.MaxDuration)
      {
         row.MaxDuration = sample.DurationMs;
      }

      row.Measured = true;
      row.LastDuration = sample.DurationMs;
      row.LastRunAt = sample.MeasuredAtUtc;
      // The returned flag is not needed here, since recording a sample already reports a change.
      ApplyFacts(row, sample.Facts);

      return true;
   }

   /// <summary>Finds the observable row of a configured view. Measurements of a view that has
   /// not been configured yet are claimed into a first observable row when no configuration
   /// has arrived yet, so the view shows up once configured.</summary>
   private DurationStatistic? FindConfiguredRow((ViewType ViewType, string ViewName) key)
   {
      if (_rows.TryGetValue(key, out var row))
      {
         return row;
      }

      // After the first configured set arrives, unknown views are rejected. Before that, samples
      // create rows, which the first sync then keeps or drops.
      if (_configuredViews is not null)
      {
         return null;
      }

      row = new DurationStatistic { Name = key.ViewName };
      _rows[key] = row;

      return row;
   }

   /// <summary>Copies the current schedule and interval configuration of a view onto its observable row.</summary>
   private static bool ApplyFacts(DurationStatistic row, MonitoredViewFacts facts)
   {
      // Compared before assigning so that a resync with identical facts does not trigger a
      // publish.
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
      // Clear also discards rows that came from samples before any configuration; configured views
      // come back as unmeasured rows.
      _rows.Clear();

      _logger.LogInformation("Cleared Non-Events duration statistics");

      if (_configuredViews is not null)
      {
         AddMissingRows(_configuredViews);
      }

      return true;
   }

   private bool SyncRowsWithConfiguredViews(IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> configuredViews)
   {
      // Stored before adding rows, which also makes later samples of unconfigured views be
      // dropped.
      _configuredViews = configuredViews;

      var rowsBefore = _rows.Count;
      var changed = AddMissingRows(configuredViews);
      var rowsAdded = _rows.Count - rowsBefore;

      // Materialized before removing - a dictionary cannot be mutated while its keys are enumerated.
      var staleKeys = _rows.Keys.Where(key => !configuredViews.ContainsKey(key)).ToList();

      _logger.LogDebug("Syncing query duration statistics to {ConfiguredCount} configured views - {RowsBefore} rows before, {AddedCount} added, {StaleCount} to drop",
         configuredViews.Count,
         rowsBefore,
         rowsAdded,
         staleKeys.Count);

      foreach (var key in staleKeys)
      {
         _rows.Remove(key);
         changed = true;

         _logger.LogInformation("Dropped the query duration statistics of {ViewType} view '{ViewName}' - it is no longer configured",
            key.ViewType,
            key.ViewName);
      }

      return changed;
   }

   /// <summary>Adds observable rows for configured views that are not known yet - returns whether anything changed.</summary>
   private bool AddMissingRows(IReadOnlyDictionary<(ViewType ViewType, string ViewName), MonitoredViewFacts> configuredViews)
   {
      var changed = false;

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

   /// <summary>Builds a fresh exposed snapshot with its own row copies, then publishes it.</summary>
   private void Publish()
   {
      var published = new DurationStatistics
      {
         NonEvents = new List<DurationStatistic>(_rows.Count),
         AckNaks = new List<DurationStatistic>(_rows.Count)
      };

      foreach (var ((viewType, _), row) in _rows)
      {
         // Each published row is a copy, detached from the updater's own rows.
         var copy = row with { };

         // Any view type other than NonEvents is listed as ACK/NAK.
         if (viewType == ViewType.NonEvents)
         {
            published.NonEvents.Add(copy);
         }
         else
         {
            published.AckNaks.Add(copy);
         }
      }

      Volatile.Write(ref _published, published);
   }
}
