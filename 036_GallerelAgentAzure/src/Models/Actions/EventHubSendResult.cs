namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Event Hub send operation.
/// </summary>
public class EventHubSendResult
{
    /// <summary>
    /// Gets or sets whether the message was sent successfully.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the result message.
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Gets or sets the Event Hub namespace (Service Bus namespace).
    /// </summary>
    public required string NamespaceName { get; set; }

    /// <summary>
    /// Gets or sets the Event Hub name.
    /// </summary>
    public required string EventHubName { get; set; }

    /// <summary>
    /// Gets or sets the sequence number of the sent event.
    /// Only available when sending a single event.
    /// </summary>
    public long? SequenceNumber { get; set; }

    /// <summary>
    /// Gets or sets the partition ID that received the event (if assigned).
    /// </summary>
    public string? PartitionId { get; set; }

    /// <summary>
    /// Gets or sets the offset position of the sent event in the partition.
    /// </summary>
    public string? Offset { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the result was generated.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static EventHubSendResult Succeeded(
        string namespaceName,
        string eventHubName,
        string message,
        long? sequenceNumber = null,
        string? partitionId = null,
        string? offset = null)
    {
        // SequenceNumber, PartitionId and Offset are each optional. They are set only when the
        // sender could report them; per the property notes, the sequence number applies only to a
        // single-event send.
        return new EventHubSendResult
        {
            Success = true,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            SequenceNumber = sequenceNumber,
            PartitionId = partitionId,
            Offset = offset
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static EventHubSendResult Failed(
        string namespaceName,
        string eventHubName,
        string message,
        string? errorMessage = null)
    {
        // No position data is kept on failure. The namespace and hub names are still set because
        // they are required members.
        return new EventHubSendResult
        {
            Success = false,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
