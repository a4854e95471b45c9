/*
 * Wires the documentation generation feature into dependency injection: the context source and
 * tool service are scoped, and the MCP server builder gains the tool class and prompt class that
 * expose them to clients.
 */
using Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;
using Gallerel.Core.McpServer.Features.DocumentationGeneration.Presentation;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration;

/// <summary>
/// Registers the documentation generation context feature.
/// </summary>
public static class DocumentationGenerationFeatureRegistration
{
    public static IServiceCollection AddDocumentationGenerationFeature(this IServiceCollection services)
    {
        // The tool class depends on the service interface, which in turn gets this source, so each
        // request scope gets its own chain.
        services.AddScoped<IDocumentationContextSource, ManagerDocumentationContextSource>();
        services.AddScoped<IDocumentationContextToolService, DocumentationContextToolService>();

        // Tools and prompts become visible to MCP clients only through this builder registration.
        services
            .AddMcpServer()
            .WithTools<DocumentationGenerationTools>()
            .WithPrompts<DocumentationPrompts>();

        return services;
    }
}
