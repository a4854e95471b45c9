/*
 * Moves Logic Apps workflow runs that are stored but not yet logged from the database to a logging
 * HTTP API as log events. DoWorkAsync is the producer: while no queued item is unfinished and no
 * fetch is running, it reads each configured subscription's pending runs, decompresses their
 * EventHub records and writes each run with its records into a bounded channel. The consumer
 * started in BeforeStart reads the channel in parallel and picks the effective log settings for
 * each run. It then uses action and tracked-property filters to decide whether to fetch run
 * details from the Azure API, builds trigger and action events, posts them in batches and stores
 * most outcomes through UpdateIsLoggedAsync. DoWorkAsync relies on the data access fields that
 * BeforeStart assigns, and a shared counter, incremented on each write and decremented after each
 * item, gates the next fetch.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Channels;
using Gallerel.Agent.AzureLogicApps.BackgroundServices;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Logging;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Core;
using Gallerel.Contracts.Logging;
using static Gallerel.Libraries.Common.Generic.DateTimes;
using Microsoft.Extensions.Hosting;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

/// <summary>
/// The class works through four overrides of AgentBackgroundService: BeforeStart starts the channel
/// consumer, DoWorkAsync fills the channel, GetIntervalFromSettings reports a fixed interval and
/// SettingsUpdated swaps the settings snapshot.
/// </summary>
public class LoggingBackgroundService(ILogger<LoggingBackgroundService> logger,
    IOptionsMonitor<SettingsModel> optionsMonitor,
    ICompressionService compressionService,
    IServiceScopeFactory scopeFactory,
    IAzureApiService azureApiService,
    IHttpClientFactory httpClientFactory,
    ISettingsProtectionService<SettingsModel> settingsProtectionService)
    : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, true)
{
    private readonly ICompressionService _compressionService = compressionService;
    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly IAzureApiService _azureApiService = azureApiService;
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private const string MESSAGETYPE_LOGICAPPS = "Logic Apps";
    /// <summary>
    /// The Trigger and Action prefixes begin every OriginalMessageTypeName, followed by workflow
    /// name, module name and In or Out, e.g. 'Logic Apps Action - wf/Send_Mail/In'.
    /// </summary>
    private const string MESSAGETYPE_TRIGGGER = "Logic Apps Trigger";
    private const string MESSAGETYPE_ACTION = "Logic Apps Action";
    /// <summary>
    /// Applied to every Regex built in the EvaluateRegex overloads, so a single pattern match can
    /// run for at most five seconds before throwing.
    /// </summary>
    private readonly TimeSpan _matchTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Bounded to _limit items. With the default full mode, writers wait for free space, which
    /// DoWorkAsync does through WaitToWriteAsync. Each item pairs a database run with its already
    /// decompressed EventHub records, so the consumer's filter checks work on that list directly.
    /// </summary>
    private readonly Channel<(DbWorkflowRun DbWorkflowRun, List<WorkflowRuntimeLog> records)> _channel = Channel.CreateBounded<(DbWorkflowRun DbWorkflowRun, List<WorkflowRuntimeLog> records)>(_limit);
    /// <summary>
    /// A const, so the channel initializer above can use it even though it is declared later. It is
    /// the channel capacity, the most runs that can be queued at once.
    /// </summary>
    private const int _limit = 600;
    /// <summary>
    /// Both data access fields are resolved once in BeforeStart and then used by the producer and
    /// by every parallel consumer.
    /// </summary>
    private ISubscriptionsDataAccess _subscriptionsDataAccess;
    private IWorkflowRunsDataAccess _workflowRunsDataAccess;
    /// <summary>
    /// Current settings snapshot, replaced by BeforeStart, by every DoWorkAsync call and by
    /// SettingsUpdated. Consumers read it per item to find subscription settings, so a replaced
    /// snapshot applies to items read afterwards.
    /// </summary>
    private SettingsModel _settings;
    /// <summary>
    /// Number of items written to the channel whose processing has not finished. It changes only
    /// through Interlocked: it is incremented after a successful TryWrite and decremented in the
    /// consumer's finally block. DoWorkAsync fetches only while it is below 1.
    /// </summary>
    private int _unprocessedMessagesInChannel = 0;
    /// <summary>
    /// Set while a DoWorkAsync fetch is in progress, so a later call does not start a second fetch.
    /// It is reset in DoWorkAsync's finally block.
    /// </summary>
    private bool _running = false;
    /// <summary>
    /// Serialises GetLogSettingsToUse together with the read of LogIsEnabled. That method writes
    /// LogIsEnabled onto settings objects that all parallel consumers share.
    /// </summary>
    private readonly object _logSettingsLock = new();

    /// <summary>
    /// Stores the starting settings, resolves the two data access services and starts the consumer
    /// loop as a fire-and-forget task, then hands on to the base BeforeStart. The task is not
    /// awaited, so BeforeStart returns while the consumer keeps waiting on the channel.
    /// </summary>
    protected override Task BeforeStart(SettingsModel settingsModel, CancellationToken stoppingToken)
    {
        _logger.LogDebug(nameof(BeforeStart));

        _settings = settingsModel;
        using var scope = _scopeFactory.CreateScope();
        _subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        _workflowRunsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();

        _ = Task.Run(async () =>
        {
            try
            {
                _logger.LogDebug("Start BackgroundService. Wait to Read from the channel");
                // Parallel.ForEachAsync without options runs up to Environment.ProcessorCount
                // items at once, so several runs are processed together and share _settings, the
                // data access fields and the counter. ReadAllAsync yields items as they are
                // written and throws when stoppingToken is cancelled.
                await Parallel.ForEachAsync(_channel.Reader.ReadAllAsync(stoppingToken), stoppingToken, async (item, cancellationToken) =>
                {
                    try
                    {
                        _logger.LogDebug("Read from channel");

                        var dbWorkflowRun = item.DbWorkflowRun;
                        var records = item.records;

                        // The trigger-completed record is used below to tell whether the trigger
                        // actually fired. It is null when the run has no such record.
                        var eventHubRecordCompleted = records.FirstOrDefault(e => e.OperationName.Contains("workflowTriggerCompleted", StringComparison.OrdinalIgnoreCase));

                        // Do not log Run if there are no fired Completed or in stateless apps and there are two records where first one is 'Skipped'. This is a run that is not actually run.
                        if (records.Count > 2 && eventHubRecordCompleted != null && eventHubRecordCompleted.Properties.Fired == false || (dbWorkflowRun.Status == "Failed" && records.Count == 2))
                        {
                            // Because && binds tighter than ||, this is reached in two cases: more
                            // than two records with a trigger-completed record whose Fired is
                            // false, or a Failed run with exactly two records. Both are stored as
                            // not logged with LoggingStatus.Ignore, passing on the run's current
                            // LoggedEventHubRecordsCount.
                            _logger.LogDebug("WorkflowRun {id} status is 'Skipped' or 'Failed' with only two records.", dbWorkflowRun.WorkflowRunId);
                            await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Ignore, "Workflow status is 'Skipped' or 'Failed' with only two records.");
                            return;
                        }

                        // Past the check above, any run whose workflow Kind compares equal to
                        // Stateless is stored as Ignore, and no events are built for it.
                        if (dbWorkflowRun.Workflow.Kind.Compare("Stateless", true))
                        {
                            _logger.LogDebug("The WorkflowRun {id} is stateless.", dbWorkflowRun.WorkflowRunId);
                            await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Ignore, "The Workflow is stateless");
                            return;
                        }

                        // Settings are matched on the subscription's AzureId through GetAzureId,
                        // the same key DoWorkAsync used when it fetched the run.
                        var subscriptionAzureId = dbWorkflowRun.Workflow.ResourceGroup.Subscription.AzureId;
                        var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s =>
                            s.GetAzureId == subscriptionAzureId);

                        if (subscriptionSettings is null)
                        {
                            // This path makes no UpdateIsLoggedAsync call, so the run's stored
                            // state is left as it was. The finally block below still decrements
                            // the counter.
                            _logger.LogError("No Subscription Settings found for {subscriptionAzureId}",
                                subscriptionAzureId);
                            return;
                        }

                        LogSettingsBase logSettingsToUse;
                        bool logIsEnabled;
                        lock (_logSettingsLock)
                        {
                            // Chooses between the subscription, failed-run and resource group
                            // settings and sets LogIsEnabled on the chosen object. Reading
                            // LogIsEnabled inside the same lock stops another consumer from
                            // overwriting it in between for a run with different settings. Other
                            // properties of logSettingsToUse are read later without the lock.
                            logSettingsToUse = GetLogSettingsToUse(subscriptionSettings, dbWorkflowRun.Workflow.ResourceGroup.Name, dbWorkflowRun.Status);
                            logIsEnabled = logSettingsToUse.LogIsEnabled;
                        }
                        // Decides whether to fetch run details from the Azure API. The checks run
                        // in order and the first hit wins. With no action filters configured
                        // anywhere, AnyActionFilterMatches is true for any run that has a record
                        // with an action name, so such runs always go on to the API call when
                        // logging is enabled.
                        var logWorkflowRun = false;

                        // Evaluate and set if we need to Call Api
                        if (logIsEnabled)
                        {
                            // Action filter regexes from every ActionsSettings entry, enabled or
                            // not, are tested against each record's action name with underscores
                            // turned into spaces.
                            if (AnyActionFilterMatches(records, logSettingsToUse))
                            {
                                logWorkflowRun = true;
                                _logger.LogDebug("CallApi - Match on Action filter: {callApi}", logWorkflowRun);
                            }
                            else if (AnyTrackedPropertyMatches(records, logSettingsToUse))
                            {
                                // Tracked property filter regexes from every entry are tested
                                // against the keys of each record's tracked properties.
                                logWorkflowRun = true;
                                _logger.LogDebug("CallApi - Match on Tracked Properties: {callApi}", logWorkflowRun);
                            }
                            else if (logSettingsToUse.TriggerSetting.LogTriggerStart ||
                                     logSettingsToUse.TriggerSetting.LogTriggerEnd)
                            {
                                // When no filter matches, wanting either trigger event is still
                                // enough to fetch the run details.
                                logWorkflowRun = true;
                                _logger.LogDebug("CallApi - Match on TriggerSettings: {callApi}", logWorkflowRun);
                            }
                        }

                        WorkflowRunDTO? workflowRun = null;
                        // Try To Get Detail From API When Call Apis == true
                        if (logWorkflowRun)
                        {
                            // Try to get the actions from the Azure API
                            if (string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow.WebSiteName))
                            {
                                // An empty WebSiteName selects the consumption call and any other
                                // value the standard one. The same test picks the repetitions URL
                                // form in CreateLogEventsForRunByFilterAsync.
                                workflowRun = await _azureApiService.GetConsumptionWorkFlowRunDetailsAsync(dbWorkflowRun, subscriptionSettings, stoppingToken);
                            }
                            else
                            {
                                workflowRun = await _azureApiService.GetStandardWorkFlowRunDetailsAsync(dbWorkflowRun, subscriptionSettings, stoppingToken);
                            }
                        }

                        if (workflowRun != null)
                        {
                            _logger.LogDebug("Standard Workflow Run Details: {workflowRun}", workflowRun.Id);
                            // Builds trigger and action events according to logSettingsToUse. An
                            // exception raised there propagates to the outer catch, which stores
                            // the run as Ignore.
                            var logEvents = await CreateLogEventsForRunByFilterAsync(workflowRun, dbWorkflowRun, logSettingsToUse, subscriptionSettings);
                            if (logEvents.Count > 0)
                            {
                                _logger.LogDebug("Start LogEvents: {logEvents}", logEvents.Count);
                                // LogEventsForRunAsync numbers and posts the events and stores the
                                // outcome itself through its own UpdateIsLoggedAsync call.
                                await LogEventsForRunAsync(logEvents, dbWorkflowRun, subscriptionSettings);
                                _logger.LogDebug("Done LogEvents: {logEvents}", logEvents?.Count);
                            }
                            else
                            {
                                // A fetched run whose filters leave no events counts as logged
                                // with OK. Runs that were never fetched go to the Ignore branch
                                // instead.
                                await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, true, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.OK, "Due to filters there are no log events to log.");
                            }

                            logEvents = null;
                        }
                        else if (workflowRun == null && dbWorkflowRun != null && logWorkflowRun)
                        {
                            // If workflowRun is null, we need to log the events directly from the EventHub.
                            _logger.LogWarning("WorkflowRun {AzureName} is null from the Azure Api, logging events directly from EventHub", dbWorkflowRun.AzureName);
                            
                            try
                            {
                                // Fallback path, reached only when a fetch was wanted but the API
                                // returned null. One event is built per EventHub record from its
                                // operation name and status. Each event carries a fixed
                                // explanatory body and FailedToGetBody set to true in its context,
                                // so these events are marked as lacking the real message content.
                                var logEventsFromEventHub = new List<Gallerel.Contracts.Logging.LogEventDto>();
                                // One correlation object serves the whole run, so the trigger
                                // start and trigger completed events below take their activity id
                                // from the same object.
                                var logEventCorrelation = new LogEventCorrelation();
                                // Works on a fresh decompression of the stored records, not on the
                                // list carried in the channel item.
                                var workflowRuntimeLogs = _compressionService.Decompress<List<WorkflowRuntimeLog>>(dbWorkflowRun.EventHubRecords, "BeforeStart");

                                foreach (var workflowRuntimeLog in workflowRuntimeLogs)
                                {
                                    if (workflowRuntimeLog == null)
                                    {
                                        continue;
                                    }
                                    // A record with no Properties or no Status is treated as
                                    // status Unknown and is kept. Only records whose status
                                    // compares as Skipped are dropped.
                                    if ((workflowRuntimeLog.Properties?.Status ?? "Unknown").Compare("Skipped"))
                                    {
                                        continue;
                                    }

                                    // A record whose operation name matches none of the four kinds
                                    // below keeps these defaults: empty module type and message
                                    // type names, endpoint direction Unknown, event direction
                                    // Received and an empty activity id.
                                    var serviceInstanceActivityId = Guid.Empty;
                                    LogEventEndPointDirectionDto logEventEndPointDirection = LogEventEndPointDirectionDto.Unknown;
                                    string originalMessageTypeName = "";
                                    string processingModuleName = "";
                                    LogEventEventDirectionDto logEventEventDirectionDto = LogEventEventDirectionDto.Received;
                                    string logText = workflowRuntimeLog.Properties?.Status ?? "Unknown";
                                    string processingModuleType = "";

                                    // Run started and run completed records produce no event; only
                                    // trigger and action records do. The checks use Contains, so
                                    // any operation name that holds one of these fragments, in any
                                    // letter case, takes that branch.
                                    if (workflowRuntimeLog.OperationName.Contains("WorkflowRunStarted", StringComparison.CurrentCultureIgnoreCase) ||
                                        workflowRuntimeLog.OperationName.Contains("workflowRunCompleted", StringComparison.CurrentCultureIgnoreCase))
                                        continue;

                                    if (workflowRuntimeLog.OperationName.Contains("workflowTriggerStarted", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // A trigger start is modelled as a receive with
                                        // BeginProcess. A trigger completion is a send with
                                        // Completed and the fixed 'Trigger fired' text, matching
                                        // CreateLogEventTriggerStartAsync and
                                        // CreateLogEventTriggerEndAsync.
                                        logEventEndPointDirection = LogEventEndPointDirectionDto.Receive;
                                        processingModuleType = "Microsoft.Logic/workflows/triggers";
                                        originalMessageTypeName = $"{MESSAGETYPE_TRIGGGER} - {dbWorkflowRun.Workflow?.AzureName}/{workflowRuntimeLog.Properties?.Resource?.TriggerName}/In";
                                        logEventEventDirectionDto = LogEventEventDirectionDto.BeginProcess;
                                        processingModuleName = workflowRuntimeLog.Properties?.Resource?.TriggerName ?? "Unknown";
                                        serviceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
                                    }
                                    else if (workflowRuntimeLog.OperationName.Contains("workflowTriggerCompleted", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        logEventEndPointDirection = LogEventEndPointDirectionDto.Send;
                                        processingModuleType = "Microsoft.Logic/workflows/triggers";
                                        originalMessageTypeName = $"{MESSAGETYPE_TRIGGGER} - {dbWorkflowRun.Workflow?.AzureName}/{workflowRuntimeLog.Properties?.Resource?.TriggerName}/Out";
                                        logEventEventDirectionDto = LogEventEventDirectionDto.Completed;
                                        logText = "Trigger fired, start a new run";
                                        processingModuleName = workflowRuntimeLog.Properties?.Resource?.TriggerName ?? "UnKnown";
                                        serviceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
                                    }
                                    else if (workflowRuntimeLog.OperationName.Contains("WorkflowActionStarted", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Action records follow the same pattern: started is a
                                        // receive with Started, completed is a send with
                                        // Completed. Both take ActionServiceInstanceActivityId
                                        // from the run's single correlation object, and the cast
                                        // needs that nullable value to be set.
                                        processingModuleType = "Microsoft.Logic/workflows/runs/actions";
                                        originalMessageTypeName = $"{MESSAGETYPE_ACTION} - {dbWorkflowRun?.Workflow?.AzureName}/{workflowRuntimeLog?.Properties?.Resource.ActionName}/In";
                                        processingModuleName = workflowRuntimeLog?.Properties?.Resource.ActionName ?? "Unknown";
                                        logEventEndPointDirection = LogEventEndPointDirectionDto.Receive;
                                        logEventEventDirectionDto = LogEventEventDirectionDto.Started;
                                        serviceInstanceActivityId = (Guid)logEventCorrelation.ActionServiceInstanceActivityId;
                                    }
                                    else if (workflowRuntimeLog.OperationName.Contains("WorkflowActionCompleted", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        processingModuleType = "Microsoft.Logic/workflows/runs/actions";
                                        originalMessageTypeName = $"{MESSAGETYPE_ACTION} - {dbWorkflowRun?.Workflow?.AzureName}/{workflowRuntimeLog?.Properties?.Resource.ActionName}/Out";
                                        processingModuleName = workflowRuntimeLog.Properties.Resource.ActionName;
                                        logEventEndPointDirection = LogEventEndPointDirectionDto.Send;
                                        logEventEventDirectionDto = LogEventEventDirectionDto.Completed;
                                        serviceInstanceActivityId = (Guid)logEventCorrelation.ActionServiceInstanceActivityId;
                                    }

                                    // Status maps to code the same way as in
                                    // SetLogTextAndStatusCode: Succeeded 0, Aborted -3, Cancelled
                                    // 3, anything else -1 with the text 'Action <status>'. A null
                                    // status fails every comparison and lands in the last branch,
                                    // giving -1 and 'Action ' with nothing after it. Trigger
                                    // records pass through this mapping too, so a trigger
                                    // completion that did not succeed loses its 'Trigger fired'
                                    // text.
                                    int statusCode = 0;
                                    if (workflowRuntimeLog.Properties?.Status?.Compare("Succeeded") ?? false)
                                    {
                                        // No Code, ok
                                    }
                                    else if (workflowRuntimeLog.Properties?.Status?.Compare("Aborted") ?? false)
                                    {
                                        statusCode = -3;
                                        logText = "Action aborted";
                                    }
                                    else if (workflowRuntimeLog.Properties?.Status?.Compare("Cancelled") ?? false)
                                    {
                                        statusCode = 3;
                                        logText = "Action cancelled";
                                    }
                                    else
                                    {
                                        statusCode = -1;
                                        logText = $"Action {workflowRuntimeLog.Properties?.Status}";
                                    }

                                    // ApplicationInterchangeId is the client tracking id when one
                                    // is set, otherwise the run's Azure name, the same rule
                                    // CreateDefaultEvent uses for API-based events. No SequenceNo
                                    // is set here; EventNumber is assigned later in
                                    // LogEventsForRunAsync.
                                    var logEvent = new LogEventDto
                                    {
                                        LogDateTime = workflowRuntimeLog.Time,
                                        LogAgentValueId = subscriptionSettings.Log.LogAgentId,
                                        ApplicationInterchangeId = string.IsNullOrWhiteSpace(dbWorkflowRun.ClientTrackingId) ? dbWorkflowRun.AzureName : dbWorkflowRun.ClientTrackingId,
                                        ServiceInstanceActivityId = serviceInstanceActivityId,
                                        ProcessName = dbWorkflowRun?.Workflow?.AzureName ?? "Unknown",
                                        EndPointName = dbWorkflowRun?.Workflow?.Name ?? "Unknown",
                                        EndPointUri = dbWorkflowRun?.Workflow?.AccessEndpoint ?? "Unknown",
                                        EndPointDirection = logEventEndPointDirection,
                                        OriginalMessageTypeName = originalMessageTypeName,
                                        ProcessingModuleName = processingModuleName,
                                        EventDirection = logEventEventDirectionDto,
                                        ProcessingModuleType = processingModuleType,
                                        EndPointTypeId = LogEventEndPointTypeDto.MicrosoftAzureLogicApps,
                                        LogStatus = statusCode,
                                        LogText = logText,
                                        Context = new Dictionary<string, string>
                                        {
                                            { "RunId", workflowRuntimeLog.Properties?.Resource?.RunId ?? "Unknown" },
                                            { "ActionName", workflowRuntimeLog.Properties?.Resource?.ActionName ?? "Unknown" },
                                            { "CorrelationId", workflowRuntimeLog.Properties?.Correlation.ClientTrackingId ?? "Unknown" },
                                            { "ActionTrackingId", workflowRuntimeLog.Properties?.Correlation.ActionTrackingId ?? "Unknown" },
                                            { "ClientTrackingId", dbWorkflowRun?.ClientTrackingId ?? dbWorkflowRun?.AzureName ?? "Unknown" },
                                            { "SubscriptionId", dbWorkflowRun?.Workflow?.ResourceGroup?.Subscription?.AzureId.ToString() ?? "Unknown" },
                                            { "ResourceGroupName", dbWorkflowRun?.Workflow?.ResourceGroup?.Name ?? "Unknown" },
                                            { "ResourceGroupId", dbWorkflowRun?.Workflow?.ResourceGroup?.AzureId ?? "Unknown" },
                                            { "WorkflowId", workflowRuntimeLog.Properties?.Resource?.WorkflowId ?? "Unknown" },
                                            { "Status", workflowRuntimeLog.Properties?.Status ?? "Unknown" },
                                            { "OperationName", workflowRuntimeLog.OperationName },
                                            { "Category", workflowRuntimeLog.Category },
                                            { "Level", workflowRuntimeLog.Level },
                                            { "Location", workflowRuntimeLog.Location  },
                                            { "EventHubRecordId", workflowRuntimeLog.Properties?.Resource?.ActionName ?? "Unknown" },
                                            { "FailedToGetBody", "true" }
                                        },
                                        Body = Encoding.UTF8.GetBytes("Failed to retrieve run details from the Azure REST API. This may be due to the run no longer existing (possibly because of a redeployment) or the Logic Apps runtime being unavailable. Check the Diagnostics for more details")
                                    };

                                    logEventsFromEventHub.Add(logEvent);
                                }
                                if (logEventsFromEventHub.Count > 0)
                                {
                                    _logger.LogDebug("Logging {count} events directly from EventHub", logEventsFromEventHub.Count);
                                    await LogEventsForRunAsync(logEventsFromEventHub, dbWorkflowRun, subscriptionSettings);
                                }
                                else
                                {
                                    _logger.LogDebug("No events to log from EventHub");
                                    // When every record was skipped, the run is still stored as
                                    // logged with OK.
                                    await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, true, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.OK, "No events to log from EventHub.");
                                }

                                workflowRuntimeLogs = null;
                                logEventsFromEventHub = null;
                                logEventCorrelation = null;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Error while logging events directly from EventHub");
                                // Any failure in the fallback stores the run as not logged with
                                // Error, unlike the outer catch, which uses Ignore.
                                await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Error, "Error while logging events directly from EventHub.");
                            }
                        }
                        else
                        {
                            // Reached when no fetch was wanted: either logging is disabled, or it
                            // is enabled but no filter matched and neither trigger event is
                            // wanted. The run is stored as not logged with Ignore, together with a
                            // text listing the trigger flags that would have included it.
                            _logger.LogDebug("No Workflow Run Details found for {workflowRunId}", dbWorkflowRun?.WorkflowRunId);
                            var sb = new StringBuilder();
                            sb.AppendLine("This Workflow run was not logged since there were no matching filters:");
                            sb.AppendLine($"actionMatches or trackedPropertiesMatches. CallApi: '{logWorkflowRun}',");
                            sb.AppendLine($"LogInputBody '{logSettingsToUse.TriggerSetting.LogTriggerInputBody}',");
                            sb.AppendLine($"LogOutputBody '{logSettingsToUse.TriggerSetting.LogTriggerOutputBody}',");
                            sb.AppendLine($"LogInputProperties '{logSettingsToUse.TriggerSetting.LogTriggerStart}',");
                            sb.AppendLine($"LogOutputProperties '{logSettingsToUse.TriggerSetting.LogTriggerEnd}' to include it");
                            if (!logIsEnabled)
                            {
                                sb.AppendLine("Global or Specific logging is disabled");
                            }

                            var status = sb.ToString();

                            await _workflowRunsDataAccess.UpdateIsLoggedAsync(dbWorkflowRun.WorkflowRunId, false, dbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Ignore, status);
                            _logger.LogDebug(status);
                        }

                        records = null;
                        dbWorkflowRun = null;

                        logSettingsToUse = null;
                        subscriptionSettings = null;
                        workflowRun = null;
                        return;
                    }
                    catch (Exception e)
                    {
                        // Any exception not handled above, such as a regex timeout or an error
                        // rethrown from CreateLogEventsForRunByFilterAsync, stores the run as
                        // Ignore. The run is taken from item because the try block's locals are
                        // out of scope here.
                        _logger.LogError(e, "Error in LoggingBackgroundService while reading Message, Update Is logged");
                        await _workflowRunsDataAccess.UpdateIsLoggedAsync(item.DbWorkflowRun.WorkflowRunId, false, item.DbWorkflowRun.LoggedEventHubRecordsCount, LoggingStatus.Ignore, "Error in LoggingBackgroundService while reading Message");
                        return;
                    }
                    finally
                    {
                        // Runs on every path, including the early returns, so each item read is
                        // matched by exactly one decrement. This lets the counter fall back to
                        // zero and allows the next fetch.
                        Interlocked.Decrement(ref _unprocessedMessagesInChannel);
                    }
                }
                );
            }
            catch (Exception e)
            {
                // An exception that leaves Parallel.ForEachAsync, including the
                // OperationCanceledException raised when stoppingToken is cancelled, ends the
                // consumer and is only logged here.
                _logger.LogError(e, "Error in LoggingBackgroundService");
            }
        }, stoppingToken);

        // Hands the stored settings to the base BeforeStart; by this point the consumer task above
        // has been scheduled.
        return base.BeforeStart(_settings, stoppingToken);
    }

    /// <summary>
    /// Producer step. It refreshes _settings and then acts only when every previously queued item
    /// has been processed and no earlier fetch is still running. In that case it reads each
    /// subscription's pending runs in parallel and writes them into the channel. A run that cannot
    /// be queued is skipped without touching its stored state.
    /// </summary>
    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogDebug(nameof(DoWorkAsync));

            _settings = settings;

            _logger.LogDebug("Channel Count: {count}", _channel?.Reader?.Count);

            // Fetch the next workflow runs from the database only when the channel is drained and no fetch is running
            if (_unprocessedMessagesInChannel < 1 && !_running)
            {
                _running = true;
                _logger.LogDebug("Channel is not full. Fetching data from db");

                // Subscriptions are processed in parallel, each with its own database calls. The
                // stoppingToken here is the per-iteration token of this outer loop, and it is
                // passed on to the inner loop.
                await Parallel.ForEachAsync(_settings.Subscriptions, cancellationToken, async (subscriptionSettings, stoppingToken) =>
                {
                    List<DbWorkflowRun> dbWorkflowRuns = new();
                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // The database subscription is looked up by the same AzureId key. If none
                        // is found, the subscription is skipped and only an error is logged.
                        var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);
                        if (dbSubscription is null)
                        {
                            _logger.LogError("No dbSubscription found for {subscriptionAzureId}", subscriptionSettings.GetAzureId);
                            return;
                        }

                        dbWorkflowRuns = await _workflowRunsDataAccess.SelectNotLoggedRecordsAsync(dbSubscription.SubscriptionId);
                        _logger.LogDebug("Found {count} records to log for {subscriptionAzureId}", dbWorkflowRuns?.Count, subscriptionSettings?.GetAzureId);

                        // A null result throws here, lands in the catch below and skips this
                        // subscription.
                        ArgumentNullException.ThrowIfNull(dbWorkflowRuns);

                        dbSubscription = null;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in LoggingBackgroundService while fetching data from db. Select not Logged");
                        return;
                    }

                    _logger.LogDebug("Start writing to the channel the data to log");
                    // Runs are queued in parallel too, so their order in the channel can differ
                    // from the order the database returned.
                    await Parallel.ForEachAsync(dbWorkflowRuns, stoppingToken, async (dbWorkflowRun, stoppingTokenNested) =>
                    {
                        stoppingTokenNested.ThrowIfCancellationRequested();

                        // Settings are looked up again from the run's own subscription rather than
                        // taken from the outer loop. A run without matching settings is skipped.
                        var subscriptionAzureId = dbWorkflowRun.Workflow.ResourceGroup.Subscription.AzureId;
                        var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s =>
                            s.GetAzureId == subscriptionAzureId);

                        if (subscriptionSettings is null)
                        {
                            _logger.LogError("No Subscription Settings found for {subscriptionAzureId}",
                                subscriptionAzureId);
                            return;
                        }
                        _logger.LogDebug("Subscription Settings found for {subscriptionAzureId}", subscriptionAzureId);

                        List<WorkflowRuntimeLog>? records = null;

                        // Decompress
                        try
                        {
                            // A run whose records cannot be decompressed is skipped after its
                            // error is logged. It is not queued and its stored state is unchanged.
                            records = _compressionService.Decompress<List<WorkflowRuntimeLog>>(dbWorkflowRun.EventHubRecords, nameof(DoWorkAsync));
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "Error in LoggingBackgroundService while decompressing data");
                            return;
                        }

                        _logger.LogDebug("Records to insert to the channel {count}", records?.Count);
                        _logger.LogDebug("Waiting to write to the channel");
                        // WaitToWriteAsync returns true once the bounded channel has room and
                        // false only when the channel is completed; it throws on cancellation.
                        // TryWrite can still fail if another parallel writer took the free slot
                        // first, so the loop waits 100 ms and tries again.
                        while (await _channel.Writer.WaitToWriteAsync(stoppingTokenNested))
                        {
                            _logger.LogDebug("Try Writing to the channel");
                            if (_channel.Writer.TryWrite((dbWorkflowRun, records)))
                            {
                                // The counter is raised only after the write succeeded, so it
                                // never includes items that were not queued.
                                Interlocked.Increment(ref _unprocessedMessagesInChannel);
                                _logger.LogDebug("Writing to the channel successful");
                                return;
                            }
                            
                            await Task.Delay(100, stoppingTokenNested);
                        }

                        // Reached only when WaitToWriteAsync returns false, because a successful
                        // write returns from inside the loop.
                        _logger.LogDebug("Records inserted to the channel.{count}", records?.Count);
                    });
                });
            }
        }
        catch (Exception e)
        {
            // Errors from the parallel loops, including cancellation, are logged here and not
            // rethrown to the base class.
            _logger.LogError(e, $"Error in LoggingBackgroundService. {nameof(DoWorkAsync)}");
        }
        finally
        {
            // Always clears the fetch flag, also after an exception, so the next call can fetch
            // again once the channel is drained.
            _running = false;
        }
    }

    /// <summary>
    /// The interval reported to the base class is a fixed 10 seconds; the settings argument is not
    /// read.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings) => TimeSpan.FromSeconds(10);

    /// <summary>
    /// Numbers the events, posts them to the log API's batch endpoint in chunks of 100 and checks
    /// the returned receipts against the posted EventNumbers. A transport failure, an unsuccessful
    /// status code or receipts that deserialize to null stop at that batch. The run is then stored
    /// as not logged with Error, Gallerel and the next error count, and batches already posted stay
    /// posted. Otherwise the run is stored as logged, with any receipt errors folded into its
    /// status.
    /// </summary>
    private async Task LogEventsForRunAsync(
        List<Gallerel.Contracts.Logging.LogEventDto> logEvents,
        DbWorkflowRun dbWorkflowRun,
        SubscriptionSettings subscriptionSettings)
    {
        try
        {
            // Assign EventNumbers
            int eventCounter = 1;
            // EventNumber runs from 1 to n over the whole run, not per batch, so a receipt's
            // EventNumber identifies one event across all batches. Example: 250 events get 1 to
            // 250, and the third batch holds 201 to 250.
            foreach (var e in logEvents) e.EventNumber = eventCounter++;

            // Uses the named client GallerelLogApi, the same name GetBodyFromLinkAsync uses for
            // content links.
            using var httpClient = _httpClientFactory.CreateClient("GallerelLogApi");
            // Define batch size and endpoint
            const int batchSize = 100;
            // The trailing slash is trimmed, so exactly one slash separates LogAPI from the fixed
            // batch path whether or not LogAPI was configured with one.
            string baseUrl = subscriptionSettings.Log.LogAPI.TrimEnd('/') + "/api/LogEvent/batch";

            // Mitigation: log which receipts we got (from any batch)
            var overallReceipts = new List<LogReceiptDto>();
            int overallSuccesses = 0;
            LoggingStatus overallStatus = LoggingStatus.OK;
            var overallLogText = new System.Text.StringBuilder();

            // Chunk yields arrays of up to 100 events. 250 events give batches of 100, 100 and 50,
            // posted one after another.
            foreach (var batch in logEvents.Chunk(batchSize))
            {
                HttpResponseMessage response;
                try
                {
                    // PostAsJsonAsync serialises the batch array as JSON using the web defaults of
                    // System.Net.Http.Json.
                    response = await httpClient.PostAsJsonAsync(baseUrl, batch);

                    _logger.LogDebug("Posted batch of {Count} events", batch.Length);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error posting batch to LogAPI");
                    // The stored flags combine Error, Gallerel and the next step of the error
                    // counter derived from the run's previous LoggingStatus. The logged-record
                    // count already on the run is passed on unchanged.
                    await _workflowRunsDataAccess.UpdateIsLoggedAsync(
                        dbWorkflowRun.WorkflowRunId,
                        false,
                        dbWorkflowRun.LoggedEventHubRecordsCount,
                        LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus),
                        "Exception posting batch: " + ex.Message);
                    return;
                }
                
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogError("LogAPI returned {Status} for batch", response.StatusCode);
                    await _workflowRunsDataAccess.UpdateIsLoggedAsync(
                        dbWorkflowRun.WorkflowRunId,
                        false,
                        dbWorkflowRun.LoggedEventHubRecordsCount,
                        LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus),
                        $"LogAPI responded {(int)response.StatusCode} {response.ReasonPhrase}");
                    return;
                }

                var content = await response.Content.ReadAsStringAsync();
                // Read with default JsonSerializer options, so property name matching is
                // case-sensitive.
                var receipts = JsonSerializer.Deserialize<List<LogReceiptDto>>(content);

                if (receipts is null)
                {
                    _logger.LogError("Failed to deserialize receipts for batch");
                    await _workflowRunsDataAccess.UpdateIsLoggedAsync(
                        dbWorkflowRun.WorkflowRunId,
                        false,
                        dbWorkflowRun.LoggedEventHubRecordsCount,
                        LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus),
                        "Deserialized LogReceipts is null");
                    return;
                }

                // All receipts are collected only for the debug list of EventIds built after the
                // loop.
                overallReceipts.AddRange(receipts);

                // Count successful receipts
                foreach (var r in receipts)
                {
                    // Every receipt with a status other than Ok adds the error flags and a line
                    // naming its EventNumber; Ok receipts are only counted.
                    if (r.Status == LogReceiptStatusDto.Ok)
                        overallSuccesses++;
                    else
                    {
                        overallStatus |= LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus);
                        overallLogText.AppendLine($"Error logging EventNumber {r.EventNumber}: Status={r.Status}");
                    }
                }

                // Detect missing receipts (no successful response for an event)
                var missing = batch
                    .Where(e => !receipts.Any(r => r.EventNumber == e.EventNumber))
                    .Select(e => e.EventNumber);

                // Each event in this batch that has no receipt with the same EventNumber also adds
                // the error flags. Example: a batch of 101 to 200 with receipts for all but 150
                // adds 'No receipt for EventNumber 150'. Receipts are never matched against events
                // from other batches.
                foreach (var missingEvent in missing)
                {
                    overallStatus |= LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus);
                    overallLogText.AppendLine($"No receipt for EventNumber {missingEvent}");
                }
            }

            // Finally, persist result to DB
            if (overallReceipts.Count > 0)
            {
                // Builds a comma-separated EventId list only for the debug log. The trailing ', '
                // is trimmed, so ids a and b give 'a, b'.
                var sb = new StringBuilder();
                foreach (var logReceipt in overallReceipts)
                {
                    sb.Append(logReceipt.EventId);
                    sb.Append(", ");
                }
                var EventIdsToLog = sb.ToString().TrimEnd(' ').TrimEnd(',');
                _logger.LogDebug("EventIds added to Gallerel {ids}", EventIdsToLog);
            }
            
            // Reached after every batch was posted and answered. isLogged is true even when
            // receipts reported errors; those appear only in the status flags and the text. The
            // stored count becomes the number of Ok receipts, not the count carried on the run.
            await _workflowRunsDataAccess.UpdateIsLoggedAsync(
                dbWorkflowRun.WorkflowRunId,
                true,
                overallSuccesses,
                overallStatus,
                overallLogText.ToString().Trim());
        }
        catch (Exception exOuter)
        {
            _logger.LogError(exOuter, "Unexpected error in LogEventsForRunAsync");
            // An exception outside the per-batch post, for example while reading or parsing the
            // response, stores the run as not logged with the same error flags.
            await _workflowRunsDataAccess.UpdateIsLoggedAsync(
                dbWorkflowRun.WorkflowRunId,
                false,
                dbWorkflowRun.LoggedEventHubRecordsCount,
                LoggingStatus.Error | LoggingStatus.Gallerel | GetErrorCount(dbWorkflowRun.LoggingStatus),
                "Unhandled exception: " + exOuter.Message);
        }
    }

    /// <summary>
    /// Advances an error counter kept in LoggingStatus flags. If the previous status lacks the
    /// Error flag, the result is Count1. With Error, Count2 set gives Count3, otherwise Count1 set
    /// gives Count2, otherwise Count1. Example: a previous status with Error and Count1 but not
    /// Count2 gives Count2.
    /// </summary>
    private static LoggingStatus GetErrorCount(LoggingStatus dbWorkflowRunLoggingStatus)
    {
        var loggingStatus = LoggingStatus.Count1;
        if (dbWorkflowRunLoggingStatus.HasFlag(LoggingStatus.Error))
        {
            if (dbWorkflowRunLoggingStatus.HasFlag(LoggingStatus.Count2))
            {
                loggingStatus = LoggingStatus.Count3;
            }
            else if (dbWorkflowRunLoggingStatus.HasFlag(LoggingStatus.Count1))
            {
                loggingStatus = LoggingStatus.Count2;
            }
        }

        return loggingStatus;
    }

    /// <summary>
    /// Builds the ordered event list for a fetched run. Optional trigger start and end events come
    /// first, then start and end events per non-skipped action in StartTime order, each limited by
    /// the action filters and by the MaxActionsLogEvents and MaxRepetitionsLogEvents caps. An
    /// action inside a loop expands into one pair per repetition. Any exception is logged and
    /// rethrown to the consumer.
    /// </summary>
    private async Task<List<Gallerel.Contracts.Logging.LogEventDto>> CreateLogEventsForRunByFilterAsync(
        WorkflowRunDTO workflowRun, DbWorkflowRun dbWorkflowRun, LogSettingsBase logSettingsToUse,
        SubscriptionSettings subscriptionSettings)
    {
        // Declared outside the loops so the MaxActionsLogEvents message is logged once per run,
        // whichever branch first reaches the cap.
        var actionCounterReached = false;
        try
        {
            List<Gallerel.Contracts.Logging.LogEventDto> logEvents = [];
            var logEventCorrelation = new LogEventCorrelation();

            // trigger start
            if (logSettingsToUse.TriggerSetting.LogTriggerStart)
            {
                logEvents.Add(await CreateLogEventTriggerStartAsync(subscriptionSettings.Log.LogAgentId, workflowRun, dbWorkflowRun, logEventCorrelation, logSettingsToUse.TriggerSetting));
            }

            // trigger end
            if (logSettingsToUse.TriggerSetting.LogTriggerEnd)
            {
                logEvents.Add(await CreateLogEventTriggerEndAsync(subscriptionSettings.Log.LogAgentId, workflowRun, dbWorkflowRun, logEventCorrelation, logSettingsToUse.TriggerSetting));
            }

            // ResetSequenceNumber is called after the trigger events, so action numbering does not
            // depend on whether zero, one or two trigger events were added.
            logEventCorrelation.ResetSequenceNumber();

            // With no ActionsSettings entry at all, one enabled filter with all three checkboxes
            // set is added, so every action is considered for full logging.
            bool noFilterFound = logSettingsToUse.ActionsSettings.Count == 0;
            var actionsSettingsToUse = logSettingsToUse.ActionsSettings.ToList();
            // True when any entry, enabled or not, has a body or tracked properties checkbox set.
            var matchOnAnySpecificLogCheckbox = logSettingsToUse.ActionsSettings.Any(s =>
                (s.LogInputBody || s.LogOutputBody) ||
                s.LogTrackedProperties);

            if (noFilterFound)
            {
                // Create a default filter to log all actions
                actionsSettingsToUse.Add(new ActionFilterSetting
                {
                    Enabled = true,
                    LogInputBody = true,
                    LogTrackedProperties = true,
                    LogOutputBody = true,
                });
            }

            // If entries exist but none of them sets any checkbox, no action events are built and
            // the list holds only trigger events.
            if (noFilterFound || matchOnAnySpecificLogCheckbox)
            {
                if (workflowRun.Properties?.Actions is not null)
                {
                    // Actions with status Skipped are dropped and the rest are ordered by
                    // StartTime, so events follow execution order. OrderBy is stable, so actions
                    // with equal start times keep their dictionary order.
                    var actionsNotSkipped = workflowRun.Properties.Actions.Where(ab => ab.Value.Status != "Skipped").OrderBy(e => e.Value.StartTime);

                    int actionCounter = 0;
                    // Decompressed once per run here and shared by the tracked property lookup and
                    // by the synthesized repetitions for every action.
                    var recordForTheCurrentRun =
                        _compressionService.Decompress<List<WorkflowRuntimeLog>>(dbWorkflowRun.EventHubRecords, nameof(CreateLogEventsForRunByFilterAsync));
                    foreach (var action in actionsNotSkipped)
                    {
                        // Create Action events
                        var actionTrackedProperties =
                            GetTrackedPropertiesForActionFromDbWorkflowRun(recordForTheCurrentRun, action.Key);
                        var workflowRunAction = action.Value;
                        var actionFilterSettings = actionsSettingsToUse;
                        // Only enabled entries take part in ShouldLogAccordingToSetting.
                        var enabledActionFilterSettings = actionFilterSettings.Where(a => a.Enabled).ToList();

                        // Default to true, if no filter then log all.
                        var logTrackedProperties = true;
                        var logInputBody = true;
                        var logOutputBody = true;
                        var trackedPropertyNames = new List<string>();
                        // Tracked property names come from the EventHub records when they hold
                        // any, otherwise from the API action's TrackedProperties. These names are
                        // what the tracked property filters test.
                        if (actionTrackedProperties != null && actionTrackedProperties.Count > 0)
                            trackedPropertyNames = actionTrackedProperties.Keys.Select(i => i).ToList();
                        else
                        {
                            if (action.Value?.TrackedProperties != null)
                                trackedPropertyNames = action.Value.TrackedProperties.Keys.Select(i => i).ToList();
                        }

                        // When at least one entry is enabled, each flag is decided separately by
                        // the entries that have that checkbox set, so an action can get its input
                        // body but not its output body. When no entry is enabled, all three flags
                        // stay true.
                        if (enabledActionFilterSettings.Count > 0)
                        {
                            logTrackedProperties = ShouldLogAccordingToSetting(
                                 enabledActionFilterSettings.Where(a => a.LogTrackedProperties).ToList(), action.Key,
                                trackedPropertyNames);

                            logInputBody = ShouldLogAccordingToSetting(
                                enabledActionFilterSettings.Where(a => a.LogInputBody).ToList(), action.Key,
                                trackedPropertyNames);

                            logOutputBody = ShouldLogAccordingToSetting(
                                enabledActionFilterSettings.Where(a => a.LogOutputBody).ToList(), action.Key,
                                trackedPropertyNames);
                        }

                        // A RepetitionCount marks an action inside a loop, which is logged once
                        // per repetition instead of once overall.
                        if (workflowRunAction.RepetitionCount.HasValue)
                        {
                            // action in Each
                            List<WorkflowRunActionRepetitionDTO> repetitions = new();

                            // Bodies need content links, so the full repetitions list is fetched
                            // from the Azure management API only when a body is wanted. The URL
                            // form follows the same consumption or standard split on WebSiteName.
                            if (logInputBody || logOutputBody)
                            {
                                // Do a Call to get Repetitions Full List
                                if (string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow.WebSiteName))
                                {
                                    var requestUrl =
                                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/" +
                                        $"{dbWorkflowRun.Workflow.ResourceGroup.Name}/providers/Microsoft.Logic/workflows/" +
                                        $"{dbWorkflowRun.Workflow.AzureName}/runs/{dbWorkflowRun.AzureName}/actions/{action.Key}/" +
                                        $"repetitions?api-version=2016-10-01";

                                    repetitions = await _azureApiService.GetAllWorkflowRunActionRepetitionsAsync(
                                        subscriptionSettings, requestUrl);
                                }
                                else
                                {
                                    var requestUrl =
                                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/" +
                                        $"{dbWorkflowRun.Workflow.ResourceGroup.Name}/providers/Microsoft.Web/sites/" +
                                        $"{dbWorkflowRun.Workflow.WebSiteName}/hostruntime/runtime/webhooks/workflow/" +
                                        $"api/management/workflows/{dbWorkflowRun.Workflow.AzureName}/runs/{dbWorkflowRun.AzureName}/" +
                                        $"actions/{action.Key}/repetitions?api-version=2022-03-01";

                                    repetitions = await _azureApiService.GetAllWorkflowRunActionRepetitionsAsync(subscriptionSettings, requestUrl);
                                }
                            }
                            else
                            {
                                // When no body is wanted, repetitions are built from the EventHub
                                // records instead, avoiding the API call. Their links are empty
                                // but non-null ContentLinkDTO objects, so the end event below is
                                // still created.
                                repetitions = CreateRepetitionsByActionNameFromDbWorkflowRun(recordForTheCurrentRun,
                                    action.Key, actionTrackedProperties);
                            }

                            if (logSettingsToUse.Repetitions1stLevel)
                            {
                                // Take(1) runs before Skipped repetitions are removed, so if the
                                // first repetition has status Skipped, none are left to log.
                                repetitions = repetitions.Take(1).ToList();
                            }

                            // Skip if repetition is skipped
                            repetitions = repetitions.Where(r => !(r.Properties?.Status).Compare("Skipped"))
                                .ToList();

                            // Each looped action gets a fresh correlation, separate from the run's
                            // logEventCorrelation.
                            var repetitionEventCorrelation = new LogEventCorrelation();
                            int repCounter = 0;
                            bool repetionCounterReached = false;
                            foreach (var repetition in repetitions)
                            {
                                // The caps apply only when Repetitions1stLevel is off. repCounter
                                // counts per action, while actionCounter counts every logged
                                // action or repetition in the run. Example: with
                                // MaxRepetitionsLogEvents 10 and MaxActionsLogEvents 50, an action
                                // with 30 repetitions logs 10 and raises actionCounter by 10. The
                                // loop keeps iterating with continue but logs nothing more.
                                if (!logSettingsToUse.Repetitions1stLevel)
                                {
                                    if (repCounter >= logSettingsToUse.MaxRepetitionsLogEvents)
                                    {
                                        if (!repetionCounterReached)
                                            _logger.LogDebug("MaxRepetitionsLogEvents reached. Skipping the rest of the repetitions. RepCounter is: {repCounter}, MaxRepetitionsLogEvents is: {MaxRepetitionsLogEvents}", repCounter, logSettingsToUse.MaxRepetitionsLogEvents);
                                        repetionCounterReached = true;
                                        continue;
                                    }
                                    else if (actionCounter >= logSettingsToUse.MaxActionsLogEvents)
                                    {
                                        if (!actionCounterReached)
                                            _logger.LogDebug("MaxActionsLogEvents reached. Skipping the rest of the actions. ActionCounter is: {actionCounter}, MaxActionsLogEvents is: {MaxActionsLogEvents}", actionCounter, logSettingsToUse.MaxActionsLogEvents);
                                        actionCounterReached = true;
                                        continue;
                                    }
                                }
                                
                                // The start event's time is returned so the end event can fall
                                // back to it when the repetition has no EndTime.
                                var logDateTimeStart = await CreateLogEventActionStartAsync(
                                    logEvents,
                                    subscriptionSettings.Log.LogAgentId,
                                    workflowRun, dbWorkflowRun, action,
                                    repetition, repetitionEventCorrelation, logInputBody, logTrackedProperties);

                                // An end event is created only when the repetition or the action
                                // has an outputs link.
                                if (repetition?.Properties?.OutputsLink is not null ||
                                    action.Value?.OutputsLink is not null)
                                {
                                    await CreateLogEventActionEndAsync(
                                        logEvents,
                                        subscriptionSettings.Log.LogAgentId,
                                        workflowRun, dbWorkflowRun, action, repetition,
                                        repetitionEventCorrelation, logDateTimeStart, logOutputBody, logTrackedProperties);
                                }

                                repetitionEventCorrelation.ResetSequenceNumber();
                                repCounter++;
                                actionCounter++;
                            }
                        }
                        else
                        {
                            // For an action outside a loop, the total cap is the only limit, and
                            // it applies whatever Repetitions1stLevel is set to.
                            if (actionCounter >= logSettingsToUse.MaxActionsLogEvents)
                            {
                                if (!actionCounterReached)
                                    _logger.LogDebug("MaxActionsLogEvents reached. Skipping the rest of the actions. ActionCounter is: {actionCounter}, MaxActionsLogEvents is: {MaxActionsLogEvents}", actionCounter, logSettingsToUse.MaxActionsLogEvents);
                                actionCounterReached = true;
                                continue;
                            }

                            // Actions outside loops share the run's logEventCorrelation, unlike
                            // repetitions.
                            DateTimeOffset logDateTimeStart = await CreateLogEventActionStartAsync(
                                logEvents,
                                subscriptionSettings.Log.LogAgentId,
                                workflowRun, dbWorkflowRun,
                                action, null,
                                logEventCorrelation, logInputBody, logTrackedProperties);

                            // Without an outputs link, only the start event is written for this
                            // action.
                            if (action.Value.OutputsLink is not null)
                            {
                                await CreateLogEventActionEndAsync(
                                    logEvents,
                                    subscriptionSettings.Log.LogAgentId,
                                    workflowRun, dbWorkflowRun,
                                    action, null,
                                    logEventCorrelation, logDateTimeStart, logOutputBody, logTrackedProperties);
                            }

                            logEventCorrelation.ResetSequenceNumber();
                            actionCounter++;
                        }
                    }
                }
            }

            return logEvents;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in CreateLogEventsAsync");
            throw;
        }
    }

    /// <summary>
    /// Takes the first record whose action name compares equal to key and carries at least one
    /// tracked property. The result is never null, so callers can read Count directly.
    /// </summary>
    private Dictionary<string, object> GetTrackedPropertiesForActionFromDbWorkflowRun(List<WorkflowRuntimeLog> recordForTheRun, string key)
    {
        var eventHubRecord = recordForTheRun.FirstOrDefault(r => r.Properties.Resource.ActionName.Compare(key) && r.Properties?.TrackedProperties?.Count>0);
        var trackedProperties = eventHubRecord?.Properties?.TrackedProperties ?? new Dictionary<string, object>();

        return trackedProperties;
    }

    /// <summary>
    /// Each record for actionName whose status does not compare as Running becomes one repetition,
    /// carrying its times, tracking id, code, error and status. Name is left unset,
    /// RepetitionIndexes is empty, the links are empty objects, and every repetition shares the
    /// single tracked properties dictionary passed in.
    /// </summary>
    private List<WorkflowRunActionRepetitionDTO> CreateRepetitionsByActionNameFromDbWorkflowRun(
        List<WorkflowRuntimeLog> recordForTheRun, string actionName, Dictionary<string, object> actionTrackedP)
    {
        var repetitions = recordForTheRun
            .Where(r => !(r.Properties?.Status).Compare("Running") && (r.Properties?.Resource?.ActionName).Compare(actionName)).Select(action => new WorkflowRunActionRepetitionDTO
            {
                Type = "Microsoft.Logic/workflows/runs/actions/repetitions",
                Properties = new WorkflowRunActionRepetitionPropertiesDTO
                {
                    StartTime = action.Properties.StartTime,
                    EndTime = action.Properties.EndTime,
                    Correlation = new ActionCorrelationDTO
                    {
                        ActionTrackingId = action.Properties.Correlation.ActionTrackingId,
                    },
                    Code = action.Properties.Code,
                    Error = action.Properties.Error,
                    Status = action.Properties.Status,
                    InputsLink = new ContentLinkDTO(),
                    RepetitionIndexes = new List<RepetitionIndexDTO>(),
                    OutputsLink = new ContentLinkDTO(),
                    TrackedProperties = actionTrackedP
                }
            }).ToList();
        return repetitions;
    }

    /// <summary>
    /// Adds the start event of an action or of one repetition to logevents and returns its
    /// LogDateTime. When neither tracked properties nor a body is wanted, it adds nothing and
    /// returns DateTimeOffset.MinValue, which CreateActionDefaultEvent treats as no start time for
    /// the matching end event.
    /// </summary>
    private async Task<DateTimeOffset> CreateLogEventActionStartAsync(
        List<Gallerel.Contracts.Logging.LogEventDto> logevents,
        int logAgentId,
        WorkflowRunDTO workflowRun,
        DbWorkflowRun dbWorkflowRun,
        KeyValuePair<string, WorkflowRunActionPropertiesDTO> action,
        WorkflowRunActionRepetitionDTO? repetition,
        LogEventCorrelation logEventCorrelation,
        bool logBody,
        bool logInputProperties)
    {
        DateTimeOffset logDateTime = DateTimeOffset.MinValue;
        Dictionary<string, string> context = new();
        Dictionary<string, string>? trackedPropertiesForCurrent = new();
        string? processingModuleType = null;
        ContentLinkDTO? bodyLink = null;
        Guid? logEventServiceInstanceActId = null;

        if (!logInputProperties && !logBody)
        {
            return logDateTime;
        }

        processingModuleType = "Microsoft.Logic/workflows/runs/actions";
        bodyLink = action.Value.InputsLink;

        // A repetition supplies its own tracking id, inputs link and type; otherwise the action's
        // are used. A tracking id that is not a GUID gives a null activity id.
        if (repetition is not null)
        {
            logEventServiceInstanceActId = TryParseActionTrackingId(repetition);
            bodyLink = repetition.Properties.InputsLink;
            processingModuleType = repetition.Type;
        }
        else
        {
            logEventServiceInstanceActId = TryParsActionTrackingId(action);
        }

        // Context is built only when tracked properties are wanted. Otherwise it stays empty, and
        // CreateDefaultEvent stores a null context with ProcessingMachineName 'Azure'.
        if (logInputProperties)
        {
            if (repetition is not null)
            {
                context = CreateRepetitionContext(repetition);
                trackedPropertiesForCurrent = GetTrackedProperties(dbWorkflowRun, repetition.Properties.TrackedProperties);
            }
            else
            {
                context = CreateActionContext(ref action);
                trackedPropertiesForCurrent = GetTrackedProperties(dbWorkflowRun, action.Value.TrackedProperties);
            }

            if (trackedPropertiesForCurrent.Count > 0)
            {
                // Merge order is: action or repetition fields, then tracked properties, then the
                // foreach item count, then the run context. MergeLeft decides which value wins
                // when keys are shared.
                context = context.MergeLeft(trackedPropertiesForCurrent);
            }

            if (bodyLink?.Metadata?.ForeachItemsCount != null)
            {
                context.Add("Foreach Items Count", bodyLink.Metadata.ForeachItemsCount.Value.ToString());
            }

            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        // With isStart true, LogDateTime comes from the repetition's or action's StartTime, which
        // must be set; logDateTimeStart is not used on this path.
        var logEventStart = CreateActionDefaultEvent(logAgentId, dbWorkflowRun, action,
            repetition,
            logEventCorrelation,
            context,
            isStart: true,
            logDateTimeStart: DateTimeOffset.MinValue);

        logEventStart.ServiceInstanceActivityId = logEventServiceInstanceActId;

        // Runs after CreateActionDefaultEvent, so for any status other than Succeeded its text and
        // code replace the missing-time warning set there.
        SetLogTextAndStatusCode(logEventStart, action, repetition);
        logEventStart.ProcessingModuleType = processingModuleType;
        logEventStart.OriginalMessageTypeName =
            $"{MESSAGETYPE_ACTION} - {dbWorkflowRun.Workflow.AzureName}/{action.Key}/In";
        logEventStart.ProcessingModuleName = action.Key;

        if (logBody)
        {
            // This is the same object as logEventStart, so setting Body here sets it on the event
            // added below. A failed or absent link leaves Body null.
            var logEvent = logEventStart;
            logEvent.Body = await GetBodyFromLinkAsync(bodyLink?.Uri);
        }
        
        logevents.Add(logEventStart);
        logDateTime = logEventStart.LogDateTime;

        return logDateTime;
    }

    /// <summary>
    /// Counterpart of CreateLogEventActionStartAsync for the end event, using the outputs link for
    /// the body and the Out suffix. logDateTimeStart is the value the start method returned and is
    /// used when no EndTime exists.
    /// </summary>
    private async Task CreateLogEventActionEndAsync(
        List<Gallerel.Contracts.Logging.LogEventDto> logEvents,
        int logAgentId,
        WorkflowRunDTO workflowRun,
        DbWorkflowRun dbWorkflowRun,
        KeyValuePair<string, WorkflowRunActionPropertiesDTO> action,
        WorkflowRunActionRepetitionDTO? repetition,
        LogEventCorrelation logEventCorrelation,
        DateTimeOffset logDateTimeStart,
        bool logBody,
        bool logTrackedProperties)
    {
        Dictionary<string, string> context = new Dictionary<string, string>();
        Dictionary<string, string>? trackedPropertiesForCurrent = new Dictionary<string, string>();
        string? processingModuleType = null;
        ContentLinkDTO? bodyLink = null;
        ContentLinkDTO? bodyLinkOutput = null;
        Guid? logEventServiceInstanceActId = null;

        if (!logTrackedProperties && !logBody)
        {
            return;
        }

        processingModuleType = "Microsoft.Logic/workflows/runs/actions";
        // The inputs link is still read so its foreach item count goes into the context, as on the
        // start event.
        bodyLink = action.Value.InputsLink;
        bodyLinkOutput = action.Value.OutputsLink;

        if (repetition is not null)
        {
            logEventServiceInstanceActId = TryParseActionTrackingId(repetition);
            bodyLink = repetition.Properties.InputsLink;
            bodyLinkOutput = repetition.Properties.OutputsLink;
            processingModuleType = repetition.Type;
        }
        else
        {
            logEventServiceInstanceActId = TryParsActionTrackingId(action);
        }

        if (logTrackedProperties)
        {
            if (repetition is not null)
            {
                context = CreateRepetitionContext(repetition);
                trackedPropertiesForCurrent = GetTrackedProperties(dbWorkflowRun, repetition.Properties.TrackedProperties);
            }
            else
            {
                context = CreateActionContext(ref action);
                trackedPropertiesForCurrent = GetTrackedProperties(dbWorkflowRun, action.Value.TrackedProperties);
            }

            if (trackedPropertiesForCurrent.Count > 0)
            {
                context = context.MergeLeft(trackedPropertiesForCurrent);
            }

            if (bodyLink?.Metadata?.ForeachItemsCount != null)
            {
                context.Add("Foreach Items Count", bodyLink.Metadata.ForeachItemsCount.ToString());
            }

            context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        }

        var logEventEnd = CreateActionDefaultEvent(logAgentId, dbWorkflowRun, action,
            repetition,
            logEventCorrelation,
            context,
            isStart: false,
            logDateTimeStart: logDateTimeStart);

        logEventEnd.ServiceInstanceActivityId = logEventServiceInstanceActId;
        SetLogTextAndStatusCode(logEventEnd, action, repetition);
        logEventEnd.ProcessingModuleType = processingModuleType;
        logEventEnd.OriginalMessageTypeName =
            $"{MESSAGETYPE_ACTION} - {dbWorkflowRun.Workflow.AzureName}/{action.Key}/Out";
        logEventEnd.ProcessingModuleName = action.Key;
        if (logBody)
        {
            var logEvent = logEventEnd;
            
            logEvent.Body = await GetBodyFromLinkAsync(bodyLinkOutput?.Uri);
        }

        logEvents.Add(logEventEnd);
    }

    /// <summary>
    /// Uses the repetition's status and error when a repetition is given, otherwise the action's.
    /// Succeeded leaves LogStatus and LogText unchanged; other statuses map as in the fallback
    /// path. A non-null error always rewrites the text. Example: status Failed with error code C
    /// and message M gives LogStatus -1 and 'Action Failed. Code: C. Message: M'.
    /// </summary>
    private void SetLogTextAndStatusCode(Contracts.Logging.LogEventDto logEvent,
        KeyValuePair<string, WorkflowRunActionPropertiesDTO> action,
        WorkflowRunActionRepetitionDTO? repetition)
    {
        var actionStatus = action.Value.Status;
        var actionError = action.Value.Error;

        if (repetition is not null)
        {
            actionStatus = repetition.Properties.Status;
            actionError = repetition.Properties.Error;
        }

        if (actionStatus.Compare("Succeeded")) //No Code, ok
        {
        }
        else if (actionStatus.Compare("Aborted"))
        {
            logEvent.LogStatus = -3;
            logEvent.LogText = "Action aborted";
        }
        else if (actionStatus.Compare("Cancelled"))
        {
            logEvent.LogStatus = 3;
            logEvent.LogText = "Action cancelled";
        }
        else
        {
            logEvent.LogStatus = -1;
            logEvent.LogText = $"Action {actionStatus}";
        }

        if (actionError != null)
        {
            logEvent.LogText = $"Action {actionStatus}. Code: {actionError.Code}. Message: {actionError.Message}";
        }
    }

    /// <summary>
    /// Milliseconds between start and end of the repetition when given, otherwise of the action;
    /// the int cast truncates. Example: 10:00:00.000 to 10:00:01.2504 gives 1250. Returns null if
    /// either time is missing, and a repetition never falls back to the action's times.
    /// </summary>
    private static int? GetProcessingTimeFromAction(
        KeyValuePair<string, WorkflowRunActionPropertiesDTO> action,
        WorkflowRunActionRepetitionDTO repetition)
    {
        if (repetition is not null)
        {
            if (repetition.Properties.EndTime.HasValue &&
                repetition.Properties.StartTime.HasValue)
                return (int)(repetition.Properties.EndTime.Value - repetition.Properties.StartTime.Value)
                    .TotalMilliseconds;
        }
        else
        {
            if (action.Value.EndTime.HasValue &&
                action.Value.StartTime.HasValue)
                return (int)(action.Value.EndTime.Value - action.Value.StartTime.Value)
                    .TotalMilliseconds;
        }

        return null;
    }

    /// <summary>
    /// Sets the time and directions for a start or end event and delegates the common fields to
    /// CreateDefaultEvent. End events fall back from EndTime to logDateTimeStart and then to the
    /// current UTC time. Each fallback logs a warning and marks the event with LogStatus 1 and the
    /// warning as its text.
    /// </summary>
    private Contracts.Logging.LogEventDto CreateActionDefaultEvent(
        int logAgentId,
        DbWorkflowRun dbWorkflowRun,
        KeyValuePair<string, WorkflowRunActionPropertiesDTO> action,
        WorkflowRunActionRepetitionDTO? repetition,
        LogEventCorrelation logEventCorrelation,
        Dictionary<string, string> context, 
        bool isStart, 
        DateTimeOffset logDateTimeStart)
    {
        string? logTextWarning = null;
        DateTimeOffset logDateTime;
        var endPointDirection = LogEventEndPointDirectionDto.Send;
        LogEventEventDirectionDto logEventEventDirection;
        int? processingTime = GetProcessingTimeFromAction(action, repetition);

        if (isStart)
        {
            // Times are wrapped with a zero offset, so they are treated as UTC.
            logDateTime = repetition is not null
                ? new DateTimeOffset(repetition.Properties.StartTime.Value, TimeSpan.Zero)
                : new DateTimeOffset(action.Value.StartTime.Value, TimeSpan.Zero);

            endPointDirection = LogEventEndPointDirectionDto.Receive;
            logEventEventDirection = LogEventEventDirectionDto.Started;
        }
        else
        {
            if (repetition is not null)
            {
                if (repetition.Properties.EndTime is not null)
                {
                    logDateTime = new DateTimeOffset(repetition.Properties.EndTime.Value,
                        TimeSpan.Zero);
                }
                else if (logDateTimeStart != DateTimeOffset.MinValue)
                {
                    logDateTime = logDateTimeStart;
                    logTextWarning =
                        $"No end time found for this repetition, using start time as time for this event";
                }
                else
                {
                    // MinValue here means the start event was not created, so the current time is
                    // used instead.
                    logDateTime = DateTimeOffset.UtcNow;
                    logTextWarning = "No start or end time found for this repetition";
                }
            }
            else
            {
                if (action.Value.EndTime is not null)
                {
                    logDateTime =
                        new DateTimeOffset(action.Value.EndTime.Value, TimeSpan.Zero);
                }
                else if (logDateTimeStart != DateTimeOffset.MinValue)
                {
                    logDateTime = logDateTimeStart;
                    logTextWarning =
                        "No end time found for this action, using start time as time for this event";
                }
                else
                {
                    logDateTime = DateTimeOffset.UtcNow;
                    logTextWarning = $"No start or end time found for this action";
                }
            }

            endPointDirection = LogEventEndPointDirectionDto.Send;
            logEventEventDirection = LogEventEventDirectionDto.Completed;
        }

        Contracts.Logging.LogEventDto logEvent = CreateDefaultEvent(
            logAgentId, dbWorkflowRun, 
            logEventCorrelation,
            context, 
            logDateTime,
            endPointDirection, logEventEventDirection, processingTime);
        
        if (logTextWarning is not null)
        {
            _logger.LogWarning("Sync Event Warning, {logTextWarning}, {dbWorkflowRun.AzureId}, Time: {logDateTimeStart}", logTextWarning, dbWorkflowRun.AzureId, logDateTimeStart.ToString());
            logEvent.LogText = logTextWarning;
            logEvent.LogStatus = 1;
        }

        return logEvent;
    }

    /// <summary>
    /// Builds readable context entries for an action: status, start and end as yyyy-MM-dd
    /// HH:mm:ss.fff, duration and tracking id. A missing start gives 'Never started' and no end
    /// entry; a start without an end gives 'Never ended'. The ref parameter is not modified here.
    /// </summary>
    private Dictionary<string, string> CreateActionContext(
        ref KeyValuePair<string, WorkflowRunActionPropertiesDTO> action)
    {
        Dictionary<string, string> context = new Dictionary<string, string>();
        if (action.Value != null)
        {
            context.Add("Action Status", action.Value.Status);
            if (action.Value.StartTime != null)
            {
                context.Add("Action Start date (UTC)",
                    action.Value.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                if (action.Value.EndTime != null)
                {
                    context.Add("Action End date (UTC)",
                        action.Value.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                    // The duration is formatted through the Floor(1) and ToReadableString
                    // extensions before it is stored.
                    context.Add("Action Duration",
                        (action.Value.EndTime.Value - action.Value.StartTime.Value)
                        .Floor(1)
                        .ToReadableString());
                }
                else
                {
                    context.Add("Action End date (UTC)",
                        "Never ended");
                }
            }
            else
            {
                context.Add("Action Start date (UTC)",
                    "Never started");
            }

            if (action.Value.Correlation is not null)
            {
                context.Add("Action Tracking Id",
                    action.Value.Correlation.ActionTrackingId);
            }
        }

        return context;
    }

    /// <summary>
    /// Turns tracked property values into strings. DateTime and DateTimeOffset go through
    /// ToFormattedDateTime with the settings culture, strings are kept as they are, JSON string
    /// elements go through GetString, and everything else through JsonSerializer. A null value
    /// becomes '[null]'. A value that fails is logged and left out while the rest continue; an
    /// error while iterating stops there and keeps what was already added.
    /// </summary>
    private Dictionary<string, string> GetTrackedProperties(DbWorkflowRun dbWorkflowRun,
        Dictionary<string, object>? trackedProperties)
    {
        var trackedPropertiesForCurrent = new Dictionary<string, string>();
        if (trackedProperties != null)
        {
            try
            {
                foreach (var trackedProperty in trackedProperties)
                {
                    string trackedPropertyKey = trackedProperty.Key;

                    if (trackedProperty.Value != null)
                    {
                        Type? trackedPropertyType = null;
                        string newTrackedPropertyValue;
                        try
                        {
                            trackedPropertyType = trackedProperty.Value.GetType();
                            if (trackedPropertyType == typeof(DateTime))
                            {
                                newTrackedPropertyValue =
                                    ((System.DateTime)trackedProperty.Value).ToFormattedDateTime(_settings.CultureInfo, true);
                            }
                            else if (trackedPropertyType == typeof(DateTimeOffset))
                            {
                                newTrackedPropertyValue =
                                    ((System.DateTimeOffset)trackedProperty.Value).ToFormattedDateTime(_settings.CultureInfo, true);
                            }
                            else if (trackedPropertyType == typeof(string))
                            {
                                newTrackedPropertyValue = (string)trackedProperty.Value;
                            }
                            else if (trackedProperty.Value is JsonElement jsonElement)
                            {
                                // Hantera String Values från Json sidan.
                                if (jsonElement.ValueKind is JsonValueKind.String)
                                {
                                    // GetString avoids the quotes that serialising a JSON string
                                    // element would add. By contrast, a JSON number 42 is
                                    // serialised as 42 and an object as compact JSON.
                                    newTrackedPropertyValue = jsonElement.GetString() ?? "";
                                }
                                else
                                {
                                    newTrackedPropertyValue = JsonSerializer.Serialize(trackedProperty.Value);
                                }
                                
                            }
                            else
                            {
                                newTrackedPropertyValue = JsonSerializer.Serialize(trackedProperty.Value);
                            }

                            trackedPropertiesForCurrent.AddTrackedProperty(trackedPropertyKey, newTrackedPropertyValue);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Here Timestamp holds the failing value's type name, or [NULL]
                                // when GetType was not reached.
                                string? Timestamp = "[NULL]";
                                if (trackedPropertyType != null)
                                {
                                    Timestamp = trackedPropertyType.Name;
                                }
                                _logger.LogWarning(ex, $"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Property # {trackedPropertyKey}, Data Type: {Timestamp}, will continue, (failed after {trackedPropertiesForCurrent.Count} properties)");
                            }
                            catch (Exception exx)
                            {
                                _logger.LogError(exx, $"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Property, will continue, (failed after {trackedPropertiesForCurrent.Count} properties)");
                            }
                        }
                    }
                    else
                    {
                        trackedPropertiesForCurrent.AddTrackedProperty(trackedPropertyKey, "[null]");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"SyncEvents: {dbWorkflowRun.AzureId}, Could not evaluate Tracked Properties, (failed after {trackedPropertiesForCurrent.Count} properties)");
            }
        }

        return trackedPropertiesForCurrent;
    }

    /// <summary>
    /// Adds the same entries as CreateActionContext for a repetition, plus its name and one entry
    /// per repetition index. Example: scope S with ItemIndex 3 gives key 'Repetition index # S' and
    /// value '3'.
    /// </summary>
    private Dictionary<string, string> CreateRepetitionContext(WorkflowRunActionRepetitionDTO repetition)
    {
        var context = new Dictionary<string, string>();
        if (repetition.Properties is not null)
        {
            context.Add("Action Status", repetition.Properties.Status);
            if (repetition.Properties.StartTime != null)
            {
                context.Add("Action Start date (UTC)",
                    repetition.Properties.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                if (repetition.Properties.EndTime != null)
                {
                    context.Add("Action End date (UTC)",
                        repetition.Properties.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));

                    context.Add("Action Duration",
                        (repetition.Properties.EndTime.Value - repetition.Properties.StartTime.Value)
                        .Floor(1)
                        .ToReadableString());
                }
                else
                {
                    context.Add("Action End date (UTC)",
                        "Never ended");
                }
            }
            else
            {
                context.Add("Action Start date (UTC)",
                    "Never started");
            }

            if (repetition.Properties.Correlation is not null)
            {
                context.Add("Action Tracking Id",
                    repetition.Properties.Correlation.ActionTrackingId);
            }
        }

        context.Add("Repetition name", repetition.Name);
        foreach (var ri in repetition.Properties.RepetitionIndexes)
        {
            context.Add("Repetition index # " + ri.ScopeName,
                ri.ItemIndex.ToString());
        }

        return context;
    }

    /// <summary>
    /// Returns the repetition's action tracking id as a Guid, or null when it is absent or not a
    /// GUID.
    /// </summary>
    private Guid? TryParseActionTrackingId(WorkflowRunActionRepetitionDTO repetition)
    {
        if (Guid.TryParse(repetition.Properties.Correlation?.ActionTrackingId,

            out var outguid))
        {
            return outguid;
        }

        return null;
    }

    /// <summary>
    /// Action counterpart of TryParseActionTrackingId, returning null for a missing or non-GUID
    /// tracking id.
    /// </summary>
    private Guid? TryParsActionTrackingId(KeyValuePair<string, WorkflowRunActionPropertiesDTO> action)
    {
        if (Guid.TryParse(action.Value.Correlation?.ActionTrackingId,

            out var outguid))
        {
            return outguid;
        }

        return null;
    }

    /// <summary>
    /// Returns true if any of the given entries matches; the entries are already narrowed to those
    /// with one checkbox set. An entry with no action filters and no tracked property filters
    /// matches every action. With action filters, the action name with underscores as spaces must
    /// match one of them, and if tracked property filters also exist, one tracked property name
    /// must match too. With only tracked property filters, one matching name is enough. An empty
    /// list gives false. Example: '^Send' matches Send_Email as 'Send Email'.
    /// </summary>
    private bool ShouldLogAccordingToSetting(
        List<ActionFilterSetting> filtersWithLogInputIsChecked,
        string actionName, List<string> trackedPropertyNames)
    {
        bool shouldLog;
        if (filtersWithLogInputIsChecked.Count == 0)
        {
            shouldLog = false;
        }
        else
        {
            shouldLog = false;

            foreach (var setting in filtersWithLogInputIsChecked)
            {
                if (setting.ActionFilters.Count == 0 && setting.TrackedPropertiesFilters.Count == 0)
                {
                    shouldLog = true;
                    break;
                }

                if (setting.ActionFilters.Any())
                {
                    var actionEvaluationResult = EvaluateRegex(actionName.ReplaceUnderscoreWithWhiteSpace(), setting.ActionFilters.Select(i => i.Filter).ToList());
                    if (actionEvaluationResult)
                    {
                        if (!setting.TrackedPropertiesFilters.Any())
                        {
                            shouldLog = true; // The Action has a match
                            break;
                        }

                        var trackedPropertiesEvaluationResult = EvaluateRegex(trackedPropertyNames,
                            setting.TrackedPropertiesFilters.Select(i => i.Filter).ToList());
                        if (trackedPropertiesEvaluationResult)
                        {
                            shouldLog = true; // The TrackedProperties has a match
                            break;
                        }
                    }
                }
                else
                {
                    if (setting.TrackedPropertiesFilters.Any())
                    {
                        var trackedPropertiesEvaluationResult = EvaluateRegex(trackedPropertyNames,
                            setting.TrackedPropertiesFilters.Select(i => i.Filter).ToList());
                        if (trackedPropertiesEvaluationResult)
                        {
                            shouldLog = true; // The TrackedProperties has a match
                            break;
                        }
                    }
                }
            }
        }

        return shouldLog;
    }

    /// <summary>
    /// Adds only the trigger fields that are present, so a trigger without an end time gets no end
    /// or duration entries.
    /// </summary>
    private Dictionary<string, string> CreateTriggerContext(WorkflowRunDTO workflowRun)
    {
        var context = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(workflowRun.Properties?.Trigger?.Status))
        {
            context.Add("Trigger Status", workflowRun.Properties.Trigger.Status);
        }

        if (workflowRun.Properties?.Trigger?.StartTime is not null)
        {
            context.Add("Trigger Start date (UTC)",
                workflowRun.Properties.Trigger.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        if (workflowRun.Properties?.Trigger?.EndTime is not null)
        {
            context.Add("Trigger End date (UTC)", 
                workflowRun.Properties.Trigger.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        if (workflowRun.Properties?.Trigger?.EndTime is not null &&
            workflowRun.Properties?.Trigger?.StartTime is not null)
        {
            context.Add("Trigger Duration",
                (workflowRun.Properties.Trigger.EndTime.Value - workflowRun.Properties.Trigger.StartTime.Value)
                .Floor(1)
                .ToReadableString());
        }

        if (workflowRun.Properties?.Trigger?.ScheduledTime is not null)
        {
            context.Add("Trigger Scheduled date (UTC)",
                workflowRun.Properties.Trigger.ScheduledTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        return context;
    }

    /// <summary>
    /// Run-level context added to trigger and action events. Run Status comes from the database
    /// run's GetStatusText, while times and names come from the API run. Subscription ID is the
    /// database subscription's SubscriptionId, not its AzureId. 'Run Identifier' is also read by
    /// CreateDefaultEvent as ProcessingMachineName.
    /// </summary>
    private static Dictionary<string, string> CreateRunContext(WorkflowRunDTO workflowRun, DbWorkflowRun dbWorkflowRun)
    {
        var context = new Dictionary<string, string>();
        context.Add("Run Status", dbWorkflowRun.GetStatusText());

        if (workflowRun.Properties?.StartTime is not null)
        {
            context.Add("Run Start date (UTC)", workflowRun.Properties.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        if (workflowRun.Properties?.EndTime is not null)
        {
            context.Add("Run End date (UTC)", workflowRun.Properties.EndTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        if (workflowRun.Properties?.EndTime is not null && workflowRun.Properties?.StartTime is not null)
        {
            context.Add("Run Duration", (workflowRun.Properties.EndTime.Value - workflowRun.Properties.StartTime.Value).Floor(1).ToReadableString());
        }

        if (!string.IsNullOrWhiteSpace(workflowRun.Name))
        {
            context.Add("Run Identifier", workflowRun.Name);
        }

        if (workflowRun.Properties?.Trigger is not null)
        {
            context.Add("Trigger", workflowRun.Properties.Trigger.Name);
        }

        if (workflowRun.Properties?.Workflow is not null)
        {
            context.Add("Logic app version", workflowRun.Properties.Workflow.Name);
        }

        if (!string.IsNullOrWhiteSpace(dbWorkflowRun.Workflow?.ResourceGroup?.AzureName))
        {
            context.Add("Resource Group", dbWorkflowRun.Workflow.ResourceGroup.AzureName);
        }

        if (!string.IsNullOrWhiteSpace(dbWorkflowRun?.Workflow?.ResourceGroup?.Location))
        {
            context.Add("Location", dbWorkflowRun.Workflow.ResourceGroup.Location);
        }

        if (!string.IsNullOrWhiteSpace(dbWorkflowRun?.Workflow?.ResourceGroup?.Subscription?.AzureName))
        {
            context.Add("Subscription", dbWorkflowRun.Workflow.ResourceGroup.Subscription.AzureName);
        }
        
        if (dbWorkflowRun?.Workflow?.ResourceGroup?.Subscription is not null)
        {
            context.Add("Subscription ID", dbWorkflowRun.Workflow.ResourceGroup.Subscription.SubscriptionId.ToString());
        }

        return context;
    }

    /// <summary>
    /// Processing time, event time and endpoint direction are set only when the trigger has both a
    /// start and an end time. Otherwise the event keeps DateTimeOffset.MinValue, direction Unknown
    /// and a processing time of 0. workflowRun.Properties.Trigger must be set.
    /// </summary>
    private Gallerel.Contracts.Logging.LogEventDto CreateTriggerDefaultEvent(int logAgentId,
        DbWorkflowRun dbWorkflowRun,
        WorkflowRunDTO workflowRun,
        LogEventCorrelation logEventCorrelation,
        LogEventEventDirectionDto logEventEventDirection,
        Dictionary<string, string> context,
        bool isStart)
    {
        DateTimeOffset logDateTime = DateTimeOffset.MinValue;
        LogEventEndPointDirectionDto logEventEndPointDirection = LogEventEndPointDirectionDto.Unknown;

        int? processingTime = 0;

        if (workflowRun.Properties.Trigger.EndTime is not null &&
            workflowRun.Properties.Trigger.StartTime is not null)
        {
            // Example: start 12:00:00.000 and end 12:00:00.750 give 750.
            processingTime =
                (int)(workflowRun.Properties.Trigger.EndTime.Value - workflowRun.Properties.Trigger.StartTime.Value)
                .TotalMilliseconds;

            if (isStart)
            {
                logDateTime = new DateTimeOffset((DateTime)workflowRun.Properties.Trigger.StartTime,
                    TimeSpan.Zero);

                logEventEndPointDirection = LogEventEndPointDirectionDto.Receive;
            }
            else
            {
                logDateTime = new DateTimeOffset(workflowRun.Properties.Trigger.EndTime.Value,
                    TimeSpan.Zero);

                logEventEndPointDirection = LogEventEndPointDirectionDto.Send;
            }
        }

        return CreateDefaultEvent(
            logAgentId, dbWorkflowRun, 
            logEventCorrelation, 
            context, 
            logDateTime,
            logEventEndPointDirection, logEventEventDirection, processingTime);
    }

    /// <summary>
    /// Common fields of every API-based event. SequenceNo is drawn from the correlation, so the
    /// order of calls decides the numbers. ApplicationInterchangeId prefers the client tracking id
    /// over the run's Azure name, and an empty context is stored as null.
    /// </summary>
    private Contracts.Logging.LogEventDto CreateDefaultEvent(int logAgentId, DbWorkflowRun dbWorkflowRun,
        LogEventCorrelation logEventCorrelation,
        Dictionary<string, string> context, 
        DateTimeOffset logDateTime,
        LogEventEndPointDirectionDto endPointDirection,
        LogEventEventDirectionDto logEventEventDirection,
        int? processingTime)
    {
        Contracts.Logging.LogEventDto logEvent = new()
        {
            SequenceNo = logEventCorrelation.GetNextSequenceNumber(),
            ApplicationInterchangeId = String.IsNullOrWhiteSpace(dbWorkflowRun.ClientTrackingId) ? dbWorkflowRun.AzureName : dbWorkflowRun.ClientTrackingId,
            ProcessingMachineName = context.ContainsKey("Run Identifier") ? context["Run Identifier"] : "Azure",
            ProcessName = dbWorkflowRun.Workflow?.AzureName,
            LogAgentValueId = logAgentId,
            LocalInterchangeId = logEventCorrelation?.LocalInterchangeId,
            LogDateTime = logDateTime,
            ProcessingTime = processingTime,
            EndPointDirection = endPointDirection,
            EventDirection = logEventEventDirection,
            EndPointName = dbWorkflowRun.Workflow?.Name,
            EndPointUri = dbWorkflowRun.Workflow?.AccessEndpoint,
            EndPointTypeId = LogEventEndPointTypeDto.MicrosoftAzureLogicApps,
            LogStatus = 0, // No Error
            Context = context.Count() > 0 ? context : null,
        };

        return logEvent;
    }

    /// <summary>
    /// Trigger start event with trigger and run context, empty text, and the trigger inputs body
    /// when LogTriggerInputBody is set. Errors are logged with the run name and rethrown.
    /// </summary>
    private async Task<Contracts.Logging.LogEventDto?> CreateLogEventTriggerStartAsync(int logAgentId, WorkflowRunDTO workflowRun,
        DbWorkflowRun dbWorkflowRun,
        LogEventCorrelation logEventCorrelation,
        TriggerSettings triggerSettings)
    {
        try
        {
            var context = CreateTriggerContext(workflowRun);
            var runContext = CreateRunContext(workflowRun, dbWorkflowRun);
            context = context.MergeLeft(runContext);
            Contracts.Logging.LogEventDto logEvent = CreateTriggerDefaultEvent(logAgentId, dbWorkflowRun,
                workflowRun,
                logEventCorrelation, LogEventEventDirectionDto.BeginProcess, context, true);

            logEvent.ServiceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
            logEvent.LogText = "";
            logEvent.ProcessingModuleType = "Microsoft.Logic/workflows/triggers";
            logEvent.OriginalMessageTypeName = $"{MESSAGETYPE_TRIGGGER} - {dbWorkflowRun.Workflow?.AzureName}/{workflowRun.Properties.Trigger.Name}/In";
            logEvent.ProcessingModuleName = workflowRun.Properties.Trigger.Name;

            if (triggerSettings.LogTriggerInputBody)
            {
                logEvent.Body = await GetBodyFromLinkAsync(workflowRun.Properties.Trigger.InputsLink?.Uri);
            }

            return logEvent;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error creating trigger start event for {workflowRun.Name}");
            throw;
        }
    }

    /// <summary>
    /// Trigger end event with the fixed 'Trigger fired' text and, when LogTriggerOutputBody is set,
    /// the trigger outputs body. Both trigger events take the same TriggerServiceInstanceActivityId
    /// from the shared correlation.
    /// </summary>
    private async Task<Contracts.Logging.LogEventDto> CreateLogEventTriggerEndAsync(int logAgentId, WorkflowRunDTO workflowRun,
        DbWorkflowRun dbWorkflowRun,
        LogEventCorrelation logEventCorrelation,
        TriggerSettings triggerSettings)
    {
        var context = CreateTriggerContext(workflowRun);
        context = context.MergeLeft(CreateRunContext(workflowRun, dbWorkflowRun));
        Contracts.Logging.LogEventDto logEvent = CreateTriggerDefaultEvent(logAgentId, dbWorkflowRun,
            workflowRun,
            logEventCorrelation, LogEventEventDirectionDto.Completed, context, false);

        logEvent.ServiceInstanceActivityId = logEventCorrelation.TriggerServiceInstanceActivityId;
        logEvent.LogText = "Trigger fired, start a new run";
        logEvent.ProcessingModuleType = "Microsoft.Logic/workflows/triggers";
        logEvent.OriginalMessageTypeName = $"{MESSAGETYPE_TRIGGGER} - {dbWorkflowRun.Workflow?.AzureName}/{workflowRun.Properties?.Trigger?.Name}/Out";
        logEvent.ProcessingModuleName = workflowRun?.Properties?.Trigger?.Name ?? "";

        if (triggerSettings.LogTriggerOutputBody)
        {
            logEvent.Body = await GetBodyFromLinkAsync(workflowRun.Properties?.Trigger?.OutputsLink?.Uri);
        }

        return logEvent;
    }

    /// <summary>
    /// Downloads a body as bytes from a content link. It returns null for a null or empty link and
    /// for any failure, so a missing body never stops the run. Only the part before '?' is logged,
    /// keeping the link's query string out of the log.
    /// </summary>
    private async Task<byte[]?> GetBodyFromLinkAsync(string? contentUrl)
    {
        if (string.IsNullOrEmpty(contentUrl))
        {
            return null;
        }

        try
        {
            using var httpClient = _httpClientFactory.CreateClient("GallerelLogApi");
            return await httpClient.GetByteArrayAsync(contentUrl);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting body from link {contentUrl}", contentUrl.Split('?')[0]);
            return null;
        }
    }

    /// <summary>
    /// Collects tracked property filters from every entry, enabled or not, and tests them against
    /// each record's tracked property keys. With no such filters, any record with at least one
    /// tracked property matches, because the string overload of EvaluateRegex returns true for an
    /// empty pattern list.
    /// </summary>
    private bool AnyTrackedPropertyMatches(List<WorkflowRuntimeLog> records, LogSettingsBase logSettings)
    {
        // only match on runLevelTrackedPropertiesFilter
        var runLevelTrackedPropertiesFilter =logSettings.ActionsSettings.SelectMany(f =>
                f.TrackedPropertiesFilters.Select(fx => fx.Filter))
            .ToList();

        return
            records.Any(r =>
                r.Properties != null && r.Properties.TrackedProperties != null &&
                EvaluateRegex(r.Properties.TrackedProperties, runLevelTrackedPropertiesFilter)
            );
    }

    /// <summary>
    /// Works the same way for action names: with no action filters configured, any record with a
    /// non-empty action name matches.
    /// </summary>
    private bool AnyActionFilterMatches(List<WorkflowRuntimeLog> records, LogSettingsBase logSettings)
    {
        var actionFilters =
            logSettings.ActionsSettings.SelectMany(a => a.ActionFilters.Select(f => f.Filter))
                .ToList();

        return records
            .Any(r => EvaluateRegex(r.Properties?.Resource?.ActionName?.ReplaceUnderscoreWithWhiteSpace(), actionFilters));
    }

    /// <summary>
    /// True when any key matches any pattern. An empty dictionary gives false before the patterns
    /// are looked at.
    /// </summary>
    private bool EvaluateRegex(Dictionary<string, object> trackedProperties, List<string> regExpressions)
    {
        if (!trackedProperties.Any())
        {
            _logger.LogTrace("EvaluateRegex: trackedProperties is null or empty");
            return false;
        }

        foreach (var dataRow in trackedProperties.Distinct())
        {
            if (EvaluateRegex(dataRow.Key, regExpressions))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Null or empty data gives false, and an empty pattern list gives true. Patterns are
    /// case-insensitive and compiled on every call with the five-second timeout. A timeout throws
    /// RegexMatchTimeoutException and an invalid pattern throws ArgumentException to the caller.
    /// </summary>
    private bool EvaluateRegex(string? data, List<string> regExpressions)
    {
        if (String.IsNullOrEmpty(data))
        {
            _logger.LogTrace("EvaluateRegex: data is null or empty");
            return false;
        }

        if (!regExpressions.Any())
        {
            return true;
        }

        foreach (string regexPattern in regExpressions)
        {
            Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase, _matchTimeout);
            var match = regex.Match(data);
            if (match.Success)
            {
                _logger.LogTrace("EvaluateRegex: Matched regex pattern {regexPattern} with data {data}", regexPattern, data);
                return true;
            }

            _logger.LogTrace("EvaluateRegex: Did not match regex pattern {regexPattern} with data {data}", regexPattern, data);
        }

        return false;
    }

    /// <summary>
    /// Unlike the string overload, an empty pattern list gives true even when there are no names.
    /// Otherwise the result is true as soon as any name matches any pattern, and false if none
    /// does.
    /// </summary>
    private bool EvaluateRegex(List<string> trackedPropertyNames, List<string> regExpressions)
    {
        if (regExpressions.Count == 0) return true;

        foreach (var trackedPropertyName in trackedPropertyNames)
        {
            foreach (var trackedPropertyNameMatch in regExpressions)
            {
                Regex regex = new Regex(trackedPropertyNameMatch, RegexOptions.IgnoreCase, _matchTimeout);
                var match = regex.Match(trackedPropertyName);
                if (match.Success)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only swaps the snapshot; consumers and the next DoWorkAsync call use the new settings the
    /// next time they read _settings.
    /// </summary>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken stoppingToken)
    {
        _settings = settings;
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Gets LogSettings to use (Default, OnError or specific Log Settings)
    /// </summary>
    /// <param name="subscriptionSettings"></param>
    /// <param name="resourceGroupName"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    private LogSettingsBase GetLogSettingsToUse(SubscriptionSettings subscriptionSettings, string resourceGroupName, string status)
    {
        // Starts from the subscription's Log settings. The returned object is shared, not a copy,
        // so the LogIsEnabled written below lands on the configured settings object itself.
        LogSettingsBase logToUse = subscriptionSettings.Log;
        // A failed run uses FailedRun when one is configured. Example: status Failed, FailedRun
        // set and no resource group entry returns FailedRun with LogIsEnabled equal to the
        // subscription's Log.Enabled.
        if (status.Compare("Failed") && subscriptionSettings.Log.FailedRun !=null)
        {
            logToUse = subscriptionSettings.Log.FailedRun;
        }

        // Settings based on Global + ON/OFF-setting
        logToUse.LogIsEnabled = subscriptionSettings.Log.Enabled;

        // Specific Resource Group
        var resourceGroupSettings = subscriptionSettings.ResourceGroups.FirstOrDefault(r =>
            r.Name.Compare(resourceGroupName));

        // When the resource group has an entry, LogIsEnabled becomes EnableLogging && the
        // subscription's Enabled, whether or not its settings override. Example: subscription
        // enabled, group EnableLogging false and no override: the subscription settings are used
        // but logging is off. With an override, a failed run takes the group's FailedRun when it
        // is configured.
        if (resourceGroupSettings is not  null) //Local Settings
        {
            if (resourceGroupSettings?.UseResourceGroupSettings ?? false) // Override Parent Settings
            {
                // Only when override
                logToUse = resourceGroupSettings;
                // Within an override, the group's own FailedRun replaces its settings for failed
                // runs, and the subscription FailedRun chosen above is dropped.
                if (status.Compare("Failed") && resourceGroupSettings.FailedRun != null)
                {
                    logToUse = resourceGroupSettings.FailedRun;
                }
            }
            
            // Always evaluate if overall and specific is enabled
            logToUse.LogIsEnabled = resourceGroupSettings.EnableLogging && subscriptionSettings.Log.Enabled;
        }

        return logToUse;
    }
}
