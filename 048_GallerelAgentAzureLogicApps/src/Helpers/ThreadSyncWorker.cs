/*
 * Works through the workflow runs handed out by a shared ThreadSyncHelper, one at a time on the
 * calling thread, and turns each into log events for a Log API. For each run StartSyncEvents locks
 * it, builds an Azure manager for Consumption or Standard Logic Apps, unpacks the stored Event Hub
 * records and checks them against the regex filters. Only when a filter or trigger setting matches
 * does it fetch the run details, build trigger and action events and post them one by one. Every
 * outcome is written back through UpdateIsLogged: logged and OK, ignored, or an error flag with a
 * retry count taken from the run's previous status. Each worker owns its cache and data access
 * object, while the helper supplies the queue, subscription, filter settings, Azure connection and
 * shared counters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Gallerel.Libraries.Common.Cache;
using System.Text;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;
using Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using LazyCache;
using log4net;
using Newtonsoft.Json;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using static Gallerel.Agent.AzureLogicApps.Extensions.ContextExtension;
using static Gallerel.Agent.AzureLogicApps.Extensions.HelperExtensions;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Polly;

namespace Gallerel.Agent.AzureLogicApps.Helpers;

/// <summary>
/// A worker holds per-instance state (cache, database access and logger) and is driven only through
/// StartSyncEvents. The other public and private methods are steps of that loop and expect the
/// objects it builds, such as a WorkflowRun already fetched and the LogicAppsManager that fits the
/// workflow type.
/// </summary>
public class ThreadSyncWorker : ValidationHelper
{
    #region Private fields

    private const string MESSAGETYPE_LOGICAPPS = "Logic Apps";
    private const string MESSAGETYPE_RUN = "Logic Apps Run";
    private const string MESSAGETYPE_TRIGGGER = "Logic Apps Trigger";
    private const string MESSAGETYPE_ACTION = "Logic Apps Action";

    /// <summary>
    /// Supplies the monitor database connection string, the debug output switch and the culture
    /// used to format tracked DateTime values.
    /// </summary>
    private readonly ExtendedServiceSettings _settings;
    /// <summary>
    /// Shared with other workers. It is the source of runs to process, the subscription and log
    /// agent id, the filter settings, the Azure API connection and the run, error and event
    /// counters.
    /// </summary>
    private readonly ThreadSyncHelper _threadSyncHelper;
    /// <summary>
    /// Holds fetched WorkflowRun details for five minutes under keys built from the run's names and
    /// database id.
    /// </summary>
    private readonly IAppCache _cache;
    private readonly ILog _log;

    /// <summary>
    /// Every status update for a run goes through this one instance, created once in the
    /// constructor from the monitor connection string.
    /// </summary>
    private readonly WorkflowRunsDataAccess workflowRunsDataAccess;

    #endregion

    #region Constructor

    public ThreadSyncWorker(ref ExtendedServiceSettings settings, ThreadSyncHelper threadSyncHelper, string name)
    {
        _settings = settings;
        _threadSyncHelper = threadSyncHelper;
        // The same name is used for the log4net logger and for the named cache taken from
        // CacheManager. Workers built with different names therefore write to different loggers
        // and do not share cached runs.
        _log = LogManager.GetLogger(name);

        // We need to re-use the same DataAccess / Connection per thread :-/
        workflowRunsDataAccess = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);

        // See above from where we get name of the memory cache instance. This is to make sure that each ThreadSyncWorker get their own separate instance :-)
        // Helps with concurrency issues.
        _cache = new CachingService(CacheManager.Instance.GetCache(name));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Fetches a Consumption run through lam, with results cached for five minutes. The key is
    /// "dbWorkflowRun_{AzureName}_{WorkflowRunId}", so a run seen again within that time is served
    /// from the cache without an Azure call.
    /// </summary>
    public WorkflowRun GetConsumptionWorkFlowRunDetails(DbWorkflowRun dbWorkflowRun, LogicAppsManager lam)
    {
        WorkflowRun workflowRun;

        try
        {
            // Retries only ApiResponseException, waiting 1, 3 and 6 seconds. That allows up to
            // four calls to GetWorkflowRun and about 10 seconds of waiting before the last
            // exception escapes.
            var policy = Policy
                .Handle<ApiResponseException>()
                .WaitAndRetry(new List<TimeSpan>()
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(6)
                });

            // The expiry is absolute, five minutes after the first request, not renewed on each
            // hit. The retry policy runs inside the factory, so it only runs on a cache miss.
            workflowRun = _cache.GetOrAdd(
                                    $"dbWorkflowRun_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}",
                                    () => policy.Execute(() => lam.GetWorkflowRun(dbWorkflowRun.Workflow.AzureName, dbWorkflowRun.AzureName, true)),
                                    DateTimeOffset.Now.AddMinutes(5));

            LogDebug($"Get Workflow Run details. Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, RG-ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}");
        }
        catch (ApiResponseException)
        {
            // The removed key must match the GetOrAdd key character for character. The exception
            // is then rethrown unchanged so GetWorkFlowRunOnFilterMatch can still read its HTTP
            // status.
            _cache.Remove($"dbWorkflowRun_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}");

            _log.Error($"There is a problem to get the Workflow run details. Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, RG - ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}, StartTime: {dbWorkflowRun.StartTime}");
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure, such as a null Workflow or ResourceGroup on the run, also removes
            // the cached entry and is rethrown to the caller after logging.
            _cache.Remove($"dbWorkflowRun_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}");

            _log.Error($"There is a problem to get the Workflow run details. Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, RG - ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}, StartTime: {dbWorkflowRun.StartTime}", ex);
            throw;
        }

        return workflowRun;
    }

    /// <summary>
    /// Standard counterpart of GetConsumptionWorkFlowRunDetails. The workflow's WebSiteName is
    /// added both to the cache key and to the request, so runs from different Standard sites get
    /// different keys.
    /// </summary>
    private WorkflowRun GetStandardWorkFlowRunDetails(DbWorkflowRun dbWorkflowRun, LogicAppsManagerStandard lams)
    {
        WorkflowRun workflowRun;

        try
        {
            var policy = Policy
                .Handle<ApiResponseException>()
                .WaitAndRetry(new List<TimeSpan>()
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(6)
                });

            workflowRun = _cache.GetOrAdd(
                                    $"dbWorkflowRun_{dbWorkflowRun.Workflow.WebSiteName}_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}",
                                    () => policy.Execute(() => lams.GetWorkflowRun(dbWorkflowRun.Workflow.WebSiteName, dbWorkflowRun.Workflow.AzureName, dbWorkflowRun.AzureName, true)),
                                    DateTimeOffset.Now.AddMinutes(5));

            LogDebug($"Get Workflow Run details. Web Site Name: {dbWorkflowRun.Workflow.WebSiteName}, Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName},RG-ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}");
        }
        catch(ApiResponseException ex)
        {
            _log.Error($"There is a problem to get the Workflow run details. Web Site Name: {dbWorkflowRun.Workflow.WebSiteName}, Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, RG - ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}", ex);
            // Same key as the GetOrAdd above. Logging first and removing second makes no
            // difference here, because both steps run before the rethrow.
            _cache.Remove($"dbWorkflowRun_{dbWorkflowRun.Workflow.WebSiteName}_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}");
            throw;
        }
        catch(Exception ex) 
        {
            _cache.Remove($"dbWorkflowRun_{dbWorkflowRun.Workflow.WebSiteName}_{dbWorkflowRun.AzureName}_{dbWorkflowRun.WorkflowRunId}");
            _log.Error($"Failed to get Workflow run details. Site Name: {dbWorkflowRun.Workflow.WebSiteName}, Logic Apps: {dbWorkflowRun.Workflow.AzureName}, Run: {dbWorkflowRun.AzureName}, RG - AzureName: {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, RG - ID: {dbWorkflowRun.Workflow.ResourceGroup.ResourceGroupId}", ex);
            throw;
        }

        return workflowRun;
    }

    /// <summary>
    /// Builds the events for one run in a fixed order: trigger In, trigger Out, then for each
    /// matching action its In and Out events, either per repetition or once for the action. The
    /// returned list order is the order LogEventsForRun posts them and numbers them with
    /// EventNumber.
    /// </summary>
    public List<LogEvent> CreateLogEventsForRunByFilter(WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun, Stopwatch sw, LogicAppsManager lam, LogicAppsManagerStandard lams, LogSettingsBase logSettingsToUse)
    {
        var logEvents = new List<LogEvent>();
        var logEventCorrelation = new LogEventCorrelation();

        // At this point sw still counts from the restart in StartSyncEvents, so this reports the
        // time spent creating managers, reading filters and fetching the run. The restart then
        // times the action work.
        LogDebug($"SyncEvents: Trigger, {sw.ElapsedMilliseconds} milliseconds");
        sw.Restart();

        // A trigger event is built only if its direction has at least one of the body or
        // properties flags set. For example, with only LogOutputBody set, the list starts with the
        // Out event alone.
        if (logSettingsToUse.TriggerSetting.LogInputBody || logSettingsToUse.TriggerSetting.LogInputProperties)
            logEvents.Add(CreateLogEventTriggerStart(_threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, logEventCorrelation, logSettingsToUse.TriggerSetting));

        if (logSettingsToUse.TriggerSetting.LogOutputBody || logSettingsToUse.TriggerSetting.LogOutputProperties)
            logEvents.Add(CreateLogEventTriggerEnd(_threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, logEventCorrelation, logSettingsToUse.TriggerSetting));

        // The trigger events and the non-repeating action events share logEventCorrelation.
        // Resetting after the triggers and after each action makes every action pair start its
        // SequenceNo count again.
        logEventCorrelation.ResetSequenceNumber();

        // Must be computed before the default setting is added below. After that Add the count
        // would be 1 and this flag could never be true.
        var eventsToLogIfNoMatchingActions = logSettingsToUse.ActionsSettings.Count == 0;

        // True when any configured setting, enabled or not, asks for some input or output data. If
        // every setting has all four flags off, no action events are built at all.
        var dynamicActionFilterFound = logSettingsToUse.ActionsSettings
            .Any(s => s.LogInputBody || s.LogOutputBody || s.LogInputProperties || s.LogOutputProperties);

        // With no action settings, one enabled setting with all four flags on is added to the list
        // of the object passed in. The per-action checks then have something to accept.
        if (logSettingsToUse.ActionsSettings.Count == 0)
            logSettingsToUse.ActionsSettings.Add(new LogSettingsBase.ActionFilterSetting() { Enabled = true, LogInputBody = true, LogInputProperties = true, LogOutputBody = true, LogOutputProperties = true });

        // Go through all the rehydrated Actions for the selected WorkflowRun and create possible LogEvents for Start and End (if applicable)
        if (eventsToLogIfNoMatchingActions || dynamicActionFilterFound)
        {
            LogDebug($"Iterate Actions for workflowRun {workflowRun.Id}");

            sw.Restart();
            
            // Retry policy for repetition requests only: ApiResponseException is retried after 1,
            // 3 and 6 seconds.
            var policy = Policy
                    .Handle<ApiResponseException>()
                    .WaitAndRetry(new List<TimeSpan>()
                    {
                        TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(3),
                        TimeSpan.FromSeconds(6)
                    });

            if (workflowRun.Properties != null && workflowRun.Properties.Actions != null)
            {
                LogDebug($"Iterate Actions. Number of Actions: {workflowRun.Properties.Actions.Count}, Time elapsed: {sw.ElapsedMilliseconds} milliseconds");

                // An action is used only if its Status is not exactly "Skipped" and its name, with
                // underscores replaced by spaces, passes EvaluateRegex. The patterns tested are
                // the ActionFilters of every setting together, not of one setting. The
                // per-direction choice is made later in CreateLogEventActionStart and
                // CreateLogEventActionEnd.
                foreach (KeyValuePair<string, WorkflowRunActionProperties> action in workflowRun.Properties.Actions.Where(ab => ab.Value.Status != "Skipped").Where(a => EvaluateRegex(a.Key.ReplaceUnderscoreWithWhiteSpace(), logSettingsToUse.ActionsSettings.SelectMany(f => f.ActionFilters.Select(fx => fx.Filter)).ToList())))
                {
                    // A non-null RepetitionCount marks an action that ran more than once, for
                    // example inside a loop. Its events come from the repetitions list fetched
                    // from Azure, not from the action summary.
                    if (action.Value.RepetitionCount != null)
                    {
                        List<WorkflowRunActionRepetition> workflowRunActionsRepetitions = null;

                        // Same Consumption or Standard test as in CreateLogicAppsManagers, so only
                        // the manager that was actually created is ever called here.
                        if (string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow.WebSiteName))
                            workflowRunActionsRepetitions = policy.Execute(() => lam.GetWorkflowRunActionsRepetitions(dbWorkflowRun.Workflow.AzureName, dbWorkflowRun.AzureName, action.Key));
                        else
                            // Standard
                            workflowRunActionsRepetitions = policy.Execute(() => lams.GetWorkflowRunActionsRepetitions(dbWorkflowRun.Workflow.WebSiteName, dbWorkflowRun.Workflow.AzureName, dbWorkflowRun.AzureName, action.Key));

                        // With Repetitions1stLevel set, only the first repetition returned is
                        // kept. Take(1) gives an empty list when there are none.
                        if (logSettingsToUse.Repetitions1stLevel)
                            workflowRunActionsRepetitions = workflowRunActionsRepetitions.Take(1).ToList();

                        // A new correlation for each repeated action, so its repetitions are
                        // numbered apart from the run-level sequence.
                        var logEventCorrelationRepetition = new LogEventCorrelation();

                        foreach (WorkflowRunActionRepetition repetition in workflowRunActionsRepetitions)
                        {
                            // A skipped repetition produces no events and leaves the sequence
                            // number as it is.
                            if (Gallerel.Libraries.Common.Generic.Strings.Compare(repetition.Properties.Status, "Skipped"))
                                continue;

                            // logDateTimeStart comes back as the start event's time, or
                            // DateTimeOffset.MinValue when no start event was built. The end event
                            // uses it as a fallback time.
                            CreateLogEventActionStart(logEvents, _threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, action, repetition, logEventCorrelationRepetition, out DateTimeOffset logDateTimeStart, logSettingsToUse.ActionsSettings);

                            // An end event is attempted when either the repetition or the action
                            // has an OutputsLink. If only the action has one, the end event's body
                            // link is the repetition's null link, and GetBodyFromLink returns null
                            // for it.
                            if (repetition.Properties.OutputsLink != null || action.Value.OutputsLink != null)
                                CreateLogEventActionEnd(logEvents, _threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, action, repetition, logEventCorrelationRepetition, logDateTimeStart, logSettingsToUse.ActionsSettings);

                            // Each repetition's In and Out pair is numbered from the start of the
                            // sequence again.
                            logEventCorrelationRepetition.ResetSequenceNumber();
                        }
                    }
                    else
                    {
                        // Non-repeating actions use the run-level correlation, whose sequence was
                        // reset after the trigger events.
                        CreateLogEventActionStart(logEvents, _threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, action, null, logEventCorrelation, out DateTimeOffset logDateTimeStart, logSettingsToUse.ActionsSettings);

                        if (action.Value.OutputsLink != null)
                            CreateLogEventActionEnd(logEvents, _threadSyncHelper.Subscription.Log.LogAgentId, workflowRun, dbWorkflowRun, action, null, logEventCorrelation, logDateTimeStart, logSettingsToUse.ActionsSettings);

                        logEventCorrelation.ResetSequenceNumber();
                    }
                }

                LogDebug($"Done iterating Actions. Time elapsed: {sw.ElapsedMilliseconds} milliseconds");
            }
        }

        return logEvents;
    }

    /// <summary>
    /// Decides whether a run is worth fetching at all. It matches the stored Event Hub records
    /// against the filters and, on a match or when any trigger flag is set, returns the run details
    /// from Azure. Otherwise it marks the run as ignored in the database and returns null, which
    /// StartSyncEvents counts as a finished run.
    /// </summary>
    private WorkflowRun GetWorkFlowRunOnFilterMatch(DbWorkflowRun dbWorkflowRun, LogSettingsBase logSettings, List<WorkflowRuntimeLog> records, LogicAppsManager lam, LogicAppsManagerStandard lams)
    {
        try
        {
            // Patterns from every setting's ActionFilters together. Each record's ResourceId is
            // tested after its underscores are replaced by spaces, the same treatment the action
            // names get later.
            var actionFilter = logSettings.ActionsSettings.SelectMany(f => f.ActionFilters.Select(fx => fx.Filter)).ToList();

            var actionMatches = records.Any(r => EvaluateRegex(r.ResourceId.ReplaceUnderscoreWithWhiteSpace(), actionFilter));

            var trackedPropertiesFilter = logSettings.ActionsSettings.SelectMany(f => f.TrackedPropertiesFilters.Select(fx => fx.Filter)).ToList();

            // Records with no Properties or no TrackedProperties are skipped here, not treated as
            // a failure. One matching record is enough.
            var trackedPropertiesMatches = records.Any(r => r.Properties != null && r.Properties.TrackedProperties != null && EvaluateRegex(r.Properties.TrackedProperties, trackedPropertiesFilter));

            // Any trigger flag forces the fetch even when no action or tracked property matched,
            // because trigger events need the run details.
            if (actionMatches || trackedPropertiesMatches || logSettings.TriggerSetting.LogInputBody || logSettings.TriggerSetting.LogOutputBody || logSettings.TriggerSetting.LogInputProperties || logSettings.TriggerSetting.LogOutputProperties)
            {

                // Logic Apps Consumption
                if (string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow.WebSiteName))
                    return GetConsumptionWorkFlowRunDetails(dbWorkflowRun, lam);
                else
                    // Logic Apps Standard
                    return GetStandardWorkFlowRunDetails(dbWorkflowRun, lams);
            }
            else
            {
                // This text is stored with the run's status, so the database shows which of the
                // six conditions were all false.
                var msg = "This Workflow run was not logged since there were no matching filters:" +
                    $"actionMatches '{actionMatches}'," +
                    $"trackedPropertiesMatches '{trackedPropertiesMatches}', " +
                    $"LogInputBody '{logSettings.TriggerSetting.LogInputBody}'," +
                    $"LogOutputBody '{logSettings.TriggerSetting.LogOutputBody}'," +
                    $"LogInputProperties '{logSettings.TriggerSetting.LogInputProperties}'," +
                    $"LogOutputProperties '{logSettings.TriggerSetting.LogOutputProperties}' to include it";

                // Unlike the Azure calls, this database update is retried on SqlException, after
                // 1, 3 and 6 seconds. Any other exception, or a fourth SqlException, leaves this
                // method.
                var policy = Policy
                 .Handle<SqlException>()
                 .WaitAndRetry(new List<TimeSpan>()
                 {
                            TimeSpan.FromSeconds(1),
                            TimeSpan.FromSeconds(3),
                            TimeSpan.FromSeconds(6)
                 });

                policy.Execute(() =>
                {
                    // Stores logged = false with LoggingStatus.Ignore. The existing
                    // LoggedEventHubRecordsCount is passed back as it was.
                    workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Ignore, msg);
                });

                LogDebug($"RunId: {dbWorkflowRun.AzureName}. " + msg);
                return null;
            }
        }
        catch (ApiResponseException apiException)
        {
            // Only a 404 is handled here. The run is marked with the Error, Gallerel and Ignore
            // flags and null is returned. Every other API error propagates to StartSyncEvents,
            // which stores it with the Azure flag and an error count.
            if (apiException.Response == null || apiException.Response.StatusCode != HttpStatusCode.NotFound)
                throw;

            // Reached only for a 404 from the details fetch. The run is logged at Fatal level and
            // then marked so that it will not be processed again.
            var msg = $"Run Not found in Azure. WorkflowRunId: '{dbWorkflowRun.WorkflowRunId}', Name: {dbWorkflowRun.Workflow.Name}. Can no longer process historical log entries. Updating the state to never retry the operation again...";
            _log.Fatal(msg, apiException);
            var logStatus = LoggingStatus.Ignore;

            // Combines Error, Gallerel and Ignore. No retry count from GetErrorCount is added,
            // unlike the other error paths. This update is not wrapped in the SQL retry policy.
            workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Error | LoggingStatus.Gallerel | logStatus, "The Workflow Run was not found in Azure at the time of Log processing and will never try again");
            return null;
        }
    }

    /// <summary>
    /// Runs until TryGetNextWorkflowRun returns false. Each run is handled inside its own try, so
    /// an API or processing failure updates that run's status and moves on to the next run. Ignored
    /// and logged runs add to the run count, and failed runs add to the error count instead.
    /// </summary>
    internal void StartSyncEvents()
    {
        try
        {
            // One stopwatch is reused for every run. It is restarted per run and again inside
            // CreateLogEventsForRunByFilter, so the time logged after event creation covers only
            // the action phase.
            var sw = new Stopwatch();

            while (_threadSyncHelper.TryGetNextWorkflowRun(out DbWorkflowRun dbWorkflowRun))
            {
                // A run whose Lock returns false is skipped with a warning. Its status is not
                // touched and no counter changes.
                if (dbWorkflowRun.Lock())
                {
                    try
                    {
                        sw.Restart();

                        // Exactly one of lam and lams is non-null after this call. The helper
                        // methods below pick the one they need by the same WebSiteName test.
                        CreateLogicAppsManagers(sw, dbWorkflowRun, out LogicAppsManager lam, out LogicAppsManagerStandard lams);

                        // The filter settings are chosen by the resource group's Azure name and
                        // the run's status. A run with a different status can therefore get
                        // different filters.
                        LogSettingsBase logSettings = _threadSyncHelper.GetFilterConfiguration(dbWorkflowRun.Workflow.ResourceGroup.AzureName, dbWorkflowRun.Status);

                        var records = DeserializeEventHubRecords(dbWorkflowRun);

                        WorkflowRun workflowRun = GetWorkFlowRunOnFilterMatch(dbWorkflowRun, logSettings, records, lam, lams);

                        // Null means the run was ignored or not found in Azure, and its database
                        // status is already updated. It still counts as a processed run, and no
                        // events are built or posted.
                        if (workflowRun == null)
                        {
                            _threadSyncHelper.IncrementRunCount();
                            continue;
                        }

                        var logEvents = CreateLogEventsForRunByFilter(workflowRun, dbWorkflowRun, sw, lam, lams, logSettings);

                        _log.Info($"RunId: '{dbWorkflowRun.AzureName}', Time spend fetching from Azure StartSyncEvents {sw.Elapsed.TotalMilliseconds} (ms). #EventHubRecordsCount: {dbWorkflowRun.EventHubRecordsCount}, #EventHubRecordsCountToLog: {dbWorkflowRun.EventHubRecordsCountToLog}, #LogEvents: {logEvents.Count}");

                        // Posting and the final status update happen here. Failures of single
                        // posts are handled inside LogEventsForRun and do not reach the catch
                        // blocks below.
                        LogEventsForRun(logEvents, dbWorkflowRun);

                        _threadSyncHelper.IncrementRunCount();
                    }
                    catch (ApiResponseException ex)
                    {
                        // Azure API failures that got past the 404 check or the retries end up
                        // here. They are stored with the Azure flag and the next retry count.
                        _threadSyncHelper.IncrementErrorCount();

                        // Response may be null on the exception, so both the body and the message
                        // text use null-conditional access and may come out empty.
                        var responseBody = ex.Response?.Body;

                        var msg = $"Event could not be logged API Response Error from Azure, Error: {ex.Response?.Exception?.Message}, Body: {responseBody}";

                        _log.Error(msg, ex);

                        // Takes the retry count from the status the run had when it was loaded.
                        // For example, a run that had Error with Count1 is stored with Count2.
                        var logStatus = GetErrorCount(dbWorkflowRun);

                        workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Error | LoggingStatus.Azure | logStatus, msg);
                    }
                    catch (Exception ex)
                    {
                        // Covers every other failure in this run's processing, including the
                        // exceptions thrown by GetBodyFromLink. The status gets Error plus the
                        // retry count, without the Azure or Gallerel flag.
                        _threadSyncHelper.IncrementErrorCount();

                        var logStatus = GetErrorCount(dbWorkflowRun);

                        var msg = $"There is a problem processing the dbWorkflowrun {dbWorkflowRun.AzureName}. Error: {ex.Message}";

                        _log.Error(msg, ex);
                        workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Error | logStatus, msg);
                    }
                }
                else
                    _log.Warn("ThreadSyncWorker: The run was locked by another thread");
            }
        }
        catch (Exception ex)
        {
            // Reached when an exception escapes outside the per-run try, for example from
            // TryGetNextWorkflowRun, Lock or an UpdateIsLogged call inside a catch block. It ends
            // this worker's loop and leaves the remaining runs to other workers or later calls.
            _threadSyncHelper.IncrementErrorCount();

            _log.Error("There is a problem to synchronize events", ex);
        }
    }

    /// <summary>
    /// The stored EventHubRecords value is compressed, and EventsToDatabaseHelper unpacks it into
    /// runtime log records for the filter match.
    /// </summary>
    private static List<WorkflowRuntimeLog> DeserializeEventHubRecords(DbWorkflowRun dbWorkflowRun)
    {
        return EventsToDatabaseHelper.DeserializeCompressed<List<WorkflowRuntimeLog>>(dbWorkflowRun.EventHubRecords);
    }

    /// <summary>
    /// A blank or whitespace WebSiteName means a Consumption Logic App, and any other value a
    /// Standard app hosted on that site. Both managers are given the subscription's Azure id as a
    /// string, the resource group name and the subscription name.
    /// </summary>
    private void CreateLogicAppsManagers(Stopwatch sw, DbWorkflowRun dbWorkflowRun, out LogicAppsManager lam, out LogicAppsManagerStandard lams)
    {
        IAzureApiConnection azureApiConnection = _threadSyncHelper.azureApiConnection;

        lam = null;
        lams = null;
        DbSubscription dbSubscription = dbWorkflowRun.Workflow.ResourceGroup.Subscription;

        if (string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow.WebSiteName))
            // Create Logic Apps Manager
            lam = new LogicAppsManager(azureApiConnection, dbSubscription.AzureId.ToString(), dbWorkflowRun.Workflow.ResourceGroup.AzureName, dbSubscription.AzureName);
        else
            // Create Logic Apps Manager Standard instance - Need to be used with care since this is a preview API :-/
            lams = new LogicAppsManagerStandard(azureApiConnection, dbSubscription.AzureId.ToString(), dbWorkflowRun.Workflow.ResourceGroup.AzureName, dbSubscription.AzureName);

        LogDebug($"LogicAppsManager created for: {dbWorkflowRun.Workflow.ResourceGroup.Subscription.AzureId}, {dbWorkflowRun.Workflow.ResourceGroup.AzureName}, {dbSubscription.AzureName}, Took: {sw.ElapsedMilliseconds} milliseconds");
    }

    /// <summary>
    /// Posts the events in list order through a new LogApiConnectionManager created for this run. A
    /// failed post does not stop the loop: the following events are still posted and counted.
    /// </summary>
    private void LogEventsForRun(List<LogEvent> logEvents, DbWorkflowRun dbWorkflowRun)
    {
        var logApi = new LogApiConnectionManager(_threadSyncHelper.Subscription.Log.LogAPI);

        var sw = new Stopwatch();
        sw.Start();

        var i = 1;
        var failed = false;
        foreach (var logEvent in logEvents)
        {
            // EventNumber is 1-based in list order. The catch below stores the current number, so
            // a failure on event 3 of 5 stores 3 and "Index[3/5]".
            logEvent.EventNumber = i++;

            try
            {
                // TryLogEvent throws on an HTTP error or a non-OK receipt, so the event count
                // grows only for events the Log API accepted.
                TryLogEvent(logApi, logEvent);
                _threadSyncHelper.IncrementEventCount();
            }
            catch(Exception ex) 
            {
                _log.Error("StartSyncEvents: Error during transfer / logging of event to the LogAPI", ex);
                failed = true;

                // Every failed event writes its own error status, so the last failure wins. For
                // example, if events 2 and 4 of 5 fail, the stored count is 4 with "Index[4/5]".
                // The retry count is the same for all of them, because dbWorkflowRun itself is not
                // changed by these updates.
                var logStatus = GetErrorCount(dbWorkflowRun);
                workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, false, (int)logEvent.EventNumber, LoggingStatus.Error | LoggingStatus.Gallerel | logStatus, $"Error during transfer / logging of event to the LogAPI. Index[{logEvent.EventNumber}/{logEvents.Count}]");
            }
        }

        _log.Info($"ClientTrackingId: '{dbWorkflowRun.ClientTrackingId}'. Time spend in LogEventsForRun {sw.Elapsed.TotalMilliseconds} (ms). #Log Events: {logEvents.Count}");

        // This runs after the loop only when no post failed, so an error update made for a failed
        // event is kept. The run then ends as logged, with LoggingStatus.OK
        // and the full event count.
        if (!failed)
            workflowRunsDataAccess.UpdateIsLogged(dbWorkflowRun.WorkflowRunId, true, logEvents.Count, LoggingStatus.OK, null);
    }

    /// <summary>
    /// Turns the run's previous status into the next retry count flag. Without an Error flag the
    /// result is Count1. With Error and Count1 it is Count2, and with Error and Count2 it is
    /// Count3. With Error but neither flag it stays Count1.
    /// </summary>
    private static LoggingStatus GetErrorCount(DbWorkflowRun dbWorkflowRun)
    {
        var logStatus = LoggingStatus.Count1;
        if (dbWorkflowRun.LoggingStatus.HasFlag(LoggingStatus.Error))
        {
            if (dbWorkflowRun.LoggingStatus.HasFlag(LoggingStatus.Count2))
                logStatus = LoggingStatus.Count3;
            else if (dbWorkflowRun.LoggingStatus.HasFlag(LoggingStatus.Count1))
                logStatus = LoggingStatus.Count2;
        }

        return logStatus;
    }

    /// <summary>
    /// Builds the incoming trigger event. Context is attached only when LogInputProperties is set,
    /// and then holds the trigger fields merged with the run fields. A body is fetched only when
    /// LogInputBody is set. With only the body flag set, the event has a null Context.
    /// </summary>
    private LogEvent CreateLogEventTriggerStart(int logAgentId, WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun, LogEventCorrelation logEventCorrelation, LogSettingsBase.TrackingSettings triggerSettings)
    {
        Dictionary<string, string> context = null;

        if (triggerSettings.LogInputProperties)
        {
            context = CreateTriggerContext(workflowRun);

            // Add Workflow Run information
            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        var logEvent = CreateTriggerDefaultEvent(logAgentId, dbWorkflowRun, workflowRun, logEventCorrelation, LogEventEventDirection.Incoming, context, true);

        // Both trigger events take their activity id from the correlation's trigger id, so the In
        // and Out events of one trigger share that id.
        logEvent.ServiceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
        logEvent.LogText = "";
        logEvent.ProcessingModuleType = "Microsoft.Logic/workflows/triggers";
        // The message type name ends in /In here and /Out in the end event. That suffix is what
        // tells the two trigger events apart for a Log API consumer.
        logEvent.OriginalMessageTypeName = $"Logic Apps Trigger - {dbWorkflowRun.Workflow.AzureName}/{workflowRun.Properties.Trigger.Name}/In";
        logEvent.ProcessingModuleName = workflowRun.Properties.Trigger.Name;

        if (triggerSettings.LogInputBody)
        {
            logEvent.Body = GetBodyFromLink(dbWorkflowRun, workflowRun.Properties.Trigger.InputsLink);
        }

        return logEvent;
    }

    /// <summary>
    /// Mirror of CreateLogEventTriggerStart for the outgoing side. It is gated by the output flags
    /// and reads the trigger's OutputsLink. Its fixed LogText says the trigger fired.
    /// </summary>
    private LogEvent CreateLogEventTriggerEnd(int logAgentId, WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun, LogEventCorrelation logEventCorrelation, LogSettingsBase.TrackingSettings triggerSettings)
    {
        Dictionary<string, string> context = null;

        if (triggerSettings.LogOutputProperties)
        {
            context = CreateTriggerContext(workflowRun);

            // Add Workflow Run information
            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        var logEvent = CreateTriggerDefaultEvent(logAgentId, dbWorkflowRun, workflowRun, logEventCorrelation, LogEventEventDirection.Outgoing, context, false);

        logEvent.ServiceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
        logEvent.LogText = "Trigger fired, start a new run";
        logEvent.ProcessingModuleType = "Microsoft.Logic/workflows/triggers";
        logEvent.OriginalMessageTypeName = $"Logic Apps Trigger - {dbWorkflowRun.Workflow.AzureName}/{workflowRun.Properties.Trigger.Name}/Out";
        logEvent.ProcessingModuleName = workflowRun.Properties.Trigger.Name;

        if (triggerSettings.LogOutputBody)
        {
            logEvent.Body = GetBodyFromLink(dbWorkflowRun, workflowRun.Properties.Trigger.OutputsLink);
        }

        return logEvent;
    }

    /// <summary>
    /// Shared by both trigger events, so each carries the trigger's full duration as
    /// ProcessingTime, not a per-direction time.
    /// </summary>
    private LogEvent CreateTriggerDefaultEvent(int logAgentId, DbWorkflowRun dbWorkflowRun, WorkflowRun workflowRun, LogEventCorrelation logEventCorrelation, LogEventEventDirection logEventEventDirection, Dictionary<string, string> context, bool isStart)
    {
        var processingTime = GetProcessingTimeFromTrigger(workflowRun);
        DateTimeOffset logDateTime;
        LogEventEndPointDirection endPointDirection;

        // A trigger start event is endpoint Receive, direction Incoming, at the trigger StartTime. An end
        // event is endpoint Send, direction Outgoing, at EndTime. Both events need both trigger times set,
        // since .Value and the processing time read them.
        if (isStart)
        {
            // The trigger time is wrapped with a zero offset, that is, it is taken as UTC. The
            // DateTimeOffset constructor throws if the DateTime is marked as Local and the
            // machine's offset is not zero.
            logDateTime = new DateTimeOffset(workflowRun.Properties.Trigger.StartTime.Value, TimeSpan.Zero);
            endPointDirection = LogEventEndPointDirection.Receive;
        }
        else
        {
            logDateTime = new DateTimeOffset(workflowRun.Properties.Trigger.EndTime.Value, TimeSpan.Zero);
            endPointDirection = LogEventEndPointDirection.Send;
        }

        var logEvent = CreateDefaultEvent(logAgentId, dbWorkflowRun, logEventCorrelation, context, logDateTime, endPointDirection, logEventEventDirection, processingTime);
        return logEvent;
    }

    /// <summary>
    /// Trigger fields for the event context, with times in UTC and a fixed millisecond format. For
    /// example, a trigger from 10:00:00.000 to 10:00:02.500 gets both dates plus the duration text
    /// produced from the 2.5 second span. The scheduled date appears only for triggers that have
    /// one.
    /// </summary>
    private Dictionary<string, string> CreateTriggerContext(WorkflowRun workflowRun)
    {
        var context = new Dictionary<string, string>()
        {
            { "Trigger Status", workflowRun.Properties.Trigger.Status },
            { "Trigger Start date (UTC)", workflowRun.Properties.Trigger.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            { "Trigger End date (UTC)", workflowRun.Properties.Trigger.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            { "Trigger Duration", (workflowRun.Properties.Trigger.EndTime.Value - workflowRun.Properties.Trigger.StartTime.Value).Floor(1).ToReadableString(1) },
        };

        if (workflowRun.Properties.Trigger.ScheduledTime.HasValue)
            context.Add("Trigger Scheduled date (UTC)", workflowRun.Properties.Trigger.ScheduledTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

        return context;
    }

    /// <summary>
    /// Builds the incoming event for an action, or for one repetition of it when repetition is
    /// non-null. Settings decide separately whether properties and body are wanted. If neither is,
    /// nothing is added and logDateTimeStart is set to MinValue, which CreateActionDefaultEvent
    /// later reads as "no start event".
    /// </summary>
    private void CreateLogEventActionStart(List<LogEvent> logevents, int logAgentId, WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun, KeyValuePair<string, WorkflowRunActionProperties> action, WorkflowRunActionRepetition repetition, LogEventCorrelation logEventCorrelation, out DateTimeOffset logDateTimeStart, List<LogSettingsBase.ActionFilterSetting> actionFilterSettings)
    {
        Dictionary<string, string> context = null;
        Dictionary<string, string> trackedProperties = null;

        var foundTrackedProperties = new List<string>();

        // The tracked property names given to ShouldLogAccordingToSetting come from the repetition
        // when it has any, otherwise from the action. Without either, an empty list is passed.
        if (repetition != null && repetition.Properties != null && repetition.Properties.TrackedProperties != null)
        {
            foundTrackedProperties = repetition.Properties.TrackedProperties.Keys.Select(i => i).ToList();
        }
        else if (action.Value.TrackedProperties != null)
        {
            foundTrackedProperties = action.Value.TrackedProperties.Keys.Select(i => i).ToList();
        }

        // Only enabled settings with the flag for this direction are passed as the second list.
        // The full list is passed as well, so the two calls differ only in which flag they test.
        var logInput = ShouldLogAccordingToSetting(actionFilterSettings, actionFilterSettings.Where(a => a.Enabled && a.LogInputProperties).ToList(), action.Key, foundTrackedProperties, workflowRun);
        var logInputBody = ShouldLogAccordingToSetting(actionFilterSettings, actionFilterSettings.Where(a => a.Enabled && a.LogInputBody).ToList(), action.Key, foundTrackedProperties, workflowRun);

        if (!logInput && !logInputBody)
        {
            logDateTimeStart = DateTimeOffset.MinValue;
            return;
        }

        string processingModuleType = "Microsoft.Logic/workflows/runs/actions";

        ContentLink inputsLink = action.Value.InputsLink;
        Guid? serviceInstanceActivityId;

        // A repetition overrides the activity id, the inputs link and the module type. The module
        // type becomes the repetition's own Type, not the fixed action type string.
        if (repetition != null)
        {
            serviceInstanceActivityId = TryParseActionTrackingId(repetition);

            inputsLink = repetition.Properties.InputsLink;
            processingModuleType = repetition.Type;
        }
        else
        {
            serviceInstanceActivityId = TryParsActionTrackingId(ref action);
        }

        // Context is built only for the properties flag. With only the body flag set, the event is
        // posted with a null Context.
        if (logInput)
        {
            if (repetition != null)
            {
                context = CreateRepetitionContext(repetition);
                trackedProperties = GetTrackedProperties(dbWorkflowRun, repetition.Properties.TrackedProperties);
            }
            else
            {
                context = CreateActionContext(ref action);
                trackedProperties = GetTrackedProperties(dbWorkflowRun, action.Value.TrackedProperties);
            }

            // Tracked properties are merged only if at least one converted value came back.
            // GetTrackedProperties returns an empty dictionary, never null, so Count is safe to
            // read.
            if (trackedProperties.Count > 0)
                context = context.MergeLeft(trackedProperties);

            if (inputsLink != null && inputsLink.Metadata != null)
            {
                // Uses Add, not the indexer, so a key "Foreach Items Count" already in the context
                // would throw an ArgumentException here.
                if (inputsLink.Metadata.ForeachItemsCount != null)
                    context.Add("Foreach Items Count", inputsLink.Metadata.ForeachItemsCount.ToString());
            }

            // Add Workflow Run information
            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        // A start event never reads logDateTimeStart, so MinValue is passed only to fill the
        // parameter.
        var logEvent = CreateActionDefaultEvent(logAgentId, dbWorkflowRun, action, repetition, logEventCorrelation, context, true, DateTimeOffset.MinValue);

        logEvent.ServiceInstanceActivityId = serviceInstanceActivityId;
        // May overwrite LogStatus and LogText set by CreateActionDefaultEvent, so a non-succeeded
        // action's status wins over a missing-time warning.
        SetLogTextAndStatusCode(logEvent, action, repetition);

        // MessageTypeName
        logEvent.ProcessingModuleType = processingModuleType;

        logEvent.OriginalMessageTypeName = $"Logic Apps Action - {dbWorkflowRun.Workflow.AzureName}/{action.Key}/In";

        logEvent.ProcessingModuleName = action.Key;

        if (logInputBody)
        {
            // Logic apps engine is moving 100k records inputs/returns through links and this gives us the option
            // to follow these links and fetch the contents.

            logEvent.Body = GetBodyFromLink(dbWorkflowRun, inputsLink);
        }

        // The start time is handed back through the out parameter so the matching end event can
        // use it when the action or repetition has no end time.
        logDateTimeStart = logEvent.LogDateTime;
        logevents.Add(logEvent);
    }

    /// <summary>
    /// Outgoing counterpart of CreateLogEventActionStart, gated by the output flags. With a
    /// repetition it uses the repetition's inputs and outputs links. It returns silently without
    /// adding anything when neither output flag applies.
    /// </summary>
    private void CreateLogEventActionEnd(List<LogEvent> logEvents, int logAgentId, WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun, KeyValuePair<string, WorkflowRunActionProperties> action, WorkflowRunActionRepetition repetition, LogEventCorrelation logEventCorrelation, DateTimeOffset logDateTimeStart, List<LogSettingsBase.ActionFilterSetting> actionFilterSettings)
    {
        var foundTrackedProperties = new List<string>();

        if (repetition != null && repetition.Properties != null && repetition.Properties.TrackedProperties != null)
        {
            foundTrackedProperties = repetition.Properties.TrackedProperties.Keys.Select(i => i).ToList();
        }
        else if (action.Value.TrackedProperties != null)
        {
            foundTrackedProperties = action.Value.TrackedProperties.Keys.Select(i => i).ToList();
        }

        var logOutput = ShouldLogAccordingToSetting(actionFilterSettings, actionFilterSettings.Where(a => a.Enabled && a.LogOutputProperties).ToList(), action.Key, foundTrackedProperties, workflowRun);
        var logOutputBody = ShouldLogAccordingToSetting(actionFilterSettings, actionFilterSettings.Where(a => a.Enabled && a.LogOutputBody).ToList(), action.Key, foundTrackedProperties, workflowRun);

        if (!logOutput && !logOutputBody)
            return;

        Dictionary<string, string> context = null;
        Dictionary<string, string> trackedProperties = null;

        string processingModuleType = "Microsoft.Logic/workflows/runs/actions";

        ContentLink inputsLink = action.Value.InputsLink;
        ContentLink outputsLink = action.Value.OutputsLink;

        Guid? serviceInstanceActivityId;

        if (repetition != null)
        {
            serviceInstanceActivityId = TryParseActionTrackingId(repetition);

            inputsLink = repetition.Properties.InputsLink;
            outputsLink = repetition.Properties.OutputsLink;
            processingModuleType = repetition.Type;
        }
        else
        {
            serviceInstanceActivityId = TryParsActionTrackingId(ref action);
        }

        if (logOutput)
        {
            if (repetition != null)
            {
                context = CreateRepetitionContext(repetition);
                trackedProperties = GetTrackedProperties(dbWorkflowRun, repetition.Properties.TrackedProperties);
            }
            else
            {
                context = CreateActionContext(ref action);
                trackedProperties = GetTrackedProperties(dbWorkflowRun, action.Value.TrackedProperties);
            }

            if (trackedProperties.Count > 0)
                context = context.MergeLeft(trackedProperties);

            // The foreach item count is read from the inputs link on the end event too, so both
            // events of a loop action carry the same count.
            if (inputsLink != null && inputsLink.Metadata != null)
            {
                if (inputsLink.Metadata.ForeachItemsCount != null)
                    context.Add("Foreach Items Count", inputsLink.Metadata.ForeachItemsCount.ToString());
            }

            // Add Workflow Run information
            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        // Create a new Log Event for the completion/end of the Action
        var logEvent = CreateActionDefaultEvent(logAgentId, dbWorkflowRun, action, repetition, logEventCorrelation, context, false, logDateTimeStart);

        logEvent.ServiceInstanceActivityId = serviceInstanceActivityId;
        SetLogTextAndStatusCode(logEvent, action, repetition);

        // MessageTypeName
        logEvent.ProcessingModuleType = processingModuleType;
        logEvent.OriginalMessageTypeName = $"Logic Apps Action - {dbWorkflowRun.Workflow.AzureName}/{action.Key}/Out";
        logEvent.ProcessingModuleName = action.Key;

        if (logOutputBody)
        {
            logEvent.Body = GetBodyFromLink(dbWorkflowRun, outputsLink);
        }

        logEvents.Add(logEvent);
    }

    /// <summary>
    /// Run fields added to every context that is built. Both run times and the trigger name must be
    /// present, because .Value throws InvalidOperationException on a missing time. "Logic app
    /// version" holds the name of the run's Workflow property.
    /// </summary>
    private static Dictionary<string, string> CreateRunContext(WorkflowRun workflowRun, DbWorkflowRun dbWorkflowRun)
    {
        var context = new Dictionary<string, string>()
        {
            { "Run Status", dbWorkflowRun.GetStatusText() },
            { "Run Start date (UTC)", workflowRun.Properties.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            { "Run End date (UTC)", workflowRun.Properties.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            { "Run Duration", (workflowRun.Properties.EndTime.Value - workflowRun.Properties.StartTime.Value).Floor(1).ToReadableString(1) },
            { "Run Identifier", workflowRun.Name },
            { "Trigger", workflowRun.Properties.Trigger.Name },
            { "Logic app version", workflowRun.Properties.Workflow.Name },
            { "Resource Group", dbWorkflowRun.Workflow.ResourceGroup.AzureName },
            { "Location", dbWorkflowRun.Workflow.ResourceGroup.Location },
            { "Subscription", dbWorkflowRun.Workflow.ResourceGroup.Subscription.AzureName },
            { "Subscription ID", dbWorkflowRun.Workflow.ResourceGroup.Subscription.SubscriptionId.ToString() },
        };

        return context;
    }

    /// <summary>
    /// Duration in whole milliseconds, cut down by the int cast, from the repetition when given,
    /// else from the action. It is null when either time is missing. For example, 10:00:00.000 to
    /// 10:00:01.250 gives 1250.
    /// </summary>
    private static int? GetProcessingTimeFromAction(KeyValuePair<string, WorkflowRunActionProperties> action, WorkflowRunActionRepetition repetition)
    {
        if (repetition != null)
        {
            return (repetition.Properties.EndTime.HasValue && repetition.Properties.StartTime.HasValue) ? (int)(repetition.Properties.EndTime.Value - repetition.Properties.StartTime.Value).TotalMilliseconds : default(int?);
        }

        return (action.Value.EndTime.HasValue && action.Value.StartTime.HasValue) ? (int)(action.Value.EndTime.Value - action.Value.StartTime.Value).TotalMilliseconds : default(int?);
    }

    /// <summary>
    /// Needs both times set and throws InvalidOperationException if either is null, unlike the
    /// nullable action variant.
    /// </summary>
    private static int GetProcessingTimeFromOperation(WorkflowRunAction workflowRunAction)
    {
        return (int)(workflowRunAction.Properties.EndTime.Value - workflowRunAction.Properties.StartTime.Value).TotalMilliseconds;
    }

    /// <summary>
    /// Common fields for every event. SequenceNo is taken from the correlation when the event is
    /// built, so the order of calls decides the numbering. ApplicationInterchangeId is the run's
    /// ClientTrackingId, or the run's AzureName when that is blank. LogStatus starts at 0, and
    /// later steps may raise or lower it.
    /// </summary>
    private LogEvent CreateDefaultEvent(int logAgentId,
                                        DbWorkflowRun dbWorkflowRun,
                                        LogEventCorrelation logEventCorrelation,
                                        Dictionary<string, string> context,
                                        DateTimeOffset logDateTime,
                                        LogEventEndPointDirection endPointDirection,
                                        LogEventEventDirection logEventEventDirection,
                                        int? processingTime)
    {
        return new LogEvent()
        {
            SequenceNo = logEventCorrelation.GetNextSequenceNumber(),

            ApplicationInterchangeId = string.IsNullOrWhiteSpace(dbWorkflowRun.ClientTrackingId) ? dbWorkflowRun.AzureName : dbWorkflowRun.ClientTrackingId,
            ProcessingMachineName = "Azure",
            ProcessName = dbWorkflowRun.Workflow.AzureName,
            LogAgentValueId = logAgentId,
            LocalInterchangeId = logEventCorrelation.LocalInterchangeId,
            LogDateTime = logDateTime,
            ProcessingTime = processingTime,
            EndPointDirection = endPointDirection,
            EventDirection = logEventEventDirection,
            EndPointName = dbWorkflowRun.Workflow.Name,
            EndPointUri = dbWorkflowRun.Workflow.AccessEndpoint,
            EndPointTypeId = LogEventEndPointType.MicrosoftAzureLogicApps,
            LogStatus = 0,
            Context = context
        };
    }

    /// <summary>
    /// Picks the time and direction for an action event. Start events are Receive/Incoming at the
    /// start time, which must be present. End events are Send/Outgoing at the end time, with
    /// fallbacks when that is missing.
    /// </summary>
    private LogEvent CreateActionDefaultEvent(int logAgentId, DbWorkflowRun dbWorkflowRun, KeyValuePair<string, WorkflowRunActionProperties> action, WorkflowRunActionRepetition repetition, LogEventCorrelation logEventCorrelation, Dictionary<string, string> context, bool isStart, DateTimeOffset logDateTimeStart)
    {
        string additionalText = null;

        int? processingTime = GetProcessingTimeFromAction(action, repetition);

        DateTimeOffset logDateTime;
        LogEventEndPointDirection endPointDirection;
        LogEventEventDirection logEventEventDirection;

        if (isStart)
        {

            if (repetition != null)
                logDateTime = new DateTimeOffset(repetition.Properties.StartTime.Value, TimeSpan.Zero);
            else
                logDateTime = new DateTimeOffset(action.Value.StartTime.Value, TimeSpan.Zero);

            endPointDirection = LogEventEndPointDirection.Receive;
            logEventEventDirection = LogEventEventDirection.Incoming;
        }
        else
        {
            // The fallback order for a missing end time is: the start event's time, or the current
            // UTC time when no start event was built. For example, a repetition started at
            // 10:00:05 with no end time gets an end event at 10:00:05 and a warning text.
            if (repetition != null)
            {
                if (repetition.Properties.EndTime.HasValue)
                {
                    logDateTime = new DateTimeOffset(repetition.Properties.EndTime.Value, TimeSpan.Zero);
                }
                else if (logDateTimeStart != DateTimeOffset.MinValue)
                {
                    logDateTime = logDateTimeStart;
                    additionalText = "No end time found for this repetition, using start time as time for this event";
                }
                else
                {
                    logDateTime = DateTimeOffset.UtcNow;
                    additionalText = "No start or end time found for this repetition";
                }
            }
            else
            {
                if (action.Value.EndTime.HasValue)
                {
                    logDateTime = new DateTimeOffset(action.Value.EndTime.Value, TimeSpan.Zero);
                }
                else if (logDateTimeStart != DateTimeOffset.MinValue)
                {
                    logDateTime = logDateTimeStart;
                    additionalText = "No end time found for this action, using start time as time for this event";
                }
                else
                {
                    logDateTime = DateTimeOffset.UtcNow;
                    additionalText = "No start or end time found for this action";
                }
            }
            endPointDirection = LogEventEndPointDirection.Send;
            logEventEventDirection = LogEventEventDirection.Outgoing;
        }

        var logEvent = CreateDefaultEvent(logAgentId, dbWorkflowRun, logEventCorrelation, context, logDateTime, endPointDirection, logEventEventDirection, processingTime);

        // A fallback time is logged as a warning and flagged on the event with LogStatus 1 and the
        // explanation as LogText. SetLogTextAndStatusCode, which runs afterwards, can still
        // replace both.
        if (additionalText != null)
        {
            _log.Warn($"Sync Event Warning, {additionalText}, {dbWorkflowRun.AzureId}, Time: {logDateTimeStart}");
            logEvent.LogText = additionalText;
            logEvent.LogStatus = 1;
        }

        return logEvent;
    }

    /// <summary>
    /// Turns tracked properties into strings for the context. DateTime and DateTimeOffset values
    /// are formatted with the configured culture, strings are kept as they are, other values become
    /// JSON, and null becomes "[null]". A value that fails is logged and skipped, and a failure of
    /// the whole loop keeps the properties gathered so far.
    /// </summary>
    private Dictionary<string, string> GetTrackedProperties(DbWorkflowRun dbWorkflowRun, Dictionary<string, object> trackedProperties)
    {
        var context = new Dictionary<string, string>();

        if (trackedProperties != null)
        {
            try
            {
                foreach (KeyValuePair<string, object> kvp in trackedProperties)
                {
                    var key = kvp.Key;

                    if (kvp.Value != null)
                    {
                        Type type = null;
                        try
                        {
                            type = kvp.Value.GetType();
                            string val;

                            // Compared with the exact runtime type, so a value of a derived type
                            // would fall through to JSON serialization.
                            if (type == typeof(DateTime))
                                val = DateTimes.ToFormattedDateTime((DateTime)kvp.Value, _settings.CultureInfo, true);
                            else if (type == typeof(DateTimeOffset))
                                val = DateTimes.ToFormattedDateTime((DateTimeOffset)kvp.Value, _settings.CultureInfo, true);
                            else if (type == typeof(string))
                                val = (string)kvp.Value;
                            else
                                val = JsonConvert.SerializeObject(kvp.Value);

                            context.AddTrackedProperty(key, val);
                            continue;
                        }
                        catch (Exception ex2)
                        {
                            // Logging is wrapped in its own try so that a failure while writing
                            // the warning cannot stop the other properties from being read.
                            try
                            {
                                string tp = "[NULL]";
                                if (type != null)
                                    tp = type.Name;

                                _log.Warn($"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Property # {key}, Data Type: {tp}, will continue, (failed after {context.Count} properties)", ex2);
                            }
                            catch (Exception ex3)
                            {
                                _log.Error($"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Property, will continue, (failed after {context.Count} properties)", ex3);
                            }

                            continue;
                        }
                    }

                    context.AddTrackedProperty(key, "[null]");
                }
            }
            catch (Exception ex)
            {
                _log.Error($"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Properties, (failed after {context.Count} properties)", ex);
            }
        }

        return context;
    }

    /// <summary>
    /// Repetition fields for the context. A missing start time gives "Never started", and a start
    /// without an end gives "Never ended". One "Repetition index #" entry is added per
    /// RepetitionIndexes item, keyed by its scope name.
    /// </summary>
    private Dictionary<string, string> CreateRepetitionContext(WorkflowRunActionRepetition repetition)
    {
        var context = new Dictionary<string, string>();

        if (repetition.Properties != null)
        {
            context.Add("Action Status", repetition.Properties.Status);

            if (repetition.Properties.StartTime.HasValue)
            {
                context.Add("Action Start date (UTC)", repetition.Properties.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                if (repetition.Properties.EndTime.HasValue)
                {
                    context.Add("Action End date (UTC)", repetition.Properties.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    context.Add("Action Duration", (repetition.Properties.EndTime.Value - repetition.Properties.StartTime.Value).Floor(1).ToReadableString(1));
                }
                else
                {
                    context.Add("Action End date (UTC)", "Never ended");
                }
            }
            else
            {
                context.Add("Action Start date (UTC)", "Never started");
            }

            if (repetition.Properties.Correlation != null)
            {
                context.Add("Action Tracking Id", repetition.Properties.Correlation.ActionTrackingId);
            }
        }

        context.Add("Repetition name", repetition.Name);

        foreach (RepetitionIndex repetitionIndex in repetition.Properties.RepetitionIndexes)
        {
            context.Add($"Repetition index # {repetitionIndex.ScopeName}", repetitionIndex.ItemIndex.ToString());
        }

        return context;
    }

    /// <summary>
    /// Succeeded leaves the event as it is. Aborted sets LogStatus -3 and any other status -1, with
    /// the status named in LogText. An error object then replaces the text, even for Succeeded. For
    /// example, Failed with code BadRequest gives -1 and "Action Failed. Code: BadRequest. Message:
    /// ...".
    /// </summary>
    private void SetLogTextAndStatusCode(LogEvent logEvent, KeyValuePair<string, WorkflowRunActionProperties> action, WorkflowRunActionRepetition repetition)
    {
        string status = action.Value.Status;
        SimpleError simpleError = action.Value.Error;

        if (repetition != null)
        {
            status = repetition.Properties.Status;
            simpleError = repetition.Properties.Error;
        }

        if (!Strings.Compare(status, "Succeeded"))
        {
            if (Strings.Compare(status, "Aborted"))
            {
                logEvent.LogStatus = -3;
                logEvent.LogText = "Action aborted";
            }
            else
            {
                logEvent.LogStatus = -1;
                logEvent.LogText = $"Action {status}";
            }
        }

        if (simpleError != null)
        {
            logEvent.LogText = $"Action {status}. Code: {simpleError.Code}. Message: {simpleError.Message}";
        }
    }

    private int GetProcessingTimeFromRun(DbWorkflowRun dbWorkflowRun)
    {
        // A null EndTime on the run throws InvalidOperationException here.
        return (int)(dbWorkflowRun.EndTime.Value - dbWorkflowRun.StartTime).TotalMilliseconds;
    }

    private int GetProcessingTimeFromTrigger(WorkflowRun workflowRun)
    {
        // Both trigger times must be set. CreateTriggerDefaultEvent relies on this for both
        // trigger events.
        return (int)(workflowRun.Properties.Trigger.EndTime.Value - workflowRun.Properties.Trigger.StartTime.Value).TotalMilliseconds;
    }

    private Guid? TryParsActionTrackingId(ref KeyValuePair<string, WorkflowRunActionProperties> action)
    {
        Guid? tId = null;

        // An ActionTrackingId that is not a GUID, or is null, gives a null id rather than an
        // error. A missing Correlation also gives a null id.
        if (Guid.TryParse(action.Value.Correlation?.ActionTrackingId, out Guid tIdOut))
            tId = tIdOut;

        return tId;
    }

    /// <summary>
    /// Same parsing rule as the action version, read from the repetition's correlation. A missing
    /// correlation gives null.
    /// </summary>
    private Guid? TryParseActionTrackingId(WorkflowRunActionRepetition repetition)
    {
        Guid? tId = null;

        if (Guid.TryParse(repetition.Properties.Correlation?.ActionTrackingId, out Guid tIdOut))
            tId = tIdOut;

        return tId;
    }

    /// <summary>
    /// Action fields for the context, built the same way as CreateRepetitionContext but without
    /// repetition names or indexes. A null action value gives an empty dictionary.
    /// </summary>
    private Dictionary<string, string> CreateActionContext(ref KeyValuePair<string, WorkflowRunActionProperties> action)
    {
        var context = new Dictionary<string, string>();

        if (action.Value != null)
        {
            context.Add("Action Status", action.Value.Status);

            if (action.Value.StartTime.HasValue)
            {
                context.Add("Action Start date (UTC)", action.Value.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                if (action.Value.EndTime.HasValue)
                {
                    context.Add("Action End date (UTC)", action.Value.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    context.Add("Action Duration", (action.Value.EndTime.Value - action.Value.StartTime.Value).Floor(1).ToReadableString(1));
                }
                else
                {
                    context.Add("Action End date (UTC)", "Never ended");
                }
            }
            else
            {
                context.Add("Action Start date (UTC)", "Never started");
            }

            if (action.Value.Correlation != null)
            {
                context.Add("Action Tracking Id", action.Value.Correlation.ActionTrackingId);
            }
        }

        return context;
    }

    /// <summary>
    /// Posts one event as JSON to api/LogEvent. Any rejection becomes an exception that
    /// LogEventsForRun catches for that event alone.
    /// </summary>
    private void TryLogEvent(LogApiConnectionManager logApi, LogEvent logEvent)
    {
        var result = logApi.PostRequest("api/LogEvent", logEvent.ToJson());

        CheckResultAndLogError(result, true);
    }

    private void CheckResultAndLogError(ApiResponse result, bool throwExceptionOnError)
    {
        // A 200 response with a non-OK receipt, or any other HTTP status, is logged and throws
        // when throwExceptionOnError is set.
        if (result.StatusCode == HttpStatusCode.OK)
        {
            // A 200 response is not enough on its own: the receipt in the body must also report
            // Ok.
            var response = JsonConvert.DeserializeObject<LogReceipt>(result.Body);

            if (response.Status != LogReceiptStatus.Ok)
            {
                _log.Error("Can not log the Log Event to the LogAPI. Error: '" + response.ErrorMessage + "'");

                if (throwExceptionOnError)
                    throw new Exception("The LogAPI returned an error, review the diagnostics file for additional information");
            }
        }
        else
        {
            _log.Error($"Can not log the Log Event to the LogAPI. HTTP Error: {result.StatusCode}", result.Exception);

            if (throwExceptionOnError)
                throw new Exception($"The LogAPI returned HTTP status {result.StatusCode}, review the diagnostics file for additional information", result.Exception);
        }
    }

    /// <summary>
    /// Reads the content behind a link and returns it as UTF-8 bytes. A missing link, an empty Uri
    /// or an empty body gives null. Throttling (HTTP 429) is waited out and retried, while any
    /// other error from the response throws at once.
    /// </summary>
    private byte[] GetBodyFromLink(DbWorkflowRun dbWorkflowRun, ContentLink contentLink)
    {
        if (contentLink == null || string.IsNullOrEmpty(contentLink.Uri))
            return null;

        byte[] body = null;
        int counter = 0;
        // Indexed by counter, which is already 1 on the first sleep, so the first entry is never
        // used. If every call is throttled, the sleeps are 3, 5, 10, 20, 30, 60, 120, 180, 240,
        // 240 and 240 seconds, 1148 seconds in all.
        List<int> sleepTimes = new List<int> { 1, 3, 5, 10, 20, 30, 60, 120, 180, 240 };

        // counter runs from 1 to 11, so at most 11 passes. Each pass may itself make up to four
        // calls through the policy below.
        while (counter <= 10)
        {
            counter += 1;

            var policy = Policy
                    .Handle<ApiResponseException>()
                    .WaitAndRetry(new List<TimeSpan>()
                    {
                        TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(3),
                        TimeSpan.FromSeconds(6)
                    });

            // The policy only retries calls that throw ApiResponseException. Errors returned
            // inside the ApiResponse are handled by the branches below.
            ApiResponse response = policy.Execute(() => DataManager.GetData(contentLink.Uri));

            if (response.Exception == null)
            {
                body = GetBytes(response.Body);
                // 666 is the success marker: it ends the loop and is checked again after it to
                // avoid the throw.
                counter = 666;
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                var sleepTime = 1000 * sleepTimes[Math.Min(counter, sleepTimes.Count - 1)];

                _log.Warn($"Workflow '{dbWorkflowRun.Workflow.Name}', Run Id: '{dbWorkflowRun.AzureName}', Could not get body from link: '{contentLink.Uri}', Retry attempt: {counter}/10", response.Exception);
                _log.Warn($"Workflow is throttling. Sleeping for {sleepTime} milliseconds.", response.Exception);

                // Thread.Sleep blocks this worker thread, and with it every run still waiting in
                // this worker's loop.
                System.Threading.Thread.Sleep(sleepTime);
            }
            else
            {
                // Errors other than throttling are not retried at this level, and the exception
                // ends processing of the whole run in StartSyncEvents.
                _log.Error($"Workflow '{dbWorkflowRun.Workflow.Name}', Run Id: '{dbWorkflowRun.AzureName}', Could not get body from link: '{contentLink.Uri}', Retry attempt: {counter}/10", response.Exception);
                throw new Exception($"There is a fatal problem to fetch the body for Workflow '{dbWorkflowRun.Workflow.Name}', Run Id: '{dbWorkflowRun.AzureName}'", response.Exception);
            }
        }

        // After a success counter is 666, so an empty or whitespace body also reaches this log,
        // because GetBytes turns it into null. When every attempt was throttled the method throws;
        // after a success it returns null and the event is sent without a body.
        if (counter >= 10 && body == null)
        {
            _log.Fatal($"Workflow '{dbWorkflowRun.Workflow.Name}', Run Id: '{dbWorkflowRun.AzureName}', Failed after {counter} to get the body from link: '{contentLink.Uri}'");

            if (counter != 666)
                throw new Exception($"There is a fatal problem to fetch the body for Workflow '{dbWorkflowRun.Workflow.Name}', Run Id: '{dbWorkflowRun.AzureName}'");
        }

        return body;
    }

    private byte[] GetBytes(string str)
    {
        // Null, empty and whitespace-only strings all give null, so such a body is treated the
        // same as a missing one.
        if (string.IsNullOrWhiteSpace(str))
            return null;

        return Encoding.UTF8.GetBytes(str);
    }

    #endregion

    #region Private methods

    private void LogDebug(string logText)
    {
        // Only the write is skipped when debug output is off. Callers still build their
        // interpolated strings, including the stopwatch readings.
        if (_settings.EnableDebugOutput)
            _log.Debug(logText);
    }

    #endregion
}
