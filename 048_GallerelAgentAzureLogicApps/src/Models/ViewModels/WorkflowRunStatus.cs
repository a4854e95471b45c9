/*
 * Defines the known workflow run and trigger statuses as name and number pairs, and maps a status
 * name to its number. Every static property builds a new WorkflowRunStatus on each read, so two
 * reads are never the same object; compare Status or StatusCode, not references. The statuses are
 * created with the two-argument constructor, which leaves StatusIcon null.
 * GetActualOrDefaultWorkflowRunStatusCode searches only the list built by GetWorkflowRunsStatus,
 * so a status added as a property but not to that list won't be found.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Known statuses of workflow runs and triggers
/// </summary>
public static class WorkflowRunsStatus
{
    /// <summary>
    /// Failed
    /// </summary>
    public static WorkflowRunStatus FAILED
    {
        get
        {
            // The codes run from 1 for Failed to 12 for Running in declaration order, and 0 is
            // reserved for NotSpecified.
            return new WorkflowRunStatus("Failed", 1);
        }
    }

    /// <summary>
    /// Aborted
    /// </summary>
    public static WorkflowRunStatus ABORTED
    {
        get
        {
            return new WorkflowRunStatus("Aborted", 2);
        }
    }

    /// <summary>
    /// Suspended
    /// </summary>
    public static WorkflowRunStatus SUSPENDED
    {
        get
        {
            return new WorkflowRunStatus("Suspended", 3);
        }
    }

    /// <summary>
    /// Waiting
    /// </summary>
    public static WorkflowRunStatus WAITING
    {
        get
        {
            return new WorkflowRunStatus("Waiting", 4);
        }
    }

    /// <summary>
    /// Paused
    /// </summary>
    public static WorkflowRunStatus PAUSED
    {
        get
        {
            return new WorkflowRunStatus("Paused", 5);
        }
    }

    /// <summary>
    /// Timed out
    /// </summary>
    public static WorkflowRunStatus TIMEDOUT
    {
        get
        {
            return new WorkflowRunStatus("TimedOut", 6);
        }
    }

    /// <summary>
    /// Succeeded
    /// </summary>
    public static WorkflowRunStatus SUCCEEDED
    {
        get
        {
            return new WorkflowRunStatus("Succeeded", 7);
        }
    }

    /// <summary>
    /// Skipped
    /// </summary>
    public static WorkflowRunStatus SKIPPED
    {
        get
        {
            return new WorkflowRunStatus("Skipped", 8);
        }
    }

    /// <summary>
    /// Ignored
    /// </summary>
    public static WorkflowRunStatus IGNORED
    {
        get
        {
            return new WorkflowRunStatus("Ignored", 9);
        }
    }

    /// <summary>
    /// Faulted
    /// </summary>
    public static WorkflowRunStatus FAULTED
    {
        get
        {
            return new WorkflowRunStatus("Faulted", 10);
        }
    }

    /// <summary>
    /// Cancelled
    /// </summary>
    public static WorkflowRunStatus CANCELLED
    {
        get
        {
            return new WorkflowRunStatus("Cancelled", 11);
        }
    }

    /// <summary>
    /// Running
    /// </summary>
    public static WorkflowRunStatus RUNNING
    {
        get
        {
            return new WorkflowRunStatus("Running", 12);
        }
    }

    /// <summary>
    /// Not specified
    /// </summary>
    public static WorkflowRunStatus NOTSPECIFIED
    {
        get
        {
            // NotSpecified has code 0 and is the fallback result of the name lookup below.
            return new WorkflowRunStatus("NotSpecified", 0);
        }
    }

    /// <summary>
    /// Gets all workflow run statuses.
    /// </summary>
    public static List<WorkflowRunStatus> GetWorkflowRunsStatus()
    {
        // Builds a fresh list of thirteen new instances on each call, with Failed first and
        // NotSpecified last; the lookup below scans it in this order.
        return [FAILED, ABORTED, SUSPENDED, WAITING, PAUSED, TIMEDOUT, SUCCEEDED, SKIPPED, IGNORED, FAULTED, CANCELLED, RUNNING, NOTSPECIFIED];
    }

    /// <summary>
    /// Gets the workflow trigger statuses.
    /// </summary>
    public static List<WorkflowRunStatus> GetWorkflowTriggersStatus()
    {
        // Triggers use only these four statuses, so run-only states such as Running or Waiting
        // aren't offered for triggers.
        return [SUCCEEDED, FAILED, CANCELLED, SKIPPED];
    }

    /// <summary>
    /// Gets the status code for the status, or the code for not specified when the status is unknown.
    /// </summary>
    public static int GetActualOrDefaultWorkflowRunStatusCode(string status)
    {
        // The result starts as 0, the NotSpecified code, and is replaced only when a listed status
        // matches.
        var code = NOTSPECIFIED.StatusCode;

        // Matches the name using the project's Compare extension with true as the flag, and the
        // first match in list order wins. Example: "Succeeded" gives 7, while an unlisted name
        // such as "Unknown" finds nothing, so the result stays 0.
        var wr = GetWorkflowRunsStatus().FirstOrDefault(wr => wr.Status.Compare(status, true));

        if (wr != null)
        {
            code = wr.StatusCode;
        }

        return code;
    }
}

/// <summary>
/// WorkflowRunStatus
/// </summary>
public class WorkflowRunStatus
{
    /// <summary>
    /// The status name
    /// </summary>
    public string Status { get; set; }
    /// <summary>
    /// The status code
    /// </summary>
    public int StatusCode { get; set; }
    /// <summary>
    /// The status icon
    /// </summary>
    public string StatusIcon { get; set; }

    /// <summary>
    /// WorkflowRunStatus
    /// </summary>
    public WorkflowRunStatus(string status, int statusCode)
    {
        // This constructor leaves StatusIcon null; the three-argument constructor also sets the
        // icon.
        StatusCode = statusCode;
        Status = status;
    }

    /// <summary>
    /// WorkflowRunStatus
    /// </summary>
    public WorkflowRunStatus(string status, int statusCode, string icon)
    {
        StatusCode = statusCode;
        Status = status;
        StatusIcon = icon;
    }
}
