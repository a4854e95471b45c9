/*
 * Declares Logic Apps operations: listing and reading workflows, runs and triggers, enabling or
 * disabling a workflow, and resubmitting a run.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowTriggers;

namespace Gallerel.Libraries.Azure.Managers;
public interface ILogicAppsManager
{
    public List<Workflow> GetWorkflows();
    public Workflow GetWorkflow(string workflowName);
    public WorkflowRun GetWorkflowRun(string workflowName, string runName, bool expand = false);
    public bool EnableWorkflow(string logicAppName);
    public bool DisableWorkflow(string logicAppName);
    public List<WorkflowTrigger> GetTriggers(string workflowName);
    public string GetTrigger(string logicAppName);
    public bool ResubmitRun(string logicAppName, string triggerName, string runId);

    /// <summary>
    /// Works like the other ResubmitRun but also hands back the raw ApiResponse, so callers can
    /// inspect its status and body.
    /// </summary>
    public bool ResubmitRun(string logicAppName, string triggerName, string runId, out ApiResponse apiResponse);
}
