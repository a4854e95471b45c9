/*
 * Runs one MSMQ monitoring cycle per call and writes computer, queue, journal-queue, not-found and
 * deletion rows to a channel writer. For each enabled computer that is due, GetDataAsync reads
 * machine properties, enumerates and filters its queues, gathers metrics per queue, then decides
 * the service state and writes the computer row last. A cycle session from the resource tracker
 * records what was seen, so later cycles can emit deletions for resources that went missing.
 * Reload swaps the monitoring settings and can force a full rescan on the next call. Queue
 * categories learned during discovery are saved back to the agent settings once per cycle through
 * a scoped settings service.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

/// <summary>
/// Implements the agent's data-collector contract for MSMQ; each call to GetDataAsync is one
/// collection cycle, and Reload or ResetLastProcessedTimeForConfiguration change how the next cycle
/// throttles.
/// </summary>
public class MsmqMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
	/// <summary>
	/// Produces one connection service per computer, keyed by the computer's connection string.
	/// </summary>
	private readonly IMsmqConnectionFactory _connectionFactory;
	/// <summary>
	/// Supplies name de-duplication and exclude-filter evaluation; FilterQueues and the queue loop
	/// both depend on it.
	/// </summary>
	private readonly MessageQueueHelper _queueHelper;

	/// <summary>
	/// Time each computer was last fully processed, keyed by ComputerId; a missing key reads as
	/// DateTime.MinValue, which makes that computer due at once.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessed = new();
	/// <summary>
	/// Subtracted from the stored cycle time so the next cycle is not skipped by timer jitter: with
	/// a 60 s interval and a cycle starting at t, t−0.15 s is stored, and a next cycle starting at
	/// t+59.95 s still measures 60.1 s and runs.
	/// </summary>
	private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);
	/// <summary>
	/// Keys of learned categories already attempted, so the same computer/queue/type combination is
	/// saved at most once per process lifetime.
	/// </summary>
	private readonly HashSet<string> _persistedCategoryKeys = new(StringComparer.OrdinalIgnoreCase);
	private readonly ILogger<MsmqMonitorDataCollector> _logger;
	private readonly TimeProvider _timeProvider;
	/// <summary>
	/// Replaced by Reload; specific-queue objects inside it are also updated in place when a
	/// category is learned.
	/// </summary>
	private Gallerel.Agent.MessageQueue.Settings.Monitoring _monitoringConfig;
	private readonly IResourceLifecycleTracker<MsmqResourceKey> _tracker;
	/// <summary>
	/// Optional; when null, learned queue categories stay in memory and are never saved.
	/// </summary>
	private readonly IServiceScopeFactory? _serviceScopeFactory;
	/// <summary>
	/// Set by Reload and consumed at the start of GetDataAsync; volatile so the flag written by one
	/// thread is read fresh by the collecting thread.
	/// </summary>
	private volatile bool _reloadPending;

	// Whether the initial-collection sentinel messages have been emitted.
	private bool _initialCollectionComplete;

	/// <summary>
	/// The monitoring settings are read from the options once here; any later change reaches this
	/// instance only through Reload.
	/// </summary>
	public MsmqMonitorDataCollector(
		IMsmqConnectionFactory connectionFactory,
		MessageQueueHelper queueHelper,
		IOptions<AgentSettingsModel> options,
		ILogger<MsmqMonitorDataCollector> logger,
		TimeProvider timeProvider,
		IResourceLifecycleTracker<MsmqResourceKey> tracker,
		IServiceScopeFactory? serviceScopeFactory = null)
	{
		_connectionFactory = connectionFactory;
		_queueHelper = queueHelper;
		_logger = logger;
		_timeProvider = timeProvider;
		_monitoringConfig = options.Value.Monitoring;
		_tracker = tracker;
		_serviceScopeFactory = serviceScopeFactory;
	}

	/// <summary>
	/// Returns true when the cycle ran to the end, false when an unexpected error stopped it;
	/// cancellation requested through stoppingToken propagates instead of returning.
	/// </summary>
	public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer,
		CancellationToken stoppingToken)
	{
		// Clearing every timestamp makes each enabled computer due in this cycle, whatever its own
		// interval.
		if (_reloadPending)
		{
			// Reset timestamps so the first cycle after a settings reload performs a full
			// re-discovery scan bypassing the per-computer interval throttle.
			_lastProcessed.Clear();
			_reloadPending = false;
		}

		ICycleSession<MsmqResourceKey>? session = null;

		try
		{
			// The cycle start, not the time each computer finishes, is what is stored in
			// _lastProcessed, so slow computers do not drift later each cycle.
			var startCycleAt = _timeProvider.GetUtcNow();
			var currentCycleUtc = startCycleAt.UtcDateTime;
			var cycleIntervalSeconds = _monitoringConfig.IntervalInSeconds;
			// A null computer list becomes an empty one, so the loop does nothing but the finally
			// block still runs.
			var computersEnabled = _monitoringConfig.Msmqs?.Where(c => c.Enabled).ToList() ?? [];
			session = _tracker.NewCycle(computersEnabled, c => c.ComputerId);
			// Collects categories learned this cycle; they are saved together after the loop so
			// settings are written at most once per cycle.
			var pendingLearnedCategories = new List<(Guid ComputerId, string QueueName, MsmqType QueueType)>();

			foreach (var computer in computersEnabled)
			{
				if (stoppingToken.IsCancellationRequested)
				{
					break;
				}

				var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(cycleIntervalSeconds, computer.IntervalInSeconds);

				var lastProcessedTime = _lastProcessed.GetValueOrDefault(computer.ComputerId, DateTime.MinValue);
				// Uses the current time, not the cycle start, so a computer reached late in a long
				// cycle can become due within the same pass.
				if ((_timeProvider.GetUtcNow().UtcDateTime - lastProcessedTime) < TimeSpan.FromSeconds(effectiveInterval))
				{
					continue;
				}

				// Tell the session this computer ran this cycle so
				// not-seen resources are eligible for deletion.
				session.RanThisCycle(computer.ComputerId);

				// Created before any MSMQ call so the finally block below can always write a
				// computer row, even when every call fails.
				var computerUnion = BuildComputerUnionType(computer, effectiveInterval);

				_logger.LogDebug("MSMQ: Starting collection for computer '{ComputerName}'", computer.Name);

				try
				{
					try
					{
						var hostname = computer.ConnectionString;
						var connection = _connectionFactory.Create(hostname);

						var machineProperties = await connection.GetMachinePropertiesAsync(hostname, stoppingToken);

						_logger.LogDebug("MSMQ: GetMachinePropertiesAsync for '{ComputerName}' completed.", computer.Name);

						computerUnion.MonitoringMsmqComputerType.MachineQuota = machineProperties.MachineQuota;
						computerUnion.MonitoringMsmqComputerType.MachineJournalQuota = machineProperties.MachineJournalQuota;

						_logger.LogDebug("MSMQ: Starting queue enumeration for '{ComputerName}'", computer.Name);

						// Private and public enumeration failures are logged and skipped inside
						// GetAllQueues; only a system-queue failure comes back as serviceError.
						var (serviceError, allQueues) = await GetAllQueues(computer, computerUnion, hostname, connection, stoppingToken);

						// Apply exclusion filters using MessageQueueHelper.
						var (queues, sbNames, foundSpecificQueueNames) = FilterQueues(computer, allQueues);

						_logger.LogDebug("MSMQ: Found {QueueCount} queues for '{ComputerName}', filtered {FilteredQueueCount}", allQueues.Count, computer.Name, queues.Count);

						// Each queue yields one main row, and possibly a journal row, before the
						// next is read; a failure on one queue is caught and reported without
						// stopping the others.
						foreach (var queue in queues)
						{
							if (stoppingToken.IsCancellationRequested)
							{
								break;
							}

							// Get unique display name for logging and error handling
							var name = queue.QueueType == MsmqType.System ? TranslateSystemQueueName(queue.Name) : queue.Name;
							var (uniqueDisplayName, disambiguationDescription) = _queueHelper.EnsureUniqueName(sbNames, name);

							// The first configured specific queue whose name matches wins; when
							// none matches, the computer-level thresholds are used.
							var specific = computer.SpecificQueues.FirstOrDefault(s => QueueNamesMatch(s.Name, queue.Name, queue.QueueType));
							if (specific != null)
							{
								// Track configured specific queues even when MSMQ probing fails.
								// Otherwise a name can be skipped and misreported as "not found".
								foundSpecificQueueNames.Add(specific.Name);

								// VH-028: persist learned QueueCategory in-memory (caller saves to disk once per batch).
								if (specific.QueueCategory != queue.QueueType)
								{
									specific.QueueCategory = queue.QueueType;
									pendingLearnedCategories.Add((computer.ComputerId, specific.Name, queue.QueueType));
								}
							}

							// A specific queue's thresholds replace the computer's as a whole, not
							// field by field: a specific queue with only WarningLimit 100 set gets
							// ErrorLimit 0, not the computer's ErrorLimit.
							var effectiveThreshold = GetThresholds(specific) ?? GetThresholds(computer);
							var (queueSourceType, queueKind) = ResolveQueueTypeAndKind(queue.QueueType);

							// Queues that could not be opened are reported with their error context.
							if (queue.ErrorContext is not null)
							{
								var unmonitoredUnionType = new MonitorUnionType
								{
									Type = queueSourceType,
									MonitoringMsmqQueueType = new()
									{
										ComputerName = computer.Name,
										QueueName = uniqueDisplayName,
										QueueType = queue.QueueType,
										IsTransactional = queue.IsTransactional,
										IntervalInSeconds = effectiveInterval,
										Path = queue.Path,
										ErrorContext = queue.ErrorContext,
									},
									ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
								};
								await writer.WriteAsync(unmonitoredUnionType, stoppingToken).ConfigureAwait(false);
								// Marked seen even though no metrics were read, so an unreadable
								// queue is not later treated as missing and deleted.
								MarkResourceAsSeen(new(queueKind, computer.ComputerId, computer.Name, uniqueDisplayName), session!);
								continue;
							}

							// Skip metric reads for remote private queues when the evaluation
							// needs no metrics; the row then carries the structural fields only.
							var (isRemotePrivateQueue, suppressRemoteMetricReads) =
								ResolveRemotePrivateMetricsPolicy(hostname, queue, effectiveThreshold.EvaluationType);

							// Gather metrics; a failure is reported on the queue itself.
							try
							{
								// When reads are suppressed, the row still goes out with Depth 0
								// and null size and timestamp fields.
								var metrics = await GatherQueueMetrics(hostname, connection, queue, suppressRemoteMetricReads, stoppingToken);

								var monitoringUnionType = GetQueueMonitoringUnionType(computer, effectiveInterval, hostname, machineProperties,
									queue, uniqueDisplayName, disambiguationDescription, effectiveThreshold, queueSourceType, metrics);

								await writer.WriteAsync(monitoringUnionType, stoppingToken).ConfigureAwait(false);

								MarkResourceAsSeen(new(queueKind, computer.ComputerId, computer.Name, uniqueDisplayName), session!);

								// Emit journal queue as a separate MonitorUnionType when UseJournalQueue is enabled.
								// Uses the queue's metrics.
								if (queue.UseJournalQueue)
								{
									// For a private queue shown as "orders", this gives
									// "orders\Private_Journal$", the same name used when the row
									// is marked seen and when it is deleted later.
									var journalQueueName = $"{uniqueDisplayName}\\{queue.QueueType}_Journal$";

									var journalMonitoringUnionType = GetJournalMonitoringUnionType(computer, effectiveInterval, hostname,
										machineProperties, queue, journalQueueName, effectiveThreshold, metrics);

									await writer.WriteAsync(journalMonitoringUnionType, stoppingToken).ConfigureAwait(false);

									MarkResourceAsSeen(new(MsmqResourceKind.JournalQueue, computer.ComputerId, computer.Name, journalQueueName), session!);
								}
							}
							catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
							{
								throw;
							}
							catch (Exception ex)
							{
								_logger.LogWarning(ex, "MSMQ: Failed to read metrics for queue '{QueueName}' on '{ComputerName}'", uniqueDisplayName, computer.Name);

								// Emit the queue's own union type so identity fields match the
								// resource's canonical form on every other emit.
								var errorMonitoringUnionType = new MonitorUnionType
								{
									Type = queueSourceType,
									MonitoringMsmqQueueType = new()
									{
										ComputerName = computer.Name,
										QueueName = uniqueDisplayName,
										QueueType = queue.QueueType,
										IsTransactional = queue.IsTransactional,
										IntervalInSeconds = effectiveInterval,
										ErrorContext = ex.Message
									},
									ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval)
								};

								await writer.WriteAsync(errorMonitoringUnionType, stoppingToken).ConfigureAwait(false);
								MarkResourceAsSeen(new(queueKind, computer.ComputerId, computer.Name, uniqueDisplayName), session!);
							}

							// Emit a structural-only journal queue row for remote private queues
							// that have no journal monitoring enabled.
							await AddRemotePrivateJournalQueues(writer, session!, computer, effectiveInterval,
								queue, uniqueDisplayName, isRemotePrivateQueue, stoppingToken).ConfigureAwait(false);
						}

						// Specific queues that were excluded by filters, or that simply were not
						// enumerated, are reported here as not found.
						await EmitUnavailableSpecificQueues(writer, session!, computer, effectiveInterval, foundSpecificQueueNames, stoppingToken).ConfigureAwait(false);

						// Set only once all queue rows are written; if an exception escapes before
						// this, the computer is retried on the next cycle instead of waiting a
						// full interval.
						_lastProcessed[computer.ComputerId] = currentCycleUtc - LastProcessedGrace;

						// Service state is decided in order: a system-queue enumeration failure,
						// then the fallback check on unreadable system queues, and only then a
						// direct service probe.
						if (serviceError != null)
						{
							// Service-level error: system queue enumeration failed.
							computerUnion.MonitoringMsmqComputerType.MsmqServiceRunning = false;
							var msg = FormatExceptionMessage(serviceError);
							computerUnion.MonitoringMsmqComputerType.ErrorMessage = $"Can not connect with the MSMQ Service on Windows NamespaceName '{computer.ConnectionString}': {msg}.{" Please review the diagnostics files for additional information or contact the System Administrator"}";
						}
						else if (computer.ListPrivateQueues && queues.Count >= 3 &&
							queues.Any(q => q.QueueType == MsmqType.System && q.ErrorContext is not null))
						{
							// Fallback MSMQ service check: a system queue that could not be read means the
							// service is likely not running, or the service account lacks the rights.
							computerUnion.MonitoringMsmqComputerType.MsmqServiceRunning = false;
							computerUnion.MonitoringMsmqComputerType.ErrorMessage =
								"Private queues are not available as the MSMQ service is either not running, or the account running the Monitoring Agent does not have the sufficient rights to perform the evaluation of the MSMQ Service";
						}
						else
						{
							// Check if MSMQ service is running.
							var (isRunning, verifyErrorMessage, verifyError) = await CheckServiceRunning(computer, hostname, connection, stoppingToken);
							computerUnion.MonitoringMsmqComputerType.MsmqServiceRunning = isRunning;
							computerUnion.MonitoringMsmqComputerType.ErrorMessage = verifyErrorMessage;
							if (!isRunning && verifyError is not null)
							{
								_logger.LogError(verifyError, "MSMQ: Cannot verify MSMQ service on '{ComputerName}' (hostname: '{Hostname}').", computer.Name, hostname);
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception here, including one from a metric read that escaped the
						// per-queue handlers, marks the service as not running with the formatted
						// message; only a requested stop is rethrown.
						if (ex is OperationCanceledException && stoppingToken.IsCancellationRequested)
						{
							throw;
						}
						_logger.LogError(ex, "MSMQ: Failed to collect data for computer '{ComputerName}'", computer.Name);
						// Mark as service error with exception message including InnerException details.
						computerUnion.MonitoringMsmqComputerType.MsmqServiceRunning = false;
						var displayMsg = FormatExceptionMessage(ex);
						computerUnion.MonitoringMsmqComputerType.ErrorMessage = $"Can not connect with the MSMQ Service on Windows NamespaceName '{computer.ConnectionString}': {displayMsg}.{" Please review the diagnostics files for additional information or contact the System Administrator"}";
					}
				}
				finally
				{
					// The computer row is written after its queue rows and in every outcome of the
					// inner block, including when collection failed.
					await writer.WriteAsync(computerUnion, stoppingToken).ConfigureAwait(false);
					// The computer itself is tracked under the fixed resource name "MSMQ Service".
					MarkResourceAsSeen(new(MsmqResourceKind.Computer, computer.ComputerId, computer.Name, "MSMQ Service"), session!);
				}
			}

			// VH-028: apply learned QueueCategory values to the computer settings and
			// persist once per batch.
			await PersistLearnedCategoriesAsync(pendingLearnedCategories, stoppingToken).ConfigureAwait(false);

			return true;
		}
		catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
		{
			throw;
		}
		catch (Exception ex)
		{
			// Returns false instead of throwing, but the finally block below still writes
			// sentinels or deletions.
			_logger.LogError(ex, "MSMQ data collection failure");
			return false;
		}
		finally
		{
			// The first call emits only the five sentinels, one per source type, and never runs
			// deletion processing; later calls process missing resources instead.
			if (!_initialCollectionComplete)
			{
				// Emit the initial-collection sentinels once, after the first cycle.
				_initialCollectionComplete = true;

				var initial = new MonitorUnionType
				{
					Type = SourceType.MonitoringMsmqPrivateQueue,
					MonitoringMsmqQueueType = new()
					{
						InitialCollectionComplete = true
					}
				};
				await writer.WriteAsync(initial, stoppingToken).ConfigureAwait(false);

				var initialPublic = new MonitorUnionType
				{
					Type = SourceType.MonitoringMsmqPublicQueue,
					MonitoringMsmqQueueType = new()
					{
						InitialCollectionComplete = true
					}
				};
				await writer.WriteAsync(initialPublic, stoppingToken).ConfigureAwait(false);

				var initialSystem = new MonitorUnionType
				{
					Type = SourceType.MonitoringMsmqSystemQueue,
					MonitoringMsmqQueueType = new()
					{
						InitialCollectionComplete = true
					}
				};
				await writer.WriteAsync(initialSystem, stoppingToken).ConfigureAwait(false);

				var initialJournal = new MonitorUnionType
				{
					Type = SourceType.MonitoringMsmqJournalQueue,
					MonitoringMsmqQueueType = new()
					{
						InitialCollectionComplete = true
					}
				};
				await writer.WriteAsync(initialJournal, stoppingToken).ConfigureAwait(false);

				var initialComputer = new MonitorUnionType
				{
					Type = SourceType.MonitoringMsmqComputer,
					MonitoringMsmqComputerType = new()
					{
						InitialCollectionComplete = true
					}
				};
				await writer.WriteAsync(initialComputer, stoppingToken).ConfigureAwait(false);

				_logger.LogInformation("Initial collection cycle for MsmqMonitorDataCollector completed.");
			}
			else if (session is not null)
			{
				// On later cycles, emit deletions for tracked resources that were not seen.
				await _tracker.ProcessMissingResourcesAsync(session,
					(key, ct) => EmitDeletionEvent(key, writer, ct),
					stoppingToken);
			}
		}
	}

	/// <summary>
	/// Wraps the service probe so a probe failure becomes (false, message, exception) instead of an
	/// exception; only a requested stop propagates.
	/// </summary>
	private static async Task<(bool Running, string? Message, Exception? Error)> CheckServiceRunning(
		MsmqComputer computer,
		string hostname,
		IMsmqConnectionService connection,
		CancellationToken stoppingToken)
	{
		Exception? caughtError = null;
		bool running;

		try
		{
			running = await connection.VerifyMsmqServiceAsync(hostname, stoppingToken);
		}
		catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
		{
			throw;
		}
		catch (Exception ex)
		{
			running = false;
			caughtError = ex;
		}

		var displayMsg = caughtError is not null
			? FormatExceptionMessage(caughtError)
			: null;

		// Three outcomes: running gives an empty message; not running after an exception includes
		// the formatted exception text; not running with no exception gives the plain message.
		var errorMsg = running
			? string.Empty
			: displayMsg is not null
				? $"Can not connect with the MSMQ Service on Windows NamespaceName '{computer.ConnectionString}': {displayMsg}.{" Please review the diagnostics files for additional information or contact the System Administrator"}"
				: $"Can not connect with the MSMQ Service on Windows NamespaceName '{computer.ConnectionString}'. Please review the diagnostics files for additional information or contact the System Administrator";

		return (running, errorMsg, caughtError);
	}

	/// <summary>
	/// VH-028: write newly-learned QueueCategory values back to the computer settings,
	/// then persist the agent settings once.
	/// </summary>
	private async Task PersistLearnedCategoriesAsync(
		List<(Guid ComputerId, string QueueName, MsmqType QueueType)> learnedCategories,
		CancellationToken stoppingToken)
	{
		// Both a missing scope factory and an empty batch end here without touching the settings
		// store.
		if (_serviceScopeFactory == null || learnedCategories.Count == 0) return;

		// Key format is "{ComputerId}|{QueueName}|{numeric QueueType}"; the set compares keys
		// case-insensitively, so a queue name that differs only in case counts as already
		// attempted.
		var pending = learnedCategories
			.Select(l => (l.ComputerId, l.QueueName, l.QueueType, Key: $"{l.ComputerId}|{l.QueueName}|{(int)l.QueueType}"))
			.Where(l => !_persistedCategoryKeys.Contains(l.Key))
			.ToList();

		if (pending.Count == 0) return;

		try
		{
			// A fresh scope gives an IOptionsSnapshot copy of the settings, separate from
			// _monitoringConfig; the learned values are applied to that copy, which is what gets
			// saved.
			using var scope = _serviceScopeFactory.CreateScope();
			var agentSettings = scope.ServiceProvider
				.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value;
			// A duplicate ComputerId in the settings makes ToDictionary throw; the catch below
			// logs it and the keys stay unmarked.
			var computerLookup = (agentSettings.Monitoring.Msmqs ?? [])
				.ToDictionary(c => c.ComputerId);

			// Count only actual DTO updates vs. no-ops; HashSet bookkeeping is independent.
			var appliedCount = 0;
			foreach (var (computerId, queueName, queueType, key) in pending)
			{
				// A computer removed from the settings since discovery is skipped, and its key is
				// still marked as attempted below.
				if (!computerLookup.TryGetValue(computerId, out var computer)) continue;

				var specific = computer.SpecificQueues
					.FirstOrDefault(s => string.Equals(s.Name, queueName, StringComparison.OrdinalIgnoreCase));
				// Entries whose settings already hold the learned type are not counted, so an
				// up-to-date snapshot causes no save.
				if (specific != null && specific.QueueCategory != queueType)
				{
					specific.QueueCategory = queueType;
					appliedCount++;
				}
			}

			if (appliedCount > 0)
			{
				// Save through the protected-settings service.
				var protectedSettings = scope.ServiceProvider.GetRequiredService<Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService>();
				await protectedSettings.SaveAsync(agentSettings).ConfigureAwait(false);
				_logger.LogDebug("MSMQ: Persisted learned queue categories for {Applied} of {Pending} specific queue(s).", appliedCount, pending.Count);
			}

			// Mark all attempted entries as processed regardless of DTO updates.
			foreach (var entry in pending)
			{
				// Reached only after a save succeeded or none was needed; if saving throws, no key
				// is added, and the same entries are tried again in a later cycle.
				_persistedCategoryKeys.Add(entry.Key);
			}
		}
		catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
		{
			throw;
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "MSMQ: Failed to persist learned specific-queue categories.");
		}
	}

	/// <summary>
	/// Writes one not-found row per configured specific queue that discovery did not match, and
	/// marks each one seen so it stays tracked instead of being deleted.
	/// </summary>
	private async Task EmitUnavailableSpecificQueues(
		ChannelWriter<MonitorUnionType> writer,
		ICycleSession<MsmqResourceKey> session,
		MsmqComputer computer,
		int effectiveInterval,
		HashSet<string> foundSpecificQueueNames,
		CancellationToken stoppingToken)
	{
		// foundSpecificQueueNames uses ResourceNameComparison.Comparer, so this lookup follows the
		// same name rules as the discovery match.
		var notFoundSpecificQueues = computer.SpecificQueues
			.Where(s => !foundSpecificQueueNames.Contains(s.Name))
			.ToList();

		foreach (var notFoundQueue in notFoundSpecificQueues)
		{
			if (stoppingToken.IsCancellationRequested)
			{
				break;
			}

			// A category learned in an earlier cycle keeps a vanished queue in its previous source
			// type, so the not-found row replaces the same resource.
			var (notFoundSourceType, notFoundKind, notFoundQueueType) = ResolveNotFoundQueuePlacement(notFoundQueue);

			var notFoundUnionType = BuildNotFoundSpecificQueueUnionType(
				computer.Name, notFoundQueue.Name, effectiveInterval, notFoundSourceType, notFoundQueueType, notFoundQueue.Description);

			await writer.WriteAsync(notFoundUnionType, stoppingToken).ConfigureAwait(false);

			MarkResourceAsSeen(new(notFoundKind, computer.ComputerId, computer.Name, notFoundQueue.Name), session);

			_logger.LogDebug("MSMQ: SpecificQueue '{QueueName}' on '{ComputerName}' not found during discovery", notFoundQueue.Name, computer.Name);
		}
	}

	// Emits a structural-only journal queue row for remote private queues
	// that have no journal monitoring enabled.
	private async Task AddRemotePrivateJournalQueues(
		ChannelWriter<MonitorUnionType> writer,
		ICycleSession<MsmqResourceKey> session,
		MsmqComputer computer,
		int effectiveInterval,
		MsmqQueueInfo queue,
		string uniqueDisplayName,
		bool isRemotePrivateQueue,
		CancellationToken stoppingToken)
	{
		// Remote private queues with UseJournalQueue set already got a full journal row in the
		// metrics branch, which is why this condition requires it to be off.
		if (isRemotePrivateQueue && !queue.UseJournalQueue)
		{
			var journalQueueName = $"{uniqueDisplayName}\\{queue.QueueType}_Journal$";

			var journalMonitoringUnionType = new MonitorUnionType
			{
				Type = SourceType.MonitoringMsmqJournalQueue,
				MonitoringMsmqQueueType = new()
				{
					ComputerName = computer.Name,
					QueueName = journalQueueName,
					QueueType = queue.QueueType,
					IsRemote = true,
					IntervalInSeconds = effectiveInterval,
					UseJournalQueue = false,
					IsTransactional = queue.IsTransactional,
				},
				ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
			};

			await writer.WriteAsync(journalMonitoringUnionType, stoppingToken).ConfigureAwait(false);
			MarkResourceAsSeen(new(MsmqResourceKind.JournalQueue, computer.ComputerId, computer.Name, journalQueueName), session);
		}
	}

	/// <summary>
	/// Builds the main queue row by copying thresholds from the effective threshold set and values
	/// from the gathered metrics; remote status is worked out from the hostname.
	/// </summary>
	private static MonitorUnionType GetQueueMonitoringUnionType(MsmqComputer computer, int effectiveInterval,
		string hostname, MsmqMachineProperties machineProperties, MsmqQueueInfo queue, string uniqueDisplayName,
		string? disambiguationDescription, QueueThresholds effectiveThreshold, SourceType queueSourceType, QueueMetrics metrics)
	{
		var monitoringUnionType = new MonitorUnionType
		{
			Type = queueSourceType,
			MonitoringMsmqQueueType = new()
			{
				ComputerName = computer.Name,
				QueueName = uniqueDisplayName,
				QueueType = queue.QueueType,
				Depth = metrics.Depth,
				OldestMessageTimestampUtc = metrics.OldestTimestamp,
				EvaluationType = effectiveThreshold.EvaluationType,
				WarningLimit = effectiveThreshold.WarningLimit,
				ErrorLimit = effectiveThreshold.ErrorLimit,
				WarningQuota = effectiveThreshold.WarningQuota,
				ErrorQuota = effectiveThreshold.ErrorQuota,
				WarningTimeSpan = effectiveThreshold.WarningTimeSpan,
				ErrorTimeSpan = effectiveThreshold.ErrorTimeSpan,
				MaxQueueSizeKb = metrics.MaxQueueSizeKb,
				MaxJournalSizeKb = metrics.MaxJournalSizeKb,
				BytesInQueue = metrics.BytesInQueue,
				BytesInJournalQueue = metrics.BytesInJournalQueue,
				JournalDepth = metrics.JournalDepth,
				JournalOldestTimestampUtc = metrics.JournalOldestTimestamp,
				JournalThreshold = effectiveThreshold.JournalThreshold,
				IntervalInSeconds = effectiveInterval,
				UseJournalQueue = queue.UseJournalQueue,
				IsTransactional = queue.IsTransactional,
				IsRemote = IsRemoteHost(hostname),
				MachineQuota = machineProperties.MachineQuota,
				MachineJournalQuota = machineProperties.MachineJournalQuota,
				Path = queue.Path,
				Description = disambiguationDescription
			},
			ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
		};

		return monitoringUnionType;
	}

	/// <summary>
	/// Builds a journal row. Depth, oldest timestamp, evaluation type, limits and quotas come from
	/// the journal values and journal threshold, while the warning and error time spans come from
	/// the main queue's thresholds.
	/// </summary>
	private static MonitorUnionType GetJournalMonitoringUnionType(MsmqComputer computer, int effectiveInterval,
		string hostname, MsmqMachineProperties machineProperties, MsmqQueueInfo queue, string journalQueueName,
		QueueThresholds effectiveThreshold, QueueMetrics metrics)
	{
		var monitoringUnionType = new MonitorUnionType
		{
			Type = SourceType.MonitoringMsmqJournalQueue,
			MonitoringMsmqQueueType = new()
			{
				ComputerName = computer.Name,
				QueueName = journalQueueName,
				QueueType = queue.QueueType,
				Depth = metrics.JournalDepth,
				OldestMessageTimestampUtc = metrics.JournalOldestTimestamp,
				EvaluationType = effectiveThreshold.JournalThreshold.EvaluationType,
				WarningLimit = effectiveThreshold.JournalThreshold.WarningLimit,
				ErrorLimit = effectiveThreshold.JournalThreshold.ErrorLimit,
				WarningQuota = effectiveThreshold.JournalThreshold.WarningQuota,
				ErrorQuota = effectiveThreshold.JournalThreshold.ErrorQuota,
				WarningTimeSpan = effectiveThreshold.WarningTimeSpan,
				ErrorTimeSpan = effectiveThreshold.ErrorTimeSpan,
				MaxQueueSizeKb = metrics.MaxQueueSizeKb,
				MaxJournalSizeKb = metrics.MaxJournalSizeKb,
				BytesInQueue = metrics.BytesInJournalQueue,
				JournalThreshold = effectiveThreshold.JournalThreshold,
				IntervalInSeconds = effectiveInterval,
				UseJournalQueue = true,
				IsTransactional = queue.IsTransactional,
				IsRemote = IsRemoteHost(hostname),
				MachineQuota = machineProperties.MachineQuota,
				MachineJournalQuota = machineProperties.MachineJournalQuota
			},
			ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
		};

		return monitoringUnionType;
	}

	/// <summary>
	/// Collects queue metrics for a given queue. If <paramref name="skipMetricReads"/> is true,
	/// returns a zero depth and null depth, timestamp and size values without reading them.
	/// Journal metrics are read whenever the queue uses its journal queue.
	/// </summary>
	private static async Task<QueueMetrics> GatherQueueMetrics(string hostname, IMsmqConnectionService connection,
		MsmqQueueInfo queue, bool skipMetricReads,
		CancellationToken cancellationToken)
	{
		int? depth;
		DateTimeOffset? oldestTimestamp;
		long? maxQueueSizeKb;
		long? maxJournalSizeKb;
		long? bytesInQueue;

		// A skipped read reports depth 0 and not null, while the timestamp and size fields are
		// null.
		if (skipMetricReads)
		{
			depth = 0;
			oldestTimestamp = null;
			maxQueueSizeKb = null;
			maxJournalSizeKb = null;
			bytesInQueue = null;
		}
		else
		{
			// The five reads run one after another; an exception from any of them propagates to
			// the caller's per-queue handler and discards the earlier values.
			depth = await connection.GetQueueDepthAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			oldestTimestamp = await connection.GetOldestMessageTimestampAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			maxQueueSizeKb = await connection.GetMaxQueueSizeKbAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			maxJournalSizeKb = await connection.GetMaxJournalQueueSizeKbAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			bytesInQueue = await connection.GetBytesInQueueAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
		}

		// Gather journal queue metrics if journal monitoring is enabled.
		int? journalDepth = null;
		DateTimeOffset? journalOldestTimestamp = null;
		long? bytesInJournalQueue = null;

		// Journal reads do not check skipMetricReads, but suppression needs UseJournalQueue to be
		// off, so suppressed queues never reach them.
		if (queue.UseJournalQueue)
		{
			journalDepth = await connection.GetJournalQueueDepthAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			journalOldestTimestamp = await connection.GetJournalOldestTimestampAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
			bytesInJournalQueue = await connection.GetBytesInJournalQueueAsync(hostname, queue.Name!, queue.QueueType, cancellationToken);
		}

		return new QueueMetrics(depth, oldestTimestamp, maxQueueSizeKb, maxJournalSizeKb, bytesInQueue, journalDepth, journalOldestTimestamp, bytesInJournalQueue);
	}

	/// <summary>
	/// A queue is "remote private" when QueueType is Private and the hostname is not
	/// the local machine. Metric reads are suppressed when the queue is remote private,
	/// the evaluation type is Standard and the journal queue is not used. Returns the
	/// remote-private flag (used for journal-queue synthesis) and the suppression flag.
	/// </summary>
	private static (bool IsRemotePrivateQueue, bool SuppressRemoteMetricReads) ResolveRemotePrivateMetricsPolicy(
		string hostname,
		MsmqQueueInfo queue,
		MsmqEvaluationType evaluationType)
	{
		// Public and system queues are never treated as remote private, whatever the host.
		var isRemotePrivateQueue = queue.QueueType == MsmqType.Private && IsRemoteHost(hostname);
		var suppressRemoteMetricReads = isRemotePrivateQueue &&
			evaluationType == MsmqEvaluationType.Standard &&
			!queue.UseJournalQueue;

		return (isRemotePrivateQueue, suppressRemoteMetricReads);
	}

	/// <summary>
	/// Enumerates private, public and system queues in that order into one list. Private and public
	/// failures are logged and skipped; a system-queue failure is returned as the service error.
	/// </summary>
	private async Task<(Exception? ServiceError, List<MsmqQueueInfo> AllQueues)> GetAllQueues(MsmqComputer computer, MonitorUnionType computerUnion,
		string hostname, IMsmqConnectionService connection, CancellationToken cancellationToken)
	{
		Exception? serviceError = null;
		var allQueues = new List<MsmqQueueInfo>();

		// Get private queues (per-queue errors are embedded as QueueInfo entries).
		// Treat private enumeration as best-effort so a single flaky path
		// doesn't collapse discovery into a service-level false alarm.
		if (computer.ListPrivateQueues)
		{
			try
			{
				allQueues.AddRange(await connection.GetPrivateQueuesAsync(hostname, cancellationToken));
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "MSMQ: Private queue enumeration failed for '{ComputerName}' (hostname: '{Hostname}'). Continuing with public/system queue collection.", computer.Name, hostname);
			}
		}

		// Get public queues (per-queue errors are embedded as QueueInfo entries).
		// Public queue listing requires MSMQ Active Directory Domain Services integration,
		// which is unavailable on workgroup machines.
		if (computer.ListPublicQueues)
		{
			try
			{
				// Public listing failures also set PublicQueueEnumerationError on the computer
				// row, with wording chosen by the kind of exception.
				allQueues.AddRange(await connection.GetPublicQueuesAsync(hostname, cancellationToken));
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Log as a warning and surface a UI-visible message via PublicQueueEnumerationError;
				// continue with other queue types to keep collection resilient.
				_logger.LogWarning(ex, "MSMQ: Public queue enumeration failed for '{ComputerName}' (hostname: '{Hostname}'). This typically means MSMQ Active Directory integration is not available on this machine. Continuing with private/system queue collection.", computer.Name, hostname);

				// Always set PublicQueueEnumerationError so the UI can show a helpful hint,
				// regardless of whether the exception is a MessageQueueException.
				computerUnion.MonitoringMsmqComputerType.PublicQueueEnumerationError =
					ex is MessageQueueException adEx && (int)adEx.MessageQueueErrorCode == -1072824214
						? "Public queue listing was requested but could not be completed. This requires MSMQ Active Directory integration to be available, both on this machine (agent host) and the MSMQ host."
						: ex is MessageQueueException mqEx
							? $"Public queue listing was requested but could not be completed (MSMQ error code: {mqEx.MessageQueueErrorCode})."
							: !string.IsNullOrWhiteSpace(ex.Message)
								? $"Public queue listing was requested but could not be completed ({ex.Message})."
								: "Public queue listing was requested but could not be completed. Public queues require the machine to be domain-joined and the 'MSMQ Active Directory Domain Services Integration' Windows feature to be installed on both the agent host and the MSMQ target. See: https://learn.microsoft.com/en-us/dotnet/api/system.messaging.messagequeue.getpublicqueues";
			}
		}

		// Get system queues (per-queue errors are embedded as QueueInfo entries)
		if (computer.ListSystemQueues)
		{
			try
			{
				allQueues.AddRange(await connection.GetSystemQueuesAsync(hostname, cancellationToken));
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				throw;
			}
			catch (Exception ex)
			{
				// If we weren't able to list system queues, we'll consider this a service-level error.
				serviceError ??= ex;
				_logger.LogError(ex, "MSMQ: System queue enumeration failed for '{ComputerName}' (hostname: '{Hostname}').", computer.Name, hostname);
			}
		}

		return new(serviceError, allQueues);
	}

	/// <summary>
	/// Returns the queues left after the exclude filters and the excluded-queue list,
	/// name-replacement models built from their display names, and an empty set for recording found
	/// specific queues.
	/// </summary>
	private (List<MsmqQueueInfo> queues, List<MessageQueueHelper.NameReplacementModel>
		NameReplacementModels, HashSet<string> foundSpecificQueueNames) FilterQueues(MsmqComputer computer, List<MsmqQueueInfo> allQueues)
	{
		var queues = allQueues
			.Where(q => !QueueMatchesExcludeFilter(q, computer.ExcludeFilters))
			.Where(q => !computer.ExcludedQueues.Any(e => QueueNamesMatch(e.Name, q.Name, q.QueueType)))
			.ToList();

		// The order and translation must match the queue loop, which passes each display name to
		// EnsureUniqueName with these models.
		var queueNames = queues
			.Select(q => q.QueueType == MsmqType.System ? TranslateSystemQueueName(q.Name) : q.Name)
			.ToList();

		var replacementModels = _queueHelper.GetNameReplacements(queueNames);
		var foundSpecificQueueNames = new HashSet<string>(ResourceNameComparison.Comparer);

		return (queues, replacementModels, foundSpecificQueueNames);
	}

	/// <summary>
	/// Setting DateTime.MinValue makes that computer due on the very next cycle, without resetting
	/// the others.
	/// </summary>
	public void ResetLastProcessedTimeForConfiguration(Guid id)
	{
		_lastProcessed[id] = DateTime.MinValue;
	}

	/// <summary>
	/// The new settings take effect at once; the full-rescan flag is set only when
	/// HasSettingsChanged finds a difference.
	/// </summary>
	public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
	{
		var newConfig = settings.Monitoring;

		var settingsChanged = HasSettingsChanged(_monitoringConfig, newConfig);

		_monitoringConfig = newConfig;

		if (settingsChanged)
		{
			_reloadPending = true;
		}

		var currentComputers = (newConfig.Msmqs ?? [])
			.Where(c => c.Enabled)
			.ToDictionary(c => c.ComputerId);

		// Tracked keys of computers now missing or disabled are force-expired, so the next cycle
		// after the first can emit deletions for them.
		foreach (var key in _tracker.TrackedKeys)
		{
			if (!currentComputers.TryGetValue(key.ComputerId, out var refreshedComputer))
			{
				_tracker.ForceExpire(key);
				_logger.LogInformation("MSMQ computer {ComputerId} removed or disabled — force-expired tracked resource {Key} for next-cycle deletion",
					key.ComputerId, key);
				continue;
			}

			// A renamed computer expires the resources tracked under its old name.
			if (!string.Equals(key.ComputerName, refreshedComputer.Name, StringComparison.Ordinal))
			{
				_tracker.ForceExpire(key);
				_logger.LogInformation("MSMQ computer renamed from '{OldName}' to '{NewName}' — old tracked resource {Key} force-expired for next-cycle deletion",
					key.ComputerName, refreshedComputer.Name, key);
			}
		}
	}

	/// <summary>
	/// Compares the global interval, the set of computer IDs, each computer's name, enabled flag,
	/// interval and thresholds, its exclude filters, and the names of its excluded and specific
	/// queues.
	/// </summary>
	public static bool HasSettingsChanged(Gallerel.Agent.MessageQueue.Settings.Monitoring oldConfig, Gallerel.Agent.MessageQueue.Settings.Monitoring newConfig)
	{
		if (oldConfig.IntervalInSeconds != newConfig.IntervalInSeconds)
		{
			return true;
		}

		var oldComputers = oldConfig.Msmqs ?? [];
		var newComputers = newConfig.Msmqs ?? [];

		// A duplicate ComputerId in either list makes ToDictionary throw out of this method.
		var oldDict = oldComputers.ToDictionary(c => c.ComputerId);
		var newDict = newComputers.ToDictionary(c => c.ComputerId);

		if (!oldDict.Keys.ToHashSet().SetEquals(newDict.Keys))
		{
			return true;
		}

		foreach (var (computerId, newComp) in newDict)
		{
			if (!oldDict.TryGetValue(computerId, out var oldComp))
			{
				return true;
			}

			if (oldComp.Name != newComp.Name ||
				oldComp.Enabled != newComp.Enabled ||
				oldComp.IntervalInSeconds != newComp.IntervalInSeconds ||
				oldComp.EvaluationType != newComp.EvaluationType ||
				oldComp.WarningLimit != newComp.WarningLimit ||
				oldComp.ErrorLimit != newComp.ErrorLimit ||
				oldComp.WarningQuota != newComp.WarningQuota ||
				oldComp.ErrorQuota != newComp.ErrorQuota ||
				oldComp.WarningTimeSpan != newComp.WarningTimeSpan ||
				oldComp.ErrorTimeSpan != newComp.ErrorTimeSpan)
			{
				return true;
			}

			// Filters are sorted by text before comparing, so reordering them alone is not a
			// change, while toggling one filter's Enabled flag is.
			var oldFilters = oldComp.ExcludeFilters
				.Select(f => (f.Filter, f.Enabled))
				.OrderBy(f => f.Filter)
				.ToList();
			var newFilters = newComp.ExcludeFilters
				.Select(f => (f.Filter, f.Enabled))
				.OrderBy(f => f.Filter)
				.ToList();

			if (!oldFilters.SequenceEqual(newFilters))
			{
				return true;
			}

			var oldExcluded = oldComp.ExcludedQueues
				.Select(e => e.Name)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			var newExcluded = newComp.ExcludedQueues
				.Select(e => e.Name)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			if (!oldExcluded.SetEquals(newExcluded))
			{
				return true;
			}

			// Only specific-queue names are compared, case-insensitively; changing a specific
			// queue's thresholds, description or category alone does not count as a change.
			var oldSpecific = oldComp.SpecificQueues
				.Select(s => s.Name)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			var newSpecific = newComp.SpecificQueues
				.Select(s => s.Name)
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			if (!oldSpecific.SetEquals(newSpecific))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Unrecognized queue types fall back to the private source type and private resource kind.
	/// </summary>
	private static (SourceType SourceType, MsmqResourceKind Kind) ResolveQueueTypeAndKind(MsmqType queueType) => queueType switch
	{
		MsmqType.Private => (SourceType.MonitoringMsmqPrivateQueue, MsmqResourceKind.PrivateQueue),
		MsmqType.Public => (SourceType.MonitoringMsmqPublicQueue, MsmqResourceKind.PublicQueue),
		MsmqType.System => (SourceType.MonitoringMsmqSystemQueue, MsmqResourceKind.SystemQueue),
		_ => (SourceType.MonitoringMsmqPrivateQueue, MsmqResourceKind.PrivateQueue)
	};

	private MonitorUnionType BuildComputerUnionType(MsmqComputer computer, int effectiveInterval)
	{
		return new MonitorUnionType
		{
			Type = SourceType.MonitoringMsmqComputer,
			MonitoringMsmqComputerType = new() { ComputerName = computer.Name },
			ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
		};
	}

	/// <summary>
	/// The tracker always receives the key's own ComputerId as the owning computer.
	/// </summary>
	private static void MarkResourceAsSeen(MsmqResourceKey key, ICycleSession<MsmqResourceKey> session) =>
		session.MarkResourceAsSeen(key, key.ComputerId);

	// Emit an explicit deletion message for a tracked resource that was not seen.
	private async Task EmitDeletionEvent(MsmqResourceKey key, ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
	{
		_logger.LogInformation("MSMQ: Sending deletion message for '{Key}'", key);

		// A computer deletion row carries only the name and the Delete flag.
		if (key.Kind == MsmqResourceKind.Computer)
		{
			await writer.WriteAsync(new MonitorUnionType
			{
				Type = SourceType.MonitoringMsmqComputer,
				MonitoringMsmqComputerType = new()
				{
					ComputerName = key.ComputerName,
					Delete = true
				}
			}, stoppingToken);
			return;
		}

		// Journal queues use the journal queue source type with the journal name;
		// every other kind maps 1:1 onto its source type.
		var sourceType = key.Kind switch
		{
			MsmqResourceKind.PrivateQueue => SourceType.MonitoringMsmqPrivateQueue,
			MsmqResourceKind.PublicQueue => SourceType.MonitoringMsmqPublicQueue,
			MsmqResourceKind.SystemQueue => SourceType.MonitoringMsmqSystemQueue,
			MsmqResourceKind.JournalQueue => SourceType.MonitoringMsmqJournalQueue,
			_ => throw new ArgumentOutOfRangeException(nameof(key), key.Kind, "Unknown MSMQ resource kind"),
		};

		// Journal-queue deletions fall into the default branch and are sent with QueueType
		// Private, whatever type the parent queue had.
		var queueType = key.Kind switch
		{
			MsmqResourceKind.PublicQueue => MsmqType.Public,
			MsmqResourceKind.SystemQueue => MsmqType.System,
			_ => MsmqType.Private,
		};

		await writer.WriteAsync(new MonitorUnionType
		{
			Type = sourceType,
			MonitoringMsmqQueueType = new()
			{
				ComputerName = key.ComputerName,
				QueueName = key.ResourceName,
				QueueType = queueType,
				Delete = true
			}
		}, stoppingToken);
	}

	// Translate Windows system queue names into friendly display names.
	private static string TranslateSystemQueueName(string name) =>
		MsmqSystemQueueHelper.GetDisplayName(name);

	/// <summary>
	/// Evaluates whether a queue matches any of the configured exclusion filters.
	/// For system queues, filters are tested against both the raw Windows queue
	/// name and the translated display name so that operators can write
	/// patterns matching the display name.
	/// </summary>
	private bool QueueMatchesExcludeFilter(MsmqQueueInfo queue, List<ExcludeFilter> filters)
	{
		var excluded = _queueHelper.EvaluateExcludeFilters(queue.Name, filters);

		if (!excluded && queue.QueueType == MsmqType.System)
		{
			var displayName = TranslateSystemQueueName(queue.Name);
			excluded = _queueHelper.EvaluateExcludeFilters(displayName, filters);
		}

		return excluded;
	}

	// Matches configured resource names against discovered runtime names.
	// For system queues, compare both raw and translated forms so users can
	// configure either raw queue names or display names safely.
	private static bool QueueNamesMatch(string configuredName, string discoveredName, MsmqType queueType)
	{
		if (ResourceNameComparison.AreEqual(configuredName, discoveredName))
		{
			return true;
		}

		if (queueType != MsmqType.System)
		{
			return false;
		}

		var translatedConfiguredName = TranslateSystemQueueName(configuredName);
		var translatedDiscoveredName = TranslateSystemQueueName(discoveredName);
		return ResourceNameComparison.AreEqual(translatedConfiguredName, translatedDiscoveredName);
	}

	/// <summary>
	/// Chooses where a missing specific queue is reported: a learned category other than None wins,
	/// then a known system-queue name means System, and anything else is Private; Public is reached
	/// only through a learned category.
	/// </summary>
	private static (SourceType SourceType, MsmqResourceKind Kind, MsmqType QueueType) ResolveNotFoundQueuePlacement(MsmqSpecificQueue notFoundQueue)
	{
		if (notFoundQueue.QueueCategory is { } category and not MsmqType.None)
		{
			return category switch
			{
				MsmqType.Public => (SourceType.MonitoringMsmqPublicQueue, MsmqResourceKind.PublicQueue, MsmqType.Public),
				MsmqType.System => (SourceType.MonitoringMsmqSystemQueue, MsmqResourceKind.SystemQueue, MsmqType.System),
				_ => (SourceType.MonitoringMsmqPrivateQueue, MsmqResourceKind.PrivateQueue, MsmqType.Private),
			};
		}

		if (!MsmqSystemQueueHelper.IsKnownSystemQueueName(notFoundQueue.Name))
		{
			return (SourceType.MonitoringMsmqPrivateQueue, MsmqResourceKind.PrivateQueue, MsmqType.Private);
		}

		return (SourceType.MonitoringMsmqSystemQueue, MsmqResourceKind.SystemQueue, MsmqType.System);
	}

	private static MonitorUnionType BuildNotFoundSpecificQueueUnionType(
		string computerName,
		string queueName,
		int effectiveInterval,
		SourceType sourceType,
		MsmqType queueType,
		string? description = null)
	{
		// Depth is explicitly null and a fixed error text is set; an empty description becomes
		// null.
		return new MonitorUnionType
		{
			Type = sourceType,
			MonitoringMsmqQueueType = new()
			{
				ComputerName = computerName,
				QueueName = queueName,
				QueueType = queueType,
				Depth = null,
				ErrorContext = "Can not find this specific queue. Please review the configuration and access rights",
				Description = string.IsNullOrEmpty(description) ? null : description,
				IntervalInSeconds = effectiveInterval,
			},
			ResourceUpdateInterval = TimeSpan.FromSeconds(effectiveInterval),
		};
	}

	private static QueueThresholds GetThresholds(MsmqComputer computer) => new(
		computer.EvaluationType,
		computer.WarningLimit,
		computer.ErrorLimit,
		computer.WarningQuota,
		computer.ErrorQuota,
		computer.WarningTimeSpan,
		computer.ErrorTimeSpan,
		computer.Journal
	);

	/// <summary>
	/// Unset specific-queue values become defaults (the enum default, 0 or TimeSpan.Zero) rather
	/// than falling back to the computer's values, while Journal is passed through as it stands.
	/// </summary>
	private static QueueThresholds? GetThresholds(MsmqSpecificQueue? specific) => specific is null
		? null
		: new(
			specific.EvaluationType ?? default,
			specific.WarningLimit ?? 0,
			specific.ErrorLimit ?? 0,
			specific.WarningQuota ?? 0,
			specific.ErrorQuota ?? 0,
			specific.WarningTimeSpan ?? TimeSpan.Zero,
			specific.ErrorTimeSpan ?? TimeSpan.Zero,
			specific.Journal
		);

	// Formats an exception message, including InnerException details if present.
	// Strips trailing periods so callers can append their own " Please review..." suffix cleanly.
	private static string FormatExceptionMessage(Exception ex)
	{
		var msg = ex.InnerException != null
			? $"{ex.Message}; {ex.InnerException.Message}"
			: ex.Message;
		return msg.TrimEnd('.');
	}

	// True when hostname refers to a different machine than the local agent.
	private static bool IsRemoteHost(string hostname) =>
		!string.Equals(hostname, ".", StringComparison.OrdinalIgnoreCase) &&
		!string.Equals(hostname, "localhost", StringComparison.OrdinalIgnoreCase) &&
		!string.Equals(hostname, "127.0.0.1", StringComparison.OrdinalIgnoreCase) &&
		!string.Equals(hostname, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
}
