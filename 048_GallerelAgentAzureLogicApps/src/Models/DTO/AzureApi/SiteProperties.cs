/*
 * Site properties read from JSON: metadata and app settings as strings, and a list of name-value
 * properties that stays null when absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

#nullable enable
namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi {
    public class SiteProperties
    {
        [JsonProperty("metadata")]
        public string? Metadata { get; set; }

        [JsonPropertyName("properties")]
        public List<NameValue>? Properties { get; set; } = null;

        [JsonPropertyName("appSettings")]
        public string? AppSettings { get; set; }
    }
}
