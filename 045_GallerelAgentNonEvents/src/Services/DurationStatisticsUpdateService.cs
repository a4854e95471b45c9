/*
 * Waits until the updater reports pending updates, then waits a fixed window on the injected clock
 * so that more updates can accumulate, and then applies everything pending in one call. The loop
 * runs until the updater stops signalling or the host cancels the token.
 */
namespace Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Applies <see cref="IDurationStatisticsUpdater"/> requests off the polling hot path.
/// A short coalescing window batches the many updates one poll produces into a
/// single save of the agent configuration.
/// </summary>
public sealed class DurationStatisticsUpdateService : BackgroundService
{
    /// <summary>How long updates are collected before they are applied.</summary>
    private static readonly TimeSpan CoalesceWindow = TimeSpan.FromMilliseconds(250);

    private readonly ILogger<DurationStatisticsUpdateService> _logger;
    private readonly IDurationStatisticsUpdater _updater;
    private readonly TimeProvider _timeProvider;

    public DurationStatisticsUpdateService(
        ILogger<DurationStatisticsUpdateService> logger,
        IDurationStatisticsUpdater updater,
        TimeProvider timeProvider)
    {
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this._updater = updater ?? throw new ArgumentNullException(nameof(updater));
        this._timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // A false result ends the loop, and the service completes without logging anything.
            while (await this._updater.WaitForUpdatesAsync(stoppingToken).ConfigureAwait(false))
            {
                // The delay runs on the injected TimeProvider, so a fake provider decides when the
                // window ends. A cancellation during the wait throws and is caught by the outer
                // handler.
                await Task.Delay(CoalesceWindow, this._timeProvider, stoppingToken).ConfigureAwait(false);

                // A failed apply is logged and the loop goes back to waiting, so one bad batch
                // does not end the service.
                try
                {
                    this._updater.ApplyPendingUpdates();
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "Error applying a duration statistics update");
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // Only a cancellation from stoppingToken counts as a normal stop. Any other
            // OperationCanceledException escapes and faults ExecuteAsync.
            this._logger.LogInformation("Duration statistics update service stopped");
        }
    }
}
