/*
 * Maps a workflow version returned by the Azure API onto objects: id, name, type and location sit
 * at the top level, while creation time, change time and version text sit in the nested properties
 * object.
 */
using System;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
public class WorkflowVersionDTO
{

    [JsonPropertyName("id")]

    public string Id { get; set; }

    [JsonPropertyName("name")]

    public string Name { get; set; }

    [JsonPropertyName("type")]

    public string Type { get; set; }

    [JsonPropertyName("location")]

    public string Location { get; set; }

    [JsonProperty("properties")]

    public WorkflowVersionPropertiesDTO Properties { get; set; }

}

public class WorkflowVersionPropertiesDTO
{
    /// <summary>
    /// This is a non-nullable DateTime, so a missing timestamp becomes DateTime.MinValue rather
    /// than null.
    /// </summary>
    [JsonPropertyName("createdTime")]
    public DateTime CreatedTime { get; set; }

    [JsonPropertyName("changedTime")]
    public DateTime ChangedTime { get; set; }

    [JsonPropertyName("version")]

    public string Version { get; set; }

}
