/*
 * Wires categories into the container as a scoped service behind its interface, and adds the
 * category tools to the MCP server.
 */
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Categories.Application;
using Gallerel.Core.McpServer.Features.Categories.Presentation;

using ModelContextProtocol;

namespace Gallerel.Core.McpServer.Features.Categories;

public static class CategoryFeatureRegistration
{
    public static IServiceCollection AddCategoryFeature(this IServiceCollection services)
    {
        services.AddScoped<CategoryService>();
        // Resolving through the concrete registration gives both types one shared instance per
        // scope.
        services.AddScoped<ICategoryService>(sp => sp.GetRequiredService<CategoryService>());

        services.AddMcpServer()
          .WithTools<CategoryTools>();

        return services;
    }
}
