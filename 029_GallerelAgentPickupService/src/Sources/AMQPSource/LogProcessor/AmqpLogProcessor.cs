using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource.LogProcessor;

/// <summary>
/// Processor for AMQP/JMS messages that handles log processing.
/// </summary>
/// <param name="logger">The logger instance.</param>
/// <param name="settings">The settings monitor for configuration data.</param>
/// <param name="validator">The log validation service.</param>
public class AmqpLogProcessor(
    ILogger<AmqpLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    LogEventValidationService validator)
  : LogProcessorBase<AMQPSourceConfiguration>(
        logger,
        settings,
        m => m.AMQPs,
        validator)
{
    /// <inheritdoc />
    public override SourceType HandledType => SourceType.Amqp;

    /// <inheritdoc />
    protected override Task<string> ExtractPayloadAsync(UnionType message, CancellationToken ct)
      => Task.FromResult(message.AmqpMessageType!.MessageBody)!;
}
