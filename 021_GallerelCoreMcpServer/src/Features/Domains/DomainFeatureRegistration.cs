/*
 * Registers the domain feature: the domain service for dependency injection and its tool class
 * with the MCP server.
 */
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Domains.Application;
using Gallerel.Core.McpServer.Features.Domains.Presentation;

namespace Gallerel.Core.McpServer.Features.Domains;

/// <summary>
/// Domain feature: domain management tools.
/// </summary>
public static class DomainFeatureRegistration
{
    public static IServiceCollection AddDomainFeature(this IServiceCollection services)
    {
        services.AddScoped<DomainService>();
        // The interface resolves to the same scoped DomainService instance as the concrete
        // registration, so one scope shares one instance.
        services.AddScoped<IDomainService>(sp => sp.GetRequiredService<DomainService>());
        // Adds the public methods of DomainTools marked as server tools to the MCP server's tool
        // set.
        services.AddMcpServer().WithTools<DomainTools>();
        return services;
    }
}
