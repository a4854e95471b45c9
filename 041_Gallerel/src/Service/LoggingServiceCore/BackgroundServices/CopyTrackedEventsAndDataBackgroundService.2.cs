/*
 * Every 30 seconds, copies tracked message data and then tracked events from BizTalk for each
 * eligible log agent, running agents in parallel. CopyTrackedLogAgents gives each agent its own DI
 * scope and correlation id. It runs two batch loops in order, MessageDataManager.CopyTrackedData
 * and then EventManager.CopyTrackedEvents, each fed the previous batch result and each capped at
 * about 30 seconds. After each successful batch, the latest copied timestamps are merged into a
 * per-agent LastDateTimeForTracked entry in IAppCache. Known failure messages are recognised by
 * their text and handled by doubling batch sizes, switching the datediff unit or remembering per
 * agent that missing parts should be tolerated.
 */
using System.Diagnostics;
using System.Collections.Concurrent;
using LazyCache;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Model;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

public class CopyTrackedEventsAndDataBackgroundService : AgentBackgroundService<LoggingServiceSettingsModel>
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IAppCache _cache;
    private readonly LoggingServiceGlobalState _bizTalkBackgroundServiceState;
    /// <summary>
    /// Per-agent flag keyed by LogAgentValueId, kept across runs and written from parallel
    /// iterations. It is set to true when missing data parts are reported and passed to the next
    /// CopyTrackedData call. It stays true until a call made with it inserts rows. An agent with no
    /// entry reads as false.
    /// </summary>
    private readonly ConcurrentDictionary<long, bool> _continueOnMissingParts = new();

    public CopyTrackedEventsAndDataBackgroundService(ILogger<CopyTrackedEventsAndDataBackgroundService> logger,
        IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
        IServiceScopeFactory serviceScopeFactory,
        IAppCache cache,
        LoggingServiceGlobalState bizTalkBackgroundServiceState,
        bool startImmediately = true)
        : base(logger, optionsMonitor, startImmediately)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _cache = cache;
        _bizTalkBackgroundServiceState = bizTalkBackgroundServiceState;
    }

    protected override Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Does nothing while the shared flag is false; the next run checks again.
        if (!_bizTalkBackgroundServiceState.HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime)
        {
            return Task.CompletedTask;
        }

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();

            // Keeps active BizTalk settings changed more than two minutes before the current UTC
            // time. The non-null pattern here is what lets CopyTrackedLogAgents read
            // BizTalkLogAgent without checks.
            var logAgents = logAgentManager.GetAllActive().Where(la => la.BizTalkLogAgent is { IsActive: true } && la.BizTalkLogAgent.Changed.AddMinutes(2) < DateTime.UtcNow).ToList();

            // Exceptions that escape the inner try blocks of CopyTrackedLogAgents, such as
            // failures resolving services, arrive here as an AggregateException and stop further
            // agents from starting in this run.
            Parallel.ForEach(logAgents, CopyTrackedLogAgents);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in CopyTrackedEventsAndDataBackgroundService");
        }

        return Task.CompletedTask;
    }

    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        // Fixed interval; the settings argument is ignored.
        return TimeSpan.FromSeconds(30);
    }

    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        // Stores the settings in the base class field; nothing else in this class reads it.
        _settingsModel = settings;
        return Task.CompletedTask;
    }

    private void CopyTrackedLogAgents(LogAgent logAgent)
    {
        string message;
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        var extraRows = 0;
        // Slack that lets a batch slightly short of the limit still count as full in the loop
        // condition. A limit of 500 or more allows 10 fewer rows, a limit from 100 to 499 allows
        // 5, and a limit below 100 needs an exact full batch.
        if (logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 500)
        {
            extraRows = 10;
        }
        else if (logAgent.BizTalkLogAgent.MaxNumberOfDataRows >= 100)
        {
            extraRows = 5;
        }

        var logAuditHelper = new LogAuditHelper("Logging Service - BizTalk", "Copy tracked events and data worker")
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };

        logAuditHelper.StartTimer();

        // Not a using declaration; the finally block disposes it, so the scope is released even
        // when a loop breaks or an exception escapes.
        var scope = _serviceScopeFactory.CreateScope();

        try
        {
            // Null on the first call; after that, each batch result is passed back into the next
            // CopyTrackedData call.
            DTACopyTrackedData? dtaCopyTrackedData = null;

            var messageDataManager = scope.ServiceProvider.GetRequiredService<MessageDataManager>();
            var auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();
            var eventManager = scope.ServiceProvider.GetRequiredService<EventManager>();

            // The loop repeats while a batch looked full or rows arrived without bodies. With a
            // limit of 500, 492 rows give 502 and the loop runs again, while 480 rows give 490 and
            // it stops. A null result makes both conditions false.
            do
            {
                try
                {
                    // Read on every iteration, so a flag set by an earlier run is seen here.
                    var continueOnMissingParts = _continueOnMissingParts.GetValueOrDefault(logAgent.LogAgentValueId);
                    dtaCopyTrackedData = messageDataManager.CopyTrackedData(logAgent.BizTalkLogAgent.MaxNumberOfDataRows, (int)logAgent.LogAgentValueId, dtaCopyTrackedData, continueOnMissingParts, logAuditHelper.CorrelationId);

                    // Save Last GetDateTimeUtc
                    string key = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                    // Starting from the existing cache entry keeps the event fields that the
                    // events loop stores under the same key; this loop updates only the data
                    // timestamp.
                    var lastDateTimeForTracked = _cache.Get<LastDateTimeForTracked>(key);
                    if (lastDateTimeForTracked == null)
                    {
                        lastDateTimeForTracked = new LastDateTimeForTracked
                        {
                            LogAgentValueId = logAgent.LogAgentValueId
                        };
                    }

                    // A result without LastLogDateTime leaves the stored timestamp as it was, but
                    // the entry is still re-added, which renews its one-year expiry.
                    if (dtaCopyTrackedData != null && dtaCopyTrackedData.LastLogDateTime.HasValue)
                    {
                        lastDateTimeForTracked.LastDateTimeUtcForTrackedData = dtaCopyTrackedData.LastLogDateTime;
                    }

                    _cache.Add(key, lastDateTimeForTracked, TimeSpan.FromDays(365)); // one year
                    // Clears the flag when it was already off or when a tolerant call inserted
                    // rows; a tolerant call that inserts nothing leaves it true for the next
                    // attempt.
                    if (!continueOnMissingParts || dtaCopyTrackedData?.InsertedRows > 0)
                    {
                        _continueOnMissingParts[logAgent.LogAgentValueId] = false;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are sorted by exact substrings of the exception message, so any
                    // change in that wording sends them to the generic branch.
                    if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - All data that was selected was removed. Increase the MaxNumberOfCopiedDataRows system parameter!"))
                    {
                        message = $"All data that was selected was removed. Automatically increasing the MaxNumberOfDataRows with value {logAgent.BizTalkLogAgent.MaxNumberOfDataRows} for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}!";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {message}");

                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));

                        // Increase
                        logAgent.BizTalkLogAgent.MaxNumberOfDataRows = logAgent.BizTalkLogAgent.MaxNumberOfDataRows * 2;

                        // The doubling changes only this in-memory LogAgent. The loop condition is
                        // then checked against the new, larger limit, and a result that is still
                        // null ends the loop.
                        message = $"New value for MaxNumberOfDataRows is now {logAgent.BizTalkLogAgent.MaxNumberOfDataRows} for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}";
                        _logger.LogInformation($"{logAuditHelper.CorrelationId} {message}");

                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Information));
                    }
                    else if (ex.Message.Contains("Log_DTAGetTrackedData: FAILURE - Data Parts from BizTalk are missing in BizTalk tracking database for MessageUUID"))
                    {
                        message = $"BizTalk tracking database has incomplete data for Log Agent: '{logAgent.Name}', LogAgentValueId: {logAgent.LogAgentValueId}. Gallerel cannot copy these message parts. This is a BizTalk-side data issue. Details: {ex.Message}";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {message}");

                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));

                        // Because of the break, the tolerant call happens in a later run, not in
                        // this loop.
                        _continueOnMissingParts[logAgent.LogAgentValueId] = true;

                        break; // Stop processing
                    }
                    else
                    {
                        // Any other failure ends only the data loop for this agent; the events
                        // phase below still runs.
                        message = $"Failed to copy/insert context/body row(s) from BizTalk to Gallerel, Log Agent: '{logAgent.Name}', LogAgentValueId:{logAgent.LogAgentValueId}";
                        _logger.LogError(ex, $"{logAuditHelper.CorrelationId} {message}");

                        message = $"{message}, Exception: {ex}";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Fatal));

                        break; // Stop processing
                    }
                }

                // Stop loop if it has been running for more than 30 seconds
                if (stopwatch.Elapsed.TotalSeconds > 30)
                {
                    // Checked after each batch, so a slow call can carry the loop past 30 seconds
                    // before it stops.
                    break;
                }
            } while (dtaCopyTrackedData?.InsertedRows + extraRows >= logAgent.BizTalkLogAgent.MaxNumberOfDataRows
                     || (dtaCopyTrackedData != null && dtaCopyTrackedData.InsertedRows > 0 && dtaCopyTrackedData.InsertedBodies == 0));

            // Saves an audit warning only; nothing is retried here.
            if (stopwatch.Elapsed.TotalSeconds > 30)
            {
                message = "Log_DTAGetTrackedData: WARNING - More than 30 seconds spent getting tracked data, contact support if this becomes an issue.";
                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Warning));
            }

            //
            // Copy Events
            //
            stopwatch.Restart();

            // Restarting the stopwatch gives the events phase its own 30-second budget. As with
            // data, null marks the first call and each result is passed into the next.
            DTACopyTrackedEvents? dtaCopyTrackEvents = null;

            // Continues only while a batch returned exactly MaxNumberOfEvents events; a null
            // result or any shorter batch ends it. With a limit of 200, 200 inserted events loop
            // again and 199 stop.
            do
            {
                try
                {
                    // Millisecond precision is tried first; second precision is used only in the
                    // overflow branch below.
                    dtaCopyTrackEvents = eventManager.CopyTrackedEvents(logAgent.BizTalkLogAgent.MaxNumberOfEvents, "millisecond" /* or "second"*/, (int)logAgent.LogAgentValueId, dtaCopyTrackEvents, logAuditHelper.CorrelationId);

                    // Save Last GetDateTimeUtc
                    string key = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                    // The same merge as in the data loop, but this side updates only the event
                    // timestamp and the sequence number.
                    var lastDateTimeForTracked = _cache.Get<LastDateTimeForTracked>(key);
                    if (lastDateTimeForTracked == null)
                    {
                        lastDateTimeForTracked = new LastDateTimeForTracked
                        {
                            LogAgentValueId = logAgent.LogAgentValueId
                        };
                    }

                    if(dtaCopyTrackEvents != null && dtaCopyTrackEvents.LastCreated.HasValue)
                    {
                        lastDateTimeForTracked.LastDateTimeUtcForTrackedEvent = dtaCopyTrackEvents.LastCreated;
                        lastDateTimeForTracked.LastServiceInstanceSequenceNoEvent = dtaCopyTrackEvents.LastServiceInstanceSequenceNo;
                    }

                    _cache.Add(key, lastDateTimeForTracked, TimeSpan.FromDays(365)); // one year
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Log_DTACopyTrackedEvents: FAILURE - All data that was selected was removed. Increase the MaxNumberOfEvents system parameter!"))
                    {
                        // After doubling, the loop continues only if the last result's
                        // InsertedEvents equals the new limit.
                        message =
                            $"All events that was selected was removed. Automatically increase the MaxNumberOfEvents with value {logAgent.BizTalkLogAgent.MaxNumberOfEvents} for Log Agent: '{logAgent.Name}', LogAgentId: {logAgent.LogAgentId}!";
                        _logger.LogWarning($"{logAuditHelper.CorrelationId} {message}");

                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));

                        // Increase
                        logAgent.BizTalkLogAgent.MaxNumberOfEvents = logAgent.BizTalkLogAgent.MaxNumberOfEvents * 2;

                        message = $"New value for MaxNumberOfEvents is now {logAgent.BizTalkLogAgent.MaxNumberOfEvents} for Log Agent: '{logAgent.Name}', LogAgentId: {logAgent.LogAgentId}";
                        _logger.LogInformation($"{logAuditHelper.CorrelationId} {message}");

                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Information));
                    }
                    else if (ex.Message.Contains("The datediff function resulted in an overflow."))
                    {
                        // If this error message is thrown it should be possible to retry the same code but use "second" instead of "millisecond".
                        message =
                            "The datediff function for Log_DTACopyTrackedEvents resulted in an overflow, retrying again with 'second' instead of 'millisecond'";
                        _logger.LogWarning(ex, $"{logAuditHelper.CorrelationId} {message}");

                        try
                        {
                            // The retry reuses the same previous result within this iteration. A
                            // failure here is saved as fatal but, unlike the generic branch, does
                            // not break the loop; the while condition decides.
                            dtaCopyTrackEvents = eventManager.CopyTrackedEvents(logAgent.BizTalkLogAgent.MaxNumberOfEvents, "second" , (int)logAgent.LogAgentValueId, dtaCopyTrackEvents, logAuditHelper.CorrelationId);

                            // Save Last GetDateTimeUtc
                            string key = $"LastDateTimeForTracked_BizTalk_{logAgent.LogAgentValueId}";

                            var lastDateTimeForTracked = _cache.Get<LastDateTimeForTracked>(key);
                            if (lastDateTimeForTracked == null)
                            {
                                lastDateTimeForTracked = new LastDateTimeForTracked
                                {
                                    LogAgentValueId = logAgent.LogAgentValueId
                                };
                            }

                            if (dtaCopyTrackEvents.LastCreated.HasValue)
                            {
                                lastDateTimeForTracked.LastDateTimeUtcForTrackedEvent = dtaCopyTrackEvents.LastCreated;
                                lastDateTimeForTracked.LastServiceInstanceSequenceNoEvent = dtaCopyTrackEvents.LastServiceInstanceSequenceNo;
                            }

                            _cache.Add(key, lastDateTimeForTracked, TimeSpan.FromDays(365)); // one year
                        }
                        catch (Exception ie)
                        {
                            message = "Failure! Can not copy events from BizTalk to Gallerel";
                            _logger.LogError(ie, $"{logAuditHelper.CorrelationId} {message}");

                            message = $"{message}, Exception: {ie}";
                            auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Fatal));
                        }
                    }
                    else
                    {
                        // Unknown errors end the events loop for this agent.
                        message = $"Failed to copy/insert Events from BizTalk to Gallerel";
                        _logger.LogError(ex, $"{logAuditHelper.CorrelationId} {message}");

                        message = $"{message}, Exception: {ex}";
                        auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Fatal));

                        break; // Stop processing
                    }
                }

                // Stop loop if it has been running for more than 30 seconds
                if (stopwatch.Elapsed.TotalSeconds > 30)
                {
                    // The same per-batch time check as in the data loop.
                    break;
                }
            } while (logAgent.BizTalkLogAgent.MaxNumberOfEvents == dtaCopyTrackEvents?.InsertedEvents);

            if (stopwatch.Elapsed.TotalSeconds > 30)
            {
                message = "Log_DTACopyTrackedEvents: WARNING - More than 30 seconds spent getting tracked events, contact support if this becomes an issue.";
                auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Warning));
            }
        }
        finally
        {
            // Runs even when an exception escapes the loops, for example from resolving managers
            // or saving an audit, before the exception reaches Parallel.ForEach.
            scope?.Dispose();
        }
    }
}
