namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Event Hub details operation.
/// </summary>
public class EventHubDetailsResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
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
    /// Gets or sets the number of partitions configured for the Event Hub.
    /// </summary>
    public int? PartitionCount { get; set; }

    /// <summary>
    /// Gets or sets the partition IDs as a list.
    /// </summary>
    public List<string> PartitionIds { get; set; } = [];

    /// <summary>
    /// Gets or sets the message retention period in days.
    /// </summary>
    public long? MessageRetentionInDays { get; set; }

    /// <summary>
    /// Gets or sets the status of the Event Hub.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the number of consumer groups.
    /// </summary>
    public int? ConsumerGroupCount { get; set; }

    /// <summary>
    /// Gets or sets the consumer groups configured for this Event Hub.
    /// </summary>
    public List<string> ConsumerGroups { get; set; } = [];

    /// <summary>
    /// Gets or sets whether the Event Hub capture is enabled.
    /// </summary>
    public bool? CaptureEnabled { get; set; }

    /// <summary>
    /// Gets or sets the storage destination for captured events.
    /// </summary>
    public string? CaptureDestination { get; set; }

    /// <summary>
    /// Gets or sets the creation timestamp (UTC).
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last modification timestamp (UTC).
    /// </summary>
    public DateTimeOffset? UpdatedAtUtc { get; set; }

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
    public static EventHubDetailsResult Succeeded(
        string namespaceName,
        string eventHubName,
        string message,
        int? partitionCount = null,
        List<string>? partitionIds = null,
        long? messageRetentionInDays = null,
        string? status = null,
        int? consumerGroupCount = null,
        List<string>? consumerGroups = null,
        bool? captureEnabled = null,
        string? captureDestination = null,
        DateTimeOffset? createdAtUtc = null,
        DateTimeOffset? updatedAtUtc = null)
    {
        // Null partitionIds and null consumerGroups become empty lists. PartitionCount and
        // ConsumerGroupCount are stored separately and are not checked against the list lengths,
        // so the two can disagree.
        return new EventHubDetailsResult
        {
            Success = true,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            PartitionCount = partitionCount,
            PartitionIds = partitionIds ?? [],
            MessageRetentionInDays = messageRetentionInDays,
            Status = status,
            ConsumerGroupCount = consumerGroupCount,
            ConsumerGroups = consumerGroups ?? [],
            CaptureEnabled = captureEnabled,
            CaptureDestination = captureDestination,
            CreatedAtUtc = createdAtUtc,
            UpdatedAtUtc = updatedAtUtc
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static EventHubDetailsResult Failed(
        string namespaceName,
        string eventHubName,
        string message,
        string? errorMessage = null)
    {
        // Status stays null on failure, so IsActive is false. Only the names, message and error
        // text are set.
        return new EventHubDetailsResult
        {
            Success = false,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }

    // ==================== Derived Metrics ====================

    /// <summary>
    /// Gets whether the Event Hub is in an active state.
    /// </summary>
    public bool IsActive => string.Equals(Status, "Active", StringComparison.OrdinalIgnoreCase);
}
