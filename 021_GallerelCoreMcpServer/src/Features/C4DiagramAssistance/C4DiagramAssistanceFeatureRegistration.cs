/*
 * Registers the C4 diagram assistance slice. It reads the GallerelConfig connection string once,
 * then wires the database-backed repository and suppression store, an impact store, the two domain
 * services built from them, the tool service and the MCP tool class.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;
using Gallerel.Core.McpServer.Features.C4DiagramAssistance.Presentation;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance;

/// <summary>
/// Dependency-injection registration for the C4DiagramAssistance MCP feature slice.
/// </summary>
public static class C4DiagramAssistanceFeatureRegistration
{
    /// <summary>
    /// Registers the C4 Diagram Assistance feature slice: the application tool service that wraps
    /// <see cref="IC4DiagramAssistanceService"/> plus the MCP tool registrations under the
    /// <c>c4-diagrams</c> group.
    /// </summary>
    public static IServiceCollection AddC4DiagramAssistanceFeature(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        var configurationConnectionString = configuration.GetConnectionString("GallerelConfig");

        // Fails at startup rather than on the first tool call; a string of only whitespace counts
        // as missing.
        if (string.IsNullOrWhiteSpace(configurationConnectionString))
        {
            throw new InvalidOperationException(
                "Connection string for 'GallerelConfig' is not configured. " +
                "C4 diagram assistance tools require access to the Gallerel configuration database.");
        }

        // Scoped factories capture the validated connection string, so each scope builds a new
        // repository against the same database.
        services.AddScoped<IC4DiagramService>(_ =>
            new C4DiagramRepository(configurationConnectionString, "mcp-server"));

        services.AddScoped<IC4DiagramAssistanceSuppressionStore>(_ =>
            new C4DiagramAssistanceSuppressionStore(configurationConnectionString, "mcp-server"));

        // This is a singleton: one instance is created here and shared by every scope, so impact
        // records outlive individual requests.
        services.AddSingleton<IC4DiagramAssistanceImpactStore>(new InMemoryC4DiagramAssistanceImpactStore());

        // Resolving from sp gives both domain services the same scoped repository instance within
        // one scope.
        services.AddScoped<IC4DiagramAssistanceService>(sp =>
            new C4DiagramAssistanceService(
                sp.GetRequiredService<IC4DiagramService>(),
                sp.GetRequiredService<IC4DiagramAssistanceSuppressionStore>()));

        services.AddScoped<IC4DiagramAssistanceImpactService>(sp =>
            new C4DiagramAssistanceImpactService(
                sp.GetRequiredService<IC4DiagramService>(),
                sp.GetRequiredService<IC4DiagramAssistanceImpactStore>()));

        services.AddScoped<IC4DiagramAssistanceToolService, C4DiagramAssistanceToolService>();

        // Adds C4DiagramAssistanceTools to the MCP server's tools; its constructor takes the
        // scoped tool service registered above.
        services.AddMcpServer()
            .WithTools<C4DiagramAssistanceTools>();

        return services;
    }
}
