/*
 * Holds one stored workflow run and derives display values from it. A run comes either from the
 * database through the empty constructor or from a runtime log record whose fields are copied
 * across. The helpers read Status or TriggerStatusCode to give a status code, text and icon class.
 * Duration and GetDuration measure end minus start, and Lock lets only one caller claim an
 * instance. The static extension fills in blank trigger names on a set of runs.
 */
using System;
using System.Collections.Generic;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database.Base;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public static class DbWorkflowRunExtensions
{
    /// <summary>
    /// Sets "manual" on runs whose TriggerName is null, empty or whitespace, changing the objects
    /// in place. A sequence that builds new objects on every enumeration would therefore lose the
    /// change.
    /// </summary>
    public static void SetDefaultTriggerNameIfEmpty(this IEnumerable<DbWorkflowRun> dbWorkflowRuns)
    {
        foreach (var dbWorkflowRun in dbWorkflowRuns)
        {
            if (string.IsNullOrWhiteSpace(dbWorkflowRun.TriggerName))
                dbWorkflowRun.TriggerName = "manual";
        }
    }
}

public class DbWorkflowRun : DbCreatedChangedItem
{
    public DbWorkflowRun()
    {
    }

    /// <summary>
    /// Copies one runtime log record into a run. Guid.Parse throws FormatException when the
    /// resource workflow id is not a Guid. StartTime.Value throws InvalidOperationException when
    /// the start time is null. Correlation must be present, while Error is optional and leaves
    /// ErrorCode and ErrorMessage null when absent.
    /// </summary>
    public DbWorkflowRun(WorkflowRuntimeLog record)
    {
        this.WorkflowId = Guid.Parse(record.Properties.Resource.WorkflowId);
        // Uses the record's top-level WorkflowId, not the resource one, so "X" with run id "R1"
        // gives "X/RUNS/R1".
        this.AzureId = record.WorkflowId + "/RUNS/" + record.Properties.Resource.RunId;

        this.AzureName = record.Properties.Resource.RunId;

        Status = record.Properties.Status;

        // Enum.Parse matches case-sensitively and throws ArgumentException for names
        // it does not know, so Status must spell a WorkflowRunStatus member exactly.
        this.StatusCode = (WorkflowRunStatus)Enum.Parse(typeof(WorkflowRunStatus), Status);

        this.StartTime = record.Properties.StartTime.Value;
        this.EndTime = record.Properties.EndTime;

        this.ClientTrackingId = record.Properties.Correlation.ClientTrackingId;
        this.TriggerName = record.Properties.Resource.TriggerName;

        this.LoggingIgnore = true;

        if (record.Properties.Error != null)
        {
            this.ErrorCode = record.Properties.Error.Code;
            this.ErrorMessage = record.Properties.Error.Message;
        }
    }

    public Guid WorkflowRunId { get; set; }
    public Guid WorkflowId { get; set; }
    public string AzureId { get; set; }
    public string AzureName { get; set; }
    public string Status { get; set; }

    public byte[] EventHubRecords { get; set; }

    public int EventHubRecordsCount { get; set; }
    public int EventHubRecordsCountToLog { get; set; }
    public int LoggedEventHubRecordsCount { get; set; }

    public WorkflowRunStatus StatusCode { get; set; }
    public WorkflowRunStatus? TriggerStatusCode { get; set; }

    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// Gives milliseconds, and stays null while EndTime is null. A start at 10:00:00 and an end at
    /// 10:00:02.5 give 2500.
    /// </summary>
    public double? Duration => this.EndTime?.Subtract(this.StartTime).TotalMilliseconds;

    public string ClientTrackingId { get; set; }
    public string TriggerName { get; set; }

    public string ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public string LoggingErrorMessage { get; set; }

    public bool IsResubmitted { get; set; }
    public int ResubmittedCount { get; set; }

    public LoggingStatus LoggingStatus { get; set; }
    public bool LoggingIgnore { get; set; }
    public bool IsLogged { get; set; } = false;

    public bool IsDeleted { get; set; }

    public string Comment { get; set; }

    public DbWorkflow Workflow { get; set; }

    /// <summary>
    /// Succeeded and Running give Ok with empty text. Paused and Waiting give Warning, and every
    /// other status gives Error; both of these take their text from GetStatusText. For example,
    /// TimedOut yields Error with "Timed Out".
    /// </summary>
    internal ResourceStatusCodeDto GetStatusCode(out string logText)
    {

        logText = string.Empty;

        ResourceStatusCodeDto statusCode;

        if (this.Status.Compare("Succeeded", true) || this.Status.Compare("Running", true))
            statusCode = ResourceStatusCodeDto.OK;
        else
        {
            logText = GetStatusText();

            if (this.Status.Compare("Paused", true) || this.Status.Compare("Waiting", true))
                statusCode = ResourceStatusCodeDto.WARNING;
            else
                statusCode = ResourceStatusCodeDto.ERROR;
        }

        return statusCode;
    }

    // Lock Object
    private bool _locked = false;
    /// <summary>
    /// Guards _locked so that two threads cannot both see it as false and both claim the run.
    /// </summary>
    private readonly object _lock = new object();

    public bool IsFired { get; set; } = false;

    /// <summary>
    /// Returns true only to the first caller on an instance, because nothing in the class sets
    /// _locked back to false; every later call gets false.
    /// </summary>
    internal bool Lock()
    {
        bool lockAcquired = false;

        lock (_lock)
        {
            if (_locked == false)
            {
                _locked = true;
                lockAcquired = true;
            }
        }

        return lockAcquired;
    }

    /// <summary>
    /// Turns NotSpecified and TimedOut into spaced phrases and passes any other status through
    /// unchanged.
    /// </summary>
    internal string GetStatusText()
    {
        string statusText;

        if (this.Status.Compare("NotSpecified", true))
            statusText = $"Not Specified";
        else
            if (this.Status.Compare("TimedOut", true))
            statusText = $"Timed Out";
        else
            statusText = this.Status;

        return statusText;
    }

    /// <summary>
    /// Both a null trigger status and NotSpecified give "Not Specified"; other values give the enum
    /// member name.
    /// </summary>
    internal string GetTriggerStatusText()
    {
        string statusText;

        if (this.TriggerStatusCode == WorkflowRunStatus.NotSpecified)
            statusText = $"Not Specified";
        else
            statusText = this.TriggerStatusCode?.ToString() ?? "Not Specified";

        return statusText;
    }

    /// <summary>
    /// Works from Status and spaces out ActionFailed and TimedOut, returning any other value as it
    /// is.
    /// </summary>
    internal string GetErrorCodeText()
    {
        string statusText;

        if (this.Status.Compare("ActionFailed", true))
            statusText = $"Action Failed";
        else
            if (this.Status.Compare("TimedOut", true))
            statusText = $"Timed Out";
        else
            statusText = this.Status;

        return statusText;
    }

    /// <summary>
    /// Returns a Font Awesome class string typed as object. Statuses not listed, such as Cancelled
    /// or TimedOut, fall to the warning octagon.
    /// </summary>
    internal object GetStatusIcon()
    {
        string icon;

        if (this.Status.Compare("Succeeded", true))
            icon = "fas fa-fw fa-check-circle text-success";
        else if (this.Status.Compare("Running", true))
            icon = "fas fa-fw fa-circle-notch fa-spin";
        else if (this.Status.Compare("Failed", true))
            icon = "fas fa-fw fa-times-circle text-danger";
        else if (this.Status.Compare("Suspended", true))
            icon = "fas fa-fw fa-pause-circle text-danger";
        else if (this.Status.Compare("Paused", true))
            icon = "fas fa-fw fa-pause-circle text-warning";
        else if (this.Status.Compare("Waiting", true))
            icon = "fas fa-fw fa-alarm-clock text-warning";
        else
            icon = "fas fa-fw fa-times-octagon text-warning";

        return icon;
    }

    /// <summary>
    /// A null TriggerStatusCode and any value not listed here both get the alarm-clock warning
    /// icon.
    /// </summary>
    internal object GetTriggerStatusIcon()
    {

        switch (this.TriggerStatusCode)
        {
            case WorkflowRunStatus.Succeeded:
                return "fas fa-fw fa-check-circle text-success";
            case WorkflowRunStatus.Failed:
                return "fas fa-fw fa-times-circle text-danger";
            case WorkflowRunStatus.Cancelled:
                return "far fa-fw fa-ban text-danger";
            case WorkflowRunStatus.Skipped:
                return "fas fa-fw fa-times-octagon text-warning";
            default:
                return "fas fa-fw fa-alarm-clock text-warning";
        }
    }

    /// <summary>
    /// Subtracts StartTime from EndTime, then formats the result with the project's Floor and
    /// ToReadableString extensions, passing 1 and the short display format.
    /// </summary>
    internal string GetDuration()
    {
        // If the workflow is still running EndTime is null
        // Return empty string in that case
        if (EndTime != null)
            return EndTime.Value.Subtract(this.StartTime).Floor().ToReadableString(1, TimeSpans.DisplayFormat.Short);
        else
            return string.Empty;
    }
}
