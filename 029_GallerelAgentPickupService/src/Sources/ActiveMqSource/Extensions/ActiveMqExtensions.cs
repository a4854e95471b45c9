namespace Gallerel.Agent.PickupService.Sources.ActiveMqSource.Extensions;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.ActiveMqSource.Handlers;
using Gallerel.Agent.PickupService.Sources.ActiveMqSource.LogProcessor;

/// <summary>
/// Extension methods for ActiveMqService
/// </summary>
public static class ActiveMqExtensions
{
    /// <summary>
    /// Configures the services for the ActiveMQ source
    /// </summary>
    /// <param name="builder">The web application builder.</param>
    public static void ConfigureActiveMqSourceServices(this WebApplicationBuilder builder)
    {
        // Every type is registered as a singleton, so each one must be safe to use from concurrent
        // callers.
        builder.Services.AddSingleton<ActiveMqSourceService>();
        builder.Services.AddSingleton<ILogProcessor, ActiveMqLogProcessor>();

        //Handlers
        builder.Services.AddSingleton<IErrorHandler, ActiveMqHandler>();
        // The two registrations create two separate ActiveMqHandler instances, and each one
        // subscribes to configuration changes on its own.
        builder.Services.AddSingleton<ILogAcknowledgementHandler, ActiveMqHandler>();
    }
}
