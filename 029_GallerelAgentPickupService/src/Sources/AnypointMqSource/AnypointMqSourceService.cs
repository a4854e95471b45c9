using System.Collections.Immutable;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;

namespace Gallerel.Agent.PickupService.Sources.AnypointMqSource;

/// <summary>
/// Polls all AnypointMQ sources in one call and writes each message, with a sequence number and its
/// source's DLQ and region settings, to the shared channel.
/// </summary>
public class AnypointMqSourceService : ISourceService
{
	private readonly IAnypointMqHttpClient _mqClient;
	private readonly ILogger<AnypointMqSourceService> _logger;
	private readonly ISequenceNumberGenerator _seq;
	private ImmutableList<AnypointMqSourceConfiguration> _configs;
	private ILogApiService _logApiService;

	public AnypointMqSourceService(
		IAnypointMqHttpClient mqClient,
		ILogger<AnypointMqSourceService> logger,
		ISequenceNumberGenerator seq,
		IOptionsMonitor<SettingsModel> settings,
		ILogApiService logApiService)
	{
		_mqClient = mqClient;
		_logger = logger;
		_seq = seq;
		_logApiService = logApiService;
		// Only enabled configs are kept, ordered by SourceConfigId so sources are visited in the
		// same order on every poll. Health is checked later, in GetDataAsync.
		_configs = settings.CurrentValue.AnypointMQs
			.Where(c => c.Enabled)
			.OrderBy(c => c.SourceConfigId)
			.ToImmutableList();
	}

	public string SourceName => "AnypointMQ";

	/// <summary>
	/// Fetches data from Anypoint MQ and handles it using the provided channel writer.
	/// </summary>
	/// <remarks>This method polls messages from Anypoint MQ and processes them in parallel. Each message is
	/// converted into a <see cref="UnionType"/> object with associated metadata and written to the provided channel.</remarks>
	/// <param name="writer">The channel writer used to send processed messages.</param>
	/// <param name="stoppingToken">A token to signal when the operation should be canceled.</param>
	/// <returns><see langword="true"/> if messages were successfully fetched and written to the channel; otherwise, <see
	/// langword="false"/>.</returns>
	public async Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken stoppingToken)
	{
		// Health is re-checked on every poll, so a source can drop out of one cycle and return in
		// the next.
		var configs = await _configs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

		if (configs.Count == 0)
		{
			_logger.LogDebug("No AnypointMQ sources configured or Enabled. Skipping.");
			return false;
		}

		Dictionary<Guid, IReadOnlyList<AnypointMqMessage>> allMessages;

		try
		{
			// One call fetches every queue, keyed by SourceConfigId; if it fails, the whole cycle
			// is skipped, not just one source.
			allMessages = await _mqClient.PollAllAsync(stoppingToken);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error polling Anypoint MQ");
			return false;
		}

		bool sentAnyMessages = false;

		foreach (var cfg in configs)
		{
			// Messages whose id is not in the healthy list are not written this cycle.
			if (!allMessages.TryGetValue(cfg.SourceConfigId, out var batch) || batch.Count == 0)
			{
				continue;
			}

			// fan‐out
			await Parallel.ForEachAsync(batch, stoppingToken, async (m, token) =>
			{
				try
				{
					// Each message takes its number when its task runs, so numbers within a batch
					// need not follow the batch order.
					var u = new UnionType
					{
						Type = SourceType.AnypointMq,
						SourceConfigId = cfg.SourceConfigId,
						EventNumber = _seq.GetNext(),
						AnypointMqMessageType = new AnypointMqMessageType
						{
							MessageId = m.MessageId,
							LockId = m.LockId,
							Body = m.Body,
							Dlq = cfg.DeadLetterQueue,
							OrganizationId = cfg.OrganizationId,
							RegionID = cfg.RegionId,
							IsEuPanel = cfg.IsEuPanel
						}
					};

					// A failed write is logged and only that message is skipped; the rest of the
					// batch continues.
					await writer.WriteAsync(u, token);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Error processing MQ message {Id}", m.MessageId);
				}
			});
			// Set once a non-empty batch has been attempted, even if every write in it failed.
			sentAnyMessages = true;
		}

		return sentAnyMessages;
	}

	/// <summary>
	/// Reloads the configuration settings from the provided model and updates the internal configuration state.
	/// </summary>
	/// <remarks>This method filters and orders the configurations based on their enabled state and source
	/// configuration ID before updating the internal state.</remarks>
	/// <param name="newSettings">The updated settings model containing the new configuration data. Cannot be <see langword="null"/>.</param>
	/// <param name="stoppingToken">A token to signal the cancellation of the operation.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken)
	{
		var newConfigs = newSettings.AnypointMQs
			.Where(c => c.Enabled)
			.OrderBy(c => c.SourceConfigId);

		// The health check runs once here, and GetDataAsync runs it again on each poll.
		_configs = await newConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);
	}
}
