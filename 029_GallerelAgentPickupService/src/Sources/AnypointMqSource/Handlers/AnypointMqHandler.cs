/*
 * Handles Anypoint MQ messages after processing. Acknowledgement does nothing, and an error
 * resends the message body to the dead-letter queue whose details travel on the message itself.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Sources.AnypointMqSource.Handlers;

public class AnypointMqHandler : ILogAcknowledgementHandler, IErrorHandler
{
	private readonly IAnypointMqHttpClient _mq;
	private readonly ILogger<AnypointMqHandler> _logger;
	private readonly Dictionary<Guid, AnypointMqSourceConfiguration> _configs = new();

	public AnypointMqHandler(IOptionsMonitor<SettingsModel> optionsMonitor, IAnypointMqHttpClient mq, ILogger<AnypointMqHandler> logger)
	{
		_mq = mq;
		_logger = logger;

		// Subscribe to changes in the settings configuration
		optionsMonitor.OnChange(updatedConfig =>
		{
			// Clear and repopulate the _configs collection with the updated settings
			_configs.Clear();
			foreach (var source in updatedConfig.AnypointMQs)
			{
				// Entries are keyed by SourceConfigId, so a duplicate id keeps the last entry
				// instead of throwing.
				_configs[source.SourceConfigId] = source;
			}
		});
	}

	public SourceType HandledType => SourceType.AnypointMq;

	public Task HandleAckAsync(UnionType msg, CancellationToken ct)
		=> Task.CompletedTask; // no-op

	public async Task HandleErrorAsync(UnionType msg, string error, CancellationToken ct)
	{
		// A message without AnypointMqMessageType throws here before anything is sent. The queue,
		// organization, region and EU flag are read from the message, where the source service
		// copied them, so a settings reload does not change where in-flight messages go.
		_logger.LogWarning("DLQing MQ message {Id} due to {Err}", msg.AnypointMqMessageType!.MessageId, error);

		await _mq.SendToDlqAsync(
			msg.AnypointMqMessageType.Dlq,
			msg.AnypointMqMessageType.Body,
			msg.AnypointMqMessageType.OrganizationId,
			msg.AnypointMqMessageType.RegionID,
			msg.AnypointMqMessageType.IsEuPanel,
			ct);
	}
}
