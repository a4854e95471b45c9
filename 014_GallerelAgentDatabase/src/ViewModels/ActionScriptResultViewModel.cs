using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Result of running an action script: every result set as a table, the same data as raw text,
/// and the number of rows read.
/// </summary>
public class ActionScriptResultViewModel
{
    [JsonPropertyName("tables")]
    public object Tables { get; set; }

    [JsonPropertyName("raw")]
    public string Raw { get; set; }

    [JsonPropertyName("succeeded")]
    public bool Succeeded { get; set; }

    [JsonIgnore]
    public int Sum { get; set; }
}
