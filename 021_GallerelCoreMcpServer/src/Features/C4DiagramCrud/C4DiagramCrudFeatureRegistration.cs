/*
 * Wires the C4 diagram feature into dependency injection. It reads the GallerelConfig connection
 * string once and fails fast if it is blank. It then registers scoped repositories, and each one
 * captures that string plus the acting user taken from IActingUserAccessor when its scope resolves
 * it. Tool service interfaces are mapped to their implementations, and the MCP server is
 * registered with nine tool classes.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;
using Gallerel.Core.McpServer.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud;

/// <summary>
/// Registers the C4 diagram CRUD MCP tool feature.
/// </summary>
public static class C4DiagramCrudFeatureRegistration
{
    /// <summary>
    /// Registers the MCP server, tool types, and direct base repositories.
    /// </summary>
    /// <param name="services">The DI service collection.</param>
    /// <param name="configuration">The application configuration used to resolve the GallerelConfig database.</param>
    /// <returns>The same service collection for fluent chaining.</returns>
    public static IServiceCollection AddC4DiagramCrudFeature(this IServiceCollection services, IConfiguration configuration)
    {
        var connectionString = configuration.GetConnectionString("GallerelConfig");
        // A null, empty or whitespace-only value throws here, while services are being registered,
        // so a missing configuration stops startup instead of failing on the first tool call.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new InvalidOperationException(
                "Connection string for 'GallerelConfig' is not configured. C4 diagram CRUD tools require access to the Gallerel configuration database.");

        // ActingUser is read when a scope first resolves this service, so each repository is bound
        // to that scope's user; a singleton would be fixed to whichever user resolved it first.
        services.AddScoped<IC4DiagramService>(sp =>
            new C4DiagramRepository(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        // Registered under its concrete type, so consumers must depend on the class itself rather
        // than an interface.
        services.AddScoped(sp =>
            new C4DiagramBoundaryRepository(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp =>
            new C4DiagramNodeRepository(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped(sp =>
            new CustomMetaDataManager(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped<IC4DiagramCrudToolService, C4DiagramCrudToolService>();
        services.AddScoped(sp =>
            new C4DiagramSets(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped<IC4DiagramSetToolService, C4DiagramSetToolService>();
        // Article-link surface for MCP clients.
        services.AddScoped<IC4DiagramNodeArticlesRepository>(sp =>
            new C4DiagramNodeArticlesRepository(connectionString, sp.GetRequiredService<IActingUserAccessor>().ActingUser));
        services.AddScoped<IC4NodeArticleLinkToolService, C4NodeArticleLinkToolService>();

        // Each WithTools call exposes the attributed methods of one class as MCP tools; a tool
        // class left out of this chain is never offered to clients.
        services.AddMcpServer()
            .WithTools<C4DiagramCrudTools>()
            .WithTools<C4DiagramCloneTools>()
            .WithTools<C4DiagramBoundaryTools>()
            .WithTools<C4DiagramNodeTools>()
            .WithTools<C4DiagramConnectorTools>()
            .WithTools<C4DiagramTagTools>()
            .WithTools<C4DiagramMetadataTools>()
            .WithTools<C4DiagramSetTools>()
            .WithTools<C4NodeArticleLinkTools>();

        return services;
    }
}
