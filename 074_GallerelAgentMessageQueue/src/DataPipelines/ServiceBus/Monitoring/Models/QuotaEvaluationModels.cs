namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Resource type for quota evaluation.
/// </summary>
public enum ServiceBusResourceType
{
    /// <summary>
    /// Queues and topics are evaluated separately because a topic's messages are counted per
    /// subscription.
    /// </summary>
    Queue,
    Topic
}

/// <summary>
/// Message type for quota evaluation (different thresholds per type).
/// </summary>
public enum ServiceBusResourceMessageType
{
    /// <summary>
    /// Each message type has its own threshold, so a dead-letter limit can differ from the
    /// active-message limit.
    /// </summary>
    Active,
    DeadLetter,
    Scheduled,
    Custom
}

/// <summary>
/// Entity status (Active, Disabled, SendDisabled, ReceiveDisabled, Unknown).
/// </summary>
public enum EntityStatus
{
    Active,
    Disabled,
    SendDisabled,
    ReceiveDisabled,
    Unknown
}
