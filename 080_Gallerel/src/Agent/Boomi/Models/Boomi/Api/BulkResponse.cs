using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Typed JSON response whose response array is read into a list of AtomResponseWithCluster entries.
/// </summary>
public class BulkResponse
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("response")]
    public List<AtomResponseWithCluster> AtomResponseWithCluster { get; set; }
}
