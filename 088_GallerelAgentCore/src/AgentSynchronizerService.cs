/*
 * Keeps a process-wide registry of named agent timers so one agent can pause the others and wait
 * for them to finish. Each timer registers its name with a callback, and the enable and disable
 * methods flip the stored flag by compare-and-swap and then call that callback, which changes the
 * timer's run state. Separately, timers report busy when a tick is granted and idle when waiting.
 * DisableAllExceptAndWaitUntilIdleAsync combines both: disable everyone else, then poll until none
 * is busy. A failure flag lets startup code record that an agent failed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Gallerel.Agent.Core;

public class AgentSynchronizerService
{
    private bool _agentFailed = false;

    private static AgentSynchronizerService instance;
    private readonly ConcurrentDictionary<string, (bool status, Action<bool> changeState)> _timerStatuses = new();
    private readonly ConcurrentDictionary<string, bool> _timerBusyStates = new();

    public static AgentSynchronizerService Instance
    {
        get
        {
            // Lazy creation without a lock; a compare-exchange keeps only the first instance
            // published.
            if (instance == null)
            {
                Interlocked.CompareExchange(ref instance, new AgentSynchronizerService(), null);
            }

            return instance;
        }
    }
    public bool AgentFailed => _agentFailed;
    /// <summary>
    /// The flag only moves from false to true; nothing here clears it.
    /// </summary>
    public void ReportFailure()
    {
        if (!_agentFailed)
        {
            lock (this)
            {
                _agentFailed = true;
            }
        }
    }

    public void Register(string timerName, Action<bool> changeState)
    {
        // A duplicate name does not replace the entry: the call sleeps 20 ms between attempts
        // until the name is free.
        while (!_timerStatuses.TryAdd(timerName, (true, changeState)))
        {
            Thread.Sleep(20);
        }
    }

    public Task EnableAsync(string timerName)
    {
        return SetEnabledAsync(timerName, true);
    }

    public Task DisableAsync(string timerName)
    {
        return SetEnabledAsync(timerName, false);
    }

    private async Task SetEnabledAsync(string timerName, bool enabled)
    {
        while (true)
        {
            // An unknown name is a no-op.
            if (!_timerStatuses.TryGetValue(timerName, out var status))
            {
                return;
            }

            // TryUpdate compares against the snapshot just read, so a concurrent change makes it
            // fail and the loop retries after yielding; the callback runs even when the flag
            // already had the requested value.
            if (status.status == enabled || _timerStatuses.TryUpdate(timerName, (enabled, status.changeState), status))
            {
                // Exceptions from the callback propagate to the caller.
                status.changeState.Invoke(enabled);
                return;
            }

            await Task.Yield();

        }
    }

    public async Task EnableAllExceptAsync(string timerName)
    {
        List<Exception> aggregatedExceptions = new List<Exception>();
        // Every other timer is tried; failures are collected and thrown together as an
        // AggregateException after the loop, so one failing callback does not skip the rest.
        foreach (KeyValuePair<string, (bool status, Action<bool> changeState)> timerStatus in _timerStatuses)
        {
            try
            {
                if (timerStatus.Key != timerName)
                {
                    await EnableAsync(timerStatus.Key);
                }
            }
            catch (Exception ex)
            {
                aggregatedExceptions.Add(ex);
            }
        }

        if (aggregatedExceptions.Count > 0)
        {
            throw new AggregateException(aggregatedExceptions);
        }
    }

    public async Task DisableAllExceptAsync(string timerName)
    {
        List<Exception> aggregatedExceptions = new List<Exception>();
        foreach (KeyValuePair<string, (bool status, Action<bool> changeState)> timerStatus in _timerStatuses)
        {
            try
            {
                if (timerStatus.Key != timerName)
                {
                    await DisableAsync(timerStatus.Key);
                }
            }
            catch (Exception ex)
            {
                aggregatedExceptions.Add(ex);
            }
        }

        if (aggregatedExceptions.Count > 0)
        {
            throw new AggregateException(aggregatedExceptions);
        }
    }

    public async Task DisableAllExceptAndWaitUntilIdleAsync(string timerName, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        await DisableAllExceptAsync(timerName);

        var startedAt = Stopwatch.GetTimestamp();

        // Busy state comes from ReportBusy and ReportIdle, so this waits until every other timer
        // has finished its current run and started waiting again; without a timeout it polls every
        // 20 ms until idle or until Task.Delay throws on cancellation.
        while (!AllIdleExcept(timerName))
        {
            // Example: with a 5 s timeout and one worker still running after 5 s, a
            // TimeoutException names that worker.
            if (timeout.HasValue && Stopwatch.GetElapsedTime(startedAt) >= timeout.Value)
            {
                throw new TimeoutException(
                    $"Timed out after {timeout.Value.TotalMilliseconds:F0} ms waiting for these timers to become idle: {string.Join(", ", GetBusyTimerNames(timerName))}");
            }

            await Task.Delay(20, cancellationToken);
        }
    }

    public IReadOnlyCollection<string> GetBusyTimerNames(string exceptTimerName)
    {
        List<string> busyTimers = new();

        foreach (KeyValuePair<string, (bool status, Action<bool> changeState)> timerStatus in _timerStatuses)
        {
            if (timerStatus.Key == exceptTimerName)
            {
                continue;
            }

            if (IsBusy(timerStatus.Key))
            {
                busyTimers.Add(timerStatus.Key);
            }
        }

        return busyTimers;
    }

    public void ReportBusy(string timerName)
    {
        _timerBusyStates[timerName] = true;
    }

    public void ReportIdle(string timerName)
    {
        _timerBusyStates[timerName] = false;
    }

    /// <summary>
    /// A name that never reported is treated as idle.
    /// </summary>
    public bool IsBusy(string timerName)
    {
        return _timerBusyStates.TryGetValue(timerName, out var busy) && busy;
    }

    private bool AllIdleExcept(string timerName)
    {
        foreach (KeyValuePair<string, (bool status, Action<bool> changeState)> timerStatus in _timerStatuses)
        {
            if (timerStatus.Key == timerName)
            {
                continue;
            }

            if (IsBusy(timerStatus.Key))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An unregistered name reports enabled with a do-nothing callback.
    /// </summary>
    public Task<(bool status, Action<bool> changeState)> GetStatusAsync(string timerName)
    {
        if (_timerStatuses.TryGetValue(timerName, out var status))
        {
            return Task.FromResult(status);
        }

        var noAction = new Action<bool>(_ => { });
        return Task.FromResult((true, noAction)); // Default is to allow to start jobs.
    }

}
