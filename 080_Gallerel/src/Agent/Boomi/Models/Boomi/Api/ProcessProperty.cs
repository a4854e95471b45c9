using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Links one component id, read as a Guid, to its list of ProcessPropertyValue entries.
/// </summary>
public class ProcessProperty
{
    [JsonPropertyName("componentId")]
    public Guid ComponentId { get; set; }
    
    [JsonPropertyName("ProcessPropertyValue")]
    public List<ProcessPropertyValue> ProcessPropertyValue { get; set; }
}
