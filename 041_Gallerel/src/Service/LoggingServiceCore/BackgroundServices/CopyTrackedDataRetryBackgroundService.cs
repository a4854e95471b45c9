/*
 * Runs a slower second pass over every active BizTalk endpoint to copy tracked data that reached
 * the tracking database late. Each tick, and only after the sync-endpoints worker has run once, it
 * loads the active agents in one scope and asks a shared IntervalSchedule which of them are due.
 * It then processes the due agents in parallel, each in its own scope with its own audit
 * correlation id. For each endpoint it calls RetryCopyTrackedData again and again until a call
 * inserts nothing or the 300 second budget is used up. A failure is written to the audit log and
 * does not stop the other endpoints.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using System.Diagnostics;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// Second-pass worker for BizTalk DTA copy: re-copies tracked data that was inserted in BizTalk DTA at a late
/// point in time, so that it is not missed by the main copy-events-and-data worker.
/// </summary>
public class CopyTrackedDataRetryBackgroundService :
    AgentBackgroundService<LoggingServiceSettingsModel>
{
    /// <summary>
    /// Creates a fresh scope for each tick and another for each endpoint, so the parallel bodies
    /// never share scoped managers.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// This object is shared with other workers, and only its first-run flag is read here.
    /// </summary>
    private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;

    /// <summary>
    /// Each retry run copies for at most 5 minutes per endpoint; any remaining backlog is handled in the next run that is due.
    /// </summary>
    private const int MaxSecondsPerRun = 300;

    /// <summary>
    /// 10 minutes between retry runs. This is intentionally longer than the main copy worker poll interval:
    /// this worker only exists to pick up tracked data that was inserted at a late point in time, so it is not
    /// time critical.
    /// </summary>
    private const int RetrySeconds = 600;

    /// <summary>
    /// Always true here, so every retry call asks the copy to go on past messages whose data parts
    /// are missing.
    /// </summary>
    private readonly bool _continueOnMissingParts = true;

    // Schedules the retry runs per endpoint (LogAgent), never more often than once per RetrySeconds.
    private readonly IntervalSchedule _schedule = new(TimeSpan.FromSeconds(RetrySeconds));

    public CopyTrackedDataRetryBackgroundService(
        ILogger<CopyTrackedDataRetryBackgroundService> logger,
        IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        LoggingServiceGlobalState bizTalkBackgroundServiceState,
        bool startImmediately = true) :
        base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
    }

    /// <summary>
    /// Parallel.ForEach is synchronous, so this method blocks until every due endpoint has finished
    /// and then returns a task that is already complete.
    /// </summary>
    protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Until the sync worker has run once, this returns without copying anything, and a later
        // call checks the flag again.
        if (_bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime == false)
        {
            return Task.CompletedTask;
        }

        try
        {
            // The outer scope is used only to load the agent list; each endpoint gets its own
            // scope below.
            using (IServiceScope serviceScope = _serviceScopeFactory.CreateScope())
            {
                LogAgentManager logAgentManager = serviceScope.ServiceProvider.GetRequiredService<LogAgentManager>();

                // Keeps agents whose BizTalk part exists and is active and whose Changed time is
                // more than two minutes before UtcNow, so an endpoint edited a minute ago is
                // skipped on this tick.
                List<Gallerel.Libraries.Model.Config.LogAgent> activeLogAgents =
                    logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive && la.BizTalkLogAgent.Changed.AddMinutes(2) < DateTime.UtcNow).ToList();

                // The interval given for each endpoint is the larger of RetrySeconds and its own
                // polling interval: a polling interval of 30 gives 600, and one of 900 gives 900.
                List<Gallerel.Libraries.Model.Config.LogAgent> dueLogAgents = _schedule.TakeDue(
                    activeLogAgents,
                    la => la.LogAgentValueId,
                    la => la.BizTalkLogAgent.Changed,
                    la => Math.Max(RetrySeconds, la.BizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval),
                    RetrySeconds);

                // Parallel processing of instances.
                Parallel.ForEach(dueLogAgents, logAgent =>
                {
                    // A separate scope for each parallel body keeps AuditManager and
                    // MessageDataManager instances from being used by two threads at once.
                    using (IServiceScope serviceScopeWorker = _serviceScopeFactory.CreateScope())
                    {
                        var auditManager = serviceScopeWorker.ServiceProvider.GetRequiredService<AuditManager>();
                        var messageDataManager = serviceScopeWorker.ServiceProvider.GetRequiredService<MessageDataManager>();

                        // Each endpoint run gets a new sequential correlation id, which ties
                        // together the log lines and audit records of that run.
                        var logAuditHelper = new LogAuditHelper("Logging Service - BizTalk", "Copy tracked data retry worker")
                        {
                            CorrelationId = SequentialGuid.NewSequentialGuid()
                        };
                        logAuditHelper.StartTimer();

                        try
                        {
                            string logOperation = $"Starting a retry run to get the possibly late tracked data that was inserted at a late time in BizTalk. Log Agent Value Id: {logAgent.LogAgentValueId}";
                            _logger.LogInformation($"{logAuditHelper.CorrelationId} {logOperation}");

                            DTACopyTrackedData dtaCopyTrackedData;

                            Stopwatch stopWatch = Stopwatch.StartNew();

                            // Every call passes null as dtaCopyTrackedData, so no result object
                            // from the previous batch is handed into the next call.
                            do
                            {
                                dtaCopyTrackedData = messageDataManager.RetryCopyTrackedData(
                                    maxNumberOfCopiedDataRows: logAgent.BizTalkLogAgent.MaxNumberOfDataRows,
                                    logAgentValueId: (int)logAgent.LogAgentValueId,
                                    lastTrackedData: null,
                                    continueOnMissingParts: _continueOnMissingParts,
                                    correlationId: logAuditHelper.CorrelationId);

                                logOperation = $"Found {dtaCopyTrackedData.InsertedRows} late rows of tracked data to copy from BizTalk in the retry run";
                                _logger.LogInformation($"{logAuditHelper.CorrelationId} {logOperation}");
                            }
                            // The time is checked after each call, so a slow last batch can push
                            // the run past 300 seconds. A batch with zero inserted rows ends the
                            // loop at once.
                            while (
                                // Stop as soon as the host is shutting down, ...
                                !stoppingToken.IsCancellationRequested &&
                                // Keep copying, up to MaxSecondsPerRun, ...
                                stopWatch.Elapsed.TotalSeconds <= MaxSecondsPerRun &&
                                // ... as long as there is data to copy from the BizTalk database.
                                dtaCopyTrackedData.InsertedRows > 0);

                            // Fires whenever the clock passed 300 seconds, even if the last batch
                            // was empty. The warning is saved with Success status.
                            if (stopWatch.Elapsed.TotalSeconds > MaxSecondsPerRun)
                            {
                                logOperation = $"Log_DTARetryGetTrackedData: WARNING - More than {MaxSecondsPerRun} seconds spent copying late tracked data, the rest is copied in the next retry run.";

                                LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Warning);

                                auditManager.Save(logAudit);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure ends only this endpoint's run, and the other parallel
                            // bodies carry on.
                            ServiceFailureAuditText.Report(_logger, auditManager, logAuditHelper, "Retry copy of late tracked data from BizTalk", ServiceFailureAuditText.BizTalkLogAgent(logAgent), ex, ServiceFailureAuditText.BizTalkDtaHint(ex));
                        }
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Reached for failures outside the per-endpoint catch, such as resolving
            // LogAgentManager or reading the agent list; the whole tick is then skipped.
            _logger.LogError(ex, "Error in SyncEndPointsWithBizTalkBackgroundService");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Fixed at ten minutes whatever the settings say; the per-endpoint schedule then decides which
    /// endpoints run.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        return TimeSpan.FromSeconds(RetrySeconds);
    }

    /// <summary>
    /// Only stores the new settings; DoWorkAsync takes batch sizes and intervals from each LogAgent
    /// instead.
    /// </summary>
    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
