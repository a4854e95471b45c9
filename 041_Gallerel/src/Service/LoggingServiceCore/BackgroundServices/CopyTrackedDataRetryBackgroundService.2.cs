/*
 * Re-copies BizTalk tracked data that arrived late, for each log agent that qualifies. DoWorkAsync
 * does nothing until the shared LoggingServiceGlobalState flag is set. It then loads the active
 * agents through a scoped LogAgentManager and processes them in parallel, giving each its own DI
 * scope, audit helper and correlation id. For each agent, MessageDataManager.RetryCopyTrackedData
 * is called repeatedly until it inserts no rows, cancellation is requested or the time budget runs
 * out. Failures are logged and saved as audit entries rather than rethrown, and the run interval
 * is a fixed ten minutes whatever the settings say.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Controllers;
using Gallerel.Service.LoggingServiceCore.Model;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

public class CopyTrackedDataRetryBackgroundService : AgentBackgroundService<LoggingServiceSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;
    /// <summary>
    /// The budget is checked only after each retry call returns, so a run for one agent can go past
    /// 300 seconds by the length of its last call.
    /// </summary>
    private const int MaxSecondsPerRun = 300; // 5 minutes max per run to avoid hogging resources

    /// <summary>
    /// Passed unchanged to every retry call; nothing in this class changes it.
    /// </summary>
    private readonly bool _continueOnMissingParts = true;


    public CopyTrackedDataRetryBackgroundService(ILogger<CopyTrackedDataRetryBackgroundService> logger,
        IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        LoggingServiceGlobalState bizTalkBackgroundServiceState,
        bool startImmediately = true)
        : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
    }

    protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Skips the whole run while the shared flag is false; the next scheduled run checks it
        // again.
        if (!_bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime)
        {
            return Task.CompletedTask;
        }

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();


            // Keeps agents whose BizTalk settings exist and are active and whose Changed time is
            // more than two minutes before the current UTC time. For example, an agent changed at
            // 10:00 becomes eligible after 10:02. The property pattern also guarantees that
            // BizTalkLogAgent is non-null inside the loop.
            var logAgents = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent is { IsActive: true } && la.BizTalkLogAgent.Changed.AddMinutes(2) < DateTime.UtcNow).ToList();

            // Parallel.ForEach blocks until every agent is done, so all the work happens
            // synchronously before the completed task is returned. Each iteration creates its own
            // scope, so the managers are not shared between threads.
            Parallel.ForEach(logAgents, logAgent =>
            {
                using var scopeLoop = _serviceScopeFactory.CreateScope();

                var auditManager = scopeLoop.ServiceProvider.GetRequiredService<AuditManager>();
                var messageDataManager = scopeLoop.ServiceProvider.GetRequiredService<MessageDataManager>();

                var logAuditHelper = new LogAuditHelper("Logging Service - BizTalk", "Copy tracked data retry worker")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid(),
                };

                logAuditHelper.StartTimer();

                string message;

                try
                {
                    message = $"Starting a retry run to get the possibly late tracked data that was inserted at a late time in BizTalk. Log Agent Value Id: {logAgent.LogAgentValueId}";
                    _logger.LogInformation($"{logAuditHelper.CorrelationId} {message}");

                    Libraries.Model.BizTalkLogAgent.DTACopyTrackedData dtaCopyTrackedData;

                    var stopwatch = Stopwatch.StartNew();
                    // A do-while, so each agent gets at least one retry call. A call that inserts
                    // 40 rows at 120 seconds loops again, while a call that inserts 0 rows ends
                    // the loop.
                    do
                    {
                        dtaCopyTrackedData = messageDataManager.RetryCopyTrackedData(logAgent.BizTalkLogAgent.MaxNumberOfDataRows, (int)logAgent.LogAgentValueId, null, _continueOnMissingParts, logAuditHelper.CorrelationId);

                        message = $"Found {dtaCopyTrackedData.InsertedRows} late rows of tracked data to copy from BizTalk in the retry run";
                        _logger.LogInformation($"{logAuditHelper.CorrelationId} {message}");
                    }
                    while (!stoppingToken.IsCancellationRequested && stopwatch.Elapsed.TotalSeconds <= MaxSecondsPerRun && dtaCopyTrackedData.InsertedRows > 0);

                    // Fires when the last call pushed the elapsed time past 300 seconds, not when
                    // the loop ended on zero rows or cancellation within the budget.
                    if (stopwatch.Elapsed.TotalSeconds > MaxSecondsPerRun)
                    {
                        message = $"Log_DTARetryGetTrackedData: WARNING - More than {MaxSecondsPerRun} seconds spent copying late tracked data, the rest is copied in the next retry run.";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Warning));
                    }
                }
                catch (Exception ex)
                {
                    // Catching per agent stops one agent's failure from ending Parallel.ForEach,
                    // which would otherwise stop starting new iterations and rethrow an
                    // AggregateException to the outer catch.
                    message = $"An error occurred while trying to copy possibly late data from BizTalk to Gallerel. Log Agent Value Id: {logAgent.LogAgentValueId}";
                    _logger.LogError(ex, $"{logAuditHelper.CorrelationId} {message}");

                    message = $"{message}, Exception: {ex}";
                    auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Fatal));
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SyncEndPointsWithBizTalkBackgroundService");
        }

        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        return TimeSpan.FromMinutes(10);
    }

    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Stores the settings in the base class field; nothing else in this class reads that
        // field.
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
