/*
 * Registers the MessageType feature with dependency injection. One scoped MessageTypeService
 * serves both its concrete type and IMessageTypeService, and MessageTypeTools is exposed as MCP
 * server tools.
 */
using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Features.MessageTypes.Application;
using Gallerel.Core.McpServer.Features.MessageTypes.Presentation;

namespace Gallerel.Core.McpServer.Features.MessageTypes;

public static class MessageTypeFeatureRegistration
{
    /// <summary>
    /// Registers MessageType application services and MCP tools.
    /// </summary>
    public static IServiceCollection AddMessageTypeFeature(this IServiceCollection services)
    {
        services.AddScoped<MessageTypeService>();
        // Resolving through the concrete registration makes the interface and class share one
        // instance per scope.
        services.AddScoped<Gallerel.Core.McpServer.Abstractions.IMessageTypeService>(sp => sp.GetRequiredService<MessageTypeService>());

        services.AddMcpServer().WithTools<MessageTypeTools>();

        return services;
    }
}
