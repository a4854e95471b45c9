/*
 * Wires the composed-markdown export into dependency injection. The lookup and the tool service
 * are registered as scoped, so each scope gets its own instances, and the MCP server builder
 * exposes the tool class.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Features.ArticleExport.Application;
using Gallerel.Core.McpServer.Features.ArticleExport.Presentation;
using Gallerel.Core.McpServer.Features.ArticleExport.Infrastructure;

namespace Gallerel.Core.McpServer.Features.ArticleExport;

/// <summary>
/// Self-contained registration for the composed-markdown export tool.
/// </summary>
public static class ArticleExportFeatureRegistration
{
    /// <summary>
    /// Returns the same collection, so calls can be chained onto other registrations.
    /// </summary>
    public static IServiceCollection AddArticleExportFeature(this IServiceCollection services)
    {
        services.AddScoped<IArticleExportLookup, ManagerArticleExportLookup>();
        services.AddScoped<IArticleMarkdownToolService, ArticleMarkdownToolService>();

        services.AddMcpServer().WithTools<ArticleExportTools>();

        return services;
    }
}
