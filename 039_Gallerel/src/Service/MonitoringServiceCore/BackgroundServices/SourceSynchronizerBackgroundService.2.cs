/*
 * Keeps one System.Threading.Timer per active monitor agent, and each timer periodically
 * synchronizes that agent's sources through SourceSyncer. DoWorkAsync runs every 30 seconds as a
 * reconciliation pass. It drops timers for agents that are no longer active, raises polling
 * intervals below 30 seconds to 30 and saves them, creates timers for new agents, and changes or
 * rebuilds timers whose interval or service URL changed. The two dictionaries, keyed by
 * MonitorAgentId, hold each timer and the interval and URL it was built with; only DoWorkAsync and
 * Dispose modify them. Timer callbacks create their own DI scope and reload the agent by id on
 * every tick.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;

using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

/// <summary>
/// A snapshot of the settings a timer was built with. Each pass compares it with the agent to
/// detect a changed polling interval, in seconds, or a changed service URL.
/// </summary>
public class AgentStateHolder
{
    public int PollingInterval { get; set; }
    public string ServiceUrl { get; set; } = string.Empty;
}

/// <summary>
/// Asynchronous logical item, separated from the main thread.
/// </summary>
public class SourceSynchronizerBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Timers keyed by MonitorAgentId; an entry's timer is disposed before the entry is removed.
    /// </summary>
    private Dictionary<int, Timer> _agentSourceSyncTimers = new();
    /// <summary>
    /// Kept in step with the timers dictionary; a timer found without a holder is dropped and
    /// rebuilt on a later pass.
    /// </summary>
    private Dictionary<int, AgentStateHolder> _agentSourceSyncStateHolders = new();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="optionsMonitor">Monitors with config options instance.</param>
    /// <param name="serviceScopeFactory">Service scope factory to manipulate services registered in DI.</param>
    /// <param name="startImmediately">Start worker at start of the service (during OnStartAsync).</param>
    public SourceSynchronizerBackgroundService(ILogger<SourceSynchronizerBackgroundService> logger,
                                 IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor,
                                 IServiceScopeFactory serviceScopeFactory,
                                 bool startImmediately = true)
        : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    /// Builds a timer that fires at once and then every PollingInterval seconds. Only the id and
    /// name are captured, so each tick reloads the agent and syncs its current data. The period
    /// itself changes only through Change or a new timer.
    /// </summary>
    private Timer CreateAgentSourceSyncTimer(MonitorAgent monitorAgent, CancellationToken cancellationToken)
    {
        int monitorAgentId = monitorAgent.MonitorAgentId!.Value;
        string fallbackName = monitorAgent.Name;

        // The async lambda runs as a void callback, so the timer does not wait for it. A tick can
        // therefore start while the previous sync is still running if that sync takes longer than
        // the interval.
        return new Timer(async (object? state) =>
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            // A new helper and correlation id for each tick, passed into Sync and used for this
            // tick's audit entries.
            var logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker", null)
            {
                CorrelationId = correlationId,
            };

            // Starts as the name captured when the timer was created and is replaced by the
            // current name once the agent is reloaded, so error messages still have a name if the
            // reload fails.
            var logName = fallbackName;

            // Each tick gets its own scope, disposed when the callback ends, so scoped services
            // are not shared between ticks or with DoWorkAsync.
            using var timerScope = _serviceScopeFactory.CreateScope();
            try
            {
                var monitorAgentManager = timerScope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
                var currentMonitorAgent = monitorAgentManager.GetById(monitorAgentId, true);

                // The agent may have been deleted since the timer was created. The tick then
                // returns without syncing, and a later pass of DoWorkAsync disposes the timer once
                // the agent is missing from the active list.
                if (currentMonitorAgent == null || currentMonitorAgent.MonitorAgentId == null)
                {
                    _logger.LogDebug("Monitoring Agent with id {monitorAgentId} no longer exists. Skipping synchronization", monitorAgentId);
                    return;
                }

                logName = currentMonitorAgent.Name;

                var sourceSyncer = timerScope.ServiceProvider.GetRequiredService<SourceSyncer>();

                await sourceSyncer.Sync(currentMonitorAgent, cancellationToken, logAuditHelper);

                // CreateLog supplies the elapsed Duration in milliseconds. The success entry is
                // saved only above 30000, so a 45-second sync is audited at Standard level and a
                // 12-second one is not.
                var log = logAuditHelper.CreateLog(string.Empty, LogAuditStatus.Success, LogAuditLevel.Broad);

                // If the operation takes a lot of time, we log it.
                if (log.Duration > 30000) // 30 sec
                {
                    log.Operation = $"The operation is lengthy synchronizing Monitoring Agent '{logName}' with ID {monitorAgentId} (>30 seconds)";
                    log.LogAuditLevel = LogAuditLevel.Standard;

                    var auditManager = timerScope.ServiceProvider.GetRequiredService<AuditManager>();
                    auditManager.Save(log);
                }

                _logger.LogDebug("Completed synchronizing Monitoring Agent '{monitorAgentName}' with id {monitorAgentId}, Duration: {duration}", logName, monitorAgentId, TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(log.Duration)));
            }
            catch (Exception ex)
            {
                // Failures are audited at Critical level with a pointer to the diagnostics file,
                // while the full exception goes only to the logger. The timer keeps running and
                // tries again on its next tick.
                var auditManager = timerScope.ServiceProvider.GetRequiredService<AuditManager>();

                // We log the error with the logger
                _logger.LogError(ex, "There is a problem synchronizing Monitoring Agent '{monitorAgentName}' with ID {monitorAgentId}", logName, monitorAgentId);

                auditManager.Save(logAuditHelper.CreateLog($"There is a problem synchronizing Monitoring Agent '{logName}' with ID {monitorAgentId}. Please review the diagnostics file for details",
                                                                LogAuditStatus.Failure,
                                                                LogAuditLevel.Critical));
            }
        }, null, TimeSpan.Zero, TimeSpan.FromSeconds(monitorAgent.PollingInterval));
    }

    /// <summary>
    /// Method to perform job.
    /// </summary>
    /// <returns></returns>
    protected override async Task DoWorkAsync(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        try
        {
            // This scope serves only this pass; timer callbacks create their own.
            using var scope = _serviceScopeFactory.CreateScope();
            var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
            var monitorAgents = monitorAgentManager.GetAllActive(-1, -1, "", "", true, null);
            var sourceETagHelper = scope.ServiceProvider.GetRequiredService<SourceETagHelper>();
            // Collects the ids that have a timer but are missing from the active list. For
            // example, timers for 1, 2 and 3 with active agents 1 and 3 give [2]. The list is
            // built first because the dictionary cannot be modified while it is being enumerated.
            var agentIdsToRemove = _agentSourceSyncTimers.Where((f) => monitorAgents.Any((s) => s.MonitorAgentId == f.Key) == false).Select((f) => f.Key).ToList();
            foreach (var idToRemove in agentIdsToRemove)
            {
                _agentSourceSyncTimers[idToRemove].Dispose();
                _agentSourceSyncTimers.Remove(idToRemove);
                _agentSourceSyncStateHolders.Remove(idToRemove);
            }

            foreach (var monitorAgent in monitorAgents)
            {
                // An agent without an id cannot key a timer, so it is skipped for this pass.
                if (monitorAgent.MonitorAgentId == null)
                {
                    _logger.LogError("MonitorAgentId is null for MonitorAgent {MonitorAgentName}", monitorAgent.Name);
                    continue;
                }

                // Intervals below 30 seconds are raised to 30 and saved before the timer logic, so
                // no timer is built with a shorter period. For example, 10 becomes 30, an audit
                // entry records the change, and the holder stores 30.
                if (monitorAgent.PollingInterval < 30)
                {
                    var previousPollingInterval = monitorAgent.PollingInterval;
                    monitorAgent.PollingInterval = 30;

                    var correlationId = SequentialGuid.NewSequentialGuid();

                    // Saving the change means later passes read 30 and do not repeat this
                    // correction.
                    monitorAgentManager.Save(monitorAgent!, correlationId!);

                    var logAuditHelper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker", null)
                    {
                        CorrelationId = correlationId,
                    };

                    var la = logAuditHelper.CreateLog($"SourceCoordinatorWorkerItem: Polling interval is below the recommended value. The system changed the value from '{previousPollingInterval} sec' to '30 sec'",
                                                      LogAuditStatus.Success,
                                                      LogAuditLevel.Standard);

                    var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

                    auditManager.Save(la);
                }

                // Add "new" monitor agent timers
                if (!_agentSourceSyncTimers.TryGetValue(monitorAgent.MonitorAgentId.Value, out var _))
                {
                    var timer = CreateAgentSourceSyncTimer(monitorAgent, stoppingToken);

                    _agentSourceSyncTimers.Add(monitorAgent.MonitorAgentId.Value, timer);
                    _agentSourceSyncStateHolders.Add(monitorAgent.MonitorAgentId.Value, new AgentStateHolder
                    {
                        PollingInterval = monitorAgent.PollingInterval,
                        ServiceUrl = monitorAgent.ServiceURL
                    });
                }
                else
                {
                    // clears the ETag cache, so it's not used in successive calls if a service URL is updated.
                    sourceETagHelper.RemoveETag(monitorAgent.MonitorAgentId.Value);

                    // Three cases follow: the interval changed with the same URL, the URL changed,
                    // or neither changed, in which case the timer is left as is. The ETag above is
                    // cleared on every pass for every already-known agent, whichever case applies.
                    if (_agentSourceSyncStateHolders.TryGetValue(monitorAgent.MonitorAgentId.Value, out var holder))
                    {

                        // update polling interval as it was updated since last sync!
                        if (holder.PollingInterval != monitorAgent.PollingInterval && Strings.Compare(holder.ServiceUrl, monitorAgent.ServiceURL))
                        {
                            // A zero due time restarts the schedule and syncs right away. For
                            // example, a change from 60 to 120 syncs now and then every 120
                            // seconds.
                            _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].Change(TimeSpan.Zero, TimeSpan.FromSeconds(monitorAgent.PollingInterval));
                            _agentSourceSyncStateHolders[monitorAgent.MonitorAgentId.Value].PollingInterval = monitorAgent.PollingInterval;
                        }
                        else if (!Strings.Compare(holder.ServiceUrl, monitorAgent.ServiceURL))
                        {
                            // A changed URL rebuilds the timer and holder from scratch, which also
                            // picks up any interval change made at the same time.
                            await _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].DisposeAsync();
                            _agentSourceSyncTimers.Remove(monitorAgent.MonitorAgentId.Value);
                            _agentSourceSyncStateHolders.Remove(monitorAgent.MonitorAgentId.Value);

                            var timer = CreateAgentSourceSyncTimer(monitorAgent, stoppingToken);

                            _agentSourceSyncTimers.Add(monitorAgent.MonitorAgentId.Value, timer);
                            _agentSourceSyncStateHolders.Add(monitorAgent.MonitorAgentId.Value, new AgentStateHolder
                            {
                                PollingInterval = monitorAgent.PollingInterval,
                                ServiceUrl = monitorAgent.ServiceURL
                            });
                        }
                    }
                    else
                    {
                        // We need to dispose the timer if we can't find the state holder. This should not happen in normal scenarios and is likely
                        // a bug in the code. The timer will be recreated during the next synchronization round.

                        _logger.LogWarning("The monitor agent timer does exist but the state holder is missing. MonitorAgentId: {id}. The monitor agent source timer will be recreated in 30 seconds", monitorAgent.MonitorAgentId.Value);
                        // Removing the timer leaves neither dictionary with this id, so the next
                        // pass treats the agent as new and recreates the timer and holder
                        // together.
                        await _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].DisposeAsync();
                        _agentSourceSyncTimers.Remove(monitorAgent.MonitorAgentId.Value);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Errors in a pass are only logged, not audited. Timers already running keep going,
            // and the next pass tries the reconciliation again.
            _logger.LogError(ex, "An error occurred while synchronizing sources");
        }
    }

    /// <summary>
    /// A fixed 30-second reconciliation interval, independent of settings; it matches the 30
    /// seconds named in the missing-holder warning.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings) => TimeSpan.FromSeconds(30);

    /// <summary>
    /// Only stores the settings; existing timers are not affected.
    /// </summary>
    protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Disposes every agent timer so no further ticks are scheduled, then disposes the base; a
    /// callback already running is not awaited.
    /// </summary>
    public override void Dispose()
    {
        foreach (var timer in _agentSourceSyncTimers)
        {
            timer.Value?.Dispose();
        }

        base.Dispose();
    }
}
