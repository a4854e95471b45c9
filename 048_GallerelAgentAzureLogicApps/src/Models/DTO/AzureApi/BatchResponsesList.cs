/*
 * Reads the responses array returned for a batch call into a list of BatchResponse.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class BatchResponsesList
    {
        [JsonPropertyName("responses")]
        public List<BatchResponse> Responses { get; set; }
    }
}
