/*
 * Version timestamps and identifier; the dates are not nullable, so an absent value leaves
 * DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowsVersions;

public class WorkflowVersionProperties
{
    [JsonProperty("createdTime")]
    public DateTime CreatedTime { get; set; }
    
    [JsonProperty("changedTime")]
    public DateTime ChangedTime { get; set; }
    
    [JsonProperty("version")]
    public string Version { get; set; }
}
