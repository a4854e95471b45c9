/*
 * Holds one named check's outcome as an immutable record with a status, optional message and
 * optional data; each factory fixes the status.
 */
namespace Gallerel.Core.McpServer.Abstractions.Health;

public sealed record HealthCheckResult(string Name, HealthCheckStatus Status, string? Message = null, object? Data = null)
{
    /// <summary>
    /// Message is always null here, so a healthy result from this factory carries no text.
    /// </summary>
    public static HealthCheckResult Healthy(string name, object? data = null) => new(name, HealthCheckStatus.Healthy, null, data);

    public static HealthCheckResult Degraded(string name, string? message = null, object? data = null) => new(name, HealthCheckStatus.Degraded, message, data);

    public static HealthCheckResult Unhealthy(string name, string? message = null, object? data = null) => new(name, HealthCheckStatus.Unhealthy, message, data);

    /// <summary>
    /// Takes no data argument, so Data stays null.
    /// </summary>
    public static HealthCheckResult Skipped(string name, string? message = null) => new(name, HealthCheckStatus.Skipped, message);
}
