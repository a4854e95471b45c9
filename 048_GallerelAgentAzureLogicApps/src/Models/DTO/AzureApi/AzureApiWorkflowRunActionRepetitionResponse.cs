/*
 * Holds one page of repetitions of a workflow run action, read from the value array, with nextLink
 * pointing to any following page.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiWorkflowRunActionRepetitionResponse
    {
        [JsonPropertyName("value")]
        public List<WorkflowRunActionRepetitionDTO> WorkflowRunActionRepetitions { get; set; }
        [JsonPropertyName("nextLink")]
        public string NextLink { get; set; }
    }

    
}
