/*
 * Keeps the ActiveMQ logging configurations in a dictionary keyed by ConfigurationId, and finishes
 * the ActiveMQ messages that the pipeline has processed. The dictionary is built from the current
 * settings and rebuilt under a lock whenever the settings change. On success, HandleAckAsync
 * acknowledges the raw message. On failure, HandleErrorAsync checks for a matching config, copies
 * the prepared body into a new text message sent through the message's own dead-letter producer,
 * and then acknowledges the original message even if that send failed. Any exception that escapes
 * either handler is logged and rethrown.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;
using Gallerel.Agent.PickupService.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;

using Microsoft.Extensions.Logging;

public class ActiveMqLogHandler : IErrorHandler, ILogAcknowledgementHandler
{
    /// <summary>
    /// ToDictionary throws on duplicate ConfigurationIds at construction, but the change callback
    /// assigns through the indexer, so a later duplicate silently replaces an earlier one.
    /// </summary>
    private readonly IDictionary<Guid, ActiveMqConfiguration> _configs;
    private readonly ILogger<ActiveMqLogHandler> _logger;

    public SourceType HandledType => SourceType.ActiveMq;

    public ActiveMqLogHandler(IOptionsMonitor<AgentSettingsModel> optionsMonitor, ILogger<ActiveMqLogHandler> logger)
    {
        // Initialize configs from the current config
        _configs = optionsMonitor.CurrentValue.Logging.ActiveMQs.ToDictionary(c => c.ConfigurationId);
        _logger = logger;

        _logger.LogDebug("ActiveMqLogHandler initialized with {Count} configurations", _configs.Count);

        // ★ Listen for config changes
        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("ActiveMQ configuration changed, updating configs");

            // Clear and rebuild config dictionary
            lock (_configs)
            {
                // Clearing and refilling inside one lock means HandleErrorAsync, which takes the
                // same lock, never sees a half-rebuilt set.
                _configs.Clear();

                foreach (var mq in updatedConfig.Logging.ActiveMQs)
                {
                    _configs[mq.ConfigurationId] = mq;
                }
            }

            _logger.LogDebug("ActiveMQ configurations updated, now have {Count} configurations", _configs.Count);
        });
    }

    public async Task HandleAckAsync(LogUnionType msg, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug(
                "Handling acknowledgment for ActiveMQ message: {MessageId}",
                msg.ActiveMqMessageType?.Raw.NMSMessageId);

            try
            {
                // The NMS message ID is read again after acknowledging, so the logged ID matches
                // the one acknowledged.
                await msg.ActiveMqMessageType.Raw.AcknowledgeAsync();
                _logger.LogDebug(
                    "ActiveMQ message acknowledged successfully: {MessageId}",
                    msg.ActiveMqMessageType.Raw.NMSMessageId);
            }
            catch (Exception ex)
            {
                // This failure is logged but not rethrown, so the caller sees the acknowledgement
                // as completed.
                _logger.LogError(
                    ex,
                    "Failed to acknowledge message {Id} in config {SourceId}",
                    msg.ActiveMqMessageType.Raw.NMSMessageId,
                    msg.SourceConfigId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex, 
                "Error in HandleAckAsync for ActiveMQ message {MessageId}: {ErrorMessage}",
                msg.ActiveMqMessageType?.Raw.NMSMessageId,
                ex.Message);
            throw;
        }
    }

    public async Task HandleErrorAsync(LogUnionType msg, string error, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug(
                "Handling error for ActiveMQ message: {MessageId}, Error: {Error}",
                msg.ActiveMqMessageType?.Raw.NMSMessageId,
                error);

            // Without a matching config the message is still dead-lettered and acknowledged, since
            // the dead-letter producer comes from the message itself.
            bool configFound;
            lock (_configs)
            {
                // Only presence is checked and the stored configuration is discarded.
                configFound = _configs.TryGetValue(msg.SourceConfigId, out _);
            }

            if (!configFound)
            {
                _logger.LogError("Config not found for {Id}", msg.SourceConfigId);
            }

            Exception sendDlqException = null;
            try
            {
                _logger.LogDebug(
                    "Sending message to DLQ: {MessageId}",
                    msg.ActiveMqMessageType.Raw.NMSMessageId);

                // The new message is created from the producer carried on the message itself, not
                // from the looked-up config.
                var messageToDlq = await msg.ActiveMqMessageType.DeadLetterProducer.CreateTextMessageAsync();
                // The original body is dead-lettered, so the failed message can be recovered from
                // the dead-letter queue.
                messageToDlq.Text = msg.ActiveMqMessageType.Body;

                await msg.ActiveMqMessageType.DeadLetterProducer.SendAsync(messageToDlq);

                _logger.LogDebug(
                    "Message sent to DLQ successfully: {MessageId}",
                    msg.ActiveMqMessageType.Raw.NMSMessageId);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex, 
                    "Failed to send to DLQ for {Id}",
                    msg.SourceConfigId);
                
                // The send failure is held rather than thrown, so that the acknowledgement below
                // still runs.
                sendDlqException = ex;
            }

            try
            {
                // Always acknowledge the original message to avoid infinite retry
                await msg.ActiveMqMessageType.Raw.AcknowledgeAsync();
                
                // If DLQ send failed, throw the accumulated exception after acknowledgment
                if (sendDlqException != null)
                {
                    // Because this throw is inside the try, it is caught below and logged as an
                    // acknowledge failure, then rethrown and logged once more by the outer catch.
                    throw sendDlqException;
                }
            }
            catch (Exception ackEx)
            {
                _logger.LogError(
                    ackEx,
                    "Failed to acknowledge message {MessageId}: {ErrorMessage}",
                    msg.ActiveMqMessageType.Raw.NMSMessageId,
                    ackEx.Message);
                throw;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex, 
                "Error in HandleErrorAsync for ActiveMQ message {MessageId}: {ErrorMessage}",
                msg.ActiveMqMessageType?.Raw.NMSMessageId,
                ex.Message);
            throw;
        }
    }
}
