using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;

using Gallerel.Agent.PickupService.Settings;

using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Helpers;
/// <summary>
/// Provides helper and utility methods for Azure EventHub operations.
/// </summary>
public class EventhubHelper
{
    private readonly ILogger<EventhubHelper> _logger;
    /// <summary>
    /// Only the most recently acknowledged args per configuration and partition are kept. A
    /// checkpoint always marks that stored event.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid cfg, string partition), ProcessEventArgs> _latestArgs = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="EventhubHelper"/> class.
    /// </summary>
    /// <param name="logger">The logger instance</param>
    public EventhubHelper(ILogger<EventhubHelper> logger)
    {
        _logger = logger;
        _logger.LogDebug("EventhubHelper initialized");
    }

    /// <summary>
    /// Stores the latest processing arguments for a specific configuration and partition.
    /// </summary>
    /// <param name="cfg">The configuration identifier</param>
    /// <param name="args">The partition event processing arguments</param>
    public void StoreEventArgs(Guid cfg,
                               ProcessEventArgs args)
    {
        _logger.LogDebug("Storing EventArgs for config {ConfigId}, partition {PartitionId}, sequence {SequenceNumber}", 
            cfg, args.Partition.PartitionId, args.Data.SequenceNumber);
        // Overwrites any earlier entry. A later CheckpointAsync therefore marks the last event
        // stored, which with parallel acknowledgements need not be the highest one acknowledged.
        _latestArgs[(cfg, args.Partition.PartitionId)] = args;
    }

    /// <summary>
    /// Performs a checkpoint operation for a specific configuration and partition.
    /// </summary>
    /// <param name="cfg">The configuration identifier</param>
    /// <param name="partition">The partition identifier</param>
    /// <param name="ct">The cancellation token</param>
    public async Task CheckpointAsync(
        Guid cfg,
        string partition,
        CancellationToken ct)
    {
        _logger.LogDebug("CheckpointAsync called for config {ConfigId}, partition {PartitionId}", cfg, partition);
        
        // With no stored args nothing is written and no error is raised. The caller treats this as
        // success and resets its counters.
        if (_latestArgs.TryGetValue((cfg, partition), out var args))
        {
            _logger.LogDebug("Updating checkpoint for config {ConfigId}, partition {PartitionId}, sequence {SequenceNumber}", 
                cfg, partition, args.Data.SequenceNumber);
            // Exceptions from the checkpoint store propagate to the caller.
            await args.UpdateCheckpointAsync(ct);
            _logger.LogDebug("Checkpoint updated successfully for config {ConfigId}, partition {PartitionId}", cfg, partition);
        }
        else
        {
            _logger.LogDebug("No EventArgs found for config {ConfigId}, partition {PartitionId} - skipping checkpoint", cfg, partition);
        }
    }

    /// <summary>
    /// Removes all stored EventArgs entries for a specific configuration.
    /// </summary>
    /// <param name="cfg">The configuration identifier</param>
    public void RemoveConfigEntries(Guid cfg)
    {
        _logger.LogDebug("Removing EventArgs entries for config {ConfigId}", cfg);
        
        // Keys are materialised into a list first so the count can be logged and removal does not
        // run during enumeration.
        var keysToRemove = _latestArgs.Keys
            .Where(key => key.cfg == cfg)
            .ToList();

        _logger.LogDebug("Found {Count} partition entries to remove for config {ConfigId}", keysToRemove.Count, cfg);
        
        foreach (var k in keysToRemove)
        {
            // TryRemove ignores keys already removed by another thread.
            _latestArgs.TryRemove(k, out _);
        }
        
        _logger.LogDebug("Removed {Count} partition entries for config {ConfigId}", keysToRemove.Count, cfg);
    }

    /// <summary>
    /// Returns an empty string both for a null body and for a decode failure, so callers cannot
    /// tell these apart from a genuinely empty body.
    /// </summary>
    internal string GetEventBodyOrEmptyString(EventData eventData)
    {
        _logger.LogDebug("Getting event body for sequence number {SequenceNumber}", eventData.SequenceNumber);

        if (eventData.EventBody == null)
        {
            _logger.LogError("EventBody was null for an EventData with SequenceNumber {SequenceNumber}.", eventData.SequenceNumber);
            return string.Empty;
        }

        // BinaryData.ToString decodes the bytes as UTF-8. Any failure is logged and mapped to an
        // empty string.
        try
        {
            // eventData.EventBody returns a BinaryData instance.
            string messageBodyString = eventData.EventBody.ToString();

            _logger.LogDebug("Decoded EventBody for SequenceNumber {SequenceNumber}, length={Length} chars.",
                              eventData.SequenceNumber,
                              messageBodyString.Length);

            return messageBodyString;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to decode EventBody for SequenceNumber {SequenceNumber}.", eventData.SequenceNumber);
            return string.Empty;
        }
    }
}
