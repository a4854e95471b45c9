/*
 * Publishes a text payload to a configured dead-letter queue and acknowledges received messages
 * through Apache NMS over AMQP. Both methods catch every exception and only log it, so callers
 * never see a failure and carry on.
 */
using Apache.NMS;
using Apache.NMS.AMQP;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource.Helpers;

public class AmqpHelper
{
    private readonly ILogger<AmqpHelper> _logger;

    public AmqpHelper(ILogger<AmqpHelper> logger)
    {
        _logger = logger;
    }

    public async Task SendToDeadLetterAsync(AMQPSourceConfiguration cfg, string payload, CancellationToken token)
    {
        try
        {
            var factory = new NmsConnectionFactory(cfg.ConnectionString);
            // The connection, session and producer are disposed in reverse order when the method
            // exits. Each call therefore opens and closes its own connection, and nothing is
            // shared between calls.
            using var connection = await factory.CreateConnectionAsync(cfg.Username, cfg.Password);
            await connection.StartAsync();
            using var session = await connection.CreateSessionAsync(AcknowledgementMode.AutoAcknowledge);
            var queue = await session.GetQueueAsync(cfg.DeadLetterQueue);
            using var producer = await session.CreateProducerAsync(queue);
            var message = await session.CreateTextMessageAsync();
            message.Text = payload;
            await producer.SendAsync(message);
            _logger.LogDebug("Sent message to dead letter queue {Queue}", cfg.DeadLetterQueue);
        }
        catch (Exception ex)
        {
            // Only the queue name is logged here, not the payload, so the message text does not
            // appear in this log entry.
            _logger.LogError(ex, "Failed to send message to dead letter queue {Queue}", cfg.DeadLetterQueue);
        }
    }

    public async Task AckMessageAsync(IMessage message)
    {
        try
        {
            // This acknowledges the single message that was passed in; the helper keeps no record
            // of which messages were acknowledged.
            await message.AcknowledgeAsync();
            _logger.LogDebug("Acknowledged message {MessageId}", message.NMSMessageId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to acknowledge message {MessageId}", message.NMSMessageId);
        }
    }
}
