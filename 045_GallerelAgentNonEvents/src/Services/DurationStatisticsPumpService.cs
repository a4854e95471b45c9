using Microsoft.Extensions.Hosting;

using Gallerel.Agent.NonEvents.Abstractions;

using TimeProvider = System.TimeProvider;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// The execution engine for duration statistics. A hosted worker that waits on the
/// duration signal pump and folds whatever signals have queued as one batch.
/// </summary>
/// <remarks>
/// The loop waits on the pump's signal, then holds a short coalesce window open so a
/// burst of signals lands in one pass, and then pumps whatever has queued as one batch.
/// A failure while folding is logged and the loop carries on.
/// </remarks>
public sealed class DurationStatisticsPumpService(
    ILogger<DurationStatisticsPumpService> logger,
    IDurationSignalPump pump,
    TimeProvider timeProvider) : BackgroundService
{
    /// <summary>
    /// Long enough for a burst of signals to queue into one pass, short enough that folding lags a
    /// signal by at most this much.
    /// </summary>
    private static readonly TimeSpan CoalesceWindow = TimeSpan.FromMilliseconds(250);

    private readonly ILogger<DurationStatisticsPumpService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly IDurationSignalPump _pump = pump ?? throw new ArgumentNullException(nameof(pump));
    private readonly TimeProvider _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // The loop ends when the pump reports nothing more to do, so the worker then finishes
            // without logging.
            while (await _pump.WaitForSignalsAsync(stoppingToken).ConfigureAwait(false))
            {
                // Waiting after the wake-up, not before it, lets signals that arrive during the
                // window fold in the same Pump call; cancellation here exits through the outer
                // catch.
                await Task.Delay(CoalesceWindow, _timeProvider, stoppingToken).ConfigureAwait(false);

                // A fold failure must not end the loop, since the worker would otherwise stop
                // folding signals; the next signal gets a fresh attempt.
                try
                {
                    _pump.Pump();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error folding a duration statistics signal");
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogInformation("Duration statistics pump stopped");
        }
    }
}
