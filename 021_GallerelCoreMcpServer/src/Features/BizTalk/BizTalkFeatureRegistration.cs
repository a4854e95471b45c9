/*
 * Registers the BizTalk feature's services in the dependency-injection container through one
 * extension method. Most services are scoped, but the connection factory, artifact-status and C4
 * diagram services are singletons. It also binds SQL options from the "BizTalk:Sql" configuration
 * section and exposes the BizTalkTools class as MCP server tools. It returns the same collection
 * so callers can chain further registrations.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.BizTalk.Application;
using Gallerel.Core.McpServer.Features.BizTalk.Presentation;

namespace Gallerel.Core.McpServer.Features.BizTalk;

public static class BizTalkFeatureRegistration
{
    public static IServiceCollection AddBizTalkFeature(this IServiceCollection services)
    {
        services.AddScoped<IBizTalkCapabilityDiscoveryService, BizTalkCapabilityDiscoveryService>();
        services.AddScoped<IBizTalkAdministratorAuthorizationService, BizTalkAdministratorAuthorizationService>();
        services.AddScoped<IBizTalkAvailabilityGuard, BizTalkAvailabilityGuard>();
        services.AddScoped<IBizTalkCallerContext, HttpBizTalkCallerContext>();

        // Binding is deferred: the section is read when the options are first resolved, not here.
        services
            .AddOptions<BizTalkSqlOptions>()
            .BindConfiguration("BizTalk:Sql");

        services.AddSingleton<IBizTalkConnectionFactory, BizTalkConnectionFactory>();
        services.AddScoped<IBizTalkManagementQueryService, BizTalkManagementQueryService>();
        services.AddScoped<IBizTalkTrackingQueryService, BizTalkTrackingQueryService>();
        services.AddSingleton<IBizTalkArtifactStatusService, BizTalkArtifactStatusService>();
        services.AddScoped<IBizTalkGallerelCorrelationService, BizTalkGallerelCorrelationService>();
        services.AddScoped<IBizTalkApplicationExplainerService, BizTalkApplicationExplainerService>();
        services.AddScoped<IBizTalkTopologyBuilder, BizTalkTopologyBuilder>();
        services.AddSingleton<IBizTalkC4DiagramService, BizTalkC4DiagramService>();
        services.AddScoped<IBizTalkMigrationAssessmentService, BizTalkMigrationAssessmentService>();
        services.AddScoped<IBizTalkToolService, BizTalkToolService>();

        // Adds the MCP server builder and registers BizTalkTools as a tool type on it.
        services.AddMcpServer()
            .WithTools<BizTalkTools>();

        return services;
    }
}
