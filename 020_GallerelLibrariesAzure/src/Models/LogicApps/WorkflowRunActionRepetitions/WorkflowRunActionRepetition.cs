/*
 * JSON model of one repetition of a workflow run action: its resource id, name, type and detailed
 * properties.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;

public class WorkflowRunActionRepetition
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("properties")]
    public WorkflowRunActionRepetitionProperties Properties { get; set; }
}
