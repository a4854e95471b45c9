using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Applications.Application;
using Gallerel.Core.McpServer.Features.Applications.Presentation;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Applications;

/// <summary>
/// Self-contained DI for applications MCP tools.
/// Registers services and tools for the applications feature.
/// </summary>
public static class ApplicationFeatureRegistration
{
    /// <summary>
    /// Called once at startup and adds the MCP server together with this feature's tool class.
    /// </summary>
    public static IServiceCollection AddApplicationFeature(this IServiceCollection services)
    {
        _ = services.AddScoped<ApplicationService>();
        // The interface resolves to the same scoped instance as the concrete type, so both share
        // one object per scope.
        _ = services.AddScoped<IApplicationService>(sp => sp.GetRequiredService<ApplicationService>());

        _ = services
            .AddMcpServer()
            .WithTools<ApplicationTools>();

        return services;
    }
}
