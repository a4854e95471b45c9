/*
 * Wires the BPM feature into dependency injection and exposes its tools on the MCP server.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;

namespace Gallerel.Core.McpServer.Features.Bpms;

/// <summary>
/// Service registration for the BPMs feature.
/// </summary>
public static class BpmFeatureRegistration
{
    public static IServiceCollection AddBpmFeature(this IServiceCollection services)
    {
        services.AddScoped<Application.BpmService>();
        // The interface resolves to the same scoped BpmService instance within a scope.
        services.AddScoped<IBpmService>(sp => sp.GetRequiredService<Application.BpmService>());
        services.AddMcpServer().WithTools<Presentation.BpmTools>();

        return services;
    }
}
