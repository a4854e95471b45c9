/*
 * Workflow resource: inherited Azure resource fields plus its WorkflowProperties.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Workflows;

public class Workflow : AzureResource
{
    [JsonProperty("properties")]
    public WorkflowProperties Properties { get; set; }
}
