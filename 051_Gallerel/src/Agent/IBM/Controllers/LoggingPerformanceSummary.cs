namespace Gallerel.Agent.IBM.Controllers;

/// <summary>
/// Represents a snapshot of logging performance metrics at a specific point in time.
/// </summary>
public record LoggingPerformanceSummary
{
    /// <summary>
    /// Gets the total number of messages read from IBM queues.
    /// </summary>
    public long TotalMessagesRead { get; init; }

    /// <summary>
    /// Gets the total number of messages successfully logged.
    /// </summary>
    public long TotalMessagesLogged { get; init; }

    /// <summary>
    /// Gets the total number of messages that failed to be logged.
    /// </summary>
    public long TotalMessagesFailed { get; init; }

    /// <summary>
    /// Gets the total number of messages that were moved to the bad message queue.
    /// </summary>
    public long TotalMessagesMovedToBadQueue { get; init; }

    /// <summary>
    /// Gets the success rate as a percentage (0-100).
    /// </summary>
    public double SuccessRate { get; init; }

    /// <summary>
    /// Gets the rate at which messages are read from queues (messages per second).
    /// </summary>
    public double MessagesReadPerSecond { get; init; }

    /// <summary>
    /// Gets the rate at which messages are successfully logged (messages per second).
    /// </summary>
    public double MessagesLoggedPerSecond { get; init; }

    /// <summary>
    /// Gets the timestamp when this performance summary was captured (UTC).
    /// </summary>
    public DateTime Timestamp { get; init; }
}
