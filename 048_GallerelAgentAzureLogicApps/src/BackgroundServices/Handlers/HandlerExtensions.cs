using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers;

/// <summary>
///     Service collection extensions for registering all Chain of Responsibility handler types.
/// </summary>
public static class HandlerExtensions
{
    /// <summary>
    ///     Registers all handler types in the Chain of Responsibility pattern with dependency injection.
    ///     <para />
    ///     This includes:
    ///     Individual handler classes for Subscription, ResourceGroup, ConsumptionWorkflow, Website and StandardWorkflow.
    ///     Handler factories (<see cref="ISubscriptionHandlerFactory" />, <see cref="IResourceGroupHandlerFactory" />,
    ///     <see cref="IConsumptionWorkflowHandlerFactory" />, <see cref="IWebsiteHandlerFactory" />,
    ///     <see cref="IStandardWorkflowHandlerFactory" />) for chain construction.
    ///     Registration order is important: handlers before factories to ensure proper dependency resolution.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection" />.</param>
    /// <returns><see cref="IServiceCollection" />.</returns>
    public static IServiceCollection AddChainOfResponsibilityHandler(this IServiceCollection services)
    {
        // Add Handlers
        services.AddScoped<ActiveInAzureSubscriptionHandler>();
        services.AddScoped<ActiveInConfigSubscriptionHandler>();
        services.AddScoped<ActiveSubscriptionHandler>();
        // Handlers are scoped, so each DI scope gets its own instances of the four subscription
        // handlers.
        services.AddScoped<InActiveSubscriptionHandler>();

        // Add Factory
        services.AddScoped<SubscriptionHandlerFactory>();
        // The interface resolves through the concrete registration instead of being registered on
        // its own, so within one scope both SubscriptionHandlerFactory and
        // ISubscriptionHandlerFactory return the same instance.
        services.AddScoped<ISubscriptionHandlerFactory>(sp => sp.GetRequiredService<SubscriptionHandlerFactory>());


        // Add Handlers
        services.AddScoped<ActiveInAzureResourceGroupHandler>();
        services.AddScoped<ActiveInConfigResourceGroupHandler>();
        services.AddScoped<ActiveResourceGroupHandler>();
        services.AddScoped<InActiveResourceGroupHandler>();

        // Add Factory
        services.AddScoped<ResourceGroupHandlerFactory>();
        // Same forwarding as above, so one resource group factory instance is shared per scope.
        services.AddScoped<IResourceGroupHandlerFactory>(sp => sp.GetRequiredService<ResourceGroupHandlerFactory>());


        // Add Handlers
        services.AddScoped<ActiveInAzureConsumptionWorkflowHandler>();
        services.AddScoped<ActiveInConfigConsumptionWorkflowHandler>();
        services.AddScoped<ActiveConsumptionWorkflowHandler>();
        services.AddScoped<InActiveConsumptionWorkflowHandler>();

        // Add Factory
        services.AddScoped<ConsumptionWorkflowHandlerFactory>();
        // Same forwarding, so the interface and the concrete consumption workflow factory give the
        // same scoped instance.
        services.AddScoped<IConsumptionWorkflowHandlerFactory>(sp =>
            sp.GetRequiredService<ConsumptionWorkflowHandlerFactory>());

        // Add Handlers
        services.AddScoped<ActiveInAzureWebsiteHandler>();
        services.AddScoped<ActiveInConfigWebsiteHandler>();
        services.AddScoped<ActiveWebsiteHandler>();
        // The website set registers InActiveInConfigWebsiteHandler as its inactive handler. It
        // matches only when the settings are disabled and the site is absent from Azure.
        services.AddScoped<InActiveInConfigWebsiteHandler>();

        // Add Factory
        services.AddScoped<WebsiteHandlerFactory>();
        services.AddScoped<IWebsiteHandlerFactory>(sp => sp.GetRequiredService<WebsiteHandlerFactory>());

        // Add Handlers
        services.AddScoped<ActiveInAzureStandardWorkflowHandler>();
        services.AddScoped<ActiveInConfigStandardWorkflowHandler>();
        services.AddScoped<ActiveStandardWorkflowHandler>();
        services.AddScoped<InActiveStandardWorkflowHandler>();

        // Add Factory
        services.AddScoped<StandardWorkflowHandlerFactory>();
        // Same forwarding, so one standard workflow factory instance is shared per scope.
        services.AddScoped<IStandardWorkflowHandlerFactory>(sp => sp.GetRequiredService<StandardWorkflowHandlerFactory>());

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
