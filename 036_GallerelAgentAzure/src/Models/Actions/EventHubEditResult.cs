namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of an Event Hub edit operation.
/// </summary>
public class EventHubEditResult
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
    /// Gets or sets whether the Event Hub entity is enabled after update.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the FlowWarningTimeSpan after update.
    /// </summary>
    public string? FlowWarningTimeSpan { get; set; }

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static EventHubEditResult Succeeded(
        string namespaceName,
        string eventHubName,
        string message,
        bool enabled,
        string flowWarningTimeSpan)
    {
        // Enabled and FlowWarningTimeSpan are required arguments here, so a success result always
        // reports both post-update values. FlowWarningTimeSpan is carried as a string exactly as
        // supplied.
        return new EventHubEditResult
        {
            Success = true,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            Enabled = enabled,
            FlowWarningTimeSpan = flowWarningTimeSpan
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static EventHubEditResult Failed(
        string namespaceName,
        string eventHubName,
        string message,
        string? errorMessage = null)
    {
        // Enabled keeps its default of false on failure. That value is not the hub's actual state,
        // so read it only when Success is true.
        return new EventHubEditResult
        {
            Success = false,
            NamespaceName = namespaceName,
            EventHubName = eventHubName,
            Message = message,
            ErrorMessage = errorMessage
        };
    }
}
