/*
 * Turns the Dynamics CRM workflows and processing steps loaded from the monitor agent database
 * into Resource entries with a status code and log text. It also renders one item's history as
 * grid rows or as a CSV Transfer. ConvertToResource loads workflows, then processing steps, builds
 * one history entry per item from its failed and waiting figures, and passes it to Evaluate.
 * Evaluate checks the entry against warning and error cutoffs taken from the current minute and
 * either the global IWorkflowTime options or a per-item override. Names that collide ignoring case
 * get " [n]" suffixes, and GetUniqueFlow and GetUniqueStep repeat that numbering to map a suffixed
 * resource name back to its database row.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Extensions;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Security;
using static Gallerel.Libraries.Common.Generic.TimeSpans;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers;

/// <summary>
/// Holds only static members, so every method is called without an instance.
/// </summary>
public class WorkflowHelper
{
    /// <summary>
    /// Builds the resource list for one CRM instance. Workflows are added first and processing
    /// steps after them, each in the order the data access returns them, so a step whose name
    /// matches an earlier workflow is the one that gets a suffix. The settings are passed by ref
    /// but are only read here.
    /// </summary>
    internal static List<Resource> ConvertToResource(ref ExtendedServiceSettings _settings,
        DynamicsCRMObject crm)
    {
        // All history windows and cutoffs in this call come from this single UTC value, so
        // workflows and steps are judged against the same minute. For example, 10:17:42 becomes
        // 10:17:00.
        var nowTime = DateTimeOffset.UtcNow;
        // ensure just minutes
        nowTime = new DateTimeOffset(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0,
            TimeSpan.Zero);
        var resources = new List<Resource>();

        // The history window always uses the global HistoryTimeSpan, never a per-workflow
        // override. With now at 10:17 and a 24-hour span, the query starts at 10:17 the previous
        // day.
        var dataAccess = new WorkflowDataAccess(_settings.MonitorAgentConnectionString);
        var workflows = dataAccess.SelectAllWithEvaluatedHistory(crm.DynamicsInstance,
            nowTime.Subtract(crm.WorkflowOptions.HistoryTimeSpan),
            crm.WorkflowOptions.IncludeDraft,
            crm.WorkflowOptions.TimeEvaluateSuspendedWaiting,
            crm.WorkflowOptions.TimeEvaluateReadyWaitingForResources
        );

        // A null result adds no workflow resources, but processing steps are still loaded below.
        if (workflows is not null)
            foreach (var wf in workflows)
            {
                var r = new Resource
                {
                    Name = wf.Name,
                    Description = wf.Description,
                    CategoryId = DynamicsCRMCategories.Workflow + wf.Category,
                    ApplicationId = crm.ApplicationId
                };

                // Workflows are evaluated normally when no load error is recorded or the last one
                // is more than an hour old. Otherwise they are reported as Unavailable. An error
                // at 09:00 UTC keeps them Unavailable until just after 10:00 UTC.
                if (crm.WorkflowsError == null || crm.WorkflowsError.UtcDateTime.Add(TimeSpan.FromHours(1)) <
                    DateTime.UtcNow)
                {
                    // Options whose name matches this workflow under Strings.Compare replace the
                    // global options for the waiting flags and the timespans. The first match
                    // wins.
                    IWorkflowTime workflowOptions = crm.WorkflowOptions;
                    var wfSpecific = crm.WorkflowSpecifics.FirstOrDefault(s =>
                        Strings.Compare(s.Name, wf.Name));
                    if (wfSpecific is not null)
                    {
                        workflowOptions = wfSpecific;
                    }

                    // A single history entry stands for the workflow's aggregated state. Without a
                    // waiting time it is created at nowTime, so its age is zero and it can never
                    // pass a cutoff.
                    var logged = new DbWorkflowHistory
                    {
                        Status = WorkflowStatus.Succeeded,
                        CreatedOn = wf.MinWaitingCreatedOn ?? nowTime
                    };

                    // Uses the global ErrorFailedWorkflow flag, not the override. Setting
                    // CompletedOn sends the entry down Evaluate's completed branch, where Failed
                    // becomes Error.
                    if (crm.WorkflowOptions.ErrorFailedWorkflow && wf.HasFailed)
                    {
                        logged.Status = WorkflowStatus.Failed;
                        logged.CompletedOn = wf.ErrorCompletedOn;
                    }

                    // Only a workflow that has not failed can be marked as waiting.
                    // WaitingForResources takes precedence over Waiting, and CompletedOn stays
                    // null so that Evaluate ages the entry from MinWaitingCreatedOn.
                    if (wf.HasFailed == false && wf.MinWaitingCreatedOn is not null)

                    {
                        if (workflowOptions.TimeEvaluateReadyWaitingForResources)
                            logged.Status = WorkflowStatus.WaitingForResources;

                        else if (workflowOptions.TimeEvaluateSuspendedWaiting)
                            logged.Status = WorkflowStatus.Waiting;
                    }

                    // Replaces any loaded history with the synthesized entry, so the loop below
                    // runs once.
                    wf.History = new List<DbWorkflowHistory> { logged };

                    // With now at 10:17, a 2-hour error span and a 30-minute warning span, the
                    // cutoffs are 08:17 and 09:47. A waiting entry created at 09:00 is then a
                    // Warning.
                    DateTimeOffset allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
                    DateTimeOffset allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

                    // State 0 gives Error with "Draft" and skips history evaluation. State 1 gives
                    // Success with empty text. Any other state gives Unavailable, but evaluation
                    // still runs and can raise it to Warning or Error.
                    r.StatusCode = GetStatusCodeFromState(wf.State, out var logText);
                    if (r.StatusCode != ResourceStatusCode.Error)
                    {
                        // Run all statuscodes that we have for the selected timespan
                        string subStatusLogText = null;
                        foreach (var u in wf.History)
                        {
                            if (u.IsCleared)
                            {
                                continue;
                            }

                            // Error stops the loop at once. Warning is kept, but a later entry
                            // could still raise it to Error.
                            var iStatus = Evaluate(allowedWarning, allowedError, workflowOptions, u, "Workflow", out subStatusLogText);
                            
                            if (iStatus == ResourceStatusCode.Error)
                            {
                                r.StatusCode = iStatus;
                                break;
                            }

                            if (iStatus == ResourceStatusCode.Warning)
                            {
                                r.StatusCode = iStatus;
                            }
                        }

                        // If we got extended text because of some error evaluating and that this is not Success - append information.
                        if (r.StatusCode != ResourceStatusCode.Success && subStatusLogText != null)
                        {
                            // For state 1 the state text is empty, so a Warning shows only the
                            // evaluation text. Otherwise the two are joined, e.g. "Could not get
                            // status, Workflow failed".
                            logText = string.IsNullOrWhiteSpace(logText) ? subStatusLogText : $"{logText}, {subStatusLogText}";
                        }
                    }

                    r.LogText = logText;
                }
                else
                {
                    // The recorded error blocks evaluation, so the resource carries only this
                    // status and an explanatory text.
                    r.StatusCode = ResourceStatusCode.Unavailable;

                    // The type check is exact, so a subclass of MessageSecurityException gets the
                    // generic text. Only a security error that has an inner exception adds that
                    // inner message.
                    if (crm.WorkflowsError != null &&
                        crm.WorkflowsError.Exception.GetType() == typeof(MessageSecurityException) &&
                        crm.WorkflowsError.Exception.InnerException != null)
                        r.LogText = @$"The Monitor Agent could not logon and get workflow information from Dynamics CRM. Check the Organization Uri and credentials for instance with name '{crm.Name}'.
Error : '{crm.WorkflowsError.Exception.InnerException.Message}', see diagnostic log for more information";
                    else
                        r.LogText =
                            "The Monitor Agent could not logon and get workflow information from Dynamics CRM, see diagnostic log for more information";
                }

                // To avoid Resources are of the same name that can exist in DynamicsCRM get a "unique" name
                var uniqueName = GetUniqueNameAndCount(resources.Select(r => r.Name), r.Name, out var cnt);
                // A non-null result means the name clashed ignoring case. For example, with
                // "Approve" already present, a new "approve" becomes "approve [1]", and cnt is 1.
                if (uniqueName != null)
                {
                    // The description states the original name before the renaming, so users can
                    // trace the suffixed resource.
                    r.Description =
                        $"Original name is: {r.Name}. The [{cnt}] at the end is to handle the fact that Resources in Integration Manager are unique by case ignored names.\r\n----------------------\r\n{wf.Description}";
                    r.Name = uniqueName;
                }

                resources.Add(r);
            }


        // Same pipeline for processing steps. The query takes no draft flag, and the category is
        // fixed instead of taken per item.
        var processingStepDataAccess = new ProcessingStepDataAccess(_settings.MonitorAgentConnectionString);
        var processSteps = processingStepDataAccess.SelectAllWithEvaluatedHistory(crm.DynamicsInstance,
            nowTime.Subtract(crm.WorkflowOptions.HistoryTimeSpan),
            crm.WorkflowOptions.TimeEvaluateSuspendedWaiting,
            crm.WorkflowOptions.TimeEvaluateReadyWaitingForResources
        );

        if (processSteps is not null)
        {
            foreach (var ps in processSteps)
            {
                // The verbatim string puts solution, version and description on separate lines.
                var r = new Resource()
                {
                    Name = ps.Name,
                    Description = @$"Solution: {ps.SolutionName}
Version: {ps.Version}
Description: {ps.Description}",
                    CategoryId = DynamicsCRMCategories.ProcessingStep,
                    ApplicationId = crm.ApplicationId
                };

                // Steps use their own load error, so a workflow load failure does not make the
                // steps Unavailable.
                if (crm.ProcessingStepsError == null || crm.ProcessingStepsError.UtcDateTime.Add(TimeSpan.FromHours(1)) <
                    DateTime.UtcNow)
                {
                    // A step-specific override replaces the global options, matched by name like
                    // workflows.
                    IWorkflowTime workflowOptions = crm.WorkflowOptions;
                    var pssSpecific = crm.ProcessingStepSpecifics.FirstOrDefault(s =>
                        Strings.Compare(s.Name, ps.Name));
                    if (pssSpecific is not null)
                    {
                        workflowOptions = pssSpecific;
                    }

                    // Synthesized the same way as for workflows. Without a waiting time, CreatedOn
                    // is nowTime, so the entry is never old.
                    var logged = new DbWorkflowHistory()
                    {
                        Status = WorkflowStatus.Succeeded,
                        CreatedOn = ps.MinWaitingCreatedOn ?? nowTime
                    };

                    // Uses the global ErrorFailedProcessingStep flag, not the override.
                    if (crm.WorkflowOptions.ErrorFailedProcessingStep)
                    {
                        if (ps.HasFailed)
                        {
                            logged.Status = WorkflowStatus.Failed;
                            logged.CompletedOn = ps.ErrorCompletedOn;
                        }
                    }

                    // As for workflows, a failed step is never marked as waiting, and
                    // WaitingForResources takes precedence.
                    if (ps.HasFailed == false && ps.MinWaitingCreatedOn is not null)

                    {
                        if (workflowOptions.TimeEvaluateReadyWaitingForResources)
                            logged.Status = WorkflowStatus.WaitingForResources;
                        else if (workflowOptions.TimeEvaluateSuspendedWaiting)
                            logged.Status = WorkflowStatus.Waiting;
                    }

                    // Replaces any loaded history with the single synthesized entry.
                    ps.History = new List<DbWorkflowHistory> { logged };

                    DateTimeOffset allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
                    DateTimeOffset allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

                    // Run all statuscodes that we have
                    r.StatusCode = ResourceStatusCode.Success;

                    string logText = string.Empty;
                    string subStatusLogText = null;
                    // Ordering by CompletedOn.HasValue puts open entries (false) first, then
                    // completed entries newest first. The first Error stops the loop, and so does
                    // the first completed Success, because older completed entries no longer
                    // matter.
                    foreach (var u in ps.History.OrderBy(u => u.CompletedOn.HasValue)
                                 .ThenByDescending(u => u.CompletedOn))
                    {
                        var status = Evaluate(allowedWarning, allowedError, workflowOptions, u, "Processing step", out subStatusLogText);

                        if (status == ResourceStatusCode.Error)
                        {
                            r.StatusCode = status;
                            break;
                        }

                        if (status == ResourceStatusCode.Warning)
                            r.StatusCode = status;
                        else if (status == ResourceStatusCode.Success && u.CompletedOn != null)
                            // no need to continue any further.
                            break;
                    }

                    // Unlike workflows there is no state text to combine with, so a successful
                    // step gets an empty log text.
                    if (r.StatusCode != ResourceStatusCode.Success && subStatusLogText != null)
                        logText = subStatusLogText;

                    r.LogText = logText;
                }
                else
                {
                    // A recent step load error reports Unavailable without evaluating history.
                    r.StatusCode = ResourceStatusCode.Unavailable;

                    // Same exact-type check as for workflows, so only a MessageSecurityException
                    // with an inner exception includes that message.
                    if (crm.ProcessingStepsError != null && crm.ProcessingStepsError.Exception.GetType() == typeof(MessageSecurityException) &&
                        crm.ProcessingStepsError.Exception.InnerException != null)
                        r.LogText = @$"The Monitor Agent could not logon and get processing step information from Dynamics CRM. Check the Organization Uri and credentials for instance with name '{crm.Name}'.
Error : '{crm.ProcessingStepsError.Exception.InnerException.Message}', see diagnostic log for more information";

                    else
                        r.LogText =
                            $"The Monitor Agent could not logon and get processing step information from Dynamics CRM, see diagnostic log for more information";
                }

                // To avoid Resources are of the same name that can exist in DynamicsCRM get a "unique" name
                var uniqueName = GetUniqueNameAndCount(resources.Select(r => r.Name), r.Name, out var cnt);
                if (uniqueName != null)
                {
                    // Rebuilt from ps.Description alone, so the solution and version lines set
                    // above are not kept for a renamed step.
                    r.Description =
                        $"Original name is: {r.Name}. The [{cnt}] at the end is to handle the fact that Resources in Integration Manager are unique by case ignored names.\r\n----------------------\r\n{ps.Description}";
                    r.Name = uniqueName;
                }

                // The step is added to the same list as the workflows, so later name checks also
                // see it.
                resources.Add(r);
            }
        }

        return resources;
    }


    /// <summary>
    /// Counts up from 0, testing resourceName plus AppendCount(cnt) against every existing name
    /// with a current-culture, case-insensitive comparison. With "Sync" and "sync [1]" present, cnt
    /// 0 and 1 both match and cnt 2 is free, so this returns "Sync [2]" with nameCount 2. It
    /// returns null with count 0 when the bare name is free. The sequence is enumerated again on
    /// every step.
    /// </summary>
    private static string? GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
    {
        var cnt = 0;
        while (result.Any(r =>
                   string.Compare(r, resourceName + AppendCount(cnt), StringComparison.CurrentCultureIgnoreCase) ==
                   0))
        {
            cnt++;
        }

        nameCount = cnt;

        return cnt > 0 ? $"{resourceName} [{cnt}]" : null;
    }

    /// <summary>
    /// Count 0 adds nothing, so the first probe tests the bare name. Higher counts use the same "
    /// [n]" form as the returned unique name.
    /// </summary>
    private static string AppendCount(int cnt)
    {
        if (cnt > 0)
            return $" [{cnt}]";
        else
            return string.Empty;
    }

    /// <summary>
    /// Maps the numeric state to a status and text. Only 1 is Success, only 0 is Error ("Draft"),
    /// and every other value is Unavailable with a fixed message.
    /// </summary>
    private static ResourceStatusCode GetStatusCodeFromState(int state, out string logText)
    {
        switch (state)
        {
            case 1:
                logText = "";
                return ResourceStatusCode.Success;
            case 0:
                logText = "Draft";
                return ResourceStatusCode.Error;
            default:
                logText = "Could not get status";
                return ResourceStatusCode.Unavailable;
        }
    }


    /// <summary>
    /// Renders one row per workflow history entry in stored order. The cutoffs come from local time
    /// truncated to the minute. The DateTime values have unspecified kind, so passing them to
    /// Evaluate converts them to DateTimeOffset with the local offset, and they denote the same
    /// instant as a UTC-based cutoff.
    /// </summary>
    internal static List<WorkflowHistoryRowViewModel> ConvertHistoryToGrid(DbWorkflow workflow,
        ref ExtendedServiceSettings _settings, string resourceName, DynamicsCRMObject crm)
    {
        var rows = new List<WorkflowHistoryRowViewModel>();

        var nowTime = DateTime.Now;
        nowTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0);
        // The per-workflow override is resolved the same way as in ConvertToResource, so the grid
        // uses the same timespans.
        IWorkflowTime workflowOptions = crm.WorkflowOptions;
        var wfSpecific = crm.WorkflowSpecifics.FirstOrDefault(s =>
            Strings.Compare(s.Name, workflow.Name));
        if (wfSpecific is not null)
        {
            workflowOptions = wfSpecific;
        }

        DateTime allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
        DateTime allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

        if (workflow.History is not null)
        {
            var cnt = 0;
            foreach (var u in workflow.History)
            {
                // Cleared entries are still evaluated, so their StatusCode can show Warning or
                // Error. Only their log text is blanked below.
                var result = Evaluate(allowedWarning, allowedError, workflowOptions, u, "Workflow", out var logText);

                var timeUsed = string.Empty;
                // TimeUsed is completion minus creation. Open entries show "-" and "N/A" for
                // CompletedOn.
                if (u.CompletedOn.HasValue)
                    timeUsed = u.CompletedOn.Value.Subtract(u.CreatedOn).ToReadableString();
                else
                    timeUsed = "-";

                if (u.IsCleared)
                    logText = "";

                // Index counts from 0 in the row order. LogText always inserts a space before
                // FriendlyMessage, even when the evaluation text is empty.
                rows.Add(new WorkflowHistoryRowViewModel()
                {
                    Index = cnt++,
                    Id = u.WorkflowHistoryId,
                    OperationState = $"{u.OperationState}",
                    Status = $"{u.Status}",
                    CreatedOn = u.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo),
                    CompletedOn = !u.CompletedOn.HasValue
                        ? "N/A"
                        : u.CompletedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo),
                    StatusCode = result,
                    IsCleared = u.IsCleared,
                    TimeUsed = timeUsed,
                    LogText = logText + " " + u.FriendlyMessage,
                    ErrorMessage = u.Message,
                    RegardingObjectName = u.RegardingObjectName,
                    RegardingObjectId = u.RegardingObjectId.ToString(),
                    RegardingEntityType = u.RegardingEntityType
                });
            }
        }

        return rows;
    }

    /// <summary>
    /// Processing-step counterpart of the workflow grid, using the step-specific override and the
    /// "Processing step" label in texts.
    /// </summary>
    internal static List<WorkflowHistoryRowViewModel> ConvertHistoryToGrid(DbProcessingStep processingStep,
        ref ExtendedServiceSettings _settings, string resourceName, DynamicsCRMObject crm)
    {
        var rows = new List<WorkflowHistoryRowViewModel>();

        var nowTime = DateTime.Now;
        nowTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0);
        IWorkflowTime workflowOptions = crm.WorkflowOptions;
        var pssSpecific = crm.ProcessingStepSpecifics.FirstOrDefault(s =>
            Strings.Compare(s.Name, processingStep.Name));
        if (pssSpecific is not null)
        {
            workflowOptions = pssSpecific;
        }

        DateTime allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
        DateTime allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

        if (processingStep is not null)
            if (processingStep.History is not null)
            {
                var cnt = 0;
                // Rows follow the stored history order. This grid does not sort open entries first
                // as the CSV export does.
                foreach (var u in processingStep.History)
                {
                    var result = Evaluate(allowedWarning, allowedError, 
                        workflowOptions, u,
                        "Processing step",
                        out var logText);

                    var timeUsed = string.Empty;
                    if (u.CompletedOn.HasValue)
                        timeUsed = u.CompletedOn.Value.Subtract(u.CreatedOn).ToReadableString();
                    else
                        timeUsed = "-";

                    if (u.IsCleared)
                        logText = "";

                    rows.Add(new WorkflowHistoryRowViewModel()
                    {
                        Index = cnt++,
                        Id = u.WorkflowHistoryId,
                        OperationState = $"{u.OperationState}",
                        Status = $"{u.Status}",
                        CreatedOn = u.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo),
                        CompletedOn = !u.CompletedOn.HasValue
                            ? "N/A"
                            : u.CompletedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo),
                        StatusCode = result,
                        IsCleared = u.IsCleared,
                        TimeUsed = timeUsed,
                        LogText = logText + " " + u.FriendlyMessage,
                        ErrorMessage = u.Message,
                        RegardingObjectName = u.RegardingObjectName,
                        RegardingObjectId = u.RegardingObjectId.ToString(),
                        RegardingEntityType = u.RegardingEntityType
                    });
                }
            }

        return rows;
    }


    /// <summary>
    /// Judges one history entry against two cutoff instants. A completed entry is Error only when
    /// its status is Failed; any other completed entry is Success. An open entry is aged only when
    /// its status is a waiting kind that the options enable. The error cutoff is tested before the
    /// warning cutoff. logText is always set, "" on Success, with entityType as prefix.
    /// </summary>
    internal static ResourceStatusCode Evaluate(DateTimeOffset allowedWarningDate, DateTimeOffset allowedErrorDate, 
        IWorkflowTime validate, 
        DbWorkflowHistory history, 
        string entityType,
        out string? logText)
    {
        var statusCode = ResourceStatusCode.Success;
        logText = "";

        if (history.CompletedOn.HasValue)
        {
            if (history.Status == WorkflowStatus.Failed)
            {
                statusCode = ResourceStatusCode.Error;
                logText = logText + $"{entityType} failed";
            }
        }
        else
        {
            // && binds tighter than ||, so each waiting status is paired with its own option flag.
            if (history.Status == WorkflowStatus.WaitingForResources &&
                validate.TimeEvaluateReadyWaitingForResources ||
                history.Status == WorkflowStatus.Waiting &&
                validate.TimeEvaluateSuspendedWaiting)
            {
                // is it time to trigger an Error alarm?
                if (IsRunOld(history.CreatedOn, allowedErrorDate))
                {
                    statusCode = ResourceStatusCode.Error;
                    logText = logText + $"{entityType} has not completed run within defined time of {validate.ErrorTimeSpan.ToReadableString()}";
                }
                else if (IsRunOld(history.CreatedOn, allowedWarningDate))
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = logText + $"{entityType} has not completed run within defined time of {validate.WarningTimeSpan.ToReadableString()}";
                }
            }
        }

        return statusCode;
    }

    /// <summary>
    /// Maps a resource name back to its workflow row. It repeats the suffix numbering over
    /// workflows sorted by name, then creation time, and compares each bare or suffixed name to
    /// resourceName with case-sensitive equality. The match holds only if ConvertToResource
    /// numbered the workflows in this same order. It returns null when nothing matches.
    /// </summary>
    internal static DbWorkflow? GetUniqueFlow(string resourceName, List<DbWorkflow> dbWorkflows)
    {
        DbWorkflow? result = null;
        var dbResult = new List<string>();
        string? uniqueName;
        
        foreach (var x in dbWorkflows.OrderBy(w => w.Name).ThenBy(w => w.CreatedOn))
        {
            // With two workflows named "Sync", the earlier-created one stays "Sync" and the later
            // one becomes "Sync [1]", so "Sync [1]" resolves to the later one.
            var uniqueWithCount = GetUniqueNameAndCount(dbResult, x.Name, out var cnt);
            if (uniqueWithCount is not null)
                uniqueName = uniqueWithCount;
            else
                uniqueName = x.Name;
            if (resourceName == uniqueName)
            {
                result = x;
                break;
            }
            
            // Records the name this workflow received, so later duplicates are numbered past it.
            dbResult.Add(uniqueName);
        }

        return result;
    }
    
    /// <summary>
    /// Same reconstruction as GetUniqueFlow, for processing steps. ConvertToResource numbers the
    /// steps after the workflows, so the workflows' names are taken first.
    /// </summary>
    internal static DbProcessingStep? GetUniqueStep(string resourceName, List<DbProcessingStep> dbProcessingSteps, List<DbWorkflow> dbWorkflows)
    {
        DbProcessingStep? result = null;
        var dbResult = new List<string>();
        string? uniqueName;
        // Adds the workflows' final names, suffixes included, first. A step called "Sync" next to
        // a workflow "Sync" then resolves as "Sync [1]".
        foreach (var wf in dbWorkflows.OrderBy(w => w.Name).ThenBy(w => w.CreatedOn))
            dbResult.Add(GetUniqueNameAndCount(dbResult, wf.Name, out _) ?? wf.Name);
        
        foreach (var x in dbProcessingSteps.OrderBy(w => w.Name).ThenBy(w => w.CreatedOn))
        {
            var uniqueWithCount = GetUniqueNameAndCount(dbResult, x.Name, out var cnt);
            if (uniqueWithCount is not null)
                uniqueName = uniqueWithCount;
            else
                uniqueName = x.Name;
            if (resourceName == uniqueName)
            {
                result = x;
                break;
            }
            
            // Each step's final name is added so later same-named steps continue the count.
            dbResult.Add(uniqueName);
        }

        return result;
    }

    /// <summary>
    /// Writes a header and then one row per history entry. Open entries come first, then completed
    /// entries newest first. Unlike the grid, cleared entries are forced to Success with empty
    /// text. The delimiter comes from the caller and the culture from settings through
    /// Cultures.TryCultureOrCurrent.
    /// </summary>
    internal static Transfer ConvertHistoryToCSV(DbWorkflow workflow,
        ref ExtendedServiceSettings _settings, string resourceName, DynamicsCRMObject crm, string delimiter)
    {
        var nowTime = DateTime.Now;
        nowTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0);
        IWorkflowTime workflowOptions = crm.WorkflowOptions;
        var wfSpecific = crm.WorkflowSpecifics.FirstOrDefault(s =>
                                                                  Strings.Compare(s.Name, workflow.Name));
        if (wfSpecific is not null)
        {
            workflowOptions = wfSpecific;
        }

        // Local-time cutoffs, as in the grid export, converted implicitly when passed to Evaluate.
        DateTime allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
        DateTime allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

        var text = new StringWriter();

        var csvConfig = new CsvHelper.Configuration.CsvConfiguration(Cultures.TryCultureOrCurrent(_settings.CultureInfo))
        {
            Delimiter = delimiter
        };

        // Disposing the writer flushes its buffered fields into text before it is read after the
        // block. StringWriter keeps its content after disposal.
        using (var csv = new CsvHelper.CsvWriter(text, csvConfig))
        {
            // Ten header columns; each record below must write exactly ten fields in the same
            // order.
            csv.WriteField("StatusCode");
            csv.WriteField("Status");
            csv.WriteField("RegardingEntityType");
            csv.WriteField("RegardingObjectId");
            csv.WriteField("RegardingObjectName");
            csv.WriteField("CreatedOn");
            csv.WriteField("StartedOn");
            csv.WriteField("CompletedOn");
            csv.WriteField("Time");
            csv.WriteField("Log Text");

            csv.NextRecord();

            if (workflow is not null)
                if (workflow.History is not null)
                    foreach (var u in workflow.History.OrderBy(u => u.CompletedOn.HasValue)
                                 .ThenByDescending(u => u.CompletedOn))
                    {
                        ResourceStatusCode result;
                        string logText;
                        // Cleared entries skip Evaluate entirely, so they never count as Warning
                        // or Error in the export.
                        if (u.IsCleared)
                        {
                            logText = "";
                            result = ResourceStatusCode.Success;
                        }
                        else
                        {
                            result = Evaluate(allowedWarning, allowedError, 
                                workflowOptions, u, 
                                "Workflow", 
                                out logText);
                        }

                        var timeUsed = string.Empty;
                        if (u.CompletedOn.HasValue)
                            timeUsed = u.CompletedOn.Value.Subtract(u.CreatedOn).ToReadableString();
                        else
                            timeUsed = "-";

                        csv.WriteField(result);
                        csv.WriteField(u.Status);
                        csv.WriteField<string>(u.RegardingEntityType);
                        csv.WriteField<string>(u.RegardingObjectId.ToString());
                        csv.WriteField<string>(u.RegardingObjectName);
                        csv.WriteField<string>(u.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        // StartedOn appears only in the CSV. Missing dates are written as empty
                        // fields, not "N/A".
                        csv.WriteField<string>(!u.StartedOn.HasValue
                            ? ""
                            : u.StartedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        csv.WriteField<string>(!u.CompletedOn.HasValue
                            ? ""
                            : u.CompletedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        csv.WriteField<string>(timeUsed);
                        csv.WriteField<string>(logText);

                        csv.NextRecord();
                    }
        }

        // The file name combines the instance name and the workflow name.
        var csvFile = AuditHelper.GetCsvFile(text.ToString(),
            $"WorkflowHistory-{crm.Name}-{workflow.Name}.csv");
        return csvFile;
    }

    /// <summary>
    /// Processing-step counterpart of the workflow CSV, with the step-specific override and the
    /// "Processing step" label. The file name still starts with "WorkflowHistory".
    /// </summary>
    internal static Transfer ConvertHistoryToCSV(DbProcessingStep processingStep,
        ref ExtendedServiceSettings _settings, string resourceName, DynamicsCRMObject crm, string delimiter)
    {
        var nowTime = DateTime.Now;
        nowTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0);
        IWorkflowTime workflowOptions = crm.WorkflowOptions;
        var pssSpecific = crm.ProcessingStepSpecifics.FirstOrDefault(s =>
                                                                         Strings.Compare(s.Name, processingStep.Name));
        if (pssSpecific is not null)
        {
            workflowOptions = pssSpecific;
        }

        DateTime allowedError = nowTime.Subtract(workflowOptions.ErrorTimeSpan);
        DateTime allowedWarning = nowTime.Subtract(workflowOptions.WarningTimeSpan);

        var text = new StringWriter();

        var csvConfig = new CsvHelper.Configuration.CsvConfiguration(Cultures.TryCultureOrCurrent(_settings.CultureInfo))
        {
            Delimiter = delimiter
        };

        using (var csv = new CsvHelper.CsvWriter(text, csvConfig))
        {
            csv.WriteField("StatusCode");
            csv.WriteField("Status");
            csv.WriteField("RegardingEntityType");
            csv.WriteField("RegardingObjectId");
            csv.WriteField("RegardingObjectName");
            csv.WriteField("CreatedOn");
            csv.WriteField("StartedOn");
            csv.WriteField("CompletedOn");
            csv.WriteField("Time");
            csv.WriteField("Log Text");

            csv.NextRecord();

            if (processingStep is not null)
                if (processingStep.History is not null)
                    foreach (var u in processingStep.History.OrderBy(u => u.CompletedOn.HasValue)
                                 .ThenByDescending(u => u.CompletedOn))
                    {
                        ResourceStatusCode result;
                        string logText;
                        if (u.IsCleared)
                        {
                            logText = "";
                            result = ResourceStatusCode.Success;
                        }
                        else
                        {
                            result = Evaluate(allowedWarning, allowedError, 
                                                workflowOptions, u, 
                                                "Processing step",
                                                out logText);
                        }

                        var timeUsed = string.Empty;
                        if (u.CompletedOn.HasValue)
                            timeUsed = u.CompletedOn.Value.Subtract(u.CreatedOn).ToReadableString();
                        else
                            timeUsed = "-";

                        csv.WriteField(result);
                        csv.WriteField(u.Status);
                        csv.WriteField<string>(u.RegardingEntityType);
                        csv.WriteField<string>(u.RegardingObjectId.ToString());
                        csv.WriteField<string>(u.RegardingObjectName);
                        csv.WriteField<string>(u.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        csv.WriteField<string>(!u.StartedOn.HasValue
                            ? ""
                            : u.StartedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        csv.WriteField<string>(!u.CompletedOn.HasValue
                            ? ""
                            : u.CompletedOn.Value.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));
                        csv.WriteField<string>(timeUsed);
                        csv.WriteField<string>(logText);

                        csv.NextRecord();
                    }
        }

        // The file name combines the instance name and the step name.
        var csvFile = AuditHelper.GetCsvFile(text.ToString(),
            $"WorkflowHistory-{crm.Name}-{processingStep.Name}.csv");
        return csvFile;
    }

    /// <summary>
    /// Returns true when the entry was created at or before the cutoff, so an entry exactly at the
    /// cutoff counts as old. The comparison is by instant, so differing offsets do not matter.
    /// </summary>
    private static bool IsRunOld(DateTimeOffset logonDate, DateTimeOffset allowedDate)
    {
        if (DateTimeOffset.Compare(logonDate, allowedDate) <= 0)
            return true;

        return false;
    }
}
