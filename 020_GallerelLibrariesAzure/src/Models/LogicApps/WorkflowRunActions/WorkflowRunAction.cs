/*
 * Run action resource: inherited reference fields plus the action's properties.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;

public class WorkflowRunAction : AzureResourceReference
{
    [JsonProperty("properties")]
    public WorkflowRunActionProperties Properties { get; set; }
}
