/*
 * Trigger resource: inherited reference fields plus its properties.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowTriggers;

public class WorkflowTrigger : AzureResourceReference
{
    [JsonProperty("properties")]
    public WorkflowTriggerProperties Properties { get; set; }
}
