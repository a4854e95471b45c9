/*
 * JSON model of a workflow version resource: id, name, type, location, and properties holding its
 * created and changed times and version.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowsVersions;

public class WorkflowVersion
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
    
    [JsonProperty("location")]
    public string Location { get; set; }

    [JsonProperty("properties")]
    public WorkflowVersionProperties Properties { get; set; }
}
