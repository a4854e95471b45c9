namespace Gallerel.Core.McpServer.Features.Integrations;

using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Integrations.Application;
using Gallerel.Core.McpServer.Features.Integrations.Presentation;

/// <summary>
/// Registration helper for the Integrations bounded context.
/// </summary>
public static class IntegrationFeatureRegistration
{
  /// <summary>
  /// Registers all services and tools required for Integrations feature.
  /// </summary>
  public static IServiceCollection AddIntegrationFeature(this IServiceCollection services)
  {
    // The concrete service is registered once and the interface resolves to that same instance, so
    // both names share one object within a scope.
    services.AddScoped<IntegrationService>();
    services.AddScoped<IIntegrationService>(sp => sp.GetRequiredService<IntegrationService>());
    // Exposes the integration tools through the MCP server; they resolve IIntegrationService per
    // scope.
    services.AddMcpServer().WithTools<IntegrationTools>();

    return services;
  }
}
