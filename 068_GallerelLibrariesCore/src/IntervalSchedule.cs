/*
 * Decides on each tick which agents are due, keeping each agent's last configuration timestamp and
 * its next scheduled run in a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Decides which agents are due on a tick, without a timer of their own.
/// Each agent's timestamp is compared with a half-tick of slack: the worker ticks on
/// an adaptive delay while an agent's interval is quantized to the clock,
/// so a strict compare slips an agent's effective period by up to one
/// tick whenever an interval is just under a whole tick.
/// </summary>
public sealed class IntervalSchedule(TimeSpan tick, Func<DateTime>? utcNow = null)
{
    /// <summary>Lower bound for any agent interval, whatever its stored value.</summary>
    public const int MinimumSeconds = 5;

    /// <summary>
    /// An injectable clock lets tests control the current time.
    /// </summary>
    private readonly Func<DateTime> _utcNow = utcNow ?? (() => DateTime.UtcNow);
    /// <summary>
    /// Example: with a 10 s tick and a 10 s interval, an agent that runs at 0 gets NextRun 10. If
    /// the next tick comes at 9.8 s, then 9.8 + 5 ≥ 10 makes it due. A strict compare would wait
    /// until 19.8 s.
    /// </summary>
    private readonly TimeSpan _halfTick = tick / 2;

    // Agent key -> (last seen configuration timestamp, next scheduled run).
    private readonly ConcurrentDictionary<long, (DateTime Changed, DateTime NextRun)> _agents = new();

    /// <summary>
    /// Returns the agents that are due and schedules the next run for them.
    /// </summary>
    /// <typeparam name="T">Agent type.</typeparam>
    /// <param name="agents">Agents eligible on this tick.</param>
    /// <param name="key">Agent identifier.</param>
    /// <param name="changed">The agent's configuration timestamp (UTC).</param>
    /// <param name="intervalSeconds">Effective check interval in seconds.</param>
    /// <param name="fallbackSeconds">Repository-wide default interval in seconds.</param>
    public List<T> TakeDue<T>(IEnumerable<T> agents, Func<T, long> key, Func<T, DateTime> changed, Func<T, int> intervalSeconds, int fallbackSeconds)
    {
        var now = _utcNow();
        var due = new List<T>();
        var seen = new HashSet<long>();

        foreach (var agent in agents)
        {
            var agentKey = key(agent);
            var timestamp = changed(agent);

            seen.Add(agentKey);

            // An agent is due when it is new, when its configuration timestamp changed (which runs
            // it at once), or when its next run falls within half a tick.
            if (!_agents.TryGetValue(agentKey, out var state) || state.Changed != timestamp || now + _halfTick >= state.NextRun)
            {
                // The next run is counted from now, not from the previous NextRun.
                _agents[agentKey] = (timestamp, now.AddSeconds(Seconds(intervalSeconds(agent), fallbackSeconds)));
                due.Add(agent);
            }
        }

        // Agents absent from this call are forgotten, so if one reappears it runs immediately.
        foreach (var agentKey in _agents.Keys)
        {
            if (!seen.Contains(agentKey))
            {
                _agents.TryRemove(agentKey, out _);
            }
        }

        return due;
    }

    /// <summary>Seconds to wait: the agent's own interval, else the fallback, floored at <see cref="MinimumSeconds"/>.</summary>
    public static int Seconds(int storedSeconds, int fallbackSeconds)
    {
        // Examples: stored 0 with fallback 60 gives 60; stored 3 gives 5; stored 0 with fallback 0
        // gives 5.
        return Math.Max(storedSeconds > 0 ? storedSeconds : fallbackSeconds, MinimumSeconds);
    }
}
