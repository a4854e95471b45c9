/*
 * Wraps the records array of an event hub payload, with each item typed by T.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub
{
    public class EventHubRecords<T>
    {
        [JsonPropertyName("records")]
        public List<T> Records { get; set; }
    }


}
