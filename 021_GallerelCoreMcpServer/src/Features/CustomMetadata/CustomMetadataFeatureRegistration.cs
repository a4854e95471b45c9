#nullable enable

using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.CustomMetadata.Application;
using Gallerel.Core.McpServer.Features.CustomMetadata.Presentation;

namespace Gallerel.Core.McpServer.Features.CustomMetadata;

/// <summary>
/// DI registration for the custom-metadata feature: the use-case service (plus its
/// <see cref="ICustomMetadataService"/> view) and the thin MCP tool adapter.
/// </summary>
public static class CustomMetadataFeatureRegistration
{
    /// <summary>
    /// Registers <see cref="CustomMetadataService"/> (also exposed as
    /// <see cref="ICustomMetadataService"/>) together with the MCP tool adapter.
    /// </summary>
    public static IServiceCollection AddCustomMetadataFeature(this IServiceCollection services)
    {
        // The concrete service is registered once and the interface resolves that same scoped
        // instance, so both share one object per scope.
        services.AddScoped<CustomMetadataService>();
        services.AddScoped<ICustomMetadataService>(sp => sp.GetRequiredService<CustomMetadataService>());

        // AddMcpServer runs on each call to this method; tools are added to the MCP server builder
        // rather than as plain services.
        services.AddMcpServer().WithTools<CustomMetadataTools>();

        return services;
    }
}
