/*
 * Keeps the latest Event Hub event arguments per source configuration and partition, so that a
 * later call can checkpoint that partition at the most recently stored event. StoreEventArgs must
 * run for a key before CheckpointAsync can do anything for it. RemoveConfigEntries drops every
 * partition of one configuration. Separately, event bodies are decoded to strings, with failures
 * logged and turned into an empty string.
 */
using System.Collections.Concurrent;

using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource.Helpers;

public class EventhubHelper
{
    private readonly ILogger<EventhubHelper> _logger;
    /// <summary>
    /// Keyed by (configuration id, partition id); each store overwrites the previous entry, so a
    /// checkpoint covers only the newest stored event.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid, string), ProcessEventArgs> _latestArgs = new();

    public EventhubHelper(ILogger<EventhubHelper> logger)
    {
        _logger = logger;
    }
    public void StoreEventArgs(Guid cfg, ProcessEventArgs args) =>
            _latestArgs[(cfg, args.Partition.PartitionId)] = args;

    public async Task CheckpointAsync(Guid cfg, string partition, CancellationToken ct)
    {
        // An unknown configuration or partition makes this a silent no-op, with no checkpoint
        // written.
        if (_latestArgs.TryGetValue((cfg, partition), out var args))
            await args.UpdateCheckpointAsync(ct);
    }

    public void RemoveConfigEntries(Guid cfg)
    {
        // The matching keys are copied with ToList before removal, so the dictionary is not
        // changed while the query walks its keys.
        var keys = _latestArgs.Keys.Where(key => key.Item1 == cfg).ToList();
        foreach (var key in keys)
        {
            _latestArgs.TryRemove(key, out _);
        }
    }

    // ------------------------------------------------------------------
    //  Helpers
    // ------------------------------------------------------------------
    internal string GetEventBodyOrEmptyString(EventData eventData)
    {
        if (eventData.EventBody is null)
        {
            _logger.LogError("EventBody was null for an EventData with SequenceNumber {SequenceNumber}.", eventData.SequenceNumber);
            // Callers get an empty string rather than null, so they cannot tell a missing body
            // from an empty one.
            return string.Empty;
        }

        try
        {
            var messageBody = eventData.EventBody.ToString();
            _logger.LogDebug("Decoded EventBody for SequenceNumber {SequenceNumber}, length={Length} chars.", eventData.SequenceNumber, messageBody.Length);
            return messageBody;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decode EventBody for SequenceNumber {SequenceNumber}.", eventData.SequenceNumber);
            return string.Empty;
        }
    }
}
