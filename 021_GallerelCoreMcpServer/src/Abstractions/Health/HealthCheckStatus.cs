/*
 * Names the four severity levels a health check can report.
 */
namespace Gallerel.Core.McpServer.Abstractions.Health;

/// <summary>Health severity levels.</summary>
public enum HealthCheckStatus
{
    Healthy,
    Degraded,
    Unhealthy,
    Skipped,
}
