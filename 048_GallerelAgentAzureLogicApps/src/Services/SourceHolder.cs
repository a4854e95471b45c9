/*
 * Holds what the source route shares between requests and the Event Hubs processors: the last
 * source built without a handled error (served while the database is in maintenance) and, for each
 * Event Hub processor key, whether its processor started.
 */
using System.Collections.Concurrent;

using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class SourceHolder
{
    private readonly ConcurrentDictionary<string, bool> _eventHubStatus = new();

    private SourceDto? _lastSuccessfulSource;

    public SourceDto? GetLastSuccessfulSource() => _lastSuccessfulSource;

    public void SetLastSuccessfulSource(SourceDto source) => _lastSuccessfulSource = source;

    /// <summary>
    /// False until the processor with this key has reported that it started.
    /// </summary>
    public bool GetEventhubStatus(string processorKey) => _eventHubStatus.TryGetValue(processorKey, out var ok) && ok;

    public void SetEventhubStatus(string processorKey, bool started) => _eventHubStatus[processorKey] = started;
}
