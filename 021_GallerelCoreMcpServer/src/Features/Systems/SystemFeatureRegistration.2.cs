/*
 * Registers SystemService as a scoped service and adds the MCP server with the SystemTools tools,
 * so a host builds the feature with one AddSystemFeature call.
 */
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Systems.Application;
using Gallerel.Core.McpServer.Features.Systems.Presentation;

namespace Gallerel.Core.McpServer.Features.Systems;

/// <summary>
/// Registers the Systems feature's service and MCP tools.
/// </summary>
public static class SystemFeatureRegistration
{
    public static IServiceCollection AddSystemFeature(
        this IServiceCollection services)
    {
        services.AddScoped<SystemService>();
        // The interface is forwarded to the concrete registration, so both resolve to the same
        // instance within a scope.
        services.AddScoped<ISystemService>(sp =>
            sp.GetRequiredService<SystemService>());

        services.AddMcpServer().WithTools<SystemTools>();

        return services;
    }
}
