namespace Gallerel.Agent.PickupService.Sources.ActiveMqSource.LogProcessor;

using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

/// <summary>
/// Processor for ActiveMQ log messages, extends the base log processor to extract the payload
/// of ActiveMQ messages.
/// </summary>
public class ActiveMqLogProcessor(ILogger<ActiveMqLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    LogEventValidationService validator)
    : LogProcessorBase<ActiveMqSourceConfiguration>(logger,
        settings,
        m => m.ActiveMQs,
        validator)
{
    /// <summary>
    /// Property to return the supported source type
    /// </summary>
    public override SourceType HandledType => SourceType.ActiveMq;

    /// <summary>
    /// Override method to extract the payload from the ActiveMQ message, returning the message body as a string.
    /// </summary>
    /// <param name="message">The message to extract the payload from.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>The message body.</returns>
    protected override Task<string> ExtractPayloadAsync(UnionType message, CancellationToken ct)
        => Task.FromResult(message.ActiveMqMessageType.Body);
}
