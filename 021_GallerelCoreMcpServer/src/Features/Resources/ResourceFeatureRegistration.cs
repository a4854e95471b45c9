namespace Gallerel.Core.McpServer.Features.Resources;

using Abstractions;
using Application;

using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Extension methods for registering the Resources feature with the dependency injection container.
/// </summary>
public static class ResourceFeatureRegistration
{
    /// <summary>
    /// Registers resource-related services and MCP tools with the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to register services into.</param>
    /// <returns>The service collection for method chaining.</returns>
    public static IServiceCollection AddResourceFeature(this IServiceCollection services)
    {
        // Register Application Service implementation
        services.AddScoped<ResourceService>();

        // Register as Abstractions interface delegating to Application implementation
        services.AddScoped<IResourceService>(sp => sp.GetRequiredService<ResourceService>());

        // Register MCP tools for this feature
        services.AddMcpServer()
            .WithTools<Presentation.ResourceTools>();

        // Returning the same collection lets feature registrations chain. The concrete class is
        // registered as scoped, and the interface resolves to that same instance within a scope.
        return services;
    }
}
