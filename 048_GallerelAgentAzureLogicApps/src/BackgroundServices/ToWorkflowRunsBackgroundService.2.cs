/*
 * Drains stored batches of compressed Event Hub workflow runtime logs into per-run database rows.
 * Each pass of DoWorkAsync fetches the next batch of record rows and decompresses them in parallel
 * into one list. It drops entries without properties or still marked Running and groups the rest
 * by run id. Each group, up to ten at a time, is matched to a known workflow and subscription and
 * then inserted as a new run or merged into the stored run through UpdateDbWorkflowRun. The batch
 * ids are then marked processed, and passes repeat until a fetch returns nothing; BeforeStart or
 * SettingsUpdated must fill the data access fields before DoWorkAsync runs.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core;
using Strings = Gallerel.Agent.AzureLogicApps.Extensions.Strings;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

/// <summary>
///     Background service to insert all workflow runs from the Azure Event Hubs to the Gallerel database.
/// </summary>
/// <seealso cref="AgentBackgroundService{TSettingsModel}" />
public class ToWorkflowRunsBackgroundService(
    IServiceScopeFactory scopeFactory,
    ILogger<ToWorkflowRunsBackgroundService> logger,
    IOptionsMonitor<SettingsModel> optionsMonitor,
    ICompressionService compressionService) : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, true)
{
    /// <summary>
    /// Guards the two shared lists filled by the parallel decompression step, because List&lt;T&gt;
    /// does not support concurrent adds.
    /// </summary>
    private readonly object _lockObj = new();
    private readonly PeriodicTimer _timer = new(TimeSpan.FromSeconds(2));

    private readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    private readonly ICompressionService _compressionService = compressionService;
    /// <summary>
    /// These four data access fields are assigned in BeforeStart and again in SettingsUpdated.
    /// Every group processed in parallel reads them, and DoWorkAsync uses them without null checks.
    /// </summary>
    private IWorkflowRunRecordsDataAccess _workflowRunRecordsDataAccess;
    private IWorkflowRunsDataAccess _workflowRunsDataAccess;
    private IWorkflowsDataAccess _workflowDataAccess;
    private ISubscriptionsDataAccess _subscriptionsDataAccess;

    /// <summary>
    ///     Does the backgroundservice work.
    /// </summary>
    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)
    {
        // Any exception that escapes the per-record and per-group handlers ends the whole loop
        // here, for example a failing fetch or the cancellation that Parallel.ForEachAsync raises
        // when stoppingToken fires. The batch in flight is then not marked as processed.
        try
        {
            // Each iteration handles one batch. The loop stops after a pass whose fetch returned
            // no rows, so that last pass still runs the grouping and SetAsProcessedAsync once with
            // an empty id list.
            do
            {
                var listOfProcessedData = new List<Guid>();
                var compressedDataToProcess = await _workflowRunRecordsDataAccess.SelectNextWorkflowRunRecordsAsync();
                var workflowRuntimeLogs = new List<WorkflowRuntimeLog>();
                // Unzip all items
                var swDecompress = new Stopwatch();
                swDecompress.Start();
                // Decompression runs with the default degree of parallelism. Each row yields an
                // EventHubRecords payload, and its Records are appended to the shared log list.
                await Parallel.ForEachAsync(compressedDataToProcess, stoppingToken, (workflowRunRecordsData, _) =>
                {
                    try
                    {
                        var x = _compressionService.Decompress<EventHubRecords<WorkflowRuntimeLog>>(workflowRunRecordsData.WorkflowRunRecords);
                        // The records and the row id are added under one lock, so a row's id is
                        // recorded together with its records.
                        lock (_lockObj)
                        {
                            workflowRuntimeLogs.AddRange(x.Records);
                            listOfProcessedData.Add(workflowRunRecordsData.WorkflowRunRecordsId);
                        }

                        _logger.LogTrace("We have decompressed the data for WorkflowRunRecordsId: {WorkflowRunRecordsId}", workflowRunRecordsData?.WorkflowRunRecordsId);

                        return ValueTask.CompletedTask;
                    }
                    catch
                    {
                        // A row that fails to decompress still joins the processed ids, so it is
                        // passed to SetAsProcessedAsync with the rest of the batch.
                        lock (_lockObj)
                        {
                            listOfProcessedData.Add(workflowRunRecordsData.WorkflowRunRecordsId); // No use in trying again...
                        }

                        _logger.LogError("We could not decompress the data for WorkflowRunRecordsId: {WorkflowRunRecordsId}", workflowRunRecordsData?.WorkflowRunRecordsId);
                        return ValueTask.CompletedTask;
                    }
                });

                swDecompress.Stop();
                _logger.LogDebug("Decompress took {duration}", swDecompress.Elapsed.ToReadableString());
                swDecompress.Restart();

                // Records with null Properties, or with a status that Strings.Compare matches to
                // Running, are left out, so in-progress entries are not stored. The rest are
                // grouped by run id, and records lacking a run id land in a group with a null key
                // that is rejected below.
                var groupedRuns = workflowRuntimeLogs
                    ?.Where(r => r?.Properties != null && !Strings.Compare(r.Properties.Status, "Running"))
                    .GroupBy(wr => wr?.Properties?.Resource?.RunId).ToList();
                
                swDecompress.Stop();
                _logger.LogDebug("Group took {duration}", swDecompress.Elapsed.ToReadableString());
                swDecompress.Restart();
                
                if (groupedRuns is not null)
                {
                    // Up to ten run groups are processed at once, and all of them share the data
                    // access fields and the stoppingToken.
                    var parallelOptions = new ParallelOptions
                    {
                        MaxDegreeOfParallelism = 10,
                        CancellationToken = stoppingToken
                    };

                    // Each group is handled on its own. Every caught failure logs and returns from
                    // the lambda, so one bad group does not stop the others.
                    await Parallel.ForEachAsync(groupedRuns, parallelOptions, async (groupedRun, cancellationToken) =>
                    {
                        WorkflowRuntimeLog firstRun = null;

                        try
                        {
                            // A blank key means the records had no run id, so there is no run to
                            // attach them to.
                            if (string.IsNullOrWhiteSpace(groupedRun.Key))
                            {
                                _logger.LogError("We could not find a grouped run key. This is probably because of a misconfiguration in the diagnostic settings or because some other resources are pushing data to the Logic Apps event hub. Please check all your diagnostic settings so that only the correct data is sent to the Logic Apps event hub.");
                                return; // Yeah, we could not find any grouped runs...
                            }

                            // The earliest record by Time stands in for the whole group when
                            // identifiers are built and lookups are made. All records of the group
                            // are merged later.
                            firstRun = groupedRun.MinBy(r => r.Time);

                            if (firstRun?.Properties?.Resource?.RunId is null)
                            {
                                _logger.LogError("We could not find a first run in the group. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);
                                return; // Must find a first run in the list...
                            }
                            
                            // WorkflowId is built only when the log did not carry one, as
                            // ResourceId + "/workflows/" + WorkflowName. It is used later to look
                            // up the workflow within the subscription.
                            firstRun.WorkflowId ??= firstRun.ResourceId + "/workflows/" + firstRun.Properties.Resource.WorkflowName; // Build AzureId

                            // azureId is always rebuilt from ResourceId and WorkflowName, even
                            // when WorkflowId was already set, and it is the value stored as the
                            // run's AzureId.
                            var (dbWorkflowId, azureId) = await GetDbWorkflowIdAsync(firstRun);
                            if (dbWorkflowId == Guid.Empty)
                            {
                                _logger.LogError("We could not find a dbWorkflowId. RunId: {runId}, AzureId: {azureId}", firstRun?.Properties?.Resource?.RunId, azureId);
                                return;
                            }

                            var sw = new Stopwatch();
                            sw.Start();
                            // The stored run is looked up by the matched workflow id and the Azure
                            // run id. A null result sends the group down the insert path.
                            var workflowRunInDb = await _workflowRunsDataAccess.GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(
                                dbWorkflowId,
                                firstRun.Properties.Resource.RunId
                                );
                            sw.Stop();
                            _logger.LogDebug("READ_DATA GetWorkflowRunByFullyQualifiedAzureId took {time}", sw.Elapsed.ToReadableString());

                            if (workflowRunInDb == null)
                            {
                                // Insert as new workflow run
                                var subscriptionId = GetSubscriptionId(firstRun);
                                // A blank value means that neither the record's
                                // Resource.SubscriptionId nor the second segment of ResourceId
                                // yielded an id.
                                if (string.IsNullOrWhiteSpace(subscriptionId))
                                {
                                    _logger.LogError("We could not find a subscriptionId in the resource id. ResourceId: {resourceId}", firstRun.ResourceId);
                                    return;
                                }
                                
                                sw.Restart();
                                // Guid.Parse throws on a value that is not a GUID. The outer
                                // per-group handler catches it, logs, and moves on to the next
                                // group.
                                var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(Guid.Parse(subscriptionId));
                                sw.Stop();
                                _logger.LogDebug("READ_DATA SelectByUniqueKey took {time}", sw.Elapsed.ToReadableString());
                                
                                if (dbSubscription is null)
                                {
                                    _logger.LogError("We could not find a Db subscription with Id:{subscriptionId}", subscriptionId);
                                    return;
                                }
                                
                                sw.Restart();
                                // The workflow is looked up again, this time by
                                // firstRun.WorkflowId within the subscription. Its WorkflowId, not
                                // dbWorkflowId, becomes the new run's WorkflowId.
                                var workflow = await _workflowDataAccess.GetDbWorkflowLightByAzureIdAsync(firstRun.WorkflowId, dbSubscription.SubscriptionId);
                                sw.Stop();
                                _logger.LogDebug("READ_DATA GetDbWorkflowLightByAzureId took {time}", sw.Elapsed.ToReadableString());
                                
                                if (workflow is null)
                                {
                                    _logger.LogError("We could not find a workflow with workflowId:{firstRunWorkflowId}, Subscription ID {SubscriptionId}", firstRun.WorkflowId, dbSubscription.SubscriptionId);
                                    return;
                                }

                                _logger.LogTrace("We have found a new workflow run. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);
                                // StartTime starts at DateTime.MaxValue and EndTime at the
                                // earliest SQL date. UpdateDbWorkflowRun only moves StartTime
                                // earlier and EndTime later, so it takes the first real times it
                                // finds. LoggingIgnore starts true so that UpdateDbWorkflowRun
                                // evaluates it.
                                workflowRunInDb = new DbWorkflowRun
                                {
                                    AzureId = azureId,
                                    WorkflowId = workflow.WorkflowId,
                                    AzureName = firstRun.Properties.Resource.RunId,
                                    LoggingIgnore = true,
                                    StartTime = DateTime.MaxValue,
                                    EndTime = new DateTime(1753, 1, 1) // The minimum date known by SQL
                                };

                                // The new row gets its records, times and status from
                                // UpdateDbWorkflowRun before the insert. An exception from that
                                // merge is caught by the general handler below.
                                try
                                {
                                    workflowRunInDb = UpdateDbWorkflowRun(groupedRun, workflowRunInDb);
                                    sw.Restart();
                                    await _workflowRunsDataAccess.InsertAsync(workflowRunInDb);
                                    sw.Stop();
                                    _logger.LogDebug("We have inserted a new workflow run. RunId: {firstRunRunId}, Insert took: {duration}", firstRun?.Properties?.Resource?.RunId, sw.Elapsed.ToReadableString());
                                }
                                catch (SqlException e)
                                {
                                    // On a unique index clash the insert is not retried. The stored
                                    // run is read back, merged with this group and written through
                                    // UpdateAsync with the computed azureId, and the run is finished.
                                    if (e.Number == 2601) // Cannot insert duplicate key row in object 'dbo.DbWorkflowRun' with unique index 'IX_DbWorkflowRun_AzureId'
                                    {
                                        try
                                        {
                                            // The stored row is read back with
                                            // workflow.WorkflowId, the same id the failed insert
                                            // used.
                                            var existingRunInDb = await _workflowRunsDataAccess.GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(
                                                workflow.WorkflowId,
                                                firstRun.Properties.Resource.RunId
                                                );
                                            if (existingRunInDb is null)
                                            {
                                                _logger.LogError("We could not find the stored workflow run after a duplicate key. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                                return;
                                            }

                                            _logger.LogInformation("Fixed Broken AzureId. Old Value: {workflowRunInDb.AzureId} New Value {azureId}", existingRunInDb.AzureId, azureId);
                                            existingRunInDb = UpdateDbWorkflowRun(groupedRun, existingRunInDb);
                                            // The AzureId is overwritten after the merge, so the
                                            // update writes the azureId computed for this group.
                                            existingRunInDb.AzureId = azureId; // Fix Broken value
                                            await _workflowRunsDataAccess.UpdateAsync(existingRunInDb);
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.LogCritical(ex, "Failed to UpdateWorkflowRunInDb within the group when fixing Broken AzureId. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                        }

                                        // The duplicate path always ends the group here, whether
                                        // the update succeeded, failed, or found no stored row.
                                        return;
                                    }
                                    else
                                    {
                                        // Other SQL errors are logged, and processing falls
                                        // through to the end of the lambda without writing this
                                        // group.
                                        _logger.LogError(e, "(SqlException) Failed to InsertAsync within the group. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                    }
                                    
                                    // Log and continue to next run
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError(e, "Failed to UpdateWorkflowRunInDb within the group. RunId: {firstRunRunId}", firstRun?.Properties?.Resource?.RunId);
                                    
                                    // Log and continue to next run
                                }
                            }
                            else
                            {
                                // A run that already exists is merged with the new records and
                                // written back with UpdateAsync.
                                try
                                {
                                    workflowRunInDb = UpdateDbWorkflowRun(groupedRun, workflowRunInDb);

                                    sw.Restart();
                                    await _workflowRunsDataAccess.UpdateAsync(workflowRunInDb);
                                    sw.Stop();
                                    _logger.LogDebug("We have updated a workflow run. RunId: {firstRunRunId}, Update took: {duration}", firstRun?.Properties?.Resource?.RunId, sw.Elapsed.ToReadableString());
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError(e, "Failed to UpdateWorkflowRunInDb when workflowRunInDb is not null within the group. RunId: {firstRunRunId}",
                                        firstRun?.Properties?.Resource?.RunId);
                                    
                                    // Log and continue to next run
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log and continue to next run
                            _logger.LogError(ex, "Failed to process WorkflowRunRecords within the group. RunId: {runId}", firstRun?.Properties?.Resource?.RunId);
                        }
                    });
                }
                else
                {
                    _logger.LogWarning("We could not find any grouped runs");
                }

                swDecompress.Stop();
                _logger.LogDebug("Processed {count} records. Took {duration}", listOfProcessedData.Count, swDecompress.Elapsed.ToReadableString());
                swDecompress.Restart();
                // All collected ids are marked processed once every group has finished. This
                // includes rows that failed to decompress and rows whose groups were not stored.
                await _workflowRunRecordsDataAccess.SetAsProcessedAsync(listOfProcessedData);
                swDecompress.Stop();
                _logger.LogDebug("Set to processed took {duration}", swDecompress.Elapsed.ToReadableString());
            } while (compressedDataToProcess.Any());
        }
        catch (Exception e)
        {
            // We should never enter here really
            _logger.LogCritical(e, "Failed to process WorkflowRunRecords");
        }
    }

    /// <summary>
    /// Resolves the four data access services from a newly created scope, then runs the base start
    /// logic. DoWorkAsync needs these fields assigned before it runs.
    /// </summary>
    protected override Task BeforeStart(SettingsModel settings, CancellationToken stoppingToken)
    {
        using var serviceScope = _scopeFactory.CreateScope();
        _workflowRunRecordsDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();
        _workflowRunsDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();
        _workflowDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
        _subscriptionsDataAccess = serviceScope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        return base.BeforeStart(settings, stoppingToken);
    }

    /// <summary>
    /// Resolves the same four services again when settings change, replacing the instances used by
    /// later passes. Unlike BeforeStart, it does not call the base method.
    /// </summary>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken arg2)
    {
        using var serviceScope = _scopeFactory.CreateScope();
        _workflowRunRecordsDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowRunRecordsDataAccess>();
        _workflowRunsDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowRunsDataAccess>();
        _workflowDataAccess = serviceScope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
        _subscriptionsDataAccess = serviceScope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The interval ignores the settings and is always thirty seconds.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings)
    {
        return TimeSpan.FromSeconds(30); // Some sampling time to minimize risk of moving data between tables for the same workflow run as it should be UPDATE not INSERT and the pulling timer.
    }

    /// <summary>
    ///     Finds the Azure subscription identifier in the resource identifier of the workflow run.
    /// </summary>
    /// <param name="firstRun">The first run.</param>
    /// <returns>System.String.</returns>
    private string GetSubscriptionId(WorkflowRuntimeLog firstRun)
    {
        // Any failure while extracting the id is logged and rethrown. The outer per-group handler
        // then ends the processing of this group.
        try
        {
            // The record's own SubscriptionId is preferred. Otherwise ResourceId is split on '/'
            // with empty parts dropped, and the second part is taken: for
            // "/SUBSCRIPTIONS/abc/RESOURCEGROUPS/rg" the parts are SUBSCRIPTIONS, abc,
            // RESOURCEGROUPS, rg, so the result is abc. A ResourceId with fewer than two parts
            // leaves Take empty, and First throws.
            return string.IsNullOrWhiteSpace(firstRun?.Properties?.Resource?.SubscriptionId)
                ? firstRun?.ResourceId.Split('/', StringSplitOptions.RemoveEmptyEntries).Take(1..2).First()
                : firstRun.Properties.Resource.SubscriptionId;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to extract subscription id from resource id. ResourceId: " + firstRun?.ResourceId);
            throw; // We need to bubble this one up as we base the relation between subscription and workflow on this value
        }
    }

    /// <summary>
    /// Maps a log record to the stored workflow it belongs to and also returns the built Azure id.
    /// Guid.Empty is returned when no workflow matches.
    /// </summary>
    private async Task<(Guid dbWorkflowId, string azureId)> GetDbWorkflowIdAsync(WorkflowRuntimeLog firstRun)
    {
        // Every stored workflow is loaded on each call, and the method is called once per run
        // group.
        var dbWorkflows = await _workflowDataAccess.SelectAllAsync();

        var azureId = firstRun.ResourceId + "/workflows/" + firstRun.Properties.Resource.WorkflowName;
        // Matching is a case-insensitive prefix test: the built id must start with the stored
        // AzureId. For a built id ".../sites/app/workflows/wf1", a stored
        // ".../sites/app/workflows/wf1" matches, and so does any shorter stored id that is a
        // prefix of it. The first match in list order wins.
        var dbWorkflowId = dbWorkflows.FirstOrDefault(wf =>
            azureId.ToLower().StartsWith(wf.AzureId.ToLower())
        )?.WorkflowId ?? Guid.Empty; // We need to find the workflow in the workflows table to be able to insert or update the workflow run

        return (dbWorkflowId, azureId);
    }

    /// <summary>
    ///     Update the database workflow run with new phases of the workflow run.
    /// </summary>
    /// <param name="groupedRun">The grouped data that is processed for this DbWorkflowRun.</param>
    /// <param name="workflowRunInDb">The workflow run in database.</param>
    private DbWorkflowRun UpdateDbWorkflowRun(IGrouping<string, WorkflowRuntimeLog> groupedRun,
        DbWorkflowRun workflowRunInDb)
    {
        // We have data to update in the database, so lets merge the data first
        var unZippedDataFromDb = _compressionService.Decompress<List<WorkflowRuntimeLog>>(workflowRunInDb.EventHubRecords);
        // Merges the stored records, decompressed from EventHubRecords, with the group's records.
        // The row therefore holds the run's accumulated record history, not just the newest batch.
        unZippedDataFromDb.AddRange(groupedRun);

        // Distinct drops duplicate entries under WorkflowRuntimeLog's equality. Sorting by Time
        // then makes the first and last entries the earliest and latest records.
        var distinctAndOrdered = unZippedDataFromDb.Distinct().OrderBy(r => r.Time).ToList();

        // The compressed records and their count are both rewritten from the merged list on every
        // call.
        workflowRunInDb.EventHubRecords = _compressionService.Compress(distinctAndOrdered);
        workflowRunInDb.EventHubRecordsCount = distinctAndOrdered.Count;

        // Update with data if needed...
        var firstTimeUpdate = distinctAndOrdered.FirstOrDefault(e => e.OperationName.Contains("WorkflowRunStarted", StringComparison.OrdinalIgnoreCase)) ?? distinctAndOrdered.FirstOrDefault();
        // The start comes from the first record whose OperationName contains WorkflowRunStarted,
        // ignoring case, or else from the earliest record. StartTime only ever moves earlier, so a
        // later batch cannot push a known start forward.
        if (firstTimeUpdate != null)
        {
            if (firstTimeUpdate.Properties.StartTime is not null && firstTimeUpdate.Properties.StartTime < workflowRunInDb.StartTime)
            {
                workflowRunInDb.StartTime = firstTimeUpdate.Properties.StartTime.Value;
            }
        }

        // The end state comes from the first record whose OperationName contains
        // workflowRunCompleted, ignoring case, or else from the latest record.
        var lastTimeUpdate = distinctAndOrdered.FirstOrDefault(e => e.OperationName.Contains("workflowRunCompleted", StringComparison.OrdinalIgnoreCase)) ?? distinctAndOrdered.LastOrDefault();
        if (lastTimeUpdate != null)
        {
            workflowRunInDb.Status = lastTimeUpdate.Properties.Status;
            // Enum.Parse here is case-sensitive and throws when the status is not a
            // WorkflowRunStatus name. Every caller runs this merge before InsertAsync or
            // UpdateAsync and catches the exception, so the database row stays unchanged.
            workflowRunInDb.StatusCode = (WorkflowRunStatus)Enum.Parse(typeof(WorkflowRunStatus), lastTimeUpdate.Properties.Status);

            // EndTime only moves later, so a new row, which starts from the 1753 value, always
            // takes the first real end time.
            if (lastTimeUpdate.Properties.EndTime is not null && lastTimeUpdate.Properties.EndTime > workflowRunInDb.EndTime)
            {
                workflowRunInDb.EndTime = lastTimeUpdate.Properties.EndTime.Value;
            }
        }

        // TriggerName and ClientTrackingId are filled only while blank, so once set they keep
        // their first value across later merges.
        if (string.IsNullOrWhiteSpace(workflowRunInDb.TriggerName))
        {
            var valueWithTriggerName = distinctAndOrdered.FirstOrDefault(e => string.IsNullOrWhiteSpace(e.Properties.Resource.TriggerName) == false);
            if (valueWithTriggerName != null)
            {
                workflowRunInDb.TriggerName = valueWithTriggerName.Properties.Resource.TriggerName;
            }
        }

        if (string.IsNullOrWhiteSpace(workflowRunInDb.ClientTrackingId))
        {
            var valueWithClientTrackingId = distinctAndOrdered.FirstOrDefault(e => e.Properties.Correlation.ClientTrackingId != null);
            // We need this becasuse the Operation Id otherwise can be different for different runs (from the Insights logs vs Logs logs).
            var clientTrackingId = valueWithClientTrackingId != null
                ? valueWithClientTrackingId.Properties.Correlation.ClientTrackingId
                : workflowRunInDb.AzureName; // This forces the name of the workflow run to be updated...

            // When no record carries a client tracking id, the run's AzureName is stored instead.
            // The field is then no longer blank, so later batches do not replace it.
            workflowRunInDb.ClientTrackingId = clientTrackingId;
        }

        // Trigger ErrorInfo to the WORkflowRunInfo
        workflowRunInDb.ErrorCode = !string.IsNullOrWhiteSpace(workflowRunInDb?.ErrorCode) ? workflowRunInDb.ErrorCode : lastTimeUpdate?.Properties?.Error?.Code;
        // Error code and message are kept once set. Otherwise they come from the end record chosen
        // above, and they stay null when that record has none.
        workflowRunInDb.ErrorMessage = !string.IsNullOrWhiteSpace(workflowRunInDb?.ErrorMessage) ? workflowRunInDb.ErrorMessage : lastTimeUpdate?.Properties?.Error?.Message;

        // Insert other values...
        workflowRunInDb.EventHubRecordsCountToLog = distinctAndOrdered.Count(wfr => wfr.Properties != null && !Strings.Compare(wfr.Properties.Status, "Skipped"));

        // LoggingIgnore is recomputed only while it is true, so once a run has been set to false
        // it stays false in later merges.
        if (workflowRunInDb.LoggingIgnore) // We cant update LoggingIgnore
        {
            // fired is true only when a record in the WorkflowRuntime category has an
            // OperationName ending in workflowRunCompleted.
            var fired = distinctAndOrdered.Any(c =>
                Strings.Compare("WorkflowRuntime", c.Category) && c.OperationName.EndsWith("workflowRunCompleted", StringComparison.OrdinalIgnoreCase));

            var run = distinctAndOrdered.FirstOrDefault(e => e.OperationName.Contains("workflowTriggerCompleted", StringComparison.OrdinalIgnoreCase));

            // The trigger status and the fired flag come from the first workflowTriggerCompleted
            // record. Without such a record the status is NotSpecified and IsFired is false.
            workflowRunInDb.TriggerStatusCode = (WorkflowRunStatus)Enum.Parse(typeof(WorkflowRunStatus), run?.Properties?.Status ?? WorkflowRunStatus.NotSpecified.ToString());
            workflowRunInDb.IsFired = run?.Properties?.Fired ?? false;

            // The run stays ignored unless both a completed-run record and a completed-trigger
            // record are present. For example, a batch holding only the trigger record keeps
            // LoggingIgnore true, and a later batch adding the run completion sets it to false.
            workflowRunInDb.LoggingIgnore = !fired || run == null;
        }

        // Returns the same instance that was passed in, after modifying it in place.
        return workflowRunInDb;
    }
}
