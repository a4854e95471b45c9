/*
 * JSON model of a workflow run resource: id, name, type and run properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;

public class WorkflowRun
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("properties")]
    public WorkflowRunProperties Properties { get; set; }

    /// <summary>
    /// Never read from or written to JSON; starts as an empty list for callers to fill.
    /// </summary>
    [JsonIgnore]
    public List<string> TrackedProperties { get; set; } = [];
}
