using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Wraps the JSON array ProcessProperty as a list of process property entries.
/// </summary>
public class ProcessProperties
{
    [JsonPropertyName("ProcessProperty")]
    public List<ProcessProperty> ProcessProperty { get; set; }
}
