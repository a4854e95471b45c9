/*
 * Runs a periodic worker inside the .NET generic host. A subclass supplies the settings type, the
 * work, the interval and optional start, stop and settings-change hooks. The constructor builds an
 * AgentIntervalTimer from the current options. StartingAsync subscribes to option changes and
 * awaits BeforeStart before the host starts ExecuteAsync, which then runs DoWorkAsync once per
 * granted tick until cancellation; StoppedAsync runs AfterStop. Every hook shares _settingsModel,
 * which is replaced whole when the options change, so each call works on the reference it was
 * handed.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Core;

public abstract class AgentBackgroundService<SETTINGS> : BackgroundService, IHostedLifecycleService
{
    protected readonly ILogger _logger;
    private readonly IOptionsMonitor<SETTINGS> _optionsMonitor;
    private readonly AgentIntervalTimer _agentIntervalTimer;

    protected SETTINGS _settingsModel;

    /// <summary>
    /// Null until StartingAsync subscribes, which is why Dispose uses a null-conditional call.
    /// </summary>
    private IDisposable _onSettingsChange;

    public AgentBackgroundService(
        ILogger logger,
        IOptionsMonitor<SETTINGS> optionsMonitor,
        bool startImmediately = true)
    {
        _logger = logger;
        _optionsMonitor = optionsMonitor;
        _settingsModel = _optionsMonitor.CurrentValue;

        // Must be set before the "OnChange" callback further down in StartingAsync
        TimeSpan currentInterval = GetIntervalFromSettings(_settingsModel);
        // UniqueIdentifier becomes the timer's key in AgentSynchronizerService; constructing a
        // second worker with the same identifier waits inside Register until that name is free.
        _agentIntervalTimer = new AgentIntervalTimer(currentInterval,
            _logger, startImmediately, changeState: ChangeStateCallback, UniqueIdentifier);
    }

    /// <summary>
    /// Called by the synchronizer when this worker is enabled or disabled; passes the status on
    /// together with the current settings.
    /// </summary>
    private void ChangeStateCallback(bool status)
    {
        ChangeState(status, _settingsModel);
    }

    protected virtual void ChangeState(bool status, SETTINGS settings)
    {
    }

    /// <summary>
    /// The host calls this before StartAsync, so the change subscription exists and BeforeStart has
    /// finished before ExecuteAsync awaits its first tick; with startImmediately, a tick the timer
    /// has already granted is returned at once.
    /// </summary>
    public async Task StartingAsync(CancellationToken cancellationToken)
    {
        // Here we updates the settings model whenever IOptions<SETTINGSMODEL> Value parameter changes, i.e when the user updated settings.json.
        _onSettingsChange = _optionsMonitor.OnChange(async options =>
        {
            // OnChange takes an Action, so nothing awaits this async lambda; this try/catch is the
            // only handler for its exceptions.
            try
            {
                _settingsModel = _optionsMonitor.CurrentValue;

                _logger.LogDebug("UPDATE SETTINGS : {time}", DateTimeOffset.Now);
                _logger.LogTrace(_settingsModel?.ToString());

                // Alter timer should take place before the new settings in passed along.
                TimeSpan currentInterval = GetIntervalFromSettings(_settingsModel);
                // Because _settingsModel is already replaced, a tick granted here runs DoWorkAsync
                // with the new settings, possibly while SettingsUpdated is still running.
                _agentIntervalTimer.ForceUpdate(currentInterval);

                await SettingsUpdated(_settingsModel, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "ONSETTINGSCHANGE ON WORKER {worker} THROW AN EXCEPTION WITH MESSAGE {exceptionMessage}", GetType().Name, ex.Message);
            }
        });

        try
        {
            // Starts a background thread for this current service.
            await Task.Run(async () =>
            {
                await BeforeStart(_settingsModel, cancellationToken);
            }, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            // The exception is not rethrown: the agent is marked failed and the host is asked to
            // stop, so StartingAsync itself completes normally.
            _logger.LogCritical(ex, "BEFORESTART ON WORKER {worker} THROW AN EXCEPTION WITH MESSAGE {exceptionMessage}", GetType().Name, ex.Message);

            // IMPORTANT: https://topshelf.readthedocs.io/en/latest/overview/crashrecovery.html 
            AgentSynchronizerService.Instance.ReportFailure();
            ApplicationLifetimeWrapper.StopApplication();
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // WaitForNextTickAsync returns false once stoppingToken is cancelled, which ends the loop.
        while (await _agentIntervalTimer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false))
        {
            try
            {
                _logger.LogTrace("START DOING WORK : {time}", DateTimeOffset.Now);
                // The work is awaited before the next wait, so DoWorkAsync never overlaps itself;
                // ticks arriving meanwhile collapse into at most one stored tick.
                await Task.Run(async () =>
                {
                    await DoWorkAsync(_settingsModel, stoppingToken);
                }, cancellationToken: stoppingToken);

                _logger.LogTrace("WORK IS DONE : {time}", DateTimeOffset.Now);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the loop goes on to the next tick.
                _logger.LogCritical(ex, ex.Message);
            }
        }
    }

    public async Task StoppedAsync(CancellationToken cancellationToken)
    {
        try
        {

            // If cancellationToken is already cancelled, Task.Run never starts AfterStop, and the
            // resulting cancellation is logged by the catch below.
            await Task.Run(async () =>
            {
                await AfterStop(_settingsModel);
            }, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AFTERSTOP ON WORKER {worker} THROW AN EXCEPTION WITH MESSAGE {exceptionMessage}", GetType().Name, ex.Message);
        }
    }

    protected virtual Task BeforeStart(SETTINGS settings, CancellationToken stoppingToken)
    {
        return Task.CompletedTask;
    }

    protected abstract Task DoWorkAsync(SETTINGS settings, CancellationToken stoppingToken);

    protected virtual Task AfterStop(SETTINGS settings)
    {
        return Task.CompletedTask;
    }

    protected abstract Task SettingsUpdated(SETTINGS settings, CancellationToken stoppingToken);


    /// <summary>
    /// Called from the base constructor, before a subclass constructor body has run, and again on
    /// every settings change, so subclass fields assigned in the subclass constructor are not yet
    /// set on that first call.
    /// </summary>
    protected abstract TimeSpan GetIntervalFromSettings(SETTINGS settings);

    protected virtual string UniqueIdentifier => GetDefaultIdentifier();

    public Task StartedAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task StoppingAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
    public override void Dispose()
    {
        base.Dispose();

        _agentIntervalTimer.Dispose();
        _onSettingsChange?.Dispose();
    }
    /// <summary>
    /// For a generic worker the first type argument is appended, e.g. Worker&lt;Orders&gt; gives
    /// "Worker`1-Orders"; a non-generic SyncWorker gives "SyncWorker".
    /// </summary>
    private string GetDefaultIdentifier()
    {
        Type type = GetType();
        if (type != null && type.IsGenericType)
        {
            Type[] genericTypeArguments = type.GenericTypeArguments;
            if (genericTypeArguments != null && genericTypeArguments.Length != 0)
            {
                return type.Name + "-" + type.GenericTypeArguments[0].Name;
            }
        }

        return type.Name;
    }    
}
