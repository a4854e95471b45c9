/*
 * Wires the monitor-view slice into dependency injection: one MonitorViewService per scope, plus
 * MonitorViewTools registered as MCP server tools.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.MonitorViews.Application;
using Gallerel.Core.McpServer.Features.MonitorViews.Presentation;

namespace Gallerel.Core.McpServer.Features.MonitorViews;

/// <summary>
/// Registration for the MonitorViews vertical slice.
/// </summary>
public static class MonitorViewFeatureRegistration
{
    /// <summary>
    /// Adds application services and MCP tools for monitor views.
    /// </summary>
    public static IServiceCollection AddMonitorViewFeature(this IServiceCollection services)
    {
        services.AddScoped<MonitorViewService>();
        // The interface resolves to the scoped concrete instance, so within one scope both
        // registrations return the same object.
        services.AddScoped<IMonitorViewService>(sp => sp.GetRequiredService<MonitorViewService>());

        services.AddMcpServer().WithTools<MonitorViewTools>();

        return services;
    }
}
