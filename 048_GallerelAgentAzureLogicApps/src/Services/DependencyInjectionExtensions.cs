/*
 * Registers the agent's background workers as hosted services and its supporting services, mostly
 * as singletons, then returns the collection for chaining.
 */
using System.Text.Json;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Gallerel.Agent.AzureLogicApps.BackgroundServices;
using Gallerel.Agent.AzureLogicApps.DependencyInjection;
using Gallerel.Agent.AzureLogicApps.DependencyInjection.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.Core.Services;

namespace Gallerel.Agent.AzureLogicApps.Services;

public static class DependencyInjectionExtensions
{
    public static IServiceCollection AddAgentServices(this IServiceCollection services)
    {
        // The host starts hosted services in registration order, so these five workers begin in
        // the order listed.
        services.AddHostedService<ResourcesBackgroundService>();
        services.AddHostedService<EventHubBackgroundService>();
        services.AddHostedService<ToWorkflowRunsBackgroundService>();

        services.AddHostedService<LoggingBackgroundService>();
        services.AddHostedService<CleanupBackgroundService>();

        // Each TryAdd call keeps any earlier registration of the same service type, so a host can
        // override these by registering first.
        services.TryAddSingleton<ISettingsProtectionService<SettingsModel>, SettingsProtectionService>();
        services.TryAddSingleton<SourceHolder>();
        services.TryAddSingleton<ITokenService, TokenService>();

        services.TryAddSingleton<IRemoteConfigJsonService, RemoteConfigJsonService>();
        // View rendering is scoped, so one instance is created per scope, such as per request,
        // unlike the singletons around it.
        services.TryAddScoped<IViewRenderService, ViewRenderService>();

        services.TryAddSingleton<IAzureApiService, AzureApiService>();
        services.TryAddSingleton<ICompressionService, CompressionService>();

        return services;
    }
}
