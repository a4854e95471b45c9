/*
 * Runs a periodic cleanup over the log databases. It first pauses the other agent background
 * services and reads two retention parameters. It then processes the active database and every
 * non-active one in parallel, each in its own DI scope. For each database it removes message data
 * for missing events and duplicated data, but only when active BizTalk log agents exist. It also
 * deletes old events and data, deletes empty events once the database is over a week old, and
 * prunes log audits past the retention window. Errors are logged and saved as audit entries for
 * each database, and the finally block re-enables the paused services even when the cleanup
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Models.Settings;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

public class CleanDatabasesBackgroundService(
	ILogger<CleanDatabasesBackgroundService> logger,
	IOptionsMonitor<SettingsModel?> optionsMonitor,
	IServiceScopeFactory serviceScopeFactory,
	IAppCache cache,
	bool startImmediately = true
	) : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, startImmediately)
{
	private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

	/// <summary>
	/// Read only for the per-agent LastDateTimeForTracked entries, keyed by LogAgentValueId.
	/// </summary>
	private readonly IAppCache _cache = cache;

	protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)


	{
		// This outer scope supplies the managers used before the parallel loop. Each iteration
		// creates its own scope, so scoped managers such as AuditManager are not shared between
		// threads.
		using var scope = _serviceScopeFactory.CreateScope();

		try
		{
			try
			{
				_logger.LogDebug(
					"Disable All background services and start cleaning service...");

				// Pauses every other agent service, matched by this type's name. The call is
				// paired with EnableAllExceptAsync in the finally block.
				await AgentSynchronizerService.Instance
					.DisableAllExceptAsync(GetType().Name);
				
				var systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

				// int.Parse throws on a non-numeric value. The outer catch then logs the error and
				// skips the whole run, and the finally block still re-enables the services.
				var missingEventsDays = int.Parse(
					systemParameterManager
						.GetByKey(SystemParameterKeys.MissingEventsDays).Value);

				var daysToKeepLogAudits = int.Parse(
					systemParameterManager
						.GetByKey(SystemParameterKeys.DaysToKeepLogAudits)
						.Value);

				var logDatabasesManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();
				var logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();
				var activeLogDatabase = logDatabasesManager.SelectActiveLogDatabase();

				// Returning here still passes through the finally block, so the paused services
				// are resumed.
				if (activeLogDatabase == null)
				{
					_logger.LogWarning(
						"No active Log Database found. Skipping the cleanup of Log Databases.");

					return;
				}

				// Setting the flag makes the IsActive checks inside the loop treat this database
				// as the current one.
				activeLogDatabase.IsActive = true;

				// Select all non-active Log Databases ordered by StartDate in descending order
				var nonActiveLogDatabases = logDatabasesManager.SelectAllNoneActive(false)
					.OrderByDescending(lt => lt.StartDate).ToList();

				// The list holds the active database first, then the non-active ones newest first.
				// Parallel.ForEach does not guarantee this processing order.
				var logDatabases = new List<LogDatabase>();

				if (activeLogDatabase != null)
					logDatabases.Add(activeLogDatabase);

				logDatabases.AddRange(nonActiveLogDatabases);

				// Keeps only active log agents whose BizTalk agent is also active. An empty result
				// turns off all BizTalk-specific steps below.
				var bizTalkLogAgents = logAgentManager.GetAllActive().Where(la =>
						la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive).ToList();

				var hasBizTalkLogAgents =
					bizTalkLogAgents.Count > 0;

				// One correlation id is shared by the audit entries of every database in this run.
				var correlationId = SequentialGuid.NewSequentialGuid();

				// Blocks until all databases are done. Each body catches its own exceptions, so
				// one failing database does not stop the others.
				Parallel.ForEach(logDatabases, logDatabase =>
				{
					using var loopScope = scope.ServiceProvider.CreateScope();

					var auditHelper = new LogAuditHelper("Logging Service", "Database Cleanup Worker", null)
					{
						CorrelationId = correlationId
					};

					var auditManager = loopScope.ServiceProvider.GetRequiredService<AuditManager>();

					try
					{
						var messageDataManager = loopScope.ServiceProvider.GetRequiredService<MessageDataManager>();
						var eventManager = loopScope.ServiceProvider.GetRequiredService<EventManager>();


						if (hasBizTalkLogAgents)
						{
							// This inner try lets the duplicate check and the old-data deletion
							// still run when deleting missing-event data fails.
							try
							{
								_logger.LogInformation(
									"Delete incomplete instances days={missingEventsDays}",
									missingEventsDays);

								messageDataManager
									.DeleteMessageDataForMissingEvents(logDatabase, bizTalkLogAgents, missingEventsDays,
										auditHelper);

							}
							catch (Exception ex)
							{
								_logger.LogError(ex,
									"Exception occurred during database cleanup DeleteMessageDataForMissingEvents");

								auditManager.Save(auditHelper.CreateLog(
									"Error during database cleanup DeleteMessageDataForMissingEvents: " +
									ex.Message,
									LogAuditStatus.Failed,
									LogAuditLevel.Error));
							}

							// Only check for duplicates in the active Log Database or in ones closed within the last ten days
							if (logDatabase.IsActive ||
							    (!logDatabase.IsActive && logDatabase.EndDate >
							     DateTime.UtcNow.AddDays(-10)))
							{
								// Example: a database closed 4 days ago is checked; one closed 15
								// days ago is skipped.
								eventManager
									.DeleteDuplicatedDataAndContext(logDatabase, auditHelper);
							}
						}

						// Remove old data - this will take a while depending on the size of the database
						// Remove all relations as the first step for best performance
						_logger.LogInformation("Start deleting old events and data in the archive Log Database: {logDatabaseName}",
							logDatabase.DatabaseOnServerToString());
						
						// Runs for every database, whether or not BizTalk agents exist.
						eventManager
							.DeleteOldEventsAndData(logDatabase, auditHelper);

						var trackedLastDatetimeInCacheList = new List<LastDateTimeForTracked>();


						if (hasBizTalkLogAgents)
						{
							// The window follows missingEventsDays. With 3, a database closed 2
							// days ago qualifies and one closed 5 days ago does not.
							if (logDatabase.IsActive ||
							    (!logDatabase.IsActive && logDatabase.EndDate >
							     DateTime.Now.AddDays(-missingEventsDays)))
							{
								// Find all BizTalk Log Agents we have LastDateTimeForTracked for...
								foreach (var bizTalkLogAgent in bizTalkLogAgents)
								{
									var logKey = $"LastDateTimeForTracked_BizTalk_{bizTalkLogAgent.LogAgentValueId}";
									var lastDateTimeForTracked = _cache.Get<LastDateTimeForTracked>(logKey);

									// Only entries newer than this database's StartDate are
									// collected. The list stays empty when no agent has a cached
									// value.
									if (lastDateTimeForTracked != null &&
									    // Only if we have a value and it is newer than the start date of the log database
									    lastDateTimeForTracked.GetMinDateTime() != null &&
									    lastDateTimeForTracked.GetMinDateTime() > logDatabase.StartDate)
									{
										// This lastDateTimeForTracked are with a given Log Database
										// Skip empty events, no data/context, for start dates newer than the last lastDateTimeForTracked for all BizTalk servers
										trackedLastDatetimeInCacheList.Add(lastDateTimeForTracked);
									}
								}
							}
						}
						
						// Example: a database started 10 days ago is cleaned; one started 3 days
						// ago is skipped. The tracked list is passed even when it is empty.
						if (DateTime.Now.AddDays(-7) > logDatabase.StartDate)
						{
							_logger.LogInformation(
								$"Start deleting old events with no data or context in the archive Log Database: '{logDatabase.DatabaseOnServerToString()}' as more than one week has passed since the creation of this Log database. Include BizTalk: {hasBizTalkLogAgents}, BizTalk Count: '{trackedLastDatetimeInCacheList?.Count}'");
							
							eventManager
								.DeleteOldEventsWithNoDataAndContext(logDatabase, auditHelper,
									trackedLastDatetimeInCacheList);
						}
						else
						{
							_logger.LogInformation(
								$"Skipped deleting old events with no data or context in the archive Log Database: '{logDatabase.DatabaseOnServerToString()}' as less than one week has passed since the creation of this Log database. Include BizTalk: {hasBizTalkLogAgents}, BizTalk Count: '{trackedLastDatetimeInCacheList?.Count}'");
						}

						_logger.LogInformation(
							"Successfully deleted old events and data from " +
							logDatabase.DatabaseOnServerToString());

						// Example: with daysToKeepLogAudits 30, a database started 45 days ago is
						// pruned and one started 20 days ago is left alone.
						if (logDatabase.StartDate <
						    DateTime.UtcNow.AddDays(-daysToKeepLogAudits))
						{
							// Automaticly Delete Log Audits older than current system parameter
							_logger.LogInformation(
								$"Start deleting Log Audits older than {daysToKeepLogAudits} days from {logDatabase.DatabaseOnServerToString()}.");

							// The returned value is only used in the log message below.
							var result = messageDataManager
								.DeleteLogAudits(
									logDatabase,
									daysToKeepLogAudits,
									auditHelper,
									auditHelper.CorrelationId);

							_logger.LogInformation(
								$"Finished the removal of Log Audits. In total, the system removed {result} entries from Log Database: '{logDatabase.DatabaseOnServerToString()}'.");
						}
					}
					catch (Exception ex)
					{
						_logger.LogError(ex,
							"Exception occurred during database cleanup");

						// The failure is also stored as an audit entry under the shared
						// correlation id, then this iteration ends.
						auditManager.Save(auditHelper.CreateLog(
							"There is a problem to perform the database cleanup on the Database: " +
							logDatabase?.DatabaseOnServerToString() +
							". " +
							ex.Message,
							LogAuditStatus.Failed,
							LogAuditLevel.Error));
					}
				});
			}
			catch (Exception ex)
			{
				// Catches failures outside the per-database handlers, such as parameter parsing,
				// manager resolution and the pause call.
				_logger.LogError(ex,
					"Error in CleanDatabaseBackgroundService");
			}
		}
		finally
		{
			_logger.LogDebug(
				"Enable All background services and stop cleaning service...");

			await AgentSynchronizerService.Instance
				.EnableAllExceptAsync(GetType().Name);
		}
	}

	protected override TimeSpan GetIntervalFromSettings(SettingsModel settings)
	{
		// The interval is fixed at five minutes, whatever the settings hold.
		return TimeSpan.FromMinutes(5);
	}

	protected override Task SettingsUpdated(SettingsModel settings,
		CancellationToken stoppingToken)
	{
		// Only stores the new settings; nothing else reacts to the update.
		_settingsModel = settings;
		return Task.CompletedTask;
	}
}
