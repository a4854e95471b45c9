/*
 * Holds one page of standard workflows from the value array. nextLink points to the following
 * page, if there is one.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiStandardWorkflowResponse
    {
        [JsonPropertyName("value")]
        public List<StandardWorkFlowDto> StandardWorkflows { get; set; }
        [JsonPropertyName("nextLink")]
        public string NextLink { get; set; }
	}
}
