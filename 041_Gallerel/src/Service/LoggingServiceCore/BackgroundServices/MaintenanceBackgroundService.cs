/*
 * Runs as a timer-driven agent service that, on each tick, decides whether to clean expired data
 * out of every log database and whether to run the nightly index reorganization and shrink. It
 * then performs those jobs while the other background services are stopped. DoWorkAsync reads the
 * interval and maintenance settings through GetSystemParameters and pauses the event processing
 * timers through PauseEventProcessingFirstAsync and TryPauseWorkersAsync. It then disables every
 * other worker through the shared AgentSynchronizerService, runs DoCleanup and DoMaintenance, and
 * finally re-enables everything in EnableAllExcept. The YieldToMaintenanceRequested flag in the
 * shared global state and the two last-run timestamps are the state carried between ticks.
 */
using System.Diagnostics;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// The base agent class calls DoWorkAsync at the period returned by GetIntervalFromSettings, and
/// startImmediately is passed through unchanged. The last-run timestamps live in instance fields,
/// so they start as null in every new instance, and the first tick of each instance always runs
/// cleanup.
/// </summary>
public class MaintenanceBackgroundService(
    ILogger<MaintenanceBackgroundService> logger,
    IOptionsMonitor<LoggingServiceSettingsModel> optionsMonitor,
    IServiceScopeFactory serviceScopeFactory,
    IAppCache cache,
    LoggingServiceGlobalState globalState,
    bool startImmediately = true)
    : AgentBackgroundService<LoggingServiceSettingsModel>(logger, optionsMonitor, startImmediately)
{
    /// <summary>
    /// Each cleanup, maintenance run and settings read creates its own scope from this factory, so
    /// the scoped managers it resolves are disposed when that job ends.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    /// <summary>
    /// Only read here: DoCleanup looks up per-agent tracked timestamps stored under keys built from
    /// the agent value id.
    /// </summary>
    private readonly IAppCache _cache = cache;
    /// <summary>
    /// Carries YieldToMaintenanceRequested, which is set to true only for a forced pause and is
    /// cleared on every failure path of the pause step and in EnableAllExcept.
    /// </summary>
    private readonly LoggingServiceGlobalState _globalState = globalState;

    /// <summary>
    /// Holds the date of the last maintenance attempt. It is set even when maintenance failed, so
    /// the window is used at most once per calendar day.
    /// </summary>
    private DateTime? _lastMaintenanceRun;
    /// <summary>
    /// Null until the first run, which makes the first tick always run cleanup. It is set to the
    /// completion time of any run, including a maintenance-only one, so the next cleanup interval
    /// counts from there.
    /// </summary>
    private DateTime? _lastCleanupRun;

    // Safe fallbacks used only when the Cleanup timer interval system parameter cannot be read.
    // The interval and the database-maintenance flag normally come from the system parameters, see GetSystemParameters.
    private const int DefaultCleanupIntervalMilliseconds = 3600000; // 1 hour
    /// <summary>
    /// Example: with no usable override, cleanup becomes forced once 86400000 ms, i.e. 24 hours,
    /// have passed since the last cleanup.
    /// </summary>
    private const int DefaultCleanupOverdueIntervalMilliseconds = 86400000; // 24 hours
    /// <summary>
    /// Used as the reference time for the overdue check until the first cleanup completes, so a
    /// freshly started service measures overdue time from its start.
    /// </summary>
    private readonly DateTime _startedAt = DateTime.Now;

    // How long the other timer-based background services may keep running before cleanup/maintenance gives up and skips.
    private static readonly TimeSpan PauseTimeout = TimeSpan.FromMinutes(5);

    // A normal (not forced) run first pauses only the two event processing services.
    // When event processing is still working off a backlog after this long, the cleanup is postponed to a later iteration,
    // until cleanup is overdue.
    private static readonly TimeSpan PostponeAfter = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Period between IsBusy checks in TryPauseWorkersAsync; a 60-second PostponeAfter therefore
    /// allows about 600 polls.
    /// </summary>
    private static readonly TimeSpan PausePollInterval = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Timers are identified by class name, the same way GetType().Name identifies this service to
    /// the synchronizer below.
    /// </summary>
    public static IReadOnlyCollection<string> EventProcessingTimerNames { get; } =
    [
        nameof(EventProcessingActiveDatabaseBackgroundService),
        nameof(EventProcessingArchiveDatabaseBackgroundService)
    ];

    /// <summary>
    /// Makes the run-or-skip decision each tick and owns the ordering: read settings, pause event
    /// processing, disable the rest, run the jobs, re-enable. Every early return before the second
    /// try block leaves the workers enabled, because the pause helpers undo their own pauses on
    /// failure and the disable failures call EnableAllExcept.
    /// </summary>
    protected override async Task DoWorkAsync(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        TimeSpan nowTime = DateTime.Now.TimeOfDay;
        DateTime nowDateTime = DateTime.Now;

        // A false result means a required interval could not be read; the default out values are
        // then ignored and nothing is paused.
        if (!GetSystemParameters(out int cleanupIntervalMilliseconds, out bool databaseMaintenance, out int cleanupOverdueIntervalMilliseconds))
        {
            // The cleanup interval parameter could not be read; skip this iteration and retry on the next run.
            return;
        }

        // Example: an interval of 3600000 ms gives 60 minutes; with the last cleanup at 10:00, a
        // tick at 10:55 skips and a tick at 11:05 runs. Because ticks come every 10 minutes, a
        // 15-minute interval in practice runs about every 20 minutes.
        double cleanupIntervalMinutes = cleanupIntervalMilliseconds / 60000.0;
        bool shouldRunCleanup = _lastCleanupRun == null || (nowDateTime - _lastCleanupRun.Value).TotalMinutes >= cleanupIntervalMinutes;
        // Local time from 03:00 inclusive to 04:00 exclusive. With 10-minute ticks this gives
        // about six chances, and the date comparison on the next line limits maintenance to one
        // run per day.
        bool maintenanceWindow = nowTime >= TimeSpan.FromHours(3) && nowTime < TimeSpan.FromHours(4);
        bool shouldRunMaintenance = databaseMaintenance && maintenanceWindow && (_lastMaintenanceRun == null || _lastMaintenanceRun.Value.Date < nowDateTime.Date);

        // Nothing is due: return before anything is paused, so the other workers are not touched
        // on idle ticks.
        if (!shouldRunCleanup && !shouldRunMaintenance)
        {
            return;
        }

        // Before the first cleanup, elapsed time is measured from service start. Example: with
        // cleanup due, a 24-hour overdue limit and the last cleanup 25 hours ago, the run is
        // forced; a due maintenance always forces it.
        bool forced = IsPauseForced(shouldRunCleanup, shouldRunMaintenance, nowDateTime - (_lastCleanupRun ?? _startedAt), TimeSpan.FromMilliseconds(cleanupOverdueIntervalMilliseconds));

        // Pause event processing before disabling the other background workers, so the backlog run can end as early as possible.
        bool paused = await PauseEventProcessingFirstAsync(forced, shouldRunMaintenance, nowDateTime - (_lastCleanupRun ?? _startedAt), TimeSpan.FromMilliseconds(cleanupOverdueIntervalMilliseconds), stoppingToken);

        // False covers postponement, timeout, cancellation and errors. In each case
        // TryPauseWorkersAsync has enabled the event processing timers again and the yield flag is
        // already cleared, and neither timestamp changes, so the decision is repeated on the next
        // tick.
        if (!paused)
        {
            return;
        }

        try
        {
            _logger.LogInformation("Disabling all background services for cleanup or database maintenance, and waiting until they stop running (5 min max wait time)...");

            // Passes this service's class name as the exception. At this point the event
            // processing timers are already disabled, and the call waits up to PauseTimeout for
            // the others.
            await AgentSynchronizerService.Instance.DisableAllExceptAndWaitUntilIdleAsync(GetType().Name, PauseTimeout, stoppingToken);

            _logger.LogInformation("All background services successfully disabled.");
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogDebug("Disabling all background services for cleanup or database maintenance was cancelled, the service is stopping");
            // Every failure branch re-enables all workers, including the paused event processing
            // timers, and leaves without updating either timestamp, so cleanup and maintenance are
            // attempted again on the next tick.
            await EnableAllExcept();
            return;
        }
        catch (AggregateException aggregateException)
        {
            // Each inner failure is logged separately, so one failing worker does not hide
            // another.
            foreach (Exception innerException in aggregateException.InnerExceptions)
            {
                _logger.LogCritical(innerException, "Failed to disable (& wait for) all background services for cleanup or database maintenance. Cleanup/Maintenance aborted.");
            }

            await EnableAllExcept();
            return;
        }
        catch (Exception exception)
        {
            _logger.LogCritical(exception, "Failed to disable (& wait for) all background services for cleanup or database maintenance. Cleanup/Maintenance aborted.");
            await EnableAllExcept();
            return;
        }

        try
        {
            // Cleanup and maintenance each catch their own errors, so a failed cleanup still lets
            // maintenance run in the same tick.
            if (shouldRunCleanup)
            {
                try
                {
                    _logger.LogDebug("Starting database cleanup...");
                    await DoCleanup();
                    _logger.LogDebug("Database cleanup completed. Last run: {LastCleanupRun}", nowDateTime);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error during database cleanup");
                }
            }

            if (shouldRunMaintenance)
            {
                try
                {
                    _logger.LogInformation("Entering maintenance window (03:00-04:00). Performing database maintenance now.");
                    await DoMaintenance();
                    _logger.LogInformation("Database maintenance completed successfully. Last run: {LastMaintenanceRun}", nowDateTime);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error during database maintenance");
                }
                finally
                {
                    // Recorded in finally so that a failing maintenance is not retried every 10
                    // minutes within the same window.
                    _lastMaintenanceRun = nowDateTime;
                }
            }
        }
        finally
        {
            // Always true at this point, since the method returned earlier otherwise. Re-enabling
            // happens before the timestamp is taken, so the next interval starts after the workers
            // resume.
            if (shouldRunCleanup || shouldRunMaintenance)
            {
                await EnableAllExcept();
                // Uses the completion time rather than nowDateTime. This also happens when only
                // maintenance ran, which postpones the next cleanup by a full interval.
                _lastCleanupRun = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Decides whether event processing must be paused for the whole cleanup since maintenance needs to run
    /// or cleanup is overdue, or whether cleanup can be postponed until event processing has caught up (next iteration).
    /// </summary>
    /// <param name="shouldRunCleanup">True when the cleanup interval has elapsed.</param>
    /// <param name="shouldRunMaintenance">True when the nightly database maintenance should run.</param>
    /// <param name="sinceLastCleanup">Time elapsed since the last cleanup run (or the service start, at startup).</param>
    /// <param name="cleanupOverdueInterval">
    /// Configured via <see cref="SystemParameterKeys.CleanUpOverdueInterval"/> (default: 24 hours); when this interval has elapsed without a cleanup, cleanup is forced.
    /// For example, when the Database maintenance is disabled, event processing may lag a long time behind,
    /// and expired events are not cleaned until this threshold is reached.
    /// </param>
    public static bool IsPauseForced(bool shouldRunCleanup, bool shouldRunMaintenance, TimeSpan sinceLastCleanup, TimeSpan cleanupOverdueInterval)
    {
        // A due maintenance alone forces the pause, while overdue elapsed time forces it only when
        // cleanup is due anyway. Example: cleanup due, 23 hours since the last cleanup and a
        // 24-hour limit gives false, so busy event processing can still postpone it.
        return shouldRunMaintenance || (shouldRunCleanup && sinceLastCleanup >= cleanupOverdueInterval);
    }

    /// <summary>
    /// Pauses the two event processing services.
    /// <para>
    /// Forced run (= maintenance, or cleanup overdue): keeps the pause in place and waits [PauseTimeout = 5 minutes] for them to idle; returns false when they do not.
    /// </para>
    /// <para>
    /// Normal run: releases them again after [PostponeAfter = 60 seconds] while they are still busy (working off a backlog), so cleanup can be postponed to a later iteration.
    /// Returns true when the pause got in place, false when cleanup must be postponed (event processing ran free the whole time).
    /// </para>
    /// </summary>
    private async Task<bool> PauseEventProcessingFirstAsync(bool forced, bool maintenanceWindow, TimeSpan sinceLastCleanup, TimeSpan cleanupOverdueInterval, CancellationToken stoppingToken)
    {
        // Only forced runs ask event processing to yield; a normal run just disables the two
        // timers and waits the shorter PostponeAfter.
        if (forced)
        {
            // maintenanceWindow receives shouldRunMaintenance from DoWorkAsync, so the reason
            // names maintenance whenever it is due; otherwise it shows the elapsed time rounded
            // down by TimeSpans.Floor.
            string reason = maintenanceWindow ? "the nightly database maintenance window" : "no cleanup for " + TimeSpans.ToReadableString(TimeSpans.Floor(sinceLastCleanup));
            _logger.LogWarning("Pausing event processing for cleanup or database maintenance ({reason}), a run working off a backlog ends after its current batch", reason);
            _globalState.YieldToMaintenanceRequested = true;
        }

        try
        {
            // On timeout or exception, the helper has already re-enabled the two timers, so only
            // the yield flag is left to reset here.
            bool idle = await TryPauseWorkersAsync(
                AgentSynchronizerService.Instance,
                EventProcessingTimerNames,
                forced ? PauseTimeout : PostponeAfter,
                stoppingToken);

            if (idle)
            {
                // The two timers stay disabled and the yield flag stays set until EnableAllExcept
                // runs after the jobs.
                return true;
            }

            // Not idle in time: stop yielding, the two event processing services resume and process at full speed.
            _globalState.YieldToMaintenanceRequested = false;

            if (forced)
            {
                _logger.LogCritical("Event processing did not pause within {timeout} for cleanup or database maintenance. Cleanup/Maintenance aborted.", PauseTimeout);
            }
            else
            {
                _logger.LogInformation(
                    "Cleanup or database maintenance postponed, event processing is working off a backlog. It has been {sinceLastCleanup} since the last cleanup or the service start; event processing is paused for the cleanup once that exceeds {cleanupOverdueInterval} (System Parameter '{SystemParameterKey}'), or in the nightly database maintenance window",
                    TimeSpans.ToReadableString(TimeSpans.Floor(sinceLastCleanup)), TimeSpans.ToReadableString(cleanupOverdueInterval), SystemParameterKeys.CleanUpOverdueInterval);
            }

            // DoWorkAsync treats false as a skip. A postponed cleanup is checked again on the next
            // tick with a larger elapsed time, until it becomes overdue and is forced.
            return false;
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // Cancellation raised by Task.Delay inside the helper ends up here after the helper
            // has re-enabled the timers.
            _globalState.YieldToMaintenanceRequested = false;
            _logger.LogDebug("Pausing event processing for cleanup or database maintenance was cancelled, the service is stopping");
            return false;
        }
        catch (Exception exception)
        {
            _globalState.YieldToMaintenanceRequested = false;
            _logger.LogCritical(exception, "Failed to pause event processing for cleanup or database maintenance. Cleanup/Maintenance aborted.");
            return false;
        }
    }

    /// <summary>
    /// Pause the given worker timers, waits until none of them is running or <paramref name="timeout"/> elapses, and re-enables the worker timers when they did not idle in time.
    /// </summary>
    /// <returns>True when all timers are idle and remain paused; false when the timeout elapsed while at least one of them kept running.
    /// When pausing fails, the targeted timers are re-enabled before the exception propagates.</returns>
    public static async Task<bool> TryPauseWorkersAsync(AgentSynchronizerService synchronizer, IReadOnlyCollection<string> timerNames, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Set only on the success path, so the finally block can tell success apart from a
        // timeout, a cancellation or an exception.
        bool paused = false;

        try
        {
            foreach (string timerName in timerNames)
            {
                // Timers are disabled one by one. If one call throws, the finally block enables
                // every named timer, including those not yet disabled.
                await synchronizer.DisableAsync(timerName);
            }

            long start = Stopwatch.GetTimestamp();

            // IsBusy is evaluated for the names on each poll, and the loop ends as soon as none of
            // them reports busy. An empty name list returns true at once.
            while (timerNames.Any(synchronizer.IsBusy))
            {
                // Checked before each delay, so the actual wait can exceed the timeout by about
                // one PausePollInterval plus the time of the IsBusy checks.
                if (Stopwatch.GetElapsedTime(start) >= timeout)
                {
                    return false;
                }

                // Throws OperationCanceledException when the token is cancelled; the finally block
                // then re-enables the timers before the exception reaches the caller.
                await Task.Delay(PausePollInterval, cancellationToken);
            }

            // Only reached when every targeted worker finished; the targeted timers stay paused.
            paused = true;
            return true;
        }
        finally
        {
            if (!paused)
            {
                foreach (string timerName in timerNames)
                {
                    await synchronizer.EnableAsync(timerName);
                }
            }
        }
    }

    /// <summary>
    /// Clears the yield flag first, then asks the synchronizer to enable every worker except this
    /// service. Errors are only logged, so callers in catch and finally blocks get no exception
    /// from here.
    /// </summary>
    private async Task EnableAllExcept()
    {
        // Normal operation: let the two event processing services process at full speed again.
        _globalState.YieldToMaintenanceRequested = false;

        try
        {
            _logger.LogInformation("Re-enabling all background services after cleanup or database maintenance...");

            await AgentSynchronizerService.Instance.EnableAllExceptAsync(GetType().Name);

            _logger.LogInformation("Successfully re-enabled all background services after cleanup or database maintenance.");
        }
        catch (AggregateException aggregateException)
        {
            foreach (Exception innerException in aggregateException.InnerExceptions)
            {
                _logger.LogCritical(innerException, "Failed to re-enable all background services for cleanup or database maintenance.");
            }
        }
        catch (Exception exception)
        {
            _logger.LogCritical(exception, "Failed to re-enable all background services for cleanup or database maintenance.");
        }
    }

    /// <summary>
    /// Cleans each log database, two at a time. The list holds the active database first and then
    /// the inactive ones newest first, though with two in parallel the processing order is not
    /// fixed. Each database gets its own child scope and audit helper, and its failures are caught
    /// per database so the others still run.
    /// </summary>
    private async Task DoCleanup()
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();

        try
        {
            // Both day counts are parsed with int.Parse, so a non-numeric value throws into the
            // outer catch and skips the cleanup of every database this tick.
            SystemParameterManager systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

            // BizTalk settings
            int missingEventsDays = int.Parse(systemParameterManager.GetByKey(SystemParameterKeys.MissingEventsDays).Value);

            // Common settings
            int daysToKeepLogAudits = int.Parse(systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepLogAudits).Value);

            LogDatabasesManager logDatabasesManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();
            LogAgentManager logAgentManager = scope.ServiceProvider.GetRequiredService<LogAgentManager>();

            LogDatabase? activeDatabase = logDatabasesManager.SelectActiveLogDatabase();

            // Without an active database nothing is cleaned, not even the inactive ones.
            if (activeDatabase == null)
            {
                _logger.LogWarning("No active Log Database found. Skipping the cleanup of Log Databases.");
                return;
            }

            // Sets the flag on the loaded object so the per-database checks below treat it as
            // active.
            activeDatabase.IsActive = true;

            List<LogDatabase> inactiveDatabases = logDatabasesManager.SelectAllNoneActive(false).OrderByDescending(lt => lt.StartDate).ToList();

            List<LogDatabase> databasesToCleanup = [activeDatabase];
            databasesToCleanup.AddRange(inactiveDatabases);

            // Keeps active agents that have an active nested agent record changed more than two
            // minutes ago in UTC; agents whose record changed more recently are left out of this
            // run.
            List<LogAgent> bizTalkLogAgents = logAgentManager.GetAllActive()
                .Where(la => la.BizTalkLogAgent != null
                             && la.BizTalkLogAgent.IsActive
                             && la.BizTalkLogAgent.Changed.AddMinutes(2) < DateTime.UtcNow).ToList();

            bool hasBizTalkLogAgents = bizTalkLogAgents.Count > 0;

            // One correlation id is shared by the audit entries of all databases in this run.
            SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

            // Run cleanup on all Log databases in parallel (max parallelism 2)
            ParallelOptions parallelOptions = new()
            {
                MaxDegreeOfParallelism = 2
            };

            // Parallel.ForEach blocks the calling thread until every database is done. The lambda
            // reads the captured day counts, agent list and cache but does not modify them.
            Parallel.ForEach(databasesToCleanup, parallelOptions, logDatabase =>
            {
                using IServiceScope perDbScope = scope.ServiceProvider.CreateScope();

                // Each database gets its own audit helper and timer. The child scope above gives
                // each of the two parallel bodies its own scoped managers.
                LogAuditHelper logAuditHelper = new("Logging Service", "Database Cleanup Worker", null)
                {
                    CorrelationId = correlationId
                };
                logAuditHelper.StartTimer();

                AuditManager auditManager = perDbScope.ServiceProvider.GetRequiredService<AuditManager>();

                try
                {
                    MessageDataManager messageDataManager = perDbScope.ServiceProvider.GetRequiredService<MessageDataManager>();
                    EventManager eventManager = perDbScope.ServiceProvider.GetRequiredService<EventManager>();

                    string logOperation;

                    // Check BizTalk NO Stuck Pending settings
                    if (hasBizTalkLogAgents)
                    {
                        try
                        {
                            _logger.LogInformation("Delete incomplete instances days={missingEventsDays}", missingEventsDays);
                            // A failure here is audited, and the remaining steps for this database
                            // still run.
                            messageDataManager.DeleteMessageDataForMissingEvents(logDatabase, bizTalkLogAgents, missingEventsDays, logAuditHelper);
                        }
                        catch (Exception exception)
                        {
                            _logger.LogError(exception, "Exception occurred during database cleanup DeleteMessageDataForMissingEvents");
                            logOperation = "Error during database cleanup DeleteMessageDataForMissingEvents: " + exception.Message;
                            auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));
                        }

                        // Remove any duplicated data files and context for the active database always.
                        // Remove any duplicated data files and context for any Log databases that are not active but where the last event end date was no more than 10 days ago.
                        // For not active Log databases with no events for more than 10 days, the duplicated data and context will be removed as part of the overall removal of events and data.
                        if (logDatabase.IsActive || logDatabase.EndDate > DateTime.UtcNow.AddDays(-10.0))
                        {
                            // Example: an inactive database whose EndDate lies 8 days back in UTC
                            // passes the check; one that ended 12 days ago does not.
                            eventManager.DeleteDuplicatedDataAndContext(logDatabase, logAuditHelper);
                        }
                    }

                    _logger.LogInformation("Start deleting old events and data in the Log Database: {logDatabaseName}", logDatabase.DatabaseOnServerToString());
                    // Runs for every database whether or not any agents were found. An exception
                    // here skips the remaining steps for this database only.
                    eventManager.DeleteOldEventsAndData(logDatabase, logAuditHelper);
                    _logger.LogInformation("Successfully deleted old events and data from " + logDatabase.DatabaseOnServerToString());

                    // Stays empty unless agents exist and the database is active or ended within
                    // missingEventsDays. Example: with 14 days, an inactive database that ended 20
                    // days ago passes an empty list to the deletion below.
                    List<LastDateTimeForTracked> lastDateTimeForTrackedBiztalk = [];

                    // Only get BizTalk contexts for this active Log database, or for Log databases that are not active where the last event end date is within the last missing events days
                    if (hasBizTalkLogAgents && (logDatabase.IsActive || logDatabase.EndDate > DateTime.Now.AddDays(-missingEventsDays)))
                    {
                        // Get LastDateTime for BizTalk (tracked) from the cache for each BizTalk Log agent
                        foreach (LogAgent bizTalkLogAgent in bizTalkLogAgents)
                        {
                            string key = $"LastDateTimeForTracked_BizTalk_{bizTalkLogAgent.LogAgentValueId}";

                            // A missing cache entry gives null, and that agent is left out of the
                            // list.
                            LastDateTimeForTracked? latestEvent = _cache.Get<LastDateTimeForTracked>(key);

                            // Keeps the entry only when its earliest tracked time is later than
                            // the database start; a minimum three days after the start is kept,
                            // one before it is not.
                            if (latestEvent?.GetMinDateTime() is { } lastDateTime && lastDateTime > logDatabase.StartDate)
                            {
                                lastDateTimeForTrackedBiztalk.Add(latestEvent);
                            }
                        }
                    }

                    // Remove "no data or context" events after a week (only if the Log database start date is older than 7 days)
                    if (DateTime.Now.AddDays(-7) > logDatabase.StartDate)
                    {
                        _logger.LogInformation($"Start deleting old events with no data or context in the Log Database: '{logDatabase.DatabaseOnServerToString()}' as more than one week has passed since the creation of this Log database. Include BizTalk: {hasBizTalkLogAgents}, BizTalk Count: '{lastDateTimeForTrackedBiztalk?.Count}'");

                        // Receives the list collected above, which may be empty.
                        eventManager.DeleteOldEventsWithNoDataAndContext(logDatabase, logAuditHelper, lastDateTimeForTrackedBiztalk);
                        _logger.LogInformation("Successfully deleted old events with no data or context from " + logDatabase.DatabaseOnServerToString());
                    }
                    else
                    {
                        _logger.LogInformation($"Skipped deleting old events with no data or context in the Log Database: '{logDatabase.DatabaseOnServerToString()}' as less than one week has passed since the creation of this Log database. Include BizTalk: {hasBizTalkLogAgents}, BizTalk Count: '{lastDateTimeForTrackedBiztalk?.Count}'");
                    }

                    // Delete Log Audits older than the configured number of days
                    bool logAuditsShouldBeDeleted = logDatabase.StartDate < DateTime.UtcNow.AddDays(-daysToKeepLogAudits);

                    // Example: with daysToKeepLogAudits 30, a database that started 40 days ago
                    // goes to DeleteLogAudits, while one that started 20 days ago is skipped.
                    if (logAuditsShouldBeDeleted)
                    {
                        _logger.LogInformation($"Start deleting Log Audits older than {daysToKeepLogAudits} days from {logDatabase.DatabaseOnServerToString()}.");

                        int totalAuditsDeleted = messageDataManager.DeleteLogAudits(logDatabase, daysToKeepLogAudits, logAuditHelper, (Guid)logAuditHelper.CorrelationId);

                        _logger.LogInformation($"Successfully deleted old Log Audits. In total, the system removed {totalAuditsDeleted} entries from Log Database: '{logDatabase.DatabaseOnServerToString()}'.");
                    }
                }
                catch (Exception exception)
                {
                    // Covers every step without its own catch; the failure is audited through this
                    // database's own AuditManager.
                    string logOperation = "A problem occurred while performing cleanup on the Database: " + logDatabase?.DatabaseOnServerToString() + ".";
                    _logger.LogError(exception, logOperation);
                    auditManager.Save(logAuditHelper.CreateLog(logOperation + " Exception: " + exception.Message, LogAuditStatus.Failed, LogAuditLevel.Error));
                }
            });
        }
        catch (Exception exception)
        {
            // Reached for failures before the parallel loop and for exceptions that
            // Parallel.ForEach rethrows, such as a failing audit save inside a per-database catch
            // block.
            _logger.LogError(exception, "Error in CleanDatabaseBackgroundService");
        }
    }

    /// <summary>
    /// Every out value gets a default first, so callers receive usable values on every path. Only
    /// an exception while reading the interval or overdue parameter makes it return false; unusable
    /// values fall back to the defaults instead.
    /// </summary>
    private bool GetSystemParameters(
        out int cleanupIntervalMilliseconds,
        out bool databaseMaintenance,
        out int cleanupOverdueIntervalMilliseconds)
    {
        cleanupIntervalMilliseconds = DefaultCleanupIntervalMilliseconds;
        cleanupOverdueIntervalMilliseconds = DefaultCleanupOverdueIntervalMilliseconds;
        databaseMaintenance = true;

        try
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            SystemParameterManager systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

            SystemParameter cleanupIntervalParameter = systemParameterManager.GetByKey(SystemParameterKeys.CleanUpTimerInterval);
            // Null, non-numeric, zero or negative values become the defaults in
            // ParsePositiveMilliseconds.
            cleanupIntervalMilliseconds = ParseCleanupIntervalMilliseconds(cleanupIntervalParameter);
            cleanupOverdueIntervalMilliseconds = ParseCleanupOverdueIntervalMilliseconds(systemParameterManager.GetByKey(SystemParameterKeys.CleanUpOverdueInterval));

            try
            {
                SystemParameter databaseMaintenanceParameter = systemParameterManager.GetByKey(SystemParameterKeys.DatabaseMaintenance);
                // A failure here only disables maintenance for this tick and still returns true,
                // so a bad maintenance setting does not block cleanup.
                databaseMaintenance = ParseDatabaseMaintenanceEnabled(databaseMaintenanceParameter?.Value);
            }
            catch (Exception databaseMaintenanceSettingsException)
            {
                _logger.LogCritical(databaseMaintenanceSettingsException, "Failed to read SystemParameter " + SystemParameterKeys.DatabaseMaintenance + ". Database maintenance is disabled for this iteration; cleanup can continue.");
                databaseMaintenance = false;
            }

            return true;
        }
        catch (Exception exception)
        {
            _logger.LogCritical(exception, "Failed to read required SystemParameter " + SystemParameterKeys.CleanUpTimerInterval + ", skipping this cleanup/maintenance iteration, will retry on next run.");
            return false;
        }
    }

    /// <summary>
    /// Static variant that does no logging. A missing or empty maintenance value yields true, and
    /// malformed JSON yields false.
    /// </summary>
    public static (int CleanupIntervalMilliseconds, bool DatabaseMaintenance) ParseSystemParameters(SystemParameter? cleanupIntervalParam, SystemParameter? databaseMaintenanceParam)
    {
        int cleanupIntervalMilliseconds = ParseCleanupIntervalMilliseconds(cleanupIntervalParam);
        TryParseDatabaseMaintenanceEnabled(databaseMaintenanceParam?.Value, out bool databaseMaintenance);
        return (cleanupIntervalMilliseconds, databaseMaintenance);
    }

    private static int ParseCleanupIntervalMilliseconds(SystemParameter? cleanupIntervalParam)
    {
        return ParsePositiveMilliseconds(cleanupIntervalParam, DefaultCleanupIntervalMilliseconds);
    }

    public static int ParseCleanupOverdueIntervalMilliseconds(SystemParameter? cleanupOverdueIntervalParam)
    {
        return ParsePositiveMilliseconds(cleanupOverdueIntervalParam, DefaultCleanupOverdueIntervalMilliseconds);
    }

    /// <summary>
    /// Example: "600000" gives 600000, while "0", "-5", "abc" or a null parameter give the default.
    /// Numbers beyond int range fail TryParse and also give the default.
    /// </summary>
    private static int ParsePositiveMilliseconds(SystemParameter? parameter, int defaultMilliseconds)
    {
        if (parameter != null && int.TryParse(parameter.Value, out int value) && value > 0)
        {
            return value;
        }

        return defaultMilliseconds;
    }

    /// <summary>
    /// Logs when parsing fails and returns the false value that TryParseDatabaseMaintenanceEnabled
    /// assigns in that case.
    /// </summary>
    private bool ParseDatabaseMaintenanceEnabled(string? value)
    {
        if (!TryParseDatabaseMaintenanceEnabled(value, out bool enabled))
        {
            _logger.LogCritical("Failed to parse SystemParameter " + SystemParameterKeys.DatabaseMaintenance + ". Database maintenance is disabled for this iteration; cleanup can continue.");
        }

        return enabled;
    }

    /// <summary>
    /// Empty or missing settings mean enabled, and so does JSON that deserializes to null.
    /// Malformed JSON means disabled with a false result. Only JsonException is caught, so other
    /// exceptions reach the caller.
    /// </summary>
    private static bool TryParseDatabaseMaintenanceEnabled(string? value, out bool enabled)
    {
        enabled = true;

        if (string.IsNullOrWhiteSpace(value))
        {
            return true;
        }

        try
        {
            enabled = JsonConvert.DeserializeObject<DatabaseMaintenance>(value)?.Enabled ?? true;
            return true;
        }
        catch (JsonException)
        {
            enabled = false;
            return false;
        }
    }

    /// <summary>
    /// Reorganizes indexes on the log databases and shrinks the inactive ones, one database at a
    /// time, skipping databases found in an availability group. Unlike cleanup, a missing active
    /// database does not stop the run. Each step audits its own failure and continues with the next
    /// step or database.
    /// </summary>
    private async Task DoMaintenance()
    {
        try
        {
            SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

            LogAuditHelper logAuditHelper = new("Logging Service", "Database Cleanup Worker", null)
            {
                CorrelationId = correlationId
            };
            logAuditHelper.StartTimer();

            using IServiceScope scope = _serviceScopeFactory.CreateScope();

            LogDatabasesManager logDatabasesManager = scope.ServiceProvider.GetRequiredService<LogDatabasesManager>();
            AuditManager auditManager = scope.ServiceProvider.GetRequiredService<AuditManager>();

            LogDatabase? activeDatabase = logDatabasesManager.SelectActiveLogDatabase();
            List<LogDatabase> inactiveDatabases = logDatabasesManager.SelectAllNoneActive(false).OrderByDescending(lt => lt.StartDate).ToList();

            List<LogDatabase> allDatabases = [];

            if (activeDatabase != null)
            {
                activeDatabase.IsActive = true;
                allDatabases.Add(activeDatabase);
            }

            allDatabases.AddRange(inactiveDatabases);

            // Example: databases A and B give "('A', 'B')"; with no databases the text is empty.
            string databasesArePrefix = allDatabases.Any()
                ? "(" + string.Join(", ", allDatabases.Select(db => $"'{db.Database}'")) + ")"
                : string.Empty;

            string logOperation = allDatabases.Any()
                ? $"Start shrink of {allDatabases.Count} Log database(s); {databasesArePrefix}"
                : $"Start shrink of {allDatabases.Count} Log database(s)";

            auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Start, LogAuditLevel.Information));
            _logger.LogInformation(logOperation);

            long totalSavedSize = 0;
            SecretManager secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            // Shrink the Log databases sequentially; parallel offline shrink thrashed the disk more than it helped overall.
            ParallelOptions parallelOptions = new()
            {
                MaxDegreeOfParallelism = 1
            };

            Parallel.ForEach(allDatabases, parallelOptions, logDatabase =>
            {
                bool isAvailabilityGroup = false;

                // Servers named localhost or "." skip the availability group check and are treated
                // as standalone.
                if (!Strings.Compare(logDatabase.Server, "localhost", true) &&
                    !Strings.Compare(logDatabase.Server, ".", true))
                {
                    try
                    {
                        // Blocks on the async decrypt because the loop body is synchronous, and
                        // the decrypted string replaces the value on this object. If decrypting or
                        // querying fails, the database is treated as not being in a group and
                        // maintenance still proceeds.
                        logDatabase.ConnectionString = TryDecryptConnectionString(logDatabase, secretManager).GetAwaiter().GetResult();
                        MicrosoftSqlServerManager msSqlManager = new(logDatabase.ConnectionString);
                        isAvailabilityGroup = msSqlManager.GetAvailabilityGroup() != null;
                    }
                    catch (Exception exception)
                    {
                        logOperation = "Unable to get information about the availability group for database '" + logDatabase.Database + "' on server: " + logDatabase.Server;
                        auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));
                        _logger.LogError(exception, logOperation);
                    }
                }

                if (!isAvailabilityGroup)
                {
                    using IServiceScope innerScope = _serviceScopeFactory.CreateScope();
                    LogDatabasesManager innerLogDatabasesManager = innerScope.ServiceProvider.GetRequiredService<LogDatabasesManager>();

                    try
                    {
                        // Reorganizing is attempted only when the index report returns entries. A
                        // failure of the report is audited, and the shrink below still runs.
                        List<Gallerel.Libraries.Model.Api.v4.LogDatabaseReport.LogDatabaseReportIndex> indexes = innerLogDatabasesManager.LogDatabaseReport_Indexes(logDatabase);

                        if (indexes.Count > 0)
                        {
                            _logger.LogDebug("Maintenance: Reorganize index of Log " + logDatabase.DatabaseOnServerToString());

                            try
                            {
                                int numberOfIndexesChanged = innerLogDatabasesManager.IndexesReorganize(logDatabase);

                                if (numberOfIndexesChanged > 0)
                                {
                                    logOperation = $"Reorganized of {logDatabase.DatabaseOnServerToString()} changed {numberOfIndexesChanged} indexes to increase performance";
                                    auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Information));
                                    _logger.LogInformation(logOperation);
                                }
                            }
                            catch (Exception exception)
                            {
                                logOperation = "Exception occurred during reorganize of indexes on Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                                auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));
                                _logger.LogError(exception, logOperation);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        logOperation = "Exception occurred during reorganize of Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                        auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));
                        _logger.LogError(exception, logOperation);
                    }

                    // Shrink only inactive/archive databases
                    if (!logDatabase.IsActive)
                    {
                        try
                        {
                            // Size is measured before and after the shrink. Example: 5000 MB
                            // before and 3200 MB after gives 1800 MB saved. A negative difference
                            // is still added to the total through Interlocked, but it is not
                            // audited.
                            int sizeBefore = innerLogDatabasesManager.SizeInMegabyte(logDatabase);
                            innerLogDatabasesManager.Shrink(logDatabase);
                            int sizeAfter = innerLogDatabasesManager.SizeInMegabyte(logDatabase);

                            int savedSize = sizeBefore - sizeAfter;
                            Interlocked.Add(ref totalSavedSize, savedSize);

                            if (savedSize > 0)
                            {
                                logOperation = $"Shrink of {logDatabase.DatabaseOnServerToString()} saved {savedSize} MB";
                                auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Information));
                                _logger.LogInformation(logOperation);
                            }
                        }
                        catch (Exception exception)
                        {
                            logOperation = "Exception occurred during shrink of Log " + logDatabase.DatabaseOnServerToString() + ", Error: " + exception.Message;
                            auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));
                            _logger.LogError(exception, logOperation);
                        }
                    }
                }
                else
                {
                    _logger.LogDebug("Maintenance: Skip shrink for Always On databases, Log " + logDatabase.DatabaseOnServerToString());
                }
            });

            // The saved total appears in the message only when it is positive.
            logOperation = totalSavedSize > 0
                ? $"Completed shrink of Log databases {databasesArePrefix}, saved a total disk space of {totalSavedSize} MB"
                : "Completed shrink of Log databases " + databasesArePrefix;

            auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Success, LogAuditLevel.Information));
            _logger.LogInformation(logOperation);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in MaintenanceBackgroundService");
        }
    }

    /// <summary>
    /// Logs which database failed and rethrows, so the caller's catch decides how to continue.
    /// </summary>
    private async Task<string> TryDecryptConnectionString(LogDatabase logDatabase, SecretManager secretManager)
    {
        try
        {
            string decryptedConnectionString = await secretManager.DecryptAsync(logDatabase.ConnectionString);
            return decryptedConnectionString;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to decrypt the connection string for log database: '{Database}' on server: '{Server}'", logDatabase.Database, logDatabase.Server);
            throw;
        }
    }

    /// <summary>
    /// Fixed period that does not depend on settings; cleanup intervals shorter than this take
    /// effect only at the next 10-minute tick.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(LoggingServiceSettingsModel settings)
    {
        // Checks every 10 minutes (time windows are handled inside DoWorkAsync)
        return TimeSpan.FromMinutes(10);
    }

    /// <summary>
    /// Stores the new settings in the base class field. The period and the job parameters above do
    /// not depend on them.
    /// </summary>
    protected override Task SettingsUpdated(LoggingServiceSettingsModel settings, CancellationToken stoppingToken)
    {
        _settingsModel = settings;
        return Task.CompletedTask;
    }
}
