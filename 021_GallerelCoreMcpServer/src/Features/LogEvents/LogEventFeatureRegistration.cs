/*
 * Registers the log-event feature: LogEventService as the scoped ILogEventService, and
 * LogEventTools as MCP server tools. Returns the same collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.LogEvents.Application;
using Gallerel.Core.McpServer.Features.LogEvents.Presentation;

namespace Gallerel.Core.McpServer.Features.LogEvents;

public static class LogEventFeatureRegistration
{
    public static IServiceCollection AddLogEventFeature(this IServiceCollection services)
    {
        services.AddScoped<ILogEventService, LogEventService>();

        services.AddMcpServer().WithTools<LogEventTools>();

        return services;
    }
}
