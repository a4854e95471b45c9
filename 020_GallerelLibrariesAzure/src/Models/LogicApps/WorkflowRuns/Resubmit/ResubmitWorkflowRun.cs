/*
 * Holds a workflow run id and a trigger name, built empty or from both values.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;

public class ResubmitWorkflowRun
{
    public ResubmitWorkflowRun()
    {
    }

    public ResubmitWorkflowRun(string id, string trigger)
    {
        Id = id;
        Trigger = trigger;
    }

    public string Id { get; set; }
    public string Trigger { get; set; }
}
