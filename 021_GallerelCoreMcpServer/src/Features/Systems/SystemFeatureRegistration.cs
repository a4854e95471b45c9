/*
 * Registers the system feature's service under both its class and its interface, and adds its tool
 * class to the MCP server.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Systems.Application;
using Gallerel.Core.McpServer.Features.Systems.Presentation;

namespace Gallerel.Core.McpServer.Features.Systems;

/// <summary>Registers the system vertical slice: the service, its interface, and its MCP tool class.</summary>
public static class SystemFeatureRegistration
{
    public static IServiceCollection AddSystemFeature(this IServiceCollection services)
    {
        services.AddScoped<SystemService>();
        // Forwarding to the concrete registration makes both types resolve to one instance per
        // scope rather than two.
        services.AddScoped<ISystemService>(sp => sp.GetRequiredService<SystemService>());

        services.AddMcpServer().WithTools<SystemTools>();

        return services;
    }
}
