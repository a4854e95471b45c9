using System.Text.Json.Serialization;

using Apache.NMS;

namespace Gallerel.Agent.PickupService.Agents.Amqp.Models;

/// <summary>
/// Represents an AMQP message envelope carrying body, identifier, and producer for dead-letter handling.
/// </summary>
public class AmqpMessageType
{
    /// <summary>
    /// Gets or sets the message body content.
    /// </summary>
    public string MessageBody { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the AMQP message.
    /// </summary>
    public string MessageId { get; set; }

    /// <summary>
    /// Gets or sets the raw message from the AMQP receiver.
    /// </summary>
    [JsonIgnore]
    public IMessage RawMessage { get; set; }

    /// <summary>
    /// Gets or sets the producer configured for dead-lettering this message.
    /// </summary>
    public IMessageProducer DeadLetterProducer { get; set; }
}
