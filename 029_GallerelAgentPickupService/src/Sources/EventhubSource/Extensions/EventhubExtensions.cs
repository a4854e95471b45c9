using Microsoft.AspNetCore.Builder;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Handlers;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Helpers;
using Gallerel.Agent.PickupService.Sources.EventhubSource.LogProcessor;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource.Extensions;

/// <summary>
/// Extension methods for configuring AzureEventHub container source services.
/// </summary>
public static class EventhubExtensions
{
    /// <summary>
    /// Configures and registers Azure EventHub container source services in the DI container.
    /// </summary>
    /// <param name="builder"></param>
    public static void ConfigureEventhubContainersSourceServices(this WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton<EventhubSourceService>();
        builder.Services.AddSingleton<EventhubHelper>();
        builder.Services.AddSingleton<ILogProcessor, EventhubLogProcessor>();
        // Each concrete registration gets its own singleton, so the error handler and the
        // acknowledgement handler are separate EventhubHandler instances.
        builder.Services.AddSingleton<IErrorHandler, EventhubHandler>();
        // Checkpoint counters live only in this instance, the one resolved as
        // ILogAcknowledgementHandler.
        builder.Services.AddSingleton<ILogAcknowledgementHandler, EventhubHandler>();
    }

}
