/*
 * Carries the same two JSON fields as AllDocuments, but with no defaults, so both start null.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;
public class AllDocumentsBlock
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("documentStatus")]
    public string DocumentStatus { get; set; }
}
