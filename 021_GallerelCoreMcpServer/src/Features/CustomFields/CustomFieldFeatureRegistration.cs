/*
 * Registers the custom-field feature in DI: a scoped CustomFieldService, its interface mapped to
 * that same instance, and CustomFieldTools added to the MCP server.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.CustomFields.Application;
using Gallerel.Core.McpServer.Features.CustomFields.Presentation;

namespace Gallerel.Core.McpServer.Features.CustomFields;

public static class CustomFieldFeatureRegistration
{
    public static IServiceCollection AddCustomFieldFeature(this IServiceCollection services)
    {
        services.AddScoped<CustomFieldService>();
        // Forwarding to the concrete registration gives one shared instance per scope instead of
        // two.
        services.AddScoped<ICustomFieldService>(sp => sp.GetRequiredService<CustomFieldService>());

        services.AddMcpServer().WithTools<CustomFieldTools>();
        return services;
    }
}
