using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Helpers;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.Settings;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging;

/// <summary>
/// Handles Azure EventHub processing results and manages checkpoints for successful and failed messages
/// </summary>
public class EventHubsDataHandler : IErrorHandler, ILogAcknowledgementHandler
{
    #region Declarations

    private readonly ILogger<EventHubsDataHandler> _logger;
    private readonly EventhubHelper _helper;
    /// <summary>
    /// Keyed by ConfigurationId. Its contents are replaced in place when options change, so the
    /// same instance lives for the handler's lifetime.
    /// </summary>
    private readonly Dictionary<Guid, EventHubsConfiguration> _configs;

    /// <summary>
    /// A partition is checkpointed when either limit is reached first: 500 acknowledged events, or
    /// 10 minutes since its last checkpoint.
    /// </summary>
    private const int CheckpointEveryMsgs = 500;
    private static readonly TimeSpan CheckpointEveryTime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Keyed by configuration and partition, so the same partition id under two configurations
    /// keeps separate counters.
    /// </summary>
    private readonly ConcurrentDictionary<
        (Guid cfgId, string partitionId),
        PartitionCheckpointState> _checkpointStates = new();

    // One instance per partition
    private class PartitionCheckpointState
    {
        /// <summary>
        /// This is a field rather than a property so Interlocked can take it by ref.
        /// </summary>
        public int MsgCount = 0;
        /// <summary>
        /// The time window starts when the state is created, which is the first acknowledged event
        /// for this pair.
        /// </summary>
        public DateTimeOffset LastCheckpoint = DateTimeOffset.UtcNow;
        /// <summary>
        /// Set while one caller is writing a checkpoint for this partition.
        /// </summary>
        public int Checkpointing = 0;
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="EventHubsDataHandler"/> class.
    /// </summary>
    /// <param name="optionsMonitor">The options monitor for agent settings</param>
    /// <param name="logger">The logger instance</param>
    /// <param name="helper">The helper for EventHub operations</param>
    public EventHubsDataHandler(IOptionsMonitor<AgentSettingsModel> optionsMonitor,
                                ILogger<EventHubsDataHandler> logger,
                                EventhubHelper helper)
    {
        // ToDictionary throws if two configurations share a ConfigurationId.
        _configs = optionsMonitor
            .CurrentValue.Logging.EventHubs
            .ToDictionary(c => c.ConfigurationId);

        _logger = logger;
        _helper = helper;

        _logger.LogDebug("EventHubsDataHandler initialized with {ConfigCount} configurations", _configs.Count);

        // keep the dictionary fresh when the configuration changes
        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("Configuration change detected, updating {ConfigCount} EventHub configs", updatedConfig.Logging.EventHubs.Count);
            // Cleared and refilled rather than rebuilt. A repeated ConfigurationId here overwrites
            // the earlier entry instead of throwing.
            _configs.Clear();
            foreach (var c in updatedConfig.Logging.EventHubs)
            {
                _configs[c.ConfigurationId] = c;
            }
        });
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the type of source this handler processes
    /// </summary>
    public SourceType HandledType => SourceType.EventHub;

    #endregion

    /// <summary>
    /// Handles successful message processing with periodic checkpointing strategy
    /// </summary>
    /// <param name="message">The processed message</param>
    /// <param name="token">Cancellation token</param>
    public async Task HandleAckAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("HandleAckAsync called for config {ConfigId}, partition {PartitionId}, sequence {SequenceNumber}",
            message.SourceConfigId,
            message.EventHubMessageType.PartitionId,
            message.EventHubMessageType.SequenceNumber);

        var eh = message.EventHubMessageType;
        _helper.StoreEventArgs(message.SourceConfigId, eh.EventArgs);
        var partitionState = _checkpointStates.GetOrAdd(
            (message.SourceConfigId, eh.PartitionId),
            _ => new PartitionCheckpointState());

        // Atomic increment, so concurrent acks for one partition each see a distinct count.
        int newCount = Interlocked.Increment(ref partitionState.MsgCount);
        var now = DateTimeOffset.UtcNow;

        _logger.LogDebug("Partition {PartitionId} message count: {Count}, time since last checkpoint: {TimeSince}",
            eh.PartitionId, newCount, now - partitionState.LastCheckpoint);

        // Time is only checked when an event arrives. An idle partition is not checkpointed until
        // its next event, however long ago the last checkpoint was.
        if ((newCount >= CheckpointEveryMsgs ||
            (now - partitionState.LastCheckpoint) >= CheckpointEveryTime)
            && Interlocked.CompareExchange(ref partitionState.Checkpointing, 1, 0) == 0)
        {
            _logger.LogDebug("Checkpoint threshold reached for partition {PartitionId} (count: {Count}/{Threshold}, time: {TimeSince}/{TimeThreshold})",
                eh.PartitionId, newCount, CheckpointEveryMsgs, now - partitionState.LastCheckpoint, CheckpointEveryTime);

            try
            {
                // The helper checkpoints at the latest acknowledged event args stored for the
                // partition, which need not be this message's sequence number.
                await _helper
                    .CheckpointAsync(message.SourceConfigId,
                                     message.EventHubMessageType.PartitionId,
                                     token);

                _logger.LogDebug("Checkpointed EventHub partition {Partition} at seq {Seq}",
                    eh.PartitionId, eh.SequenceNumber);

                // Counters reset only after a successful checkpoint. On failure both thresholds
                // stay exceeded, so the next ack retries.
                partitionState.LastCheckpoint = now;
                Interlocked.Add(ref partitionState.MsgCount, -newCount);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Failed checkpoint for EH {Source}/{Partition} at seq {Seq}",
                    message.SourceConfigId, eh.PartitionId, eh.SequenceNumber);
            }
            finally
            {
                Interlocked.Exchange(ref partitionState.Checkpointing, 0);
            }
        }
    }

    /// <summary>
    /// Handles failed message processing with appropriate error checkpointing
    /// </summary>
    /// <param name="message">The failed message</param>
    /// <param name="error">Error details</param>
    /// <param name="token">Cancellation token</param>
    public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
    {
        _logger.LogDebug("HandleErrorAsync called for config {ConfigId}, EventNumber {EventNumber}, sequence {SequenceNumber}",
            message.SourceConfigId,
            message.EventNumber,
            message.EventHubMessageType.SequenceNumber);

        _logger.LogError(
            "Error occurred for EventNumber {EventNumber}, EH-SequenceNumber {SequenceNumber}: {Error}",
            message.EventNumber,
            message.EventHubMessageType.SequenceNumber,
            error);

        // Apply a delay for error situations to avoid tight error loops
        _logger.LogDebug("Delaying for 1 second before completing error handling");
        // If the token is cancelled, Task.Delay throws instead of completing, so the caller sees
        // cancellation.
        await Task.Delay(1000, token);
    }
}
