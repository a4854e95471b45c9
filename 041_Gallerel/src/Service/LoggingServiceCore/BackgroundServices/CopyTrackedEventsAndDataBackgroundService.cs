/*
 * Copies tracked message data and then tracked events from the BizTalk tracking database for each
 * active endpoint, on a 30 second tick that starts once the sync-endpoints worker has run.
 * DoWorkAsync filters the active agents, asks the IntervalSchedule which are due by their own
 * polling interval, and runs CopyTrackedEventsAndDataWorker for each due agent in parallel. The
 * worker copies in batches, passing the previous result back into the next call, and stores the
 * last copied timestamps for each endpoint in the app cache. Known database errors double batch
 * sizes, fall back from millisecond to second durations, or mark an endpoint to continue past
 * missing data parts, and other errors are audited.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using System.Collections.Concurrent;
using System.Diagnostics;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// Holds the state that outlives a tick, namely the missing-parts flags and the schedule;
/// everything else is created for each endpoint pass.
/// </summary>
public class CopyTrackedEventsAndDataBackgroundService :
    AgentBackgroundService<LoggingServiceSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Holds one LastDateTimeForTracked per endpoint under
    /// LastDateTimeForTracked_BizTalk_{LogAgentValueId}, written after every successful data or
    /// events call.
    /// </summary>
    private readonly LazyCache.IAppCache _cache;

    private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;

    /// <summary>
    /// Serves two purposes: it is the fallback polling interval handed to the schedule, and it is
    /// the time budget in seconds for each copy loop in the worker.
    /// </summary>
    private const int DefaultPollingSeconds = 30;

    // Global tick of the BizTalk copy worker. Each endpoint pass has its own 30 second time budget,
    // any remaining backlog waits for the next cycle.
    public static readonly TimeSpan Tick = TimeSpan.FromSeconds(30);

    // Per endpoint (LogAgentValueId): whether the next copy of tracked data should continue on missing parts.
    // Set when BizTalk reports missing data parts for a message, so that later messages are still copied and no GAP is created.
    // Reset to false once a copy has inserted rows.
    private readonly ConcurrentDictionary<long, bool> _continueOnMissingParts = new();

    /// <summary>
    /// Schedules each endpoint (LogAgent) by its CopyTrackedEventsAndDataPollingInterval, checked every Tick.
    /// </summary>
    private readonly IntervalSchedule _schedule = new(Tick);

    public CopyTrackedEventsAndDataBackgroundService(
        ILogger<CopyTrackedEventsAndDataBackgroundService> logger,
        IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        LazyCache.IAppCache cache,
        LoggingServiceGlobalState bizTalkBackgroundServiceState,
        bool startImmediately = true) :
        base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _cache = cache;
        _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
    }

    /// <summary>
    /// Parallel.ForEach is synchronous, so this blocks until all due endpoints are done and then
    /// returns a completed task.
    /// </summary>
    protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Nothing is copied until the endpoint sync has completed once.
        if (_bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime == false)
        {
            return Task.CompletedTask;
        }

        try
        {
            using (IServiceScope serviceScope = _serviceScopeFactory.CreateScope())
            {
                LogAgentManager logAgentManager = serviceScope.ServiceProvider.GetRequiredService<LogAgentManager>();

                // Endpoints changed within the last two minutes are left out of this tick; Changed
                // is compared against UtcNow.
                List<LogAgent> activeLogAgents =
                    logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent != null && la.BizTalkLogAgent.IsActive && la.BizTalkLogAgent.Changed.AddMinutes(2) < DateTime.UtcNow).ToList();

                // Each agent's CopyTrackedEventsAndDataPollingInterval is its interval, and
                // DefaultPollingSeconds is passed as the fallback.
                List<LogAgent> dueLogAgents = _schedule.TakeDue(
                    activeLogAgents,
                    la => la.LogAgentValueId,
                    la => la.BizTalkLogAgent.Changed,
                    la => la.BizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval,
                    DefaultPollingSeconds);

                // Parallel processing of instances.
                Parallel.ForEach(dueLogAgents, logAgent =>
                {
                    // The worker catches errors from its copy calls itself. Anything thrown
                    // outside those inner try blocks, such as a failure to resolve a manager,
                    // leaves Parallel.ForEach wrapped and reaches the catch below.
                    CopyTrackedEventsAndDataWorker(logAgent);
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in CopyTrackedEventsAndDataBackgroundService");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The tick is fixed at 30 seconds regardless of settings, and the schedule thins out endpoints
    /// with longer intervals.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        return Tick;
    }

    /// <summary>
    /// Only keeps the new settings; the copy work is driven by each LogAgent's own values.
    /// </summary>
    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs two loops in order for one endpoint: tracked data first, then tracked events. Each loop
    /// has its own 30 second budget because the stopwatch restarts between them. The scope created
    /// here owns the managers for both loops and is disposed in finally.
    /// </summary>
    private void CopyTrackedEventsAndDataWorker(LogAgent logAgent)
    {
        string logOperation;

        Stopwatch stopWatch = new();
        stopWatch.Start();

        // Tolerance for the data loop: a batch counts as full when InsertedRows plus this value
        // reaches MaxNumberOfDataRows. It is set from the batch size on entry (10 for 500 or more,
        // 5 for 100 to 499, 0 below 100) and is not recalculated after the batch size is doubled.
        int rowsIncreaseSpeed = 0;

        if (logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 500)
        {
            rowsIncreaseSpeed = 10;
        }
        else if (logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 100)
        {
            rowsIncreaseSpeed = 5;
        }

        // The correlation id is shared by the data loop and the events loop, so all audit records
        // of one endpoint pass carry the same id.
        LogAuditHelper logAuditHelper = new("Logging Service - BizTalk", "Copy tracked events and data worker")
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };
        logAuditHelper.StartTimer();

        IServiceScope serviceScopeWorker = _serviceScopeFactory.CreateScope();
        try
        {
            // Carried across iterations and passed back into the next CopyTrackedData call. If the
            // first call throws, it stays null and the loop ends.
            DTACopyTrackedData dtaCopyTrackedData = null;

            var messageDataManager = serviceScopeWorker.ServiceProvider.GetRequiredService<MessageDataManager>();
            var auditManager = serviceScopeWorker.ServiceProvider.GetRequiredService<AuditManager>();
            var eventManager = serviceScopeWorker.ServiceProvider.GetRequiredService<EventManager>();

            do
            {
                try
                {
                    // A missing key reads as false, so an endpoint copies without skipping missing
                    // parts until a missing-parts error has been seen for it.
                    bool continueOnMissingParts = _continueOnMissingParts.GetValueOrDefault((long)logAgent.LogAgentValueId);

                    dtaCopyTrackedData = messageDataManager.CopyTrackedData(
                        maxNumberOfCopiedDataRows: logAgent.BizTalkLogAgent.MaxNumberOfDataRows,
                        logAgentValueId: (int)logAgent.LogAgentValueId,
                        lastTrackedData: dtaCopyTrackedData,
                        continueOnMissingParts: continueOnMissingParts,
                        correlationId: logAuditHelper.CorrelationId);

                    // The events loop uses the same key, so both loops update one cached object
                    // per endpoint; parallel bodies always use different keys.
                    string lastDateTimeCacheKey = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                    // Get yields null when the entry is absent or has expired, and a fresh object
                    // for this endpoint is then started.
                    LastDateTimeForTracked dateTimeForLogAgent = _cache.Get<LastDateTimeForTracked>(lastDateTimeCacheKey);

                    if (dateTimeForLogAgent == null)
                    {
                        dateTimeForLogAgent = new LastDateTimeForTracked() { LogAgentValueId = logAgent.LogAgentValueId };
                    }

                    // The timestamp is only advanced when the call reported one; otherwise the
                    // earlier value is kept, and the entry is still re-added, which renews its 365
                    // day lifetime.
                    if (dtaCopyTrackedData != null && dtaCopyTrackedData.LastLogDateTime != null)
                    {
                        dateTimeForLogAgent.LastDateTimeUtcForTrackedData = dtaCopyTrackedData.LastLogDateTime;
                    }

                    // We are here because we did not catch any Exceptions.
                    _cache.Add(lastDateTimeCacheKey, dateTimeForLogAgent, TimeSpan.FromDays(365));

                    // The flag is cleared after a call made with the flag false, or after a call
                    // with the flag true that copied rows. If the flag is true and zero rows were
                    // inserted, it stays true and the next pass keeps going past missing parts.
                    if (!continueOnMissingParts || dtaCopyTrackedData?.InsertedRows > 0)
                    {
                        _continueOnMissingParts[(long)logAgent.LogAgentValueId] = false;
                    }
                }
                catch (Exception ex)
                {
                    // Recognised by message text only. The batch size is doubled on this in-memory
                    // LogAgent, so the loop test compares the last successful result with the new
                    // size: 200 inserted rows against a new size of 400 no longer count as full.
                    // If the first call failed this way, the result is still null and the loop
                    // ends.
                    if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - All data that was selected was removed. Increase the MaxNumberOfCopiedDataRows system parameter!"))
                    {
                        logOperation = $"All data that was selected was removed. Automatically increasing the MaxNumberOfDataRows with value {logAgent.BizTalkLogAgent.MaxNumberOfDataRows} for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}!";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {logOperation}");

                        LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Warning, LogAuditLevel.Warning);

                        auditManager.Save(logAudit);

                        // Multiply current value with two.
                        logAgent.BizTalkLogAgent.MaxNumberOfDataRows = logAgent.BizTalkLogAgent.MaxNumberOfDataRows * 2;

                        logOperation = $"New value for MaxNumberOfDataRows is now {logAgent.BizTalkLogAgent.MaxNumberOfDataRows} for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}";
                        _logger.LogInformation($"{logAuditHelper.CorrelationId} {logOperation}");

                        logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Information);

                        auditManager.Save(logAudit);
                    }
                    else if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - Data Parts from BizTalk are missing in BizTalk tracking database for MessageUUID"))
                    {
                        // If parts are missing in BizTalk tracking database so that Gallerel cannot copy the complete data, we still want to copy the messages even if some parts are missing, otherwise a GAP will be created.
                        // Bottom line: This is a BizTalk issue, the tracked data for those messages is incomplete in BizTalk. Gallerel cannot copy data that does not exist in BizTalk.
                        // Resync only helps when data parts arrive late in BizTalk (RetryCopyTrackedData), not when they are permanently missing.
                        logOperation = $"BizTalk tracking database has incomplete data for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}. Gallerel cannot copy these message parts. This is a BizTalk-side data issue. Details: {ex.Message}";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {logOperation}");

                        LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Warning, LogAuditLevel.Warning);

                        auditManager.Save(logAudit);

                        // Switches this endpoint to going on past missing parts and ends the data
                        // loop at once. The next pass calls CopyTrackedData with
                        // continueOnMissingParts true, and the flag is cleared once a call inserts
                        // rows.
                        _continueOnMissingParts[(long)logAgent.LogAgentValueId] = true;
                        break;
                    }
                    else
                    {
                        // Any other error is audited and ends the data loop, but the events loop
                        // below still runs.
                        ServiceFailureAuditText.Report(_logger, auditManager, logAuditHelper, "Copy of tracked message context and bodies from BizTalk", ServiceFailureAuditText.BizTalkLogAgent(logAgent), ex, ServiceFailureAuditText.BizTalkDtaHint(ex));
                        break;
                    }
                }
            }
            // A null result makes both tests false, so the loop ends. Example with
            // MaxNumberOfDataRows 500 and tolerance 10: 490 inserted rows continue the loop, and
            // 489 stop it.
            while (
                // If time is above the 30 second budget, stop this pass (remaining backlog is copied in the next run).
                stopWatch.Elapsed.TotalSeconds <= DefaultPollingSeconds &&
                (
                    // If we could insert the requested number of rows, or near to the requested number of rows, we continue to copy more.
                    dtaCopyTrackedData?.InsertedRows + rowsIncreaseSpeed >= logAgent.BizTalkLogAgent.MaxNumberOfDataRows ||
                    // If there is data inserted, but no data bodies were copied, stop copying and handle the event for later, on next run.
                    (dtaCopyTrackedData != null && dtaCopyTrackedData.InsertedRows > 0 && dtaCopyTrackedData.InsertedBodies == 0)
                )
            );

            // Measured after the loop, so it also fires when the last batch started within the
            // budget but finished after it. The warning is saved with Success status.
            if (stopWatch.Elapsed.TotalSeconds > DefaultPollingSeconds)
            {
                logOperation = "Log_DTAGetTrackedData: WARNING - More than 30 seconds spent getting tracked data, contact support if this becomes an issue.";

                LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Warning);

                auditManager.Save(logAudit);
            }

            // Reset.
            stopWatch.Restart();

            // Like the data result, this is carried into the next CopyTrackedEvents call, and a
            // call that throws leaves the previous value in place.
            DTACopyTrackedEvents dtaCopyTrackedEvents = null;

            do
            {
                try
                {
                    // Durations are first requested at millisecond precision, and every iteration
                    // starts at millisecond again, even after an overflow fallback.
                    dtaCopyTrackedEvents = eventManager.CopyTrackedEvents(
                        maxNumberOfCopiedEventRows: logAgent.BizTalkLogAgent.MaxNumberOfEvents,
                        dateDiffUnit: "millisecond",
                        bizTalkLogAgentValueId: (int)logAgent.LogAgentValueId,
                        lastRun: dtaCopyTrackedEvents,
                        correlationId: logAuditHelper.CorrelationId);

                    string lastDateTimeCacheKey = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                    LastDateTimeForTracked dateTimeForLogAgent = _cache.Get<LastDateTimeForTracked>(lastDateTimeCacheKey);

                    if (dateTimeForLogAgent == null)
                    {
                        dateTimeForLogAgent = new LastDateTimeForTracked() { LogAgentValueId = logAgent.LogAgentValueId };
                    }

                    // Event progress stores the last created time together with its sequence
                    // number, both taken from the same call.
                    if (dtaCopyTrackedEvents != null && dtaCopyTrackedEvents.LastCreated != null)
                    {
                        dateTimeForLogAgent.LastDateTimeUtcForTrackedEvent = dtaCopyTrackedEvents.LastCreated;
                        dateTimeForLogAgent.LastServiceInstanceSequenceNoEvent = dtaCopyTrackedEvents.LastServiceInstanceSequenceNo;
                    }

                    // We are here because we did not catch any Exceptions.
                    _cache.Add(lastDateTimeCacheKey, dateTimeForLogAgent, TimeSpan.FromDays(365));
                }
                catch (Exception ex)
                {
                    // The same doubling as in the data loop, applied to MaxNumberOfEvents, with no
                    // break afterwards. The loop test below needs InsertedEvents to equal the size
                    // exactly, so a previous result of 1000 no longer equals 2000 and the loop
                    // ends.
                    if (ex.Message.Contains("Log_DTACopyTrackedEvents: FAILURE - All data that was selected was removed. Increase the MaxNumberOfEvents system parameter!"))
                    {
                        logOperation = $"All events that was selected was removed. Automatically increase the MaxNumberOfEvents with value {logAgent.BizTalkLogAgent.MaxNumberOfEvents} for Log Agent: '{logAgent.Name}', LogAgentId: {logAgent.LogAgentId}!";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {logOperation}");

                        LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Warning, LogAuditLevel.Warning);

                        auditManager.Save(logAudit);

                        // Multiply current value with two.
                        logAgent.BizTalkLogAgent.MaxNumberOfEvents = logAgent.BizTalkLogAgent.MaxNumberOfEvents * 2;

                        logOperation = $"New value for MaxNumberOfEvents is now {logAgent.BizTalkLogAgent.MaxNumberOfEvents} for Log Agent: '{logAgent.Name}', LogAgentId: {logAgent.LogAgentId}";
                        _logger.LogInformation($"{logAuditHelper.CorrelationId} {logOperation}");

                        logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Information);

                        auditManager.Save(logAudit);
                    }
                    else if (ex.Message.Contains("The datediff function resulted in an overflow."))
                    {
                        // If we have Integration that sends or receives more than the datediff allows for array with MAXIMUM 2,147,483,647 records for integers (cast after dbo.DatetimeMilliSecPartFromMicroseconds)
                        logOperation = "The datediff function for Log_DTACopyTrackedEvents resulted in an overflow, retrying again with 'second' instead of 'millisecond'";
                        // Logged as a warning with the exception before a single retry at second
                        // precision, where the same time span gives a number 1000 times smaller.
                        _logger.LogWarning(ex, "{CorrelationId} {LogOperation}", logAuditHelper.CorrelationId, logOperation);

                        try
                        {
                            // A single retry inside the catch, using the same previous result. Its
                            // outcome updates the cache exactly as the normal path does, and if it
                            // fails too, the error is audited and the loop goes on to its test.
                            dtaCopyTrackedEvents = eventManager.CopyTrackedEvents(
                                maxNumberOfCopiedEventRows: logAgent.BizTalkLogAgent.MaxNumberOfEvents,
                                dateDiffUnit: "second",
                                bizTalkLogAgentValueId: (int)logAgent.LogAgentValueId,
                                lastRun: dtaCopyTrackedEvents,
                                correlationId: logAuditHelper.CorrelationId);

                            string lastDateTimeCacheKey = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                            LastDateTimeForTracked dateTimeForLogAgent = _cache.Get<LastDateTimeForTracked>(lastDateTimeCacheKey);

                            if (dateTimeForLogAgent == null)
                            {
                                dateTimeForLogAgent = new LastDateTimeForTracked() { LogAgentValueId = logAgent.LogAgentValueId };
                            }

                            if (dtaCopyTrackedEvents.LastCreated != null)
                            {
                                dateTimeForLogAgent.LastDateTimeUtcForTrackedEvent = dtaCopyTrackedEvents.LastCreated;
                                dateTimeForLogAgent.LastServiceInstanceSequenceNoEvent = dtaCopyTrackedEvents.LastServiceInstanceSequenceNo;
                            }

                            // We are here because we did not catch any Exceptions.
                            _cache.Add(lastDateTimeCacheKey, dateTimeForLogAgent, TimeSpan.FromDays(365));
                        }
                        catch (Exception innerEx)
                        {
                            ServiceFailureAuditText.Report(_logger, auditManager, logAuditHelper, "Copy of tracked events from BizTalk (retried in seconds after a datediff overflow)", ServiceFailureAuditText.BizTalkLogAgent(logAgent), innerEx, ServiceFailureAuditText.BizTalkDtaHint(innerEx));
                        }
                    }
                    else
                    {
                        // As in the data loop, any other error is audited and ends the events loop.
                        ServiceFailureAuditText.Report(_logger, auditManager, logAuditHelper, "Copy of tracked events from BizTalk", ServiceFailureAuditText.BizTalkLogAgent(logAgent), ex, ServiceFailureAuditText.BizTalkDtaHint(ex));
                        break;
                    }
                }
            }
            // Continues only on an exactly full batch: with MaxNumberOfEvents 1000, 1000 inserted
            // events continue the loop and 999 stop it. A null result never equals the number, so
            // a failed first call ends the loop.
            while (
                // ... but does not stay away too long, thats why we also check if more than 30 seconds...
                stopWatch.Elapsed.TotalSeconds <= DefaultPollingSeconds &&
                // If we could insert the requested number of rows, we continue to copy more.
                logAgent.BizTalkLogAgent.MaxNumberOfEvents == dtaCopyTrackedEvents?.InsertedEvents
            );

            // Checked against the events loop's own budget, because the stopwatch was restarted
            // after the data loop.
            if (stopWatch.Elapsed.TotalSeconds > DefaultPollingSeconds)
            {
                logOperation = "Log_DTACopyTrackedEvents: WARNING - More than 30 seconds spent getting tracked events, contact support if this becomes an issue.";

                LogAudit logAudit = logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Warning);

                auditManager.Save(logAudit);
            }
        }
        finally
        {
            // Disposes the worker scope and its managers whether the loops ended normally or an
            // exception is leaving the method.
            serviceScopeWorker.Dispose();
        }
    }
}
