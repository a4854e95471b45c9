namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;

/// <summary>
/// Represents a message consumed from an Azure Service Bus queue, along with
/// the actions needed to acknowledge, dead–letter, or “backout” it.
/// </summary>
public class ServiceBusQueueMessageType
{
    /// <summary>The raw message text.</summary>
    public string? Body { get; set; }

    /// <summary>A unique, strictly increasing number assigned by Service Bus when the message is sent.</summary>
    public long SequenceNumber { get; set; }

    /// <summary>The time the message was placed on the queue.</summary>
    public DateTimeOffset EnqueuedTime { get; set; }

    /// <summary>Completes the message (removing it from the queue).</summary>
    public Func<CancellationToken, Task> CompleteAsync { get; set; } = _ => Task.CompletedTask;

    /// <summary>Dead-letters the message (moving it to the queue’s dead-letter sub-queue).</summary>
    public Func<CancellationToken, Task> DeadLetterAsync { get; set; } = _ => Task.CompletedTask;

    /// <summary>
    /// Abandons the message and moves it to a designated “backout” queue,
    /// if one is configured; otherwise null.
    /// </summary>
    public Func<CancellationToken, Task>? BackoutAsync { get; set; }
}
