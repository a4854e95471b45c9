/*
 * Registers the BPM feature: a scoped service reachable by its concrete type and by its interface,
 * and BpmTools as MCP server tools.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Features.Bpms.Application;
using Gallerel.Core.McpServer.Features.Bpms.Presentation;

namespace Gallerel.Core.McpServer.Features.Bpms;

/// <summary>
/// DI registration for the BPMs vertical feature slice.
/// </summary>
public static class BpmFeatureRegistration
{
    /// <summary>
    /// Adds the BPMs feature: BpmService implementation + MCP tools.
    /// </summary>
    public static IServiceCollection AddBpmFeature(this IServiceCollection services)
    {
        services.AddScoped<BpmService>();
        // Resolving through the concrete registration makes both service types return the same
        // object within one scope.
        services.AddScoped<Abstractions.IBpmService>(sp => sp.GetRequiredService<BpmService>());

        services.AddMcpServer()
            .WithTools<BpmTools>();

        return services;
    }
}
