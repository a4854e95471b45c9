/*
 * Dead-letters AMQP messages over a separate, short-lived connection that is opened for each
 * message and disposed when the send ends. CreateFactory supplies bounded timeouts wherever the
 * connection string left them open. SendAsync copies the body and properties into a new message,
 * then adds the original id, the remaining time-to-live and a shortened error text. It reports
 * success as a boolean instead of throwing.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

/// <summary>
/// Dead-letters a message by sending a copy to the configured dead-letter address.
/// The caller commits (acknowledges) the original only when the copy was sent successfully.
/// </summary>
public static class AmqpDeadLetter
{
    /// <summary>
    /// Fallback timeouts in milliseconds, which CreateFactory applies only where the connection
    /// string left a value unset.
    /// </summary>
    public const int RequestTimeoutMilliseconds = 30_000;
    public const int SendTimeoutMilliseconds = 30_000;
    public const int CloseTimeoutMilliseconds = 10_000;

    /// <summary>Provider default for CloseTimeout; a read-back still at this value is the "unset" sentinel.</summary>
    private const int ProviderDefaultCloseTimeoutMilliseconds = 60_000;

    /// <summary>
    /// Names of the properties added to every dead-letter copy.
    /// </summary>
    public const string OriginalMessageIdProperty = "GallerelOriginalMessageId";
    public const string OriginalTimeToLiveProperty = "GallerelOriginalTimeToLiveMs";
    public const string ErrorProperty = "GallerelError";

    /// <summary>Properties with this prefix are carried over under a prefixed key.</summary>
    public const string BrokerPropertyPrefix = "_AMQ_";
    /// <summary>
    /// Prepended to broker-prefixed names, so a key _AMQ_X is stored as this prefix followed by
    /// _AMQ_X.
    /// </summary>
    public const string OriginalBrokerPropertyPrefix = "GallerelOriginal";

    /// <summary>
    /// Creates the factory used for every AMQP operation. Request, send and close timeouts that were
    /// not set are given bounded values, so a stalling broker fails within a predictable delay.
    /// </summary>
    public static Apache.NMS.AMQP.NmsConnectionFactory CreateFactory(string connectionString)
    {
        Apache.NMS.AMQP.NmsConnectionFactory factory = new(connectionString);

        // Only fill timeouts the connection string did not set, so operators keep control.
        if (factory.RequestTimeout < 0L)
        {
            // A negative value is taken as unset and replaced by the 30-second fallback. The send
            // timeout below follows the same rule.
            factory.RequestTimeout = RequestTimeoutMilliseconds;
        }

        if (factory.SendTimeout < 0L)
        {
            factory.SendTimeout = SendTimeoutMilliseconds;
        }

        if (factory.CloseTimeout == ProviderDefaultCloseTimeoutMilliseconds)
        {
            // A configured value equal to the provider default cannot be told apart from an unset
            // one, so an explicit 60000 is also lowered to 10000.
            factory.CloseTimeout = CloseTimeoutMilliseconds;
        }

        return factory;
    }

    /// <summary>
    /// Sends the message and all its properties, with the original message id, remaining TTL and the
    /// rejection reason added, to the configured dead-letter address.
    /// Returns true on success; the caller commits the original message only then.
    /// </summary>
    public static async Task<bool> SendAsync(Settings.AMQPConfiguration cfg, Apache.NMS.IMessage original, string error, ILogger logger)
    {
        // Connection, session, copy and send failures all land in the catch. The caller therefore
        // gets a boolean, and on false the original stays on the broker.
        try
        {
            Apache.NMS.AMQP.NmsConnectionFactory factory = CreateFactory(cfg.ConnectionString);

            // A unique suffix keeps the dead-letter connection's client id distinct from the consumer's.
            if (!string.IsNullOrEmpty(factory.ClientId))
            {
                // The N format gives 32 hex digits without hyphens, so a client id of agent
                // becomes agent-dlq- followed by those digits. When no client id is set, none is
                // added.
                factory.ClientId = $"{factory.ClientId}-dlq-{Guid.NewGuid():N}";
            }

            using Apache.NMS.IConnection connection = await factory.CreateConnectionAsync(cfg.Username, cfg.Password);
            await connection.StartAsync();
            using Apache.NMS.ISession session = await connection.CreateSessionAsync(Apache.NMS.AcknowledgementMode.AutoAcknowledge);
            Apache.NMS.IQueue deadLetterQueue = await session.GetQueueAsync(cfg.DeadLetterQueue);
            using Apache.NMS.IMessageProducer producer = await session.CreateProducerAsync(deadLetterQueue);

            Apache.NMS.IMessage copy = await CreateCopyAsync(session, original);

            // Properties with the broker prefix are stored under a prefixed name; all others are copied as they are.
            foreach (object? key in original.Properties.Keys)
            {
                string name = key.ToString()!;
                if (name.StartsWith(BrokerPropertyPrefix, StringComparison.Ordinal))
                {
                    copy.Properties[OriginalBrokerPropertyPrefix + name] = original.Properties[name];
                }
                else
                {
                    copy.Properties[name] = original.Properties[name];
                }
            }

            // A missing original id is stored as an empty string.
            copy.Properties[OriginalMessageIdProperty] = original.NMSMessageId ?? string.Empty;
            // The cast to long truncates any fractional milliseconds.
            copy.Properties[OriginalTimeToLiveProperty] = (long)original.NMSTimeToLive.TotalMilliseconds;
            // Only the first 2000 characters are kept, so a 2500-character error loses its last
            // 500.
            copy.Properties[ErrorProperty] = error.Length > 2000 ? error[..2000] : error;

            await producer.SendAsync(copy);
            // True is returned only after the producer's send completes; the using declarations
            // then dispose the producer, session and connection.
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to send AMQP message {MessageId} to dead-letter queue {Queue} for configuration {ConfigId}; it stays on the broker", original.NMSMessageId, cfg.DeadLetterQueue, cfg.ConfigurationId);
            return false;
        }
    }

    /// <summary>
    /// Copies the body into a new message of the same type. Messages that are neither text nor bytes
    /// are replaced by a text message describing the unsupported type.
    /// </summary>
    private static async Task<Apache.NMS.IMessage> CreateCopyAsync(Apache.NMS.ISession session, Apache.NMS.IMessage original)
    {
        // Text is checked before bytes. A null text becomes an empty string and null content an
        // empty byte array, so the copy always has a body.
        return original switch
        {
            Apache.NMS.ITextMessage text => await session.CreateTextMessageAsync(text.Text ?? string.Empty),
            Apache.NMS.IBytesMessage bytes => await session.CreateBytesMessageAsync(bytes.Content ?? []),
            _ => await session.CreateTextMessageAsync("Unsupported AMQP message type " + original.GetType().Name + "; body not copied. Message id: " + original.NMSMessageId)
        };
    }
}
