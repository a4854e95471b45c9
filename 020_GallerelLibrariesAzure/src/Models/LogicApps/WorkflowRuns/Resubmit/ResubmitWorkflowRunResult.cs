/*
 * Outcome for one run id: whether it was resubmitted and the ApiResponse received. The
 * three-argument constructor chains to the empty one before assigning.
 */
using Gallerel.Libraries.Api;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;

public class ResubmitWorkflowRunResult
{
    public ResubmitWorkflowRunResult()
    {
    }

    public ResubmitWorkflowRunResult(string id, bool resubmitted, ApiResponse apiResponse) : this()
    {
        Id = id;
        Resubmitted = resubmitted;
        ApiResponse = apiResponse;
    }

    public string Id { get; set; }
    public bool Resubmitted { get; set; }
    public ApiResponse ApiResponse { get; set; }
}
