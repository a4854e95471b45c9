/*
 * Keeps one repeating timer per active monitoring agent, and each timer reloads its agent and runs
 * that agent's source sync in its own DI scope. On every pass, DoWorkAsync loads the active
 * agents, disposes the timers of agents no longer listed, raises polling intervals under 30
 * seconds to 30 and saves an audit entry, then creates, retimes or rebuilds timers. Two private
 * dictionaries keyed by agent id hold the timers and the interval and URL each timer was built
 * with, and the code keeps them in step. Child records of deleted agents are reconciled on the
 * first pass and again whenever an agent drops out, until a run succeeds.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices
{
    /// <summary>
    /// Defines a class to synchronize sources.
    /// </summary>
    public class SourceSynchronizerBackgroundService : AgentBackgroundService<ConnectionStringsSettingsModel>
    {
        /// <summary>
        /// Timer per agent id. Removing an entry must dispose its timer first, or the callback
        /// keeps firing for that agent.
        /// </summary>
        private Dictionary<int, Timer> _agentSourceSyncTimers = new Dictionary<int, Timer>();
        /// <summary>
        /// Interval and service URL each timer was built with. Each pass compares them with the
        /// freshly loaded agent to choose between retiming and rebuilding the timer.
        /// </summary>
        private Dictionary<int, AgentStateHolder> _agentSourceSyncStateHolders = new Dictionary<int, AgentStateHolder>();
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Starts false, so the first pass always reconciles. It becomes true only after a
        /// successful run.
        /// </summary>
        private bool _deletedAgentsReconciled;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceSynchronizerBackgroundService"/> class.
        /// </summary>
        /// <param name="logger">ILogger class.</param>
        /// <param name="optionsMonitor">
        /// IOptionsMonitor that is used to make changes to ServiceConfiguration sections.
        /// </param>
        /// <param name="serviceScopeFactory">
        /// IServiceScopeFactory that is used to create a scope for the worker.
        /// </param>
        /// <param name="startImmediately">
        /// A boolean value indicating whether the background service should be started immediately.
        /// </param>
        public SourceSynchronizerBackgroundService(ILogger<SourceSynchronizerBackgroundService> logger, IOptionsMonitor<ConnectionStringsSettingsModel> optionsMonitor, IServiceScopeFactory serviceScopeFactory, bool startImmediately = true) : base(logger, optionsMonitor, startImmediately)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Performs the work for the synchronizer background service.
        /// </summary>
        /// <param name="settings">The settings for the background service.</param>
        /// <param name="stoppingToken">The cancellation token to stop the work.</param>
        protected override async System.Threading.Tasks.Task DoWorkAsync(ConnectionStringsSettingsModel settings, System.Threading.CancellationToken stoppingToken)
        {
            // Any exception in a pass is logged and swallowed, so it never escapes DoWorkAsync.
            try
            {
                // The scope lasts only for this pass. Timers resolve their managers from their own
                // scopes, not from this one.
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
                    // Get all Monitoring Agents for current instance and for all Agents
                    var monitorAgents = monitorAgentManager.GetAllActive(-1, -1);

                    // Remove agents that no longer exist
                    var sourceETagHelper = scope.ServiceProvider.GetRequiredService<SourceETagHelper>();

                    // Keys of timers whose agent is not in the active list. For example, timers
                    // for 1, 2 and 3 with active agents 1 and 3 give [2]. ToList fixes the list
                    // before the loop below changes the dictionary it was read from.
                    var agentsToRemove = _agentSourceSyncTimers.Where(f => !monitorAgents.Any(s => s.MonitorAgentId == f.Key)).Select(f => f.Key).ToList();
                    foreach (var agentIdToRemove in agentsToRemove)
                    {
                        // The timer is disposed before its entry is removed, and the state holder
                        // goes too, so both dictionaries stay in step.
                        _agentSourceSyncTimers[agentIdToRemove].Dispose();
                        _agentSourceSyncTimers.Remove(agentIdToRemove);
                        _agentSourceSyncStateHolders.Remove(agentIdToRemove);
                    }

                    // Flag Resources, Categories and Applications of Monitoring Agents deleted from the Management App as deleted.
                    if (!_deletedAgentsReconciled || agentsToRemove.Count > 0)
                    {
                        // Runs while no run has succeeded yet, or when an agent left the active
                        // list in this pass. Storing the result makes a failed run repeat on the
                        // next pass.
                        _deletedAgentsReconciled = ReconcileDeletedAgents(monitorAgentManager);
                    }

                    foreach (var monitorAgent in monitorAgents)
                    {
                        // A null id cannot key the dictionaries, so such an agent gets no timer.
                        if (monitorAgent.MonitorAgentId == null)
                        {
                            _logger.LogError("MonitorAgentId is null for MonitorAgent {MonitorAgentName}", monitorAgent.Name);
                            continue;
                        }

                        // Check if the polling interval is below the recommended value
                        if (monitorAgent.PollingInterval < 30)
                        {

                            // The original value is kept for the audit text. An interval of 10 is
                            // saved as 30 and reported as "from '10 sec' to '30 sec'". Because
                            // this runs before the timer logic, any timer created or retimed below
                            // uses 30.
                            var pollingInterval = monitorAgent.PollingInterval;
                            // Update the polling interval to the recommended value
                            monitorAgent.PollingInterval = 30;

                            // The agent save and the audit entry share this correlation id, which
                            // ties them together.
                            var correlationId = SequentialGuid.NewSequentialGuid();
                            monitorAgentManager.Save(monitorAgent, correlationId);

                            var loggAuditHelper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker", null)
                            {
                                CorrelationId = correlationId
                            };
                            var logAudit = loggAuditHelper.CreateLog($"SourceCoordinatorWorkerItem: Polling interval is below the recommended value. The system changed the value of Monitoring Agent '{monitorAgent.Name}' (Id {monitorAgent.MonitorAgentId}) from '{pollingInterval} sec' to '30 sec'", LogAuditStatus.Pending, LogAuditLevel.Warning);
                            var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
                            auditManager.Save(logAudit);
                        }

                        // Chooses between creating and changing a timer. Add would throw on an
                        // existing key.
                        if (!_agentSourceSyncTimers.TryGetValue(monitorAgent.MonitorAgentId.Value, out _)) // Create new
                        {
                            var newTimer = CreateAgentSourceSyncTimer(monitorAgent, stoppingToken);
                            _agentSourceSyncTimers.Add(monitorAgent.MonitorAgentId.Value, newTimer);
                            // Records the values the new timer uses, for comparison on later
                            // passes.
                            _agentSourceSyncStateHolders.Add(monitorAgent.MonitorAgentId.Value, new AgentStateHolder() { PollingInterval = monitorAgent.PollingInterval, ServiceUrl = monitorAgent.ServiceURL });
                        }
                        else // Change timer
                        {
                            // Remvove cached ETag
                            sourceETagHelper.RemoveETag(monitorAgent.MonitorAgentId.Value);

                            // For an existing timer there are three outcomes. A changed interval
                            // with the same URL retimes the timer, a changed URL rebuilds it, and
                            // otherwise nothing changes.
                            if (_agentSourceSyncStateHolders.TryGetValue(monitorAgent.MonitorAgentId.Value, out var stateHolder))
                            {
                                // A true result from Strings.Compare is treated as the same URL.
                                // For example, a holder with 60 and URL A against an agent with 30
                                // and URL A gives Change(0, 30 s): one run at once, then one every
                                // 30 seconds. If both the interval and the URL changed, the
                                // rebuild branch below handles it with the new interval.
                                if (stateHolder.PollingInterval != monitorAgent.PollingInterval && Strings.Compare(stateHolder.ServiceUrl, monitorAgent.ServiceURL))
                                {
                                    // Update timer polling interval
                                    _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].Change(TimeSpan.Zero,
                                        TimeSpan.FromSeconds(monitorAgent.PollingInterval));

                                    // Update state holder
                                    _agentSourceSyncStateHolders[monitorAgent.MonitorAgentId.Value].PollingInterval =
                                        monitorAgent.PollingInterval;
                                }
                                else if (!Strings.Compare(stateHolder.ServiceUrl, monitorAgent.ServiceURL))
                                {
                                    // Dispose old timer
                                    await _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].DisposeAsync();
                                    // Both entries are removed so the Adds below do not throw on a
                                    // duplicate key.
                                    _agentSourceSyncTimers.Remove(monitorAgent.MonitorAgentId.Value);
                                    _agentSourceSyncStateHolders.Remove(monitorAgent.MonitorAgentId.Value);

                                    // Create new timer
                                    var newTimer = CreateAgentSourceSyncTimer(monitorAgent, stoppingToken);
                                    _agentSourceSyncTimers.Add(monitorAgent.MonitorAgentId.Value, newTimer);
                                    _agentSourceSyncStateHolders.Add(monitorAgent.MonitorAgentId.Value, new AgentStateHolder() { PollingInterval = monitorAgent.PollingInterval, ServiceUrl = monitorAgent.ServiceURL });
                                }
                            }
                            else
                            {
                                // Disposing and removing the timer leaves no entries for this id,
                                // so a later pass takes the create path.
                                _logger.LogWarning("The monitor agent timer does exist but the state holder is missing. MonitorAgentId: {id}. The monitor agent source timer will be recreated in 30 seconds", monitorAgent.MonitorAgentId.Value);

                                // Dispose old timer
                                await _agentSourceSyncTimers[monitorAgent.MonitorAgentId.Value].DisposeAsync();
                                // The state holder is already missing, so only the timer entry is
                                // removed.
                                _agentSourceSyncTimers.Remove(monitorAgent.MonitorAgentId.Value);
                            }
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while synchronizing sources");
            }
        }

        /// <summary>
        /// Reconciles the Resources, Categories and Applications of Monitoring Agents
        /// that were deleted from the Management App.
        /// </summary>
        /// <param name="monitorAgentManager">The monitor agent manager.</param>
        /// <returns>True when the reconciliation succeeded; otherwise false.</returns>
        private bool ReconcileDeletedAgents(MonitorAgentManager monitorAgentManager)
        {
            // The returned flag decides whether DoWorkAsync tries again on the next pass.
            try
            {
                // Each attempt gets its own correlation id.
                monitorAgentManager.DeleteChildrenOfDeletedAgents(SequentialGuid.NewSequentialGuid());
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to flag the Resources, Categories and Applications of deleted Monitoring Agents as deleted. Retrying on the next tick.");
                return false;
            }
        }

        /// <summary>
        /// Creates a timer for synchronizing a Monitoring Agent's sources.
        /// </summary>
        /// <param name="monitorAgent">The monitor agent.</param>
        /// <param name="cancellationToken">
        /// The cancellationToken that can stop the asynchronous operation.
        /// </param>
        /// <returns>A new timer for synchronizing the Monitoring Agent's sources.</returns>
        private Timer CreateAgentSourceSyncTimer(Gallerel.Libraries.Model.Config.MonitorAgent monitorAgent, CancellationToken cancellationToken)
        {
            // Only the id is captured, so every run reloads the current agent. DoWorkAsync skips
            // agents with null ids before calling here, so the value is present.
            var monitorAgentId = monitorAgent.MonitorAgentId!.Value;
            // Used in the log and audit text until the reloaded agent supplies its current name,
            // and used as is if the reload fails.
            var fallbackName = monitorAgent.Name;

            // The callback is an async lambda, so the timer does not await it; its own try/catch
            // handles failures. A zero due time makes the first sync start at once, and the period
            // is the agent's polling interval.
            return new Timer(async state =>
            {
                // Each run gets a fresh correlation id, shared by its audit entries.
                var cID = SequentialGuid.NewSequentialGuid();
                var loggAuditHelper = new LogAuditHelper("Monitoring Service", "Source Synchronizer Worker", null)
                {
                    CorrelationId = cID
                };
                var logName = fallbackName;

                // Each run needs its own scope, because the scope of the DoWorkAsync pass that
                // created the timer has already ended.
                using (var timerScope = _serviceScopeFactory.CreateScope())
                {
                    try
                    {
                        var monitorAgentManager = timerScope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
                        var refreshedMonitorAgent = monitorAgentManager.GetById(monitorAgentId);

                        // The agent may have been deleted after the timer was created. The timer
                        // keeps firing until a pass disposes it, and until then each run just
                        // returns here.
                        if (refreshedMonitorAgent == null || refreshedMonitorAgent.MonitorAgentId == null)
                        {
                            _logger.LogDebug("Monitoring Agent with id {monitorAgentId} no longer exists. Skipping synchronization", monitorAgentId);
                            return;
                        }

                        logName = refreshedMonitorAgent.Name;
                        var sourceSyncer = timerScope.ServiceProvider.GetRequiredService<SourceSyncer>();

                        // The audit helper is passed into Sync and then creates the entry below,
                        // whose Duration is treated as milliseconds here and in the debug log.
                        await sourceSyncer.Sync(refreshedMonitorAgent, cancellationToken, loggAuditHelper);
                        var logAudit = loggAuditHelper.CreateLog(string.Empty, LogAuditStatus.Pending, LogAuditLevel.Information);

                        // For example, a duration of 45000 ms saves a Warning audit entry. Shorter
                        // syncs save no audit entry and only write the debug log.
                        if (logAudit.Duration > 30000)
                        {
                            logAudit.Operation = $"The operation is lengthy synchronizing Monitoring Agent '{logName}' with ID {monitorAgentId} (>30 seconds)";
                            logAudit.LogAuditLevel = LogAuditLevel.Warning;

                            var auditManager = timerScope.ServiceProvider.GetRequiredService<AuditManager>();
                            auditManager.Save(logAudit);
                        }

                        _logger.LogDebug("Completed synchronizing Monitoring Agent '{monitorAgentName}' with id {monitorAgentId}, Duration: {duration}", logName, monitorAgentId, TimeSpans.ToReadableString(TimeSpan.FromMilliseconds(logAudit.Duration)));
                    }
                    catch (Exception ex)
                    {
                        // A failure writes both a diagnostic log with the exception and a Failed
                        // audit entry that carries the run's correlation id.
                        var auditManager = timerScope.ServiceProvider.GetRequiredService<AuditManager>();
                        _logger.LogError(ex, "There is a problem synchronizing Monitoring Agent '{monitorAgentName}' with ID {monitorAgentId}", logName, monitorAgentId);

                        auditManager.Save(loggAuditHelper.CreateLog($"There is a problem synchronizing Monitoring Agent '{logName}' with ID {monitorAgentId}. Please review the diagnostics file for details", LogAuditStatus.Failed, LogAuditLevel.Error));
                    }
                }
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(monitorAgent.PollingInterval));
        }

        protected override TimeSpan GetIntervalFromSettings(ConnectionStringsSettingsModel settings)
        {
            // Always 30 seconds, whatever the settings hold.
            return TimeSpan.FromSeconds(30);
        }

        protected override Task SettingsUpdated(ConnectionStringsSettingsModel settings, CancellationToken stoppingToken)
        {
            // Only stores the new settings; existing timers are not touched.
            _settingsModel = settings;
            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            // Disposes every agent timer before the base class cleanup; the dictionaries are not
            // cleared.
            foreach (var keyValue in _agentSourceSyncTimers)
            {
                keyValue.Value?.Dispose();
            }

            base.Dispose();
        }
    }
}
