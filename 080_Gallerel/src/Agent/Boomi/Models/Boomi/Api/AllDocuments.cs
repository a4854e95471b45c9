/*
 * JSON body fragment whose @type and documentStatus default to "AllDocuments" and "ANY".
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

public class AllDocuments
{
    [JsonPropertyName("@type")]
    public string Type { get; set; } = "AllDocuments";
    
    [JsonPropertyName("documentStatus")]
    public string DocumentStatus { get; set; } = "ANY";
}
