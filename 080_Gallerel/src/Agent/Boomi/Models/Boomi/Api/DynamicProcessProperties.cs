using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Wraps the JSON array DynamicProcessProperty as a list of dynamic process properties.
/// </summary>
public class DynamicProcessProperties
{
    [JsonPropertyName("DynamicProcessProperty")]
    public List<DynamicProcessProperty> DynamicProcessProperty { get; set; }
}
