using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Exceptions;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.Services.ActiveMq;

/// <summary>
/// Handles operational ActiveMQ actions (delete, post, etc.).
/// </summary>
public class ActiveMqAdminService : IActiveMqAdminService
{
    private readonly ActiveMQMessagesHelper _helper;
    private readonly ILogger<ActiveMqAdminService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveMqAdminService" /> class.
    /// </summary>
    /// <param name="_messageHelper">Helper providing NMS connection and destination methods.</param>
    /// <param name="_logger">Service-specific logger.</param>
    public ActiveMqAdminService(ActiveMQMessagesHelper _messageHelper, ILogger<ActiveMqAdminService> _logger)
    {
        this._helper = _messageHelper;
        this._logger = _logger;
    }
    
    /// <summary>
    /// Deletes messages from a specified ActiveMQ queue by their message ID.
    /// </summary>
    /// <param name="broker">The ActiveMQ broker to target.</param>
    /// <param name="queueName">The name of the queue from which to delete messages.</param>
    /// <param name="messageIds">A collection of message IDs to delete from the queue.</param>
    /// <param name="ct">Cancellation token to support cooperative cancellation.</param>
    /// <returns>A task that resolves to a <see cref="DeleteMessagesResult" /> indicating success or failure and the deletion count.</returns>
    public async Task<DeleteMessagesResult> DeleteMessagesAsync(ActiveMqBroker broker, string queueName, IEnumerable<string> messageIds, CancellationToken ct)
    {
        // Each call opens its own connection and session from the broker settings; the using
        // declarations dispose them on every return path, including the early ones.
        var connectionFactory = _helper.CreateConnectionFactory(broker);
        using var connection = await connectionFactory.CreateConnectionAsync();
        using var session = await connection.CreateSessionAsync(Apache.NMS.AcknowledgementMode.AutoAcknowledge);

        var queueNameToUse = await _helper.GetDestinationNameAsync(queueName, session);
        var destination = Apache.NMS.Util.SessionUtil.GetDestination(session, queueNameToUse);
        // A non-queue destination returns before the connection starts, so nothing is received and
        // the count is 0.
        if (destination is not Apache.NMS.IQueue)
            return new(false, $"Destination '{queueNameToUse}' is not a queue.", 0);

        var notFound = new List<string>();

        // Deletion requires actually receiving the message, can't do boolean browse-then-delete
        int deletedCount = 0;
        // Consumers get no messages until the connection starts, so this must come before the
        // receive loop.
        await connection.StartAsync();

        foreach (var messageId in messageIds)
        {
            // On cancellation, messages already received stay deleted, and the result reports them
            // in the count.
            if (ct.IsCancellationRequested)
                return new(false, "Operation cancelled.", deletedCount);

            // JMS selectors quote strings with single quotes and escape one by doubling it, so an
            // ID containing a quote would otherwise break the selector.
            var escapedMessageId = messageId?.Replace("'", "''");
            using var consumer = await session.CreateConsumerAsync(destination, $"JMSMessageID = '{escapedMessageId}'");
            // With AutoAcknowledge, receiving a message acknowledges it and so removes it from the
            // queue. Each ID not found costs the full one-second wait.
            var msg = await consumer.ReceiveAsync(TimeSpan.FromSeconds(1));
            consumer.Close();

            if (msg == null)
            {
                _logger.LogWarning("Message '{MessageId}' not found on queue '{QueueName}' during delete operation.", messageId, queueName);
                notFound.Add(messageId!);
                continue;
            }
            deletedCount++;
        }

        connection.Close();
        // Success is false when any ID was not found, yet Error stays null; the count tells how
        // many IDs were removed.
        bool success = notFound.Count == 0;
        return new(success, null, deletedCount); 
    }
   
    /// <summary>
    /// Posts a text message to a specified ActiveMQ queue with optional properties and persistence.
    /// </summary>
    /// <param name="broker">The ActiveMQ broker to send the message to.</param>
    /// <param name="request">The post message request containing message content, queue name, and options.</param>
    /// <param name="ct">Cancellation token to allow for cooperative cancellation.</param>
    /// <returns>True if message was accepted by broker; false if the destination is not a queue.</returns>
    /// <exception cref="QueueDoesNotExistException">Thrown when the specified queue does not exist.</exception>
    public async Task<bool> PostMessageAsync(ActiveMqBroker broker, PostMessageRequest request, CancellationToken ct)
    {
        // A null queue name throws here, outside the try, so it reaches the caller instead of
        // becoming false.
        ArgumentNullException.ThrowIfNull(request.QueueName, nameof(request.QueueName));

        var connectionFactory = _helper.CreateConnectionFactory(broker);
        try
        {
            using var connection = await connectionFactory.CreateConnectionAsync();
            // Broker requests on this connection give up after 10 seconds instead of blocking.
            connection.RequestTimeout = TimeSpan.FromSeconds(10);

            await connection.StartAsync();
            using var session = await connection.CreateSessionAsync(Apache.NMS.AcknowledgementMode.AutoAcknowledge);

            var queueNameToUse = await _helper.GetDestinationNameAsync(request.QueueName, session);
            // An empty resolved name means the queue was not found.
            if (string.IsNullOrEmpty(queueNameToUse))
                throw new QueueDoesNotExistException(request.QueueName);

            var destination = Apache.NMS.Util.SessionUtil.GetDestination(session, queueNameToUse);
            if (destination is not Apache.NMS.IQueue queue)
                return false;

            using var producer = await session.CreateProducerAsync(queue);
            var nmsMessage = session.CreateTextMessage(request.GetString);
            if (!string.IsNullOrEmpty(request.CorrelationId))
                nmsMessage.NMSCorrelationID = request.CorrelationId;
            // Delivery mode is always set explicitly, so the producer's default never applies.
            nmsMessage.NMSDeliveryMode = request.ForcePersistence ? Apache.NMS.MsgDeliveryMode.Persistent : Apache.NMS.MsgDeliveryMode.NonPersistent;

            if (request.Context != null)
            {
                foreach (var header in request.Context)
                {
                    // Each context entry becomes a string property, a null value is sent as an
                    // empty string, and a repeated name overwrites the earlier value.
                    nmsMessage.Properties.SetString(header.Name, header.Value ?? "");
                }
            }

            await producer.SendAsync(nmsMessage);
            return true;
        }
        catch (QueueDoesNotExistException)
        {
            // Rethrown so that the catch-all below does not turn a missing queue into false.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure, whether in connecting, resolving or sending, is logged and
            // reported as false.
            _logger.LogError(ex, "Failed to post message to broker `{Broker}` queue `{Queue}`", broker?.Name ?? "<null broker>", request.QueueName);
            return false;
        }
    }
}
