using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.EndPoints.Application;
using Gallerel.Core.McpServer.Features.EndPoints.Presentation;

namespace Gallerel.Core.McpServer.Features.EndPoints;

/// <summary>
/// Extension methods for registering the EndPoints feature with MCP server.
/// </summary>
public static class EndPointFeatureRegistration
{
    /// <summary>
    /// Registers EndPoint services and tools.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <returns>Service collection for chaining.</returns>
    public static IServiceCollection AddEndPointFeature(this IServiceCollection services)
    {
        // The concrete service is registered first so the interface resolves to the same scoped
        // instance within one request instead of creating a second one.
        services.AddScoped<EndPointService>();
        services.AddScoped<IEndPointService>(sp => sp.GetRequiredService<EndPointService>());

        // Tool classes are attached to the shared MCP server builder; the authorization policy on
        // EndPointTools applies to every tool it exposes.
        services.AddMcpServer()
            .WithTools<EndPointTools>();

        return services;
    }
}
