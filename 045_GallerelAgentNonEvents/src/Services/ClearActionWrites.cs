/*
 * Remembers the latest clear time recorded per configuration, so a write stamped with exactly that
 * time is recognised.
 */
using System.Collections.Concurrent;
using Gallerel.Agent.NonEvents.Abstractions;


namespace Gallerel.Agent.NonEvents.Services;

public sealed class ClearActionWrites : IClearActionWrites
{
    private readonly ConcurrentDictionary<Guid, DateTimeOffset> _lastWritten = new();

    public void Record(Guid configurationId, DateTimeOffset clearTime)
    {
        _lastWritten[configurationId] = clearTime;
    }

    public bool WasWrittenByClearAction(Guid configurationId, DateTimeOffset? clearTime)
    {
        // Null clear time or unknown configuration yields false; only an exact match counts.
        return clearTime is { } ct
               && _lastWritten.TryGetValue(configurationId, out var recorded)
               && recorded == ct;
    }
}
