/*
 * Workflow properties adding a version string and an access endpoint to the shared base resource
 * properties.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Workflows;

public class WorkflowProperties : BaseResourceProperties
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("accessEndpoint")]
    public string AccessEndpoint { get; set; }
}
