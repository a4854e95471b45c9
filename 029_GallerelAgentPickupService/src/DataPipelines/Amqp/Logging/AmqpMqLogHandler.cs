/*
 * Acknowledges AMQP log messages and sends failed ones to a per-configuration dead letter queue.
 * Configurations sit in a dictionary keyed by ConfigurationId, filled at construction and rebuilt
 * under a lock whenever the agent settings change. HandleAckAsync acknowledges the raw message.
 * HandleErrorAsync looks up the message's source configuration, publishes the body to that
 * configuration's dead letter queue and then acknowledges the original. Each broker operation logs
 * its failures instead of rethrowing them.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Settings;

using Apache.NMS;
using Apache.NMS.AMQP;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;
public class AmqpMqLogHandler : IErrorHandler, ILogAcknowledgementHandler
{
    public SourceType HandledType => SourceType.Amqp;

    private readonly IDictionary<Guid, AMQPConfiguration> _configs;

    private readonly ILogger<AmqpMqLogHandler> _logger;

    public AmqpMqLogHandler(IOptionsMonitor<AgentSettingsModel> optionsMonitor, ILogger<AmqpMqLogHandler> logger)
    {
        // ToDictionary throws if two configurations share a ConfigurationId, whereas the change
        // handler below lets the later one win.
        _configs = optionsMonitor.CurrentValue.Logging.Amqps.ToDictionary(c => c.ConfigurationId);
        _logger = logger;

        _logger.LogDebug("AmqpMqLogHandler initialized with {ConfigCount} configurations", _configs.Count);

        optionsMonitor.OnChange(updatedConfig =>
        {
            _logger.LogDebug("Configuration change detected, updating {ConfigCount} AMQP configs", updatedConfig.Logging.Amqps.Count);

            // The lock on the dictionary pairs with the lookup in HandleErrorAsync, so a reader
            // never sees the map while it is half cleared.
            lock (_configs)
            {
                _configs.Clear();

                foreach (AMQPConfiguration config in updatedConfig.Logging.Amqps)
                {
                    _configs[config.ConfigurationId] = config;
                }
            }
        });
    }

    public async Task HandleAckAsync(LogUnionType message, CancellationToken token)
    {
        _logger.LogDebug("Handling acknowledgement for message {MessageId} from config {ConfigId}", message.AmqpMessageType?.RawMessage.NMSMessageId, message.SourceConfigId);

        try
        {
            await AckMessageAsync(message.AmqpMessageType!.RawMessage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to acknowledge message {Id} in config {SourceId}", message.AmqpMessageType?.RawMessage.NMSMessageId, message.SourceConfigId);
        }
    }

    public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
    {
        _logger.LogDebug("Handling error for message {MessageId} from config {ConfigId}: {Error}", message.AmqpMessageType?.RawMessage.NMSMessageId, message.SourceConfigId, error);

        AMQPConfiguration? cfg;
        lock (_configs)
        {
            _configs.TryGetValue(message.SourceConfigId, out cfg);
        }

        // When the source configuration is unknown the method returns without acknowledging, so
        // the message stays unacknowledged.
        if (cfg is null)
        {
            _logger.LogError("Config not found for {Id}", message.SourceConfigId);
            return;
        }

        try
        {
            await SendToDeadLetterAsync(cfg, message.AmqpMessageType!.MessageBody, token);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to handle error for {Id}: {Message}", message.SourceConfigId, ex.Message);
        }
        finally
        {
            // Runs whether or not the dead letter send succeeded, so the original is acknowledged
            // in both cases; SendToDeadLetterAsync logs its own failures, so a failed send does
            // not stop this step.
            await AckMessageAsync(message.AmqpMessageType!.RawMessage);
        }
    }

    public async Task SendToDeadLetterAsync(AMQPConfiguration cfg, string payload, CancellationToken token)
    {
        _logger.LogDebug("Sending message to dead letter queue {Queue} for config {ConfigId}", cfg.DeadLetterQueue, cfg.ConfigurationId);

        try
        {
            // A new connection, session and producer are created on every call and disposed by the
            // using declarations when the method returns.
            NmsConnectionFactory factory = new(cfg.ConnectionString);

            using var conn = await factory.CreateConnectionAsync(cfg.Username, cfg.Password);

            await conn.StartAsync();

            using var session = await conn.CreateSessionAsync(AcknowledgementMode.AutoAcknowledge);

            IQueue queue = await session.GetQueueAsync(cfg.DeadLetterQueue);

            using var prod = await session.CreateProducerAsync(queue);

            ITextMessage msg = await session.CreateTextMessageAsync();

            msg.Text = payload;

            await prod.SendAsync(msg);

            _logger.LogDebug("Sent message to dead letter queue {Queue}", cfg.DeadLetterQueue);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send message to dead letter queue {Queue}", cfg.DeadLetterQueue);
        }
    }

    public async Task AckMessageAsync(IMessage message)
    {
        try
        {
            // Exceptions from acknowledging are logged and swallowed, so callers such as the
            // finally block in HandleErrorAsync never see them.
            await message.AcknowledgeAsync();

            _logger.LogDebug("Acknowledged message {MessageId}", message.NMSMessageId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to acknowledge message {MessageId}", message.NMSMessageId);
        }
    }
}
