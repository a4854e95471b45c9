using Apache.NMS;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;

public class ActiveMqMessageType
{
    /// <summary>
    /// Only the properties are declared here; Raw and DeadLetterProducer are unset until assigned,
    /// and the handler dereferences both without a null check.
    /// </summary>
    public long EventNumber { get; set; }

    /// <summary>
    /// The raw data that was received from the data source.
    /// </summary>
    public ITextMessage Raw { get; set; }

    /// <summary>
    /// The DLQ producer for sending dead-letter messages.
    /// </summary>
    public IMessageProducer DeadLetterProducer { get; set; }

    /// <summary>
    /// The prepared body message.
    /// </summary>
    public string Body { get; set; } = string.Empty;
}
