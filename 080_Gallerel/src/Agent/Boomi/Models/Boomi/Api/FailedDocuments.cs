using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

public class FailedDocuments
{
    [JsonPropertyName("@type")]
    public string Type { get; set; } = "FailedDocuments";
}
