namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents RabbitMQ broker/cluster overview data.
/// </summary>
/// <param name="ClusterName">The RabbitMQ cluster name.</param>
/// <param name="ClusterNodes">All nodes reported by the overview API.</param>
/// <param name="ActiveNodes">The nodes that responded successfully during the latest cycle.</param>
/// <param name="RabbitMqVersion">The RabbitMQ version reported by the broker.</param>
/// <param name="LogText">Optional bounded and redacted plain text log excerpt.</param>
public sealed record RabbitMqBrokerSnapshot(
    string ClusterName,
    IReadOnlyList<string> ClusterNodes,
    IReadOnlyList<string> ActiveNodes,
    string RabbitMqVersion,
    string? LogText = null);
