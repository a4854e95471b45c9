/*
 * Wires the log view feature into dependency injection and exposes its tools on the MCP server.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.LogViews.Application;
using Gallerel.Core.McpServer.Features.LogViews.Presentation;

namespace Gallerel.Core.McpServer.Features.LogViews;

public static class LogViewFeatureRegistration
{
    public static IServiceCollection AddLogViewFeature(this IServiceCollection services)
    {
        services.AddScoped<LogViewService>();
        // Resolving through the concrete registration makes both types share one instance per
        // scope.
        services.AddScoped<ILogViewService>(sp => sp.GetRequiredService<LogViewService>());
        services.AddMcpServer().WithTools<LogViewTools>();
        return services;
    }
}
