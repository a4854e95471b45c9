/*
 * Registers the documentation health and change impact services and their MCP tools. Both managers
 * are created per scope with the GallerelConfig connection string and the acting user of that
 * scope. Registration fails at startup if the connection string is missing.
 */
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Features.DocumentationHealth.Application;
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth;

public static class DocumentationHealthFeatureRegistration
{
    public static IServiceCollection AddDocumentationHealthFeature(
        this IServiceCollection services, IConfiguration configuration)
    {
        var connectionString = configuration.GetConnectionString("GallerelConfig");
        // The check runs while services are registered, so a missing setting fails at startup and
        // not on the first tool call.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                "Connection string for 'GallerelConfig' is not configured. The Documentation Health tool requires access to the Gallerel configuration database.");
        }

        // The factory runs per scope, so each request's manager carries the user resolved for that
        // request.
        services.AddScoped(sp => new DocumentationHealthManager(
            connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped<IDocumentationHealthSource, ManagerDocumentationHealthSource>();
        services.AddScoped<IDocumentationHealthToolService, DocumentationHealthToolService>();

        services.AddScoped(sp => new ArticleImpactManager(
            connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped<IChangeImpactSource, ManagerChangeImpactSource>();
        services.AddScoped<IChangeImpactToolService, ChangeImpactToolService>();

        // The tool class is picked up from this call; its constructor dependencies are the scoped
        // services registered above.
        services.AddMcpServer()
            .WithTools<Presentation.DocumentationHealthTools>();

        return services;
    }
}
