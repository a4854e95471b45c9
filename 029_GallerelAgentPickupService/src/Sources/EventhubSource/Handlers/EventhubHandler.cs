/*
 * Acknowledges processed EventHub messages by checkpointing each source config's partitions once
 * 500 acks have accumulated or 10 minutes have passed, whichever check passes first. Errors are
 * handled by logging and pausing for one second. Checkpoint progress lives in a per-(config,
 * partition) state object created on that partition's first ack. Its Checkpointing flag lets only
 * one caller at a time write that partition's checkpoint through EventhubHelper, while other
 * callers skip.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Core.Utilities;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Helpers;
using Gallerel.Agent.PickupService.Sources.EventhubSource.LogProcessor.LogModels;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Metrics;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Models;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Models.Generic;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource.Handlers;

/// <summary>
/// Handles errors and checkpoints for Azure EventHub messages
/// </summary>
public class EventhubHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<EventhubHandler> _logger;
    private readonly EventhubHelper _helper;

    /// <summary>
    /// Keyed by SourceConfigId. ToDictionary throws on duplicate ids when the handler is built,
    /// while the OnChange callback keeps the last duplicate.
    /// </summary>
    private readonly Dictionary<Guid, AzureEventHubSourceConfiguration> _configs;

    // Checkpoint per Eventhub every 500 messages or every 10 minutes
    private const int CheckpointEveryMsgs = 500;
    private static readonly TimeSpan CheckpointEveryTime = TimeSpan.FromMinutes(10);

    private sealed class PartitionCheckpointState
    {
        public int MsgCount = 0;
        /// <summary>
        /// This is set when the state is created on the partition's first ack, so the ten-minute
        /// window counts from then.
        /// </summary>
        public DateTimeOffset LastCheckpoint = DateTimeOffset.UtcNow;
        /// <summary>
        /// Set while one caller is writing a checkpoint for this partition.
        /// </summary>
        public int Checkpointing = 0;
    }

    private readonly ConcurrentDictionary<(Guid SourceConfigId, string Partition), PartitionCheckpointState>
         _checkpointStates = new();

    /// <summary>
    /// Initializes a new instance of the EventhubHandler
    /// </summary>
    /// <param name="optionsMonitor"></param>
    /// <param name="logger"></param>
    /// <param name="helper"></param>
    public EventhubHandler(IOptionsMonitor<SettingsModel> optionsMonitor, ILogger<EventhubHandler> logger, EventhubHelper helper)
    {
        _configs = optionsMonitor
                .CurrentValue.EventHubs
                .ToDictionary(c => c.SourceConfigId);
        _logger = logger;
        _helper = helper;

        optionsMonitor.OnChange(updatedConfig =>
        {
            _configs.Clear();
            foreach (var cfg in updatedConfig.EventHubs)
            {
                _configs[cfg.SourceConfigId] = cfg;
            }
        });
    }

    public SourceType HandledType => SourceType.EventHub;

    /// <summary>
    /// Handles acknowledgements for Azure EventHub messages
    /// </summary>
    /// <param name="message"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task HandleAckAsync(UnionType message, CancellationToken token)
    {
        var md = message.EventHubMessageType;
        var key = (message.SourceConfigId, md.PartitionId);
        var state = _checkpointStates.GetOrAdd(key, _ => new PartitionCheckpointState());
        var cnt = Interlocked.Increment(ref state.MsgCount);
        var now = DateTimeOffset.UtcNow;

        // The time test only runs when an ack arrives, so an idle partition is not checkpointed.
        // If another caller holds the flag, this ack is only counted and the method returns
        // without waiting.
        if ((cnt >= CheckpointEveryMsgs || now - state.LastCheckpoint >= CheckpointEveryTime)
            && Interlocked.CompareExchange(ref state.Checkpointing, 1, 0) == 0)
        {
            try
            {
                // Track checkpoint with timer
                EventHubProcessingMetrics.IncrementCheckpointsSent();
                using var checkpointTimer = EventHubProcessingMetrics.StartCheckpointTimer();
                // Checkpoints this config's partition using the message whose ack crossed the
                // threshold.
                await _helper.CheckpointAsync(message.SourceConfigId, message.EventHubMessageType.PartitionId, token);
                _logger.LogDebug(
                "Checkpointed EventHub partition {Partition} at seq {Seq}",
                md.PartitionId, md.SequenceNumber);
                state.LastCheckpoint = now;
                // Subtracting cnt instead of zeroing keeps acks that arrived during the
                // checkpoint. For example, with cnt at 500 and 3 more acks meanwhile, MsgCount
                // ends at 3.
                Interlocked.Add(ref state.MsgCount, -cnt);
            }
            catch (Exception ex)
            {
                // On failure neither the counter nor the time is reset, so the next ack on this
                // partition tries again.
                _logger.LogError(ex,
                "Failed checkpoint for EH {Source}/{Partition} at seq {Seq}",
                message.SourceConfigId, md.PartitionId, md.SequenceNumber);
            }
            finally
            {
                // The flag is released in finally so a failed or cancelled checkpoint does not
                // block later ones.
                Interlocked.Exchange(ref state.Checkpointing, 0);
            }
        }
    }
    /// <summary>
    /// Handles error for Azure EventHub messages
    /// </summary>
    /// <param name="message"></param>
    /// <param name="error"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token)
    {
        // Logs both the pipeline EventNumber and the hub sequence number, then waits one second
        // before returning. A cancelled token makes that wait throw.
        _logger.LogError("Error occurred for EventNumber {EventNumber}, EH-SequenceNumber {SequenceNumber}: {Error}", message.EventNumber, message.EventHubMessageType.SequenceNumber, error);

        // Introduce delay before retrying
        await Task.Delay(1000, token);
    }
}
