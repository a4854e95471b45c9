using Microsoft.AspNetCore.Builder;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.AMQPSource.Handlers;
using Gallerel.Agent.PickupService.Sources.AMQPSource.Helpers;
using Gallerel.Agent.PickupService.Sources.AMQPSource.LogProcessor;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource.Extensions;

public static class AMQPExtensions
{
    /// <summary>
    /// Adds AMQP/JMS services to the service collection.
    /// This method configures all the constructs needed for the AMQP source.
    /// </summary>
    /// <param name="builder">The web application builder.</param>
    /// <remarks>
    /// This method should be called from the main service configuration methods,
    /// not from console applications which should follow different initialization patterns.
    /// </remarks>
    public static void ConfigureAmqpSourceServices(this WebApplicationBuilder builder)
    {
        // The source service is a singleton so its one set of connections, the idle watcher and
        // the single writer last for the whole application.
        builder.Services.AddSingleton<AmqpSourceService>();
        builder.Services.AddSingleton<AmqpHelper>();
        builder.Services.AddSingleton<ILogProcessor, AmqpLogProcessor>();
        // Each of these two interface registrations creates its own AmqpHandler, so there are two
        // instances, each with its own config dictionary and change subscription.
        builder.Services.AddSingleton<IErrorHandler, AmqpHandler>();
        builder.Services.AddSingleton<ILogAcknowledgementHandler, AmqpHandler>();

    }
}
