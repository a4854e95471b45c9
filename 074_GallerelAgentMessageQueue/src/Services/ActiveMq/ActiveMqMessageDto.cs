namespace Gallerel.Agent.MessageQueue.Services.ActiveMq;

/// <summary>
/// Represents an ActiveMQ message with commonly used properties for monitoring.
/// </summary>
/// <param name="MessageId">The unique identifier of the message.</param>
/// <param name="CorrelationId">The correlation identifier, or null if not set.</param>
/// <param name="Priority">The message priority (0-9).</param>
/// <param name="Persistent">Whether the message is persistent.</param>
/// <param name="Type">The JMS type property, or null if not set.</param>
/// <param name="ReplyTo">The ReplyTo destination, or null if not set.</param>
/// <param name="Size">The message body size in bytes.</param>
/// <param name="TimestampUtc">The message timestamp in UTC.</param>
/// <param name="Age">The message age at the time of retrieval.</param>
/// <param name="BodyPreview">A preview of the message body (first 120 characters).</param>
public record ActiveMqMessageDto(
    string MessageId,
    string? CorrelationId,
    int Priority,
    bool Persistent,
    string? Type,
    string? ReplyTo,
    long Size,
    DateTime TimestampUtc,
    TimeSpan Age,
    string BodyPreview
);
