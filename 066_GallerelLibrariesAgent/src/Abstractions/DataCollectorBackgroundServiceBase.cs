/*
 * Runs a repeating data-collection loop for a hosted service. DoWorkAsync runs once at start and
 * then after each tick of a PeriodicTimer whose interval GetInterval derives from the current
 * settings. A settings change only raises a flag and calls OnSettingsChange. The timer is swapped
 * after the current pass, so the new interval applies from the next wait.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Libraries.Agent.Abstractions
{
    /// <summary>
    /// Base class for background services that collect data.
    /// </summary>
    /// <typeparam name="SETTINGS"></typeparam>
    public abstract class DataCollectorBackgroundServiceBase<SETTINGS> :
        Microsoft.Extensions.Hosting.BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IOptionsMonitor<SETTINGS> _optionsMonitor;
        /// <summary>
        /// Built in the constructor from the startup settings and replaced only inside the loop,
        /// before the wait, so a wait never runs on a disposed timer.
        /// </summary>
        private PeriodicTimer _timer;
        /// <summary>
        /// Set by the OnChange callback and cleared by the loop once the timer has been rebuilt.
        /// </summary>
        private bool _newTimerNeeded = false;

        public DataCollectorBackgroundServiceBase(
            ILogger logger,
            IOptionsMonitor<SETTINGS> optionsMonitor)
        {
            _logger = logger;
            _optionsMonitor = optionsMonitor;
            _timer = new PeriodicTimer(
                GetInterval(_optionsMonitor.CurrentValue));
        }

        /// <summary>
        /// Called at construction and after each settings change; the span must be one
        /// PeriodicTimer accepts, or its constructor throws.
        /// </summary>
        protected abstract TimeSpan GetInterval(SETTINGS settings);

        protected virtual void OnSettingsChange(SETTINGS settings, CancellationToken stoppingToken)
        {
            _logger.LogDebug("Settings changed");
        }

        protected abstract Task DoWorkAsync(SETTINGS settings, CancellationToken stoppingToken);

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The lambda ignores its parameter and reads CurrentValue, so every call sees the
            // latest settings.
            _optionsMonitor.OnChange(optionsMonitor =>
            {
                _logger.LogDebug("Interval changed to {Interval}", GetInterval(_optionsMonitor.CurrentValue));
                _newTimerNeeded = true;
                OnSettingsChange(_optionsMonitor.CurrentValue, stoppingToken);
            });

            try
            {
                bool continueRunning;
                do
                {
                    // Because of the dynamic nature of the timer, we need to create a new timer when the interval changes.
                    try
                    {
                        // A failure after cancellation skips the filter below and ends the loop
                        // through the outer catch; any other failure is logged and the loop goes
                        // on.
                        await DoWorkAsync(_optionsMonitor.CurrentValue, stoppingToken).ConfigureAwait(false);
                    }
                    catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError(ex, "Data collection failed");
                    }
                    finally
                    {
                        // Rebuilding in finally applies a new interval even when the work threw.
                        if (_newTimerNeeded)
                        {
                            this._timer.Dispose();
                            this._timer = new PeriodicTimer(
                                GetInterval(_optionsMonitor.CurrentValue));
                            this._newTimerNeeded = false;
                        }
                    }

                    // Cancellation makes the wait throw OperationCanceledException, which the
                    // outer catch absorbs and so stops the service quietly.
                    continueRunning = await _timer.WaitForNextTickAsync(stoppingToken) && !stoppingToken.IsCancellationRequested;
                }
                while (continueRunning);
            }
            catch (Exception)
            {
            }
        }
    }
}
