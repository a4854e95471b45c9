using Microsoft.Extensions.DependencyInjection;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Contracts.Application;
using Gallerel.Core.McpServer.Features.Contracts.Presentation;

namespace Gallerel.Core.McpServer.Features.Contracts;

/// <summary>
/// Extension methods for registering Contract feature services and MCP tools.
/// </summary>
public static class ContractFeatureRegistration
{
    /// <summary>
    /// Registers all Contract feature services (application layer + MCP tools).
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddContractFeature(this IServiceCollection services)
    {
        // Application layer
        services.AddScoped<ContractService>();
        // Resolving through the concrete registration makes both service types share one instance
        // per scope instead of creating two.
        services.AddScoped<IContractService>(sp => sp.GetRequiredService<ContractService>());

        // MCP tools
        services.AddMcpServer().WithTools<ContractTools>();

        // AddMcpServer is called again by each feature, so registration must stay safe to repeat
        // alongside other features.
        return services; // Return for chaining
    }
}
