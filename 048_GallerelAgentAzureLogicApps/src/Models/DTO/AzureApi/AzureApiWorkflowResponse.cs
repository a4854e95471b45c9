/*
 * Holds one page of workflows read from the value array. nextLink points to the next page, if
 * there is one.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiWorkflowResponse
    {
        [JsonPropertyName("value")]
        public List<WorkflowDTO> Workflows { get; set; }
        [JsonPropertyName("nextLink")]
        public string NextLink { get; set; }
	}
}
