/*
 * Registers the agent's services with the dependency-injection container in three groups. Data
 * access is built around a scoped DapperContext, and action strategies sit behind a scoped
 * factory. The third group holds the hosted background services and the singletons they use. The
 * TryAdd registrations leave any earlier registration for the same service type in place, so
 * calling a method twice does not replace them. Each method returns the same collection so the
 * calls can be chained during startup.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Gallerel.Agent.AzureLogicApps.BackgroundServices;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.DAL;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Services;
using Gallerel.Agent.AzureLogicApps.ActionStrategies;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class DependencyInjectionExtensions
    {
        public static IServiceCollection AddDataAccessRepositoryItems(this IServiceCollection services)
        {
            // Scoped, so the data-access classes in one scope share one context, and the context
            // reads its connection string from settings when the scope creates it.
            services.TryAddScoped<DapperContext>();
            services.TryAddScoped<ISubscriptionsDataAccess, SubscriptionsDataAccess>();
            services.TryAddScoped<IResourceGroupsDataAccess, ResourceGroupsDataAccess>();
            services.TryAddScoped<IWebSitesDataAccess, WebSitesDataAccess>();
            services.TryAddScoped<IWorkflowRunRecordsDataAccess, WorkflowRunRecordsDataAccess>();
            services.TryAddScoped<IWorkflowRunsDataAccess, WorkflowRunsDataAccess>();
            // Registered under its concrete type rather than an interface, so consumers must ask
            // for WorkflowRunRecordsData itself.
            services.TryAddScoped<WorkflowRunRecordsData, WorkflowRunRecordsData>();
            services.TryAddScoped<IWorkflowsDataAccess, WorkflowsDataAccess>();

            return services;
        }

        public static IServiceCollection AddActionStrategies(this IServiceCollection services)
        {
            // The factory and every action class share one scope's lifetime, so they are created
            // per scope alongside the scoped data-access classes.
            services.TryAddScoped<ActionsStrategyFactory>();
            services.TryAddScoped<LogicAppsActions>();
            services.TryAddScoped<ResourceGroupsActions>();
            services.TryAddScoped<SubscriptionsActions>();
            services.TryAddScoped<LogConfigurationActions>();
            services.TryAddScoped<LogicAppsFailedRunsActions>();

            return services;
        }

        public static IServiceCollection AddAgentServices(this IServiceCollection services)
        {
            // The host starts these hosted services in the order they are registered here.
            services.AddHostedService<ResourcesBackgroundService>();
            services.AddHostedService<EventHubBackgroundService>();
            services.AddHostedService<ToWorkflowRunsBackgroundService>();
            services.AddHostedService<LoggingBackgroundService>();
            services.AddHostedService<CleanupBackgroundService>();
            // These singletons live for the whole application and are shared across scopes;
            // IViewRenderService is the only scoped service in this group.
            services.TryAddSingleton<ISettingsProtectionService<SettingsModel>, SettingsModelProtectionService>();
            services.TryAddSingleton<SourceHolder>();
            services.TryAddSingleton<ITokenService, TokenService>();
            services.TryAddSingleton<IRemoteConfigJsonService, RemoteConfigJsonService>();
            services.TryAddScoped<IViewRenderService, ViewRenderService>();
            services.TryAddSingleton<AzureApiService>();
            services.TryAddSingleton<ICompressionService, CompressionService>();

            return services;
        }
    }
}
