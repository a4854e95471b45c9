using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Handlers;
using Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Helpers;
using Gallerel.Agent.PickupService.Sources.ServiceBusQueue.LogProcessor;

namespace Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Extensions;

/// <summary>
/// Provides extensions for Azure Service Bus Queue source registration.
/// </summary>
public static class ServiceBusQueueExtensions
{
    /// <summary>
    /// Configures services for Reading from a Azure Service Bus Queue.
    /// </summary>
    /// <param name="builder"></param>
    public static void ConfigureServiceBusQueueSourceServices(this WebApplicationBuilder builder)
    {
        // Every registration here is a singleton, so these objects live as long as the host and
        // any state they hold is shared across all calls.
        builder.Services.AddSingleton<ServiceBusQueueSourceService>();
        builder.Services.AddSingleton<ServiceBusQueueHelper>();

        // LogProcessor:
        builder.Services.AddSingleton<ILogProcessor, ServiceBusQueueLogProcessor>();

        // Handler:
        builder.Services.AddSingleton<IErrorHandler, ServiceBusQueueHandler>();
        // This registration creates a second ServiceBusQueueHandler instance, so the error handler
        // and the acknowledgement handler do not share instance state.
        builder.Services.AddSingleton<ILogAcknowledgementHandler, ServiceBusQueueHandler>();
    }
}
