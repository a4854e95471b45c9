/*
 * Wires the Articles feature into dependency injection: scoped application services, the write
 * store, the reference validator and the lifecycle service, plus the MCP tool classes that expose
 * them.
 */
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Core.McpServer.Features.Articles.Presentation;

namespace Gallerel.Core.McpServer.Features.Articles;

/// <summary>
/// Service registration for the Articles (knowledge base) feature (FR-6.2).
/// </summary>
public static class ArticleFeatureRegistration
{
    /// <summary>Registers Articles feature services and MCP tools.</summary>
    public static IServiceCollection AddArticleFeature(this IServiceCollection services)
    {
        services.AddScoped<ArticleService>();
        // Resolves the interface through the concrete registration, so within one scope both names
        // yield the same ArticleService instance rather than two.
        services.AddScoped<IArticleService>(sp => sp.GetRequiredService<ArticleService>());

        services.AddScoped<IArticleWriteStore, ManagerArticleWriteStore>();
        services.AddScoped<IArticleReferenceValidator, ArticleReferenceValidator>();
        services.AddScoped<IArticleWriteService, ArticleWriteService>();
        services.AddScoped<IArticleLifecycleToolService, ArticleLifecycleToolService>();

        services.AddMcpServer()
            .WithTools<ArticleTools>()
            .WithTools<ArticleWriteTools>()
            .WithTools<ArticleLifecycleTools>()
            .WithTools<ContentSearchTools>();

        // Returning the collection lets callers chain further registrations.
        return services;
    }
}
