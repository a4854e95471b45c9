using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;
public class FailedDocumentsBlock
{
    /// <summary>
    /// The type is left unset by default.
    /// </summary>
    [JsonPropertyName("@type")]
    public string Type { get; set; }
}
