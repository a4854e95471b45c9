namespace Gallerel.Agent.PickupService.Sources.ActiveMqSource.Handlers;

using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.ActiveMqSource.Metrics;

/// <summary>
/// Handles error messages and acknowledgements for ActiveMQ messages.
/// </summary>
public class ActiveMqHandler : IErrorHandler, ILogAcknowledgementHandler
{
    /// <summary>
    /// Keyed by SourceConfigId, so if two configurations share an id, only the last one is kept.
    /// </summary>
    private readonly IDictionary<Guid, ActiveMqSourceConfiguration> _configs;
    private readonly ILogger<ActiveMqHandler> _logger;

    public ActiveMqHandler(IOptionsMonitor<SettingsModel> optionsMonitor, ILogger<ActiveMqHandler> logger)
    {
        // ToDictionary throws if two configurations share a SourceConfigId, which would fail
        // construction of the handler.
        _configs = optionsMonitor.CurrentValue.ActiveMQs.ToDictionary(c => c.SourceConfigId);
        _logger = logger;

        // Subscribe to configuration changes
        optionsMonitor.OnChange(updatedConfig =>
        {
            // The clear and refill run under a lock shared with lookups, so a lookup never sees
            // a partially reloaded set of configurations.
            lock (_configs)
            {
                _configs.Clear(); // Clear the old configurations

                foreach (var activeMqSourceConfiguration in updatedConfig.ActiveMQs)
                {
                    // Uses the indexer rather than Add, so a duplicate id in a reloaded configuration
                    // overwrites the earlier entry instead of throwing.
                    _configs[activeMqSourceConfiguration.SourceConfigId] = activeMqSourceConfiguration;
                }
            }
        });
    }

    /// <summary>
    /// Type property to indicate the supported source type, used to identify the handler
    /// </summary>
    public SourceType HandledType => SourceType.ActiveMq;

    /// <summary>
    /// Acknowledges the specified ActiveMQ message.
    /// </summary>
    /// <remarks>If the acknowledgment fails, the exception is logged and the failure is not propagated to
    /// the caller.</remarks>
    /// <param name="msg">The message to acknowledge. Must not be null.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the acknowledgment operation.</param>
    /// <returns>A task that represents the asynchronous acknowledgment operation.</returns>
    public async Task HandleAckAsync(UnionType msg, CancellationToken ct)
    {
        // The timer is disposed at the end of the method, so it also measures failed attempts.
        using var _ = ActiveMqProcessingMetrics.StartAckTimer();
        try
        {
            await msg.ActiveMqMessageType.Raw.AcknowledgeAsync();
            ActiveMqProcessingMetrics.IncrementMessagesAcknowledged();
        }
        catch (Exception ex)
        {
            // The failure is swallowed, so the caller carries on as if the acknowledgement
            // succeeded; the broker may then redeliver the message.
            ActiveMqProcessingMetrics.IncrementErrors();
            _logger.LogError(ex, "Failed to acknowledge message {Id} in config {SourceId}",
                msg.ActiveMqMessageType.Raw.NMSMessageId, msg.SourceConfigId);
        }
    }

    /// <summary>
    /// Handles an error message by sending its message id to the dead-letter queue and acknowledging the message.
    /// </summary>
    /// <remarks>This method looks up the configuration for the specified message and uses the associated
    /// dead-letter producer to send a text message holding the original message id. The original message is
    /// acknowledged after attempting to send it to the dead-letter queue.</remarks>
    /// <param name="msg">The message to handle. Must not be null.</param>
    /// <param name="error">A description of the error.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task HandleErrorAsync(UnionType msg, string error, CancellationToken ct)
    {
        using var _ = ActiveMqProcessingMetrics.StartDlqTimer();
        // The configuration is only checked for existence; the dead-letter producer comes from the
        // message itself. When no configuration is found, the method returns without sending or
        // acknowledging anything.
        bool found;
        lock (_configs)
        {
            found = _configs.TryGetValue(msg.SourceConfigId, out _);
        }
        if (!found)
        {
            _logger.LogError("Config not found for {Id}", msg.SourceConfigId);
            return;
        }

        try
        {
            var msgDLQ = await msg.ActiveMqMessageType.DeadLetterProducer.CreateTextMessageAsync();
            // The original body is dead-lettered, so the payload can be recovered from the
            // dead-letter queue.
            msgDLQ.Text = msg.ActiveMqMessageType.Body;
            await msg.ActiveMqMessageType.DeadLetterProducer.SendAsync(msgDLQ);
            ActiveMqProcessingMetrics.IncrementMessagesSentToDLQ();
        }
        catch (Exception ex)
        {
            ActiveMqProcessingMetrics.IncrementErrors();
            _logger.LogError(ex, "Failed to send to DLQ for {Id}", msg.SourceConfigId);
        }
        finally
        {
            // The original is acknowledged even when the dead-letter send failed, so the message
            // is then lost. An exception thrown here propagates to the caller.
            await msg.ActiveMqMessageType.Raw.AcknowledgeAsync(); // Always ack the original
        }
    }
}
