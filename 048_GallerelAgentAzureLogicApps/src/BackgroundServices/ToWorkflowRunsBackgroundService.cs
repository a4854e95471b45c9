/*
 * Turns stored, compressed batches of diagnostic events into one stored record per workflow run,
 * looping until the reader returns an empty batch. Each pass decompresses the batch in parallel,
 * drops events still reporting Running, and groups the rest by run id. Up to ten groups at a time
 * then either merge into the existing run record or are resolved to a workflow and subscription,
 * filtered and inserted as a new record. UpdateDbWorkflowRun does the merging for both paths: it
 * keeps the full time-sorted event list compressed on the record and derives status, times,
 * trigger, tracking id and errors from it. The data access fields are filled in BeforeStart and
 * SettingsUpdated and must be set before DoWorkAsync runs; every batch row read, including ones
 * that fail to decompress, is marked processed at the end of its pass.
 */
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.AzureLogicApps.Services.MiddlewareServices;
using LoggingStatus = Gallerel.Agent.AzureLogicApps.Models.Database.LoggingStatus;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

public class ToWorkflowRunsBackgroundService : Core.AgentBackgroundService<SettingsModel>
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ICompressionService _compressionService;
    /// <summary>
    /// Not readonly because BeforeStart and SettingsUpdated assign these four data access services
    /// after construction; DoWorkAsync and its helpers then use them from many parallel tasks at
    /// once.
    /// </summary>
    private IWorkflowRunRecordsDataAccess _workflowRunRecordsDataAccess;
    private IWorkflowRunsDataAccess _workflowRunsDataAccess;
    private IWorkflowsDataAccess _workflowDataAccess;
    private ISubscriptionsDataAccess _subscriptionsDataAccess;
    private readonly IOptionsMonitor<SettingsModel> _optionsMonitor;

    // The endpoint-level exclude filter matcher is compiled from the settings and cached;
    // it is rebuilt only when the settings change (hot reload).
    private LoggingExcludeFilterMatcher _excludeFilterMatcher;
    private SettingsModel _excludeFilterMatcherSettings;

    /// <summary>
    /// Guards the two lists filled from the parallel decompression loop, since List&lt;T&gt; does
    /// not support concurrent writers.
    /// </summary>
    private readonly object _lockObj = new();
    
    private readonly PeriodicTimer _timer = new(TimeSpan.FromSeconds(2));

    public ToWorkflowRunsBackgroundService(IServiceScopeFactory scopeFactory, 
                                           ILogger<ToWorkflowRunsBackgroundService> logger,
                                           IOptionsMonitor<SettingsModel> optionsMonitor,
                                           ICompressionService compressionService) : base(logger, optionsMonitor, true)
    {
        _scopeFactory = scopeFactory;
        _compressionService = compressionService;
        _optionsMonitor = optionsMonitor;
    }

    /// <summary>
    /// Processes batches until one comes back empty: the do-while checks the count only after
    /// marking the batch processed, so the final empty read still runs one pass with no groups and
    /// an empty processed list. Any exception escaping a pass, from the reader, the parallel loops
    /// or SetAsProcessedAsync, ends the whole loop and is logged as critical; per-group failures
    /// are caught inside and do not stop the batch.
    /// </summary>
    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)
    {
        try
        {
            List<WorkflowRunRecordsData> compressedDataToProcess;

            do
            {
                // Ids of every batch row taken this pass, collected whether decompression worked
                // or not, so SetAsProcessedAsync covers the whole batch.
                var listOfProcessedData = new List<Guid>();
                // Fetched once per pass, before the parallel loops, so all groups in one batch are
                // filtered with the same compiled matcher even if settings reload meanwhile.
                var excludeFilterMatcher = GetLoggingExcludeFilterMatcher();
                // Captured by the parallel group tasks, so it is only changed through
                // Interlocked.Increment.
                var excludedRunsCount = 0;

                // Read next WorkflowRunRecord items
                compressedDataToProcess = await _workflowRunRecordsDataAccess.SelectNextWorkflowRunRecordsAsync();
                
                // Decompress and store all data in a list
                var workflowRuntimeLogs = new List<WorkflowRuntimeLog>();

                var swDecompress = new Stopwatch();
                swDecompress.Start();

                // Decompression uses the default degree of parallelism; records from different
                // rows land in workflowRuntimeLogs in no fixed order, which does not matter
                // because UpdateDbWorkflowRun sorts by time.
                await Parallel.ForEachAsync(compressedDataToProcess, stoppingToken, async (workflowRunRecordsData, _) =>
                {
                    try
                    {
                        var workflowRunRecords = _compressionService.Decompress<EventHubRecords<WorkflowRuntimeLog>>(workflowRunRecordsData.WorkflowRunRecords);

                        // Both adds happen under one lock so the event list and the id list are
                        // updated together.
                        lock (_lockObj)
                        {
                            workflowRuntimeLogs.AddRange(workflowRunRecords.Records);
                            listOfProcessedData.Add(workflowRunRecordsData.WorkflowRunRecordsId);
                        }

                        _logger.LogTrace("We have decompressed the data for WorkflowRunRecordsId: {WorkflowRunRecordsId}", workflowRunRecordsData?.WorkflowRunRecordsId);
                    }
                    catch
                    {
                        // A row that cannot be decompressed is still recorded, so it is marked
                        // processed with the rest of the batch; its events are dropped.
                        lock (_lockObj)
                        {
                            listOfProcessedData.Add(workflowRunRecordsData.WorkflowRunRecordsId);
                        }

                        _logger.LogError("We could not decompress the data for WorkflowRunRecordsId: {WorkflowRunRecordsId}", workflowRunRecordsData?.WorkflowRunRecordsId);
                    }
                });
                swDecompress.Stop();
                _logger.LogDebug("Decompress took {duration}", swDecompress.Elapsed.ToReadableString());

                // The same stopwatch is reused to time grouping, group processing and the
                // processed marking in turn.
                swDecompress.Restart();
                // Drops null events, events without Properties and events whose status compares to
                // Running, then groups by run id; events with no resolvable RunId all fall into
                // one null-key group, which the group loop logs and skips. Example: three events
                // for run A (Running, Succeeded, Succeeded) and one for run B give two groups, A
                // with two events and B with one.
                var groupedRuns = workflowRuntimeLogs?.Where(r => r?.Properties != null && !r.Properties.Status.Compare("Running", true)).GroupBy(wr => wr?.Properties?.Resource?.RunId).ToList();
                swDecompress.Stop();
                _logger.LogDebug("Group took {duration}", swDecompress.Elapsed.ToReadableString());

                swDecompress.Restart();

                if (groupedRuns != null)
                {
                    // At most ten groups are processed at once, each doing several database round
                    // trips; cancellation stops new groups from being started.
                    var parallelOptions = new ParallelOptions
                    {
                        MaxDegreeOfParallelism = 10,
                        CancellationToken = stoppingToken
                    };

                    await Parallel.ForEachAsync(groupedRuns, parallelOptions, async (groupedRun, cancellationToken) =>
                    {
                        // Declared outside the try so the catch can log the run id of the group
                        // that failed.
                        WorkflowRuntimeLog firstRun = null;
                        try
                        {
                            // A blank key means none of the group's events carried a RunId, so the
                            // group cannot be tied to a run and its events are not stored.
                            if (string.IsNullOrWhiteSpace(groupedRun.Key))
                            {
                                _logger.LogError("We could not find a grouped run key. This is probably because of a misconfiguration in the diagnostic settings or because some other resources are pushing data to the Logic Apps event hub. Please check all your diagnostic settings so that only the correct data is sent to the Logic Apps event hub.");
                            }
                            else
                            {
                                // The earliest event by Time stands for the whole group when
                                // resolving the workflow, the subscription and the run's identity.
                                firstRun = groupedRun.MinBy(r => r.Time);

                                if (firstRun?.Properties?.Resource?.RunId == null)
                                {
                                    _logger.LogError("We could not find a first run in the group. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);
                                }
                                else
                                {
                                    // Fills WorkflowId on that event object when it had none,
                                    // using the same ResourceId + /workflows/ + WorkflowName form
                                    // as GetDbWorkflowIdAsync; the insert path later looks the
                                    // workflow up by this value.
                                    firstRun.WorkflowId ??= firstRun.ResourceId + "/workflows/" + firstRun.Properties.Resource.WorkflowName;

                                    // Guid.Empty means no stored workflow matched the event's
                                    // path, and the group is skipped.
                                    var (dbWorkflowId, azureId) = await GetDbWorkflowIdAsync(firstRun);
                                    if (dbWorkflowId == Guid.Empty)
                                    {
                                        _logger.LogError("We could not find a dbWorkflowId. RunId: {runId}, AzureId: {azureId}", firstRun?.Properties?.Resource?.RunId, azureId);
                                    }
                                    else
                                    {
                                        var sw = new Stopwatch();
                                        sw.Start();

                                        // Looks up an existing run by the matched workflow id and
                                        // the run id; null sends the group down the insert path,
                                        // anything else down the merge-and-update path.
                                        var workflowRunInDb = await _workflowRunsDataAccess.GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(dbWorkflowId, firstRun.Properties.Resource.RunId);

                                        sw.Stop();
                                        _logger.LogDebug("READ_DATA GetWorkflowRunByFullyQualifiedAzureId took {time}", sw.Elapsed.ToReadableString());

                                        if (workflowRunInDb == null)
                                        {
                                            // GetSubscriptionId throws when the resource id cannot
                                            // be split into enough segments; it logs and rethrows,
                                            // and the per-group catch ends this group.
                                            var subscriptionId = GetSubscriptionId(firstRun);

                                            if (string.IsNullOrWhiteSpace(subscriptionId))
                                            {
                                                _logger.LogError("We could not find a subscriptionId in the resource id. ResourceId: {resourceId}", firstRun.ResourceId);
                                            }
                                            else
                                            {
                                                sw.Restart();
                                                // Guid.Parse throws FormatException on a value that
                                                // is not a GUID, which also ends this group in the
                                                // per-group catch.
                                                var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(Guid.Parse(subscriptionId));
                                                sw.Stop();
                                                _logger.LogDebug("READ_DATA SelectByUniqueKey took {time}", sw.Elapsed.ToReadableString());

                                                if (dbSubscription == null)
                                                {
                                                    _logger.LogError("We could not find a Db subscription with Id:{subscriptionId}", subscriptionId);
                                                }
                                                else
                                                {
                                                    sw.Restart();
                                                    // Unlike the prefix match used for dbWorkflowId,
                                                    // this lookup uses the event's WorkflowId together
                                                    // with the subscription's stored id.
                                                    var workflow = await _workflowDataAccess.GetDbWorkflowLightByAzureIdAsync(firstRun.WorkflowId, dbSubscription.SubscriptionId);
                                                    sw.Stop();
                                                    _logger.LogDebug("READ_DATA GetDbWorkflowLightByAzureId took {time}", sw.Elapsed.ToReadableString());

                                                    if (workflow == null)
                                                    {
                                                        _logger.LogError("We could not find a workflow with workflowId:{firstRunWorkflowId}, Subscription ID {SubscriptionId}", firstRun.WorkflowId, dbSubscription.SubscriptionId);
                                                    }
                                                    else
                                                    {
                                                        _logger.LogTrace("We have found a new workflow run. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);

                                                        // StartTime starts at DateTime.MaxValue and EndTime
                                                        // at a fixed early floor, because
                                                        // UpdateDbWorkflowRun only ever moves StartTime
                                                        // earlier and EndTime later; this way the first real
                                                        // times it sees always replace them.
                                                        workflowRunInDb = new DbWorkflowRun
                                                        {
                                                            AzureId = azureId,
                                                            WorkflowId = workflow.WorkflowId,
                                                            AzureName = firstRun.Properties.Resource.RunId,
                                                            LoggingIgnore = true,// Always ignore, and then we decide in UpdateDbWorkflowRun if we should log it or not
                                                            StartTime = DateTime.MaxValue,
                                                            EndTime = new DateTime(1753, 1, 1)
                                                        };

                                                        // Evaluate the endpoint-level exclude filter (for brand-new runs; existing runs keep their persisted state).
                                                        if (excludeFilterMatcher.HasFilters)
                                                        {
                                                            // Matched on the subscription's and workflow's
                                                            // identifiers and names; only an Excluded result
                                                            // changes the run, and any other kind leaves the
                                                            // default logging status.
                                                            var match = excludeFilterMatcher.Match(
                                                                dbSubscription.AzureId,
                                                                workflow.WorkflowId,
                                                                workflow.AzureName,
                                                                workflow.Name,
                                                                workflow.ResourceGroupName,
                                                                cancellationToken);

                                                            if (match.Kind == LoggingExcludeMatchKind.Excluded)
                                                            {
                                                                // Only new runs get this status;
                                                                // InsertNewWorkflowRunAsync drops it again if the
                                                                // database rejects the exclusion parameters.
                                                                workflowRunInDb.LoggingStatus = Models.Database.LoggingStatus.Ignore;
                                                                workflowRunInDb.LoggingErrorMessage = $"Excluded by logging exclude filter '{match.Description}'";
                                                                Interlocked.Increment(ref excludedRunsCount);
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // Merging happens before the insert so the new
                                                            // record already carries the compressed events,
                                                            // counts, status and times derived from this group.
                                                            workflowRunInDb = UpdateDbWorkflowRun(groupedRun, workflowRunInDb);

                                                            sw.Restart();
                                                            await InsertNewWorkflowRunAsync(workflowRunInDb);
                                                            sw.Stop();

                                                            _logger.LogDebug("We have inserted a new workflow run. RunId: {firstRunRunId}, Insert took: {duration}", firstRun?.Properties?.Resource?.RunId, sw.Elapsed.ToReadableString());
                                                        }
                                                        catch (SqlException ex)
                                                        {
                                                            if (ex.Number == 2601)
                                                            {
                                                                // Error when inserting duplicate key row in unique index/constraint.

                                                                try
                                                                {
                                                                    // On a duplicate key the stored run is read back,
                                                                    // merged with this group and written with UpdateAsync;
                                                                    // if that also fails, the group is logged as critical
                                                                    // and left as it is.
                                                                    var existingRunInDb = await _workflowRunsDataAccess.GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(workflow.WorkflowId, firstRun.Properties.Resource.RunId);
                                                                    if (existingRunInDb == null)
                                                                    {
                                                                        _logger.LogError("We could not find the stored workflow run after a duplicate key. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                                                    }
                                                                    else
                                                                    {
                                                                        _logger.LogInformation("Fixed Broken AzureId. Old Value: {workflowRunInDb.AzureId} New Value {azureId}", existingRunInDb.AzureId, azureId);
                                                                        existingRunInDb = UpdateDbWorkflowRun(groupedRun, existingRunInDb);
                                                                        existingRunInDb.AzureId = azureId;
                                                                        await _workflowRunsDataAccess.UpdateAsync(existingRunInDb);
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    _logger.LogCritical(e, "Failed to UpdateWorkflowRunInDb within the group when fixing Broken AzureId. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                                                }
                                                            }
                                                            else 
                                                            {
                                                                _logger.LogError(ex, "(SqlException) Failed to InsertAsync within the group. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            // Also catches failures from UpdateDbWorkflowRun
                                                            // that are not SQL errors, such as an end status
                                                            // that Enum.Parse cannot map; in that case nothing
                                                            // is inserted for this run.
                                                            _logger.LogError(e, "Failed to UpdateWorkflowRunInDb within the group. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Existing runs keep their stored LoggingStatus,
                                                // because the exclude filter is not applied on this
                                                // path; only the merged events and the derived
                                                // fields change.
                                                workflowRunInDb = UpdateDbWorkflowRun(groupedRun, workflowRunInDb);

                                                sw.Restart();
                                                await _workflowRunsDataAccess.UpdateAsync(workflowRunInDb);
                                                sw.Stop();
                                                _logger.LogDebug("We have updated a workflow run. RunId: {firstRunRunId}, Update took: {duration}", firstRun?.Properties?.Resource?.RunId, sw.Elapsed.ToReadableString());
                                            }
                                            catch (Exception e)
                                            {
                                                _logger.LogError(e, "Failed to UpdateWorkflowRunInDb when workflowRunInDb is not null within the group. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches anything thrown while resolving ids for the group, so one
                            // bad group does not stop the other groups or the batch.
                            _logger.LogError(ex, "Failed to process WorkflowRunRecords within the group. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);
                        }
                    });
                }
                else
                {
                    _logger.LogWarning("We could not find any grouped runs");
                }

                swDecompress.Stop();
                // The count is of batch rows handled, not of runs or events.
                _logger.LogDebug("Processed {count} records. Took {duration}", listOfProcessedData.Count, swDecompress.Elapsed.ToReadableString());
                if (excludedRunsCount > 0)
                {
                    _logger.LogDebug("{count} new runs excluded from logging by logging exclude filters", excludedRunsCount);
                }

                swDecompress.Restart();
                // Runs after all groups finish, including groups that failed, so failed runs are
                // not read again from these rows.
                await _workflowRunRecordsDataAccess.SetAsProcessedAsync(listOfProcessedData);
                swDecompress.Stop();
                _logger.LogDebug("Set to processed took {duration}", swDecompress.Elapsed.ToReadableString());
            } while (compressedDataToProcess.Any());
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Failed to process WorkflowRunRecords");
        }
    }

    /// <summary>
    /// Resolves the four data access services into fields before the base start logic runs;
    /// DoWorkAsync reads these fields and needs them set first.
    /// </summary>
    protected override Task BeforeStart(SettingsModel settings, CancellationToken stoppingToken)
    {
        using var scope = _scopeFactory.CreateScope();
        _workflowRunRecordsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();
        _workflowRunsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();
        _workflowDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
        _subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();

        return base.BeforeStart(settings, stoppingToken);
    }

    /// <summary>
    /// Resolves the same four services again when settings change, without calling the base; the
    /// filter matcher is rebuilt separately, on the next pass, by GetLoggingExcludeFilterMatcher.
    /// </summary>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken stoppingToken)
    {
        using var scope = _scopeFactory.CreateScope();
        _workflowRunRecordsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();
        _workflowRunsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();
        _workflowDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
        _subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Ignores the settings and always returns 30 seconds.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings)
    {
        return TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// Returns the endpoint-level logging exclude filter matcher for the current settings.
    /// The matcher is compiled once per settings snapshot and cached (hot reload rebuilds it).
    /// </summary>
    private LoggingExcludeFilterMatcher GetLoggingExcludeFilterMatcher()
    {
        // IOptionsMonitor keeps returning the same instance until the configuration reloads, so a
        // reference comparison notices a change without comparing contents.
        var settings = _optionsMonitor.CurrentValue;

        if (_excludeFilterMatcher == null || !ReferenceEquals(settings, _excludeFilterMatcherSettings))
        {
            // Built from the Subscriptions section only, yet any reload of the settings rebuilds
            // it.
            _excludeFilterMatcher = LoggingExcludeFilterMatcher.Create(settings.Subscriptions, _logger);
            _excludeFilterMatcherSettings = settings;
        }

        return _excludeFilterMatcher;
    }

    /// <summary>
    /// Inserts a new workflow run. When the insert does not accept the logging exclude parameters yet,
    /// the run is stored with the default logging status instead of losing data.
    /// </summary>
    private async Task InsertNewWorkflowRunAsync(DbWorkflowRun workflowRun)
    {
        try
        {
            // The retry happens at most once, and only for runs marked with a non-default status;
            // a second failure, or any other SqlException, propagates to the caller's catch
            // blocks, including the duplicate key handling.
            await _workflowRunsDataAccess.InsertAsync(workflowRun);
        }
        catch (SqlException ex) when (ex.Number == 8144 && workflowRun.LoggingStatus != LoggingStatus.Default)
        {
            // Only happens when an exclude filter matched and the database does not accept the exclusion yet:
            // downgrade the run to the default (logged) status instead of dropping it.
            _logger.LogWarning("WorkflowRuns_Insert does not accept the logging exclude parameters yet; run {runId} is stored without the exclusion", workflowRun.AzureName);
            workflowRun.LoggingStatus = LoggingStatus.Default;
            await _workflowRunsDataAccess.InsertAsync(workflowRun);
        }
    }

    /// <summary>
    /// Prefers the subscription id carried on the event; otherwise it takes the second non-empty
    /// segment of ResourceId. Example: /subscriptions/S/resourceGroups/R/providers/P splits into
    /// subscriptions, S, resourceGroups and so on, and Take(1..2).First() returns S.
    /// </summary>
    private string GetSubscriptionId(WorkflowRuntimeLog firstRun)
    {
        try
        {
            return string.IsNullOrWhiteSpace(firstRun?.Properties?.Resource?.SubscriptionId) ? firstRun?.ResourceId.Split('/', StringSplitOptions.RemoveEmptyEntries).Take(1..2).First() : firstRun.Properties.Resource.SubscriptionId;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to extract subscription id from resource id. ResourceId: " + firstRun?.ResourceId);
            throw;
        }
    }

    /// <summary>
    /// Loads all stored workflows on every call, which happens once per group. It returns the first
    /// one, in the order SelectAllAsync gives, whose AzureId equals the event's workflow path or is
    /// a prefix of it on a segment boundary. The built path is returned too, for logging and for
    /// the new run's AzureId.
    /// </summary>
    private async Task<(Guid dbWorkflowId, string azureId)> GetDbWorkflowIdAsync(WorkflowRuntimeLog firstRun)
    {
        var dbWorkflows = await _workflowDataAccess.SelectAllAsync();
        var azureId = firstRun.ResourceId + "/workflows/" + firstRun.Properties.Resource.WorkflowName;
        var dbWorkflowId = dbWorkflows
                               .FirstOrDefault(wf => IsWorkflowOrBelow(azureId, wf.AzureId))?
                               .WorkflowId ?? Guid.Empty;

        return (dbWorkflowId, azureId);
    }

    /// <summary>
    /// True when <paramref name="azureId"/> is the given Logic App (<paramref name="workflowAzureId"/>) or an
    /// event whose resource lives below it (run, action or trigger of that Logic App), compared on segment
    /// boundaries so that a Logic App path never matches another Logic App with a longer shared name.
    /// </summary>
    private static bool IsWorkflowOrBelow(string azureId, string workflowAzureId)
    {
        // Example: with workflowAzureId .../sites/app, the id .../sites/app/workflows/wf matches
        // because the next character is a slash, while .../sites/app2/workflows/wf fails because
        // the next character is 2. A null or empty stored id never matches.
        return !string.IsNullOrEmpty(workflowAzureId)
               && azureId.StartsWith(workflowAzureId, StringComparison.OrdinalIgnoreCase)
               && (azureId.Length == workflowAzureId.Length || azureId[workflowAzureId.Length] == '/');
    }

    /// <summary>
    /// Merges the group into the record's stored events and recomputes the derived fields from the
    /// full list, so repeated batches for the same run build on each other; the record passed in is
    /// changed in place and also returned.
    /// </summary>
    private DbWorkflowRun UpdateDbWorkflowRun(IGrouping<string, WorkflowRuntimeLog> groupedRun, DbWorkflowRun workflowRunInDb)
    {
        // Old and new events are combined, deduplicated with the default equality of
        // WorkflowRuntimeLog and sorted by Time, so the first and last items are the earliest and
        // latest events.
        var bob = _compressionService.Decompress<List<WorkflowRuntimeLog>>(workflowRunInDb.EventHubRecords);
        bob.AddRange(groupedRun);
        var sorted = bob.Distinct().OrderBy(r => r.Time).ToList();

        workflowRunInDb.EventHubRecords = _compressionService.Compress<List<WorkflowRuntimeLog>>(sorted);
        workflowRunInDb.EventHubRecordsCount = sorted.Count;

        // Prefers the first WorkflowRunStarted event and otherwise the earliest event. A null
        // StartTime makes the lifted comparison false, so the stored value stays, and a later
        // start never replaces an earlier one.
        var startEvent = sorted.FirstOrDefault(e => e.OperationName.Contains("WorkflowRunStarted", StringComparison.OrdinalIgnoreCase)) ?? sorted.FirstOrDefault();
        if (startEvent != null)
        {
            var startTime = startEvent.Properties.StartTime;
            if (startTime < workflowRunInDb.StartTime)
            {
                workflowRunInDb.StartTime = startTime.Value;
            }
        }

        // Prefers the first workflowRunCompleted event and otherwise the latest event, so a run
        // without a completion event takes its status from whatever happened last.
        var endEvent = sorted.FirstOrDefault(e => e.OperationName.Contains("workflowRunCompleted", StringComparison.OrdinalIgnoreCase)) ?? sorted.LastOrDefault();
        if (endEvent != null)
        {
            workflowRunInDb.Status = endEvent.Properties.Status;
            // This Enum.Parse overload is case-sensitive and throws on null or on a status text
            // that names no WorkflowRunStatus member; the exception leaves this method, and the
            // caller's catch skips the write.
            workflowRunInDb.StatusCode = (WorkflowRunStatus)Enum.Parse(typeof(WorkflowRunStatus), endEvent.Properties.Status);

            // As with StartTime, EndTime only moves later, and a null end time changes nothing.
            var endTime = endEvent.Properties.EndTime;
            if (endTime > workflowRunInDb.EndTime)
            {
                workflowRunInDb.EndTime = endTime.Value;
            }
        }

        // Trigger name and tracking id are set once and then kept, even if later batches bring
        // different values.
        if (string.IsNullOrWhiteSpace(workflowRunInDb.TriggerName))
        {
            var trigger = sorted.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.Properties.Resource.TriggerName));
            if (trigger != null)
            {
                workflowRunInDb.TriggerName = trigger.Properties.Resource.TriggerName;
            }
        }

        if (string.IsNullOrWhiteSpace(workflowRunInDb.ClientTrackingId))
        {
            // Falls back to the run's AzureName, which holds the run id, when no event carries a
            // ClientTrackingId.
            var clientTrackingId = sorted.FirstOrDefault(e => e.Properties.Correlation.ClientTrackingId != null)?.Properties.Correlation.ClientTrackingId ?? workflowRunInDb.AzureName;
            workflowRunInDb.ClientTrackingId = clientTrackingId;
        }

        // Stored error values win; only a blank code or message is filled from the end event's
        // error.
        workflowRunInDb.ErrorCode = !string.IsNullOrWhiteSpace(workflowRunInDb?.ErrorCode) ? workflowRunInDb.ErrorCode : endEvent?.Properties?.Error?.Code;
        workflowRunInDb.ErrorMessage = !string.IsNullOrWhiteSpace(workflowRunInDb?.ErrorMessage) ? workflowRunInDb.ErrorMessage : endEvent?.Properties?.Error?.Message;

        // Counts every merged event except those whose status compares to Skipped; events without
        // Properties are left out as well.
        workflowRunInDb.EventHubRecordsCountToLog = sorted.Count(wfr => wfr.Properties != null && !wfr.Properties.Status.Compare("Skipped", true));

        // Re-evaluated only while the run is still ignored. Once both a WorkflowRuntime
        // workflowRunCompleted event and a workflowTriggerCompleted event are present,
        // LoggingIgnore turns false, and the trigger status and IsFired are no longer recomputed.
        // Example: a first batch with only the trigger event keeps LoggingIgnore true; a second
        // batch that adds the run completion sets it false.
        if (workflowRunInDb.LoggingIgnore)
        {
            var runCompletedExists = sorted.Any(c => "WorkflowRuntime".Compare(c.Category, true) && c.OperationName.EndsWith("workflowRunCompleted", StringComparison.OrdinalIgnoreCase));
            var triggerCompleted = sorted.FirstOrDefault(e => e.OperationName.Contains("workflowTriggerCompleted", StringComparison.OrdinalIgnoreCase));
            // Without a trigger-completed event, the trigger status becomes NotSpecified and
            // IsFired becomes false.
            workflowRunInDb.TriggerStatusCode = (WorkflowRunStatus)Enum.Parse(typeof(WorkflowRunStatus), triggerCompleted?.Properties?.Status ?? WorkflowRunStatus.NotSpecified.ToString());
            workflowRunInDb.IsFired = triggerCompleted?.Properties?.Fired ?? false;

            workflowRunInDb.LoggingIgnore = !runCompletedExists || triggerCompleted == null;
        }

        return workflowRunInDb;
    }
}
