/*
 * Adapts the shared log processor to Anypoint MQ by choosing the AnypointMQs configurations and
 * using the raw message body as the payload.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Services;
using Gallerel.Agent.PickupService.Sources.Base;

namespace Gallerel.Agent.PickupService.Sources.AnypointMqSource.LogProcessor;

public class AnypointMqLogProcessor : LogProcessorBase<AnypointMqSourceConfiguration>
{
	public override SourceType HandledType => SourceType.AnypointMq;

	protected override Task<string> ExtractPayloadAsync(UnionType message, CancellationToken ct)
	{
		// The body is returned unchanged in a completed task, and the base class applies the
		// replace rules and validation.
		return Task.FromResult(message.AnypointMqMessageType!.Body);
	}

	public AnypointMqLogProcessor(
		ILogger<AnypointMqLogProcessor> logger,
		IOptionsMonitor<SettingsModel> settings,
		LogEventValidationService validator)
	: base(logger, settings, m => m.AnypointMQs, validator) { }
}
