namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents RabbitMqSourceType
/// </summary>
public enum RabbitMqSourceType
{
    /// <summary>
    /// Represents a Node source
    /// </summary>
    Node = 1,
    /// <summary>
    /// Represents a Broker source
    /// </summary>
    Broker = 2,
    /// <summary>
    /// Represents a Queue source
    /// </summary>
    Queue = 3,
    /// <summary>
    /// Represents a Disk source
    /// </summary>
    Disk = 4,
    /// <summary>
    /// Represents a Memory source
    /// </summary>
    Memory = 5,
}
