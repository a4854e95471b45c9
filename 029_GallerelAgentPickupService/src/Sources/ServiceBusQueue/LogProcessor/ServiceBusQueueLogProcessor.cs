using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.ServiceBusQueue.LogProcessor;

/// <summary>
/// Log processor implementation for Azure Service Bus Queue sources.
/// </summary>
public class ServiceBusQueueLogProcessor(
    ILogger<ServiceBusQueueLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    LogEventValidationService validator) : LogProcessorBase<ServiceBusQueueSourceConfiguration>(
        logger,
        settings,
        m => m.ServiceBusQueues,
        validator
        )
{
    /// <summary>
    /// Gets the type of source handled by this processor.
    /// </summary>
    public override SourceType HandledType => SourceType.ServiceBusQueue;

    /// <summary>
    /// Returns the body already held on the message, so no I/O happens and the token is not used.
    /// ServiceBusQueueMessageType is read without a null check, so only Service Bus messages belong
    /// here.
    /// </summary>
    protected override Task<string> ExtractPayloadAsync(UnionType message, CancellationToken ct)
    {
        var result = message.ServiceBusQueueMessageType.Body;
        return Task.FromResult(result);
    }
}
