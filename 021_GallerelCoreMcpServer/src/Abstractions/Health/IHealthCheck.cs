/*
 * Contract for a named check that runs asynchronously and returns its result.
 */
namespace Gallerel.Core.McpServer.Abstractions.Health;

public interface IHealthCheck
{
    string Name { get; }

    System.Threading.Tasks.Task<HealthCheckResult> ExecuteAsync(System.Threading.CancellationToken ct = default);
}
