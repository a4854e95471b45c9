namespace Gallerel.Agent.RabbitMQ.DataPipelines;

/// <summary>
/// Enumerates source kinds produced by the polling stage.
/// </summary>
public enum SourceType
{
    /// <summary>
    /// RabbitMQ node health metrics from /api/health/checks/node-is-quorum-critical.
    /// </summary>
    RabbitMqNode,
    /// <summary>
    /// RabbitMQ broker health metrics from /api/healthchecks/node.
    /// </summary>
    RabbitMqBroker,
    /// <summary>
    /// RabbitMQ all queues metrics from /api/queues?columns[]=....
    /// </summary>
    RabbitMqQueue,
    /// <summary>
    /// RabbitMQ disk metrics from /api/nodes/rabbit@{servername}?columns[]=disk_free,disk_free_limit and /api/disk_free.
    /// </summary>
    RabbitMqDisk,
    /// <summary>
    /// RabbitMQ memory metrics from /api/nodes/rabbit@{servername}?columns=%5B%22mem_limit%22%2C%22mem_used%22%5D.
    /// </summary>
    RabbitMqMemory,
    /// <summary>
    /// AI connectivity diagnostics (DNS, TCP, TLS, chat, streaming, tools, JSON) per configured endpoint.
    /// </summary>
    AIDiagnostics
}
