/*
 * Trigger properties: the shared base resource properties plus a reference to a workflow.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowTriggers;

public class WorkflowTriggerProperties : BaseResourceProperties
{
    [JsonProperty("workflow")]
    public AzureResourceReference Workflow { get; set; }
}
