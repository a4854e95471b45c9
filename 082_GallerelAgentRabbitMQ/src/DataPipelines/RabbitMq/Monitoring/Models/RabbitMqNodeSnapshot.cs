namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents RabbitMQ node diagnostics.
/// </summary>
public sealed record RabbitMqNodeSnapshot(
    string Name,
    RabbitMqDiskSnapshot Disk,
    RabbitMqMemorySnapshot Memory,
    int? Port = null,
    string? ClusterName = null);

/// <summary>
/// Represents disk diagnostics for a RabbitMQ node.
/// </summary>
public sealed record RabbitMqDiskSnapshot(long FreeBytes, long LimitBytes, long AlarmThresholdBytes);

/// <summary>
/// Represents memory diagnostics for a RabbitMQ node.
/// </summary>
public sealed record RabbitMqMemorySnapshot(long UsedBytes, long LimitBytes, long AlarmThresholdBytes);
