using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Services.Application;

namespace Gallerel.Core.McpServer.Features.Services;

/// <summary>
/// Registers Service feature services and MCP tools.
/// </summary>
public static class ServiceFeatureRegistration
{

    /// <summary>
    /// Registers Service feature services, handlers, and MCP tools.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddServiceFeature(this IServiceCollection services)
    {
        // Register concrete implementation
        _ = services.AddScoped<ServiceService>();

        // Bridge interface to concrete
        _ = services.AddScoped<IServiceService>(sp => sp.GetRequiredService<ServiceService>());

        // Tools
        _ = services
            .AddMcpServer()
            .WithTools<Presentation.ServiceTools>();

        // Both registrations are scoped, and the interface resolves through the concrete type, so
        // within one scope IServiceService and ServiceService are the same instance.
        return services;
    }
}
