using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Sources.Application;
using Gallerel.Core.McpServer.Features.Sources.Presentation;

namespace Gallerel.Core.McpServer.Features.Sources;

/// <summary>
/// Central registration entry-point for the Sources feature slice.
/// <para>
/// Follows the <b>Registration pattern</b>:
/// each feature slice owns its own <c>AddXxxFeature()</c> extension method so that
/// adding a new tool never requires touching <c>Program.cs</c>.
/// </para>
/// </summary>
public static class SourceFeatureRegistration
{
    /// <summary>
    /// Registers the <see cref="SourceService"/> and all source-related MCP tools.
    /// </summary>
    /// <param name="services">The application service collection.</param>
    /// <returns>The same service collection for fluent chaining.</returns>
    public static IServiceCollection AddSourceFeature(this IServiceCollection services)
    {
        // The concrete type is registered itself so the interface registration below resolves the
        // same scoped instance, one per scope, whether callers ask for SourceService or
        // ISourceService.
        services.AddScoped(typeof(SourceService));
        // Resolving through the concrete registration avoids creating a second SourceService
        // inside one scope.
        services.AddScoped<ISourceService>(sp => sp.GetRequiredService<SourceService>());
        // WithTools<SourceTools>() registers the [McpServerTool] methods of SourceTools.
        services.AddMcpServer().WithTools<SourceTools>();
        return services;
    }
}
