using Microsoft.Extensions.Diagnostics.HealthChecks;
using Gallerel.Core.McpServer.Features.Health.Presentation;
using Gallerel.Core.McpServer.Services.Health;

namespace Gallerel.Core.McpServer.Features.Health;

/// <summary>
/// Extension methods for registering the Health feature with MCP server.
/// </summary>
public static class HealthFeatureRegistration
{
    /// <summary>
    /// Registers Health services and tools.
    /// Configures ASP.NET Core health checks for process, database, and configuration monitoring.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <returns>Service collection for chaining.</returns>
    public static IServiceCollection AddHealthFeature(this IServiceCollection services)
    {
        // The three names become the entry keys in the health report, so renaming one changes what
        // the Health tool reports as a component name.
        services.AddHealthChecks()
            .AddCheck<ProcessHealthCheck>("process")
            .AddCheck<DatabaseHealthCheck>("db")
            .AddCheck<ConfigHealthCheck>("config");

        // AddMcpServer is also called by other features, so each registration adds its own tools
        // to the same server builder.
        services.AddMcpServer()
            .WithTools<HealthTools>();

        return services;
    }
}
