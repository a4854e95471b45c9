/*
 * Immutable records hold RabbitMQ monitoring results: a queue's state with its applied quota, and
 * entries for queues or disk nodes marked missing, each with limits and an evaluation type.
 */
namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// OldestMessageAge and Metadata may be null, and Metadata defaults to null when omitted.
/// </summary>
public sealed record RabbitMqQueueSnapshot(
    string Name,
    string VirtualHost,
    bool Durable,
    bool AutoDelete,
    long Messages,
    TimeSpan? OldestMessageAge,
    RabbitMqQueueQuotaSnapshot AppliedQuota,
    IReadOnlyDictionary<string, object>? Metadata = null);

/// <summary>
/// The limits are required, while the quotas and time spans are nullable, so a snapshot may carry
/// either, both or neither.
/// </summary>
public sealed record RabbitMqQueueQuotaSnapshot(
    Settings.EvaluationType EvaluationType,
    int WarningLimit,
    int ErrorLimit,
    int? WarningQuota,
    int? ErrorQuota,
    TimeSpan? WarningTimeSpan,
    TimeSpan? ErrorTimeSpan);

public sealed record RabbitMqMissingQueueSnapshot(
    string VirtualHost,
    string Name,
    RabbitMqQueueQuotaSnapshot AppliedQuota,
    string? Description = null);

public sealed record RabbitMqMissingDiskSnapshot(
    string NodeName,
    int WarningLimit,
    int ErrorLimit,
    Settings.EvaluationType EvaluationType,
    string? Description = null);
