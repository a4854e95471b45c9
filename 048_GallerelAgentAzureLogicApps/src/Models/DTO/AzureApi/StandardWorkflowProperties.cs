/*
 * Workflow properties read from JSON: the flow state and a nested health object with its own
 * state, each null when the field is missing.
 */
using System.Text.Json.Serialization;

#nullable enable
namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi {
    public class StandardWorkflowProperties
    {
        [JsonPropertyName("flowState")]
        public string? FlowState { get; set; }

        [JsonPropertyName("health")]
        public Health? Health { get; set; }
    }

    public class Health
    {
        [JsonPropertyName("state")]
        public string? State { get; set; }
    }
}
