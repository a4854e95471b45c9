using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.MonitorViews.Application;
using Gallerel.Core.McpServer.Features.MonitorViews.Presentation;

namespace Gallerel.Core.McpServer.Features.MonitorViews;

/// <summary>
/// Registration helper for the MonitorViews Feature Slice.
/// Registers services and MCP tools for monitor view queries.
/// </summary>
public static class MonitorViewFeatureRegistration
{
    public static IServiceCollection AddMonitorViewFeature(this IServiceCollection services)
    {
        // Register Application layer (concrete + interface).
        services.AddScoped<MonitorViewService>();
        // Resolving through the concrete registration shares that instance instead of creating a
        // second one.
        services.AddScoped<IMonitorViewService>(sp => sp.GetRequiredService<MonitorViewService>());

        // Register MCP tools group.
        services.AddMcpServer().WithTools<MonitorViewTools>();

        return services;
    }
}
