using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.NonEvents.Abstractions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Applies reported query durations and configured-view changes to the duration statistics.
/// A single background task waits <see cref="CoalesceWindow"/> after updates arrive so a burst
/// of updates becomes one snapshot.
/// </summary>
public sealed class DurationStatisticsUpdateService : BackgroundService
{
   private static readonly TimeSpan CoalesceWindow = TimeSpan.FromMilliseconds(250);

   private readonly ILogger<DurationStatisticsUpdateService> _logger;
   private readonly IDurationStatisticsUpdater _updater;
   private readonly TimeProvider _timeProvider;

   public DurationStatisticsUpdateService(
      ILogger<DurationStatisticsUpdateService> logger,
      IDurationStatisticsUpdater updater,
      TimeProvider timeProvider)
   {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _updater = updater ?? throw new ArgumentNullException(nameof(updater));
      _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
   }

   protected override async Task ExecuteAsync(CancellationToken stoppingToken)
   {
      try
      {
         // The loop ends when the channel is completed or throws on cancellation. A delay follows
         // each wake-up, so updates are at most about 250 ms late.
         while (await _updater.WaitForUpdatesAsync(stoppingToken).ConfigureAwait(false))
         {
            // Let a burst of updates accumulate before applying them, coalescing the rebuild.
            await Task.Delay(CoalesceWindow, _timeProvider, stoppingToken).ConfigureAwait(false);

            // An exception from one batch is logged and the loop continues; otherwise the
            // background service would stop and updates would pile up unapplied.
            try
            {
               _updater.ApplyPendingUpdates();
            }
            catch (Exception ex)
            {
               _logger.LogError(ex, "Error applying a duration statistics update");
            }
         }
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
         _logger.LogInformation("Duration statistics update service stopped");
      }
   }
}
