/*
 * JSON model of a workflow's health object, holding its state string.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard.Workflows;

public class Health
{
    [JsonProperty("state")]
    public string State { get; set; }
}
