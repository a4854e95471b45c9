/*
 * Immutable records holding per-check health results and the report that groups them.
 */
namespace Gallerel.Core.McpServer.Abstractions.Health;

public sealed record HealthCheckDetail(
    string Name,
    HealthCheckStatus Status,
    string? Message = null,
    object? Data = null);

/// <summary>
/// The overall status is a plain string, unlike the enum status on each check.
/// </summary>
public sealed record HealthReport(
    string Status,
    DateTime TimestampUtc,
    long UptimeSeconds,
    string? AppVersion,
    IReadOnlyList<HealthCheckDetail> Checks);
