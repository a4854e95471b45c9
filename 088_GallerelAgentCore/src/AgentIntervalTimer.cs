/*
 * Provides the awaitable tick source that AgentBackgroundService loops on. A
 * System.Threading.Timer and the AgentSynchronizerService callback both try to complete one
 * reusable ValueTask source, and each completion is one granted tick. Only one wait can be
 * outstanding; a tick that arrives while nobody waits stays stored, and further ticks before it is
 * read are dropped. While disabled (_run false) ticks are dropped without completing; cancellation
 * completes the wait with false and stops the timer for good. Busy is reported to the synchronizer
 * when a tick is granted, idle when a wait begins with nothing stored.
 */
using Microsoft.Extensions.Logging;

using System.Threading.Tasks.Sources;

namespace Gallerel.Agent.Core;

public class AgentIntervalTimer : IValueTaskSource<bool>, IDisposable
{
    private readonly ILogger _logger;
    private readonly bool _startImmediately;

    private readonly Timer _timer;


    /// <summary>
    /// Reset after each result, so its Version identifies the current wait; completions always
    /// target the current version.
    /// </summary>
    private ManualResetValueTaskSourceCore<bool> _taskCompletionSource;
    private CancellationTokenRegistration _cancellationTokenRegistration;
    private bool _forceUpdated = false;

    private TimeSpan _interval;
    /// <summary>
    /// Set through the synchronizer: while false, tick completions are ignored and the pending wait
    /// stays open.
    /// </summary>
    private volatile bool _run = true;
    private volatile bool _stopped = false;
    private bool _disposedValue;
    private string _name;

    private Action<bool> _changeStateCallback;

    public AgentIntervalTimer(TimeSpan interval, ILogger logger, bool startImmediately,
        Action<bool> changeState,
        string name = "Unknown")
    {
        _name = name;
        _interval = interval;
        _logger = logger;
        _startImmediately = startImmediately;
        _changeStateCallback = changeState;

        // On enable this grants a tick right away; on disable the same TrySetResult call returns
        // early because _run is already false.
        AgentSynchronizerService.Instance.Register(name, status =>
        {
            SetRunState(status);
            _changeStateCallback.Invoke(status);

            TrySetResult();
        });

        // Continuations run on the thread pool instead of inline inside SetResult, so the awaiting
        // worker never runs on the timer thread or while this lock is held.
        _taskCompletionSource = new ManualResetValueTaskSourceCore<bool> { RunContinuationsAsynchronously = true };

        // startImmediately gives a zero due time, so the first tick fires at once; otherwise it
        // fires after one interval, then every interval.
        TimeSpan startInterval = _startImmediately ? TimeSpan.Zero : interval;
        _timer = new Timer
        (
            s =>
            {
                _logger.LogTrace("TIMER : {time}, TOKEN: {token}", DateTimeOffset.Now, _taskCompletionSource.Version);

                TrySetResult();
            }, this, startInterval, _interval
        );
    }

    public ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            MarkStopped();
            _logger.LogWarning("TIMER STOPPED: {time}", DateTimeOffset.Now);
            return ValueTask.FromResult(false);
        }

        // A new interval from ForceUpdate is applied only here, between waits; Change restarts the
        // countdown, so the next timed tick comes a full interval later.
        if (_forceUpdated)
        {
            SetTimerInterval();
            _forceUpdated = false;
        }

        lock (this)
        {

            // Still pending means no tick arrived during the last run, so the worker is reported
            // idle; if a tick is already stored it stays busy and the wait completes immediately.
            if (_taskCompletionSource.GetStatus(_taskCompletionSource.Version) == ValueTaskSourceStatus.Pending)
            {
                AgentSynchronizerService.Instance.ReportIdle(_name);
            }

            _logger.LogTrace("WAIT FOR TICK: {time}, TOKEN: {token}", DateTimeOffset.Now, _taskCompletionSource.Version);

            // Each wait registers its own cancellation callback; GetResult disposes it once the
            // wait is consumed.
            _cancellationTokenRegistration = cancellationToken.Register(
                timer =>
                {
                    _logger.LogWarning("TIMER STOPPED: {time}", DateTimeOffset.Now);
                    ((AgentIntervalTimer)timer!).CompleteAsCancelled();
                }, this);

            return new ValueTask<bool>(this, _taskCompletionSource.Version);
        }
    }

    /// <summary>
    /// Example: settings change the interval from 60 s to 10 s; with startImmediately a tick is
    /// granted now, and the 10 s period takes effect at the next WaitForNextTickAsync.
    /// </summary>
    public void ForceUpdate(TimeSpan interval)
    {
        // If started as beginning, the first time must have intervall = 0 else Starting sequence may not be awaited by Gallerel.Services.

        if (_startImmediately) TrySetResult();
        _interval = interval;
        _forceUpdated = true;
    }

    public bool GetResult(short token)
    {
        // Disposing the registration before Reset keeps a late cancellation from completing the
        // next wait's version.
        _cancellationTokenRegistration.Dispose();
        lock (this)
        {
            try
            {
                _logger.LogTrace("GET RESULT: {time}, TOKEN: {token}", DateTimeOffset.Now, token);

                return _taskCompletionSource.GetResult(token);
            }
            finally
            {
                // Reset runs even if GetResult throws, advancing Version so the next
                // WaitForNextTickAsync gets a fresh token.
                _taskCompletionSource.Reset();
            }
        }
    }

    public ValueTaskSourceStatus GetStatus(short token)
    {
        return _taskCompletionSource.GetStatus(token);
    }

    public void OnCompleted(Action<object> continuation, object state, short token, ValueTaskSourceOnCompletedFlags flags)
    {
        _taskCompletionSource.OnCompleted(continuation, state, token, flags);
    }

    private void SetTimerInterval()
    {
        _logger.LogTrace("UPDATE TIMER : {time}, INTERVAL: {interval}", DateTimeOffset.Now, _interval);
        _timer.Change(_interval, _interval);
    }

    private void SetRunState(bool run)
    {
        lock (this)
        {
            _run = run;
        }
    }

    private void TrySetResult()
    {
        Complete(grantTick: true);
    }

    private void CompleteAsCancelled()
    {
        Complete(grantTick: false);
    }

    private void MarkStopped()
    {
        lock (this)
        {
            _stopped = true;
            AgentSynchronizerService.Instance.ReportIdle(_name);
        }
    }

    /// <summary>
    /// The stop and run checks happen before the lock to skip locking on a plain drop, and again
    /// inside it in case the state changed in between.
    /// </summary>
    private void Complete(bool grantTick)
    {
        if (_stopped)
        {
            return;
        }

        if (grantTick && !_run)
        {
            // We need to turn off next wait (to stop)
            return;
        }

        lock (this)
        {
            if (_stopped)
            {
                return;
            }

            if (grantTick && !_run)
            {
                // We need to turn off next wait (to stop)
                return;
            }

            short currentToken = _taskCompletionSource.Version;

            // Only a pending version can be completed, so repeated ticks before the result is read
            // do nothing.
            if (_taskCompletionSource.GetStatus(currentToken) != ValueTaskSourceStatus.Pending)
            {
                return;
            }

            _logger.LogTrace("SET RESULT FOR TOKEN: {time}, TOKEN: {token}", DateTimeOffset.Now, currentToken);

            if (grantTick)
            {
                AgentSynchronizerService.Instance.ReportBusy(_name);
                _taskCompletionSource.SetResult(true);
                return;
            }

            // Cancellation reports idle, marks the timer permanently stopped and completes the
            // wait with false.
            MarkStopped();
            _taskCompletionSource.SetResult(false);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _timer.Dispose();
                _cancellationTokenRegistration.Dispose();
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
