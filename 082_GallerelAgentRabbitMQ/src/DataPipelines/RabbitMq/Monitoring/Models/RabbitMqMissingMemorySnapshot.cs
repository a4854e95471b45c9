using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Per-node memory limits, quotas and evaluation type.
/// </summary>
public sealed record RabbitMqMissingMemorySnapshot(
    string NodeName,
    int WarningLimit,
    int ErrorLimit,
    int? WarningQuota,
    int? ErrorQuota,
    EvaluationType EvaluationType,
    string? Description = null);
