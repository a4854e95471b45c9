/*
 * Reads an event hub record's correlation and keeps both tracking ids as strings, unlike
 * CorrelationDTO's Guid action id.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub
{
    public class Correlation
    {
        [JsonPropertyName("actionTrackingId")]
        public string ActionTrackingId { get; set; }
        [JsonPropertyName("clientTrackingId")]
        public string ClientTrackingId { get; set; }
    }


}
