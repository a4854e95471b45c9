/*
 * Several concurrent consumers read UnionType messages from a shared channel and group them into
 * batches of at most MaxBatchSize. Each batch is turned into log events by a processor chosen per
 * message type, then grouped by source configuration id. Each group is sent either to a
 * configuration database or to the log API, as its config says. Receipts then route each original
 * message to an ack handler or an error handler from the handler factory. Messages that fail to
 * transform or send are routed to error handlers, and each read from the channel lowers the
 * channel-size metric.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Core;
using Gallerel.Agent.PickupService.Core.Factory;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Metrics;
using Gallerel.Libraries.Contracts.LogRestApi;

using System.Threading.Channels;

namespace Gallerel.Agent.PickupService;

public class LogProcessingService : AgentBackgroundService<SettingsModel>
{
	private readonly HandlerFactory _handlerFactory;
	private readonly ChannelReader<UnionType> _channel;
	private readonly BatchingConfiguration _batchingConfiguration;
	private readonly ILogApiService _logApiService;
	private readonly ILogger<LogProcessingService> _logger;
	private readonly LogProcessorFactory _logProcessorFactory;
	private readonly ILogDatabaseService _logDatabaseService;

	public LogProcessingService(
		HandlerFactory handlerFactory,
		ChannelReader<UnionType> channel,
		IOptionsMonitor<SettingsModel> settings,
		IOptionsMonitor<BatchingConfiguration> batchingConfiguration,
		ILogApiService apiClient,
		ILogger<LogProcessingService> logger,
		LogProcessorFactory logProcessorFactory,
		ILogDatabaseService logDatabaseService)
		: base(logger, settings, singleRunPerInvocation: true)
	{
		_handlerFactory = handlerFactory;
		_channel = channel;
		// CurrentValue is read once, so later changes to BatchingConfiguration, including the
		// consumer count, do not reach this instance, whereas MaxBatchSize comes from the settings
		// passed to each DoWorkAsync call.
		_batchingConfiguration = batchingConfiguration.CurrentValue;
		_logApiService = apiClient;
		_logger = logger;
		_logProcessorFactory = logProcessorFactory;
		_logDatabaseService = logDatabaseService;
	}

	// ---------- worker body ----------------------------------------------
	protected override async Task DoWorkAsync(
		SettingsModel settings,
		CancellationToken cancellationToken)
	{
		// Starts LogProcessingConsumers tasks that compete on the same reader; with a count of
		// zero the WhenAll below completes at once and only the tail drain runs.
		var workers = Enumerable.Range(0, _batchingConfiguration.LogProcessingConsumers)
			.Select(_ => Task.Run(async () =>
			{
				try
				{
					// WaitToReadAsync returns false once the writer has completed and the channel
					// is empty, which ends this worker; cancellation throws
					// OperationCanceledException, which is swallowed below.
					while (await _channel
						.WaitToReadAsync(cancellationToken)
						.ConfigureAwait(false))
					{
						// With MaxBatchSize 100 and 250 items queued, one uncontended worker reads
						// batches of 100, 100 and then 50, though other workers may take some of
						// them first.
						var batch = new List<UnionType>(settings.MaxBatchSize);

						while (batch.Count < settings.MaxBatchSize && _channel.TryRead(out var item))
						{
							// Decrement channel size metric
							ChannelMetrics.DecrementChannelSize();
							batch.Add(item);
						}

						// Another worker can win every TryRead after the wait, leaving this batch
						// empty.
						if (batch.Count > 0)
							await FlushBatch(batch, cancellationToken)
									.ConfigureAwait(false);
					}
				}
				catch (OperationCanceledException) { }
				catch (Exception ex)
				{
					// Any other exception ends only this worker; the rest keep reading.
					_logger.LogError(ex,
						"Unhandled exception in LogProcessingService worker");
				}
			}, cancellationToken))
			.ToArray();

		try
		{
			await Task.WhenAll(workers).ConfigureAwait(false);
		}
		catch (OperationCanceledException) { }
		catch (Exception ex)
		{
			_logger.LogError(ex, "Exception waiting for workers");
		}
		finally
		{
			// Items still in the channel after the workers stop are drained and flushed with
			// CancellationToken.None, so the cancelled stop token cannot cut this final send
			// short.
			var tail = new List<UnionType>();
			while (_channel.TryRead(out var item))
			{
				// Decrement channel size metric
				ChannelMetrics.DecrementChannelSize();
				tail.Add(item);
			}
			if (tail.Count > 0)
				await FlushBatch(tail, CancellationToken.None).ConfigureAwait(false);
		}
	}

	// ---------- settings reload hook -------------------------------------
	protected override Task SettingsUpdated(
		SettingsModel settings,
		CancellationToken stoppingToken)
	{
		// Nothing is cached from settings here, because DoWorkAsync receives them on each call.
		_logger.LogInformation("Settings updated");
		return Task.CompletedTask;
	}

	// ---------- fallback interval ----------------------------------------
	protected override TimeSpan GetIntervalFromSettings(SettingsModel settings) =>
		TimeSpan.FromSeconds(10);

	// ---------------------------------------------------------------------
	//  FlushBatch – translate messages, group by source, send in parallel
	// ---------------------------------------------------------------------
	private async Task FlushBatch(List<UnionType> batch, CancellationToken token)
	{
		// The timer is disposed when the method returns, so it covers transformation, sending and
		// ack handling.
		using var batchTimer = ProcessingMetrics.StartBatchTimer();

		// A ConcurrentBag is used because the parallel lambdas add to it at the same time; its
		// order is not the batch order.
		var processed = new ConcurrentBag<(LogEvent logEvent,
										   LogSourceConfig config,
										   UnionType msg)>();

		// Step 1 – transform each UnionType
		await Parallel.ForEachAsync(
			batch,
			new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = token },
			async (msg, ct) =>
			{
				try
				{
					var processor = _logProcessorFactory.GetProcessor(msg.Type);
					var (logEvent, config) = await processor.ProcessAsync(msg, ct);

					// A null event or config counts as a validation failure, so the message goes
					// to its error handler instead of being dropped.
					if (logEvent != null && config != null)
						processed.Add((logEvent, config, msg));
					else
						await HandleError(msg, "validation failed", ct);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "ProcessAsync error for {Num}", msg.EventNumber);
					await HandleError(msg, ex.ToString(), ct);
				}
			});

		// Nothing is sent when every message failed to transform.
		if (processed.Count == 0) return;

		// Step 2 – group by SourceConfigId
		var bySource = processed
			.GroupBy(x => x.config.SourceConfigId)
			.ToDictionary(g => g.Key, g => g.ToList());

		// Step 3 – ship each group in parallel
		await Parallel.ForEachAsync(bySource,
			new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount, CancellationToken = token },
			async (kvp, ct) =>
			{
				var cfgId = kvp.Key;
				var list = kvp.Value;

				try
				{
					using (ProcessingMetrics.StartLogApiTimer())
					{
						// Decide transport target for the entire group based on first config
						var anyConfig = list[0].config; // all in group share the same config id -> same transport options
						List<Gallerel.Contracts.Logging.LogReceiptDto> receipts;

						// The group's config picks the sink: the database with its connection
						// string, or otherwise the LogAPI target.
						if (anyConfig.UseConfigurationDatabase)
						{
							receipts = await _logDatabaseService.SendBatchAsync(
								list.Select(x => x.logEvent).ToList(),
								anyConfig.ConfigurationDatabaseConnectionString,
								ct);
						}
						else
						{
							receipts = await _logApiService.SendBatchAsync(
								list.Select(x => x.logEvent).ToList(),
								anyConfig.LogAPI,
								ct);
						}

						// Counts one per group sent, not one per event.
						ProcessingMetrics.LogApiSuccessful.Add(1);

						// map quickly
						var map = batch.ToDictionary(u => u.EventNumber);

						// Step 4 – handle ACK / Error concurrently
						await Parallel.ForEachAsync(receipts, new ParallelOptions { CancellationToken = token }, async (receipt, innerCt) =>
						{
							// The lookup map is keyed over the whole batch by EventNumber; a
							// duplicate EventNumber makes ToDictionary throw, which the group
							// catch below treats as a failed send. Receipts with no match are
							// logged and skipped.
							if (!map.TryGetValue(receipt.EventNumber, out var original))
							{
								_logger.LogWarning("Could not find the original event number for receipt with EventNumber {EventNumber}. This might indicate a log API issue.", receipt.EventNumber);
								return;
							}

							try
							{
								// Only an OK status acknowledges; any other status goes to the
								// error handler with the receipt's message or a default text.
								if (receipt.Status == Gallerel.Contracts.Logging.LogReceiptStatusDto.OK)
								{
									ProcessingMetrics.TrackSuccessfulEvent(original.Type);
									await HandleAck(original, innerCt);
								}
								else
								{
									ProcessingMetrics.TrackFailedEvent(original.Type);
									await HandleError(original,
										receipt.ErrorMessage ?? "LogAPI failure",
										innerCt);
								}
							}
							catch (Exception ex)
							{
								_logger.LogError(ex,
									"Ack/Err handling failed for EventNumber {EventNumber}",
									original.EventNumber);

								try
								{
									// The fallback always uses the error handler for
									// SourceType.Amqp, whatever the message's own type; if that
									// also throws, the failure is only logged.
									var h = _handlerFactory.GetErrorHandler(SourceType.Amqp);
									await h.HandleErrorAsync(original, ex.ToString(), innerCt);
								}
								catch (Exception inner)
								{
									_logger.LogError(inner,
										"Nested DLQ/Ack also failed for {EventNumber}",
										original.EventNumber);
								}
							}
						});
					}
				}
				catch (Exception ex)
				{
					// If sending the group fails, every message in the group is counted as failed
					// and passed to its error handler with the exception text.
					ProcessingMetrics.LogApiErrors.Add(1);
					_logger.LogError(ex, "Error sending batch for SourceConfig {Id}", cfgId);
					await HandleProcessingError(ex, list, ct);
				}
			});
	}

	private async Task HandleAck(UnionType message, CancellationToken token)
	{
		try
		{
			// Failures are logged and swallowed, so one message's ack failure does not stop the
			// others.
			var h = _handlerFactory.GetAckHandler(message.Type);
			await h.HandleAckAsync(message, token);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "ACK handling failed for {EventNumber}", message.EventNumber);
		}
	}

	private async Task HandleError(UnionType unionType, string error, CancellationToken token)
	{
		try
		{
			// Like HandleAck, this swallows handler failures after logging them.
			var h = _handlerFactory.GetErrorHandler(unionType.Type);
			await h.HandleErrorAsync(unionType, error, token);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error handling failed for {EventNumber}",
				unionType.EventNumber);
		}
	}

	private async Task HandleProcessingError(Exception error,
		List<(LogEvent logEvent, LogSourceConfig config, UnionType unionType)> list, CancellationToken token)
	{
		// Messages are handled one at a time, in list order.
		foreach (var (logEvent, config, unionType) in list)
		{
			ProcessingMetrics.TrackFailedEvent(unionType.Type);
			await HandleError(unionType, error.ToString(), token);
		}
	}
}
