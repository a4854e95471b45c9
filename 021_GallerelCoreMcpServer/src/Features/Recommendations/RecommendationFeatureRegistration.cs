/*
 * Wires the recommendation feature into dependency injection: it checks the connection string
 * first, then registers the manager, context source and tool service as scoped services and adds
 * the tool class to the MCP server.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Features.Recommendations.Application;
using Gallerel.Core.McpServer.Features.Recommendations.Presentation;
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.Recommendations;

/// <summary>
/// Registers the application services and the MCP tools of the recommendation feature.
/// </summary>
public static class RecommendationFeatureRegistration
{
	/// <summary>
	/// Registers article-recommendation services and MCP tools.
	/// </summary>
	public static IServiceCollection AddRecommendationFeature(
		this IServiceCollection services,
		IConfiguration configuration)
	{
		var connectionString = configuration.GetConnectionString("GallerelConfig");
		// A missing or whitespace-only connection string throws before anything is registered, so
		// the failure shows when the feature is added, not on a tool call.
		if (string.IsNullOrWhiteSpace(connectionString))
		{
			throw new InvalidOperationException(
				"Connection string for 'GallerelConfig' is not configured. The recommendation tools require access to the Gallerel configuration database.");
		}

		// The factory runs once per scope, binding each manager to the acting user resolved in
		// that scope.
		services.AddScoped(sp => new ArticleRecommendationManager(
			connectionString,
			sp.GetRequiredService<IActingUserAccessor>().ActingUser));

		services.AddScoped<IRecommendationContextSource, ManagerRecommendationContextSource>();
		services.AddScoped<IRecommendationToolService, RecommendationToolService>();

		services
			.AddMcpServer()
			.WithTools<RecommendationTools>();

		return services;
	}
}
