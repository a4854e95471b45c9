/*
 * JSON model of a Standard workflow's properties: its flow state string and nested health.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard.Workflows;

public class Properties
{
    [JsonProperty("flowState")]
    public string FlowState { get; set; }

    [JsonProperty("health")]
    public Health Health { get; set; }
}
