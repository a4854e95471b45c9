/*
 * Supplies the Event Hub specifics to the shared log-processing base: the handled source type, the
 * EventHubs settings section and how a message payload is read.
 */
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource.LogProcessor;

/// <summary>
/// Pipeline executor for processing Azure Event Hub messages.
/// </summary>
public class EventhubLogProcessor(
    ILogger<EventhubLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    LogEventValidationService validator)
    : LogProcessorBase<AzureEventHubSourceConfiguration>(
        logger,
        settings,
        m => m.EventHubs,
        validator)
{
    public override SourceType HandledType => SourceType.EventHub;

    protected override Task<string?> ExtractPayloadAsync(UnionType message, CancellationToken ct)
    {
        // The body is already a string, so it is returned as-is with no decoding, and a null body
        // stays null.
        var payload = message.EventHubMessageType.Body;
        return Task.FromResult(payload);
    }
}
