using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Features.DocumentProfiles.Application;
using Gallerel.Core.McpServer.Features.DocumentProfiles.Presentation;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles;

/// <summary>
/// Registers the Document Profiles feature: the profile store and the profile tool service.
/// </summary>
public static class DocumentProfileFeatureRegistration
{
    /// <summary>
    /// Adds Document Profile services and MCP tools to dependency injection.
    /// </summary>
    public static IServiceCollection AddDocumentProfileFeature(this IServiceCollection services)
    {
        // Both services are scoped, so each request gets its own store and tool service instances.
        services.AddScoped<IDocumentProfileStore, ManagerDocumentProfileStore>();
        services.AddScoped<IDocumentProfileToolService, DocumentProfileToolService>();
        // Every feature registration can call AddMcpServer; this one only adds its own tool type
        // to the server.
        services
            .AddMcpServer()
            .WithTools<DocumentProfileTools>();

        return services;
    }
}
