/*
 * Identifies where an event hub record comes from: subscription, resource group, workflow id and
 * name, run, location, and action or trigger name.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub
{
    public class EventHubResource
    {
        /// <summary>
        /// Every field is a string bound to a camelCase key. A key absent from the JSON leaves its
        /// field null.
        /// </summary>
        [JsonPropertyName("subscriptionId")]
        public string SubscriptionId { get; set; }
        [JsonPropertyName("resourceGroupName")]
        public string ResourceGroupName { get; set; }
        [JsonPropertyName("workflowId")]
        public string WorkflowId { get; set; }
        [JsonPropertyName("workflowName")]
        public string WorkflowName { get; set; }
        [JsonPropertyName("runId")]
        public string RunId { get; set; }
        [JsonPropertyName("location")]
        public string Location { get; set; }
        [JsonPropertyName("actionName")]
        public string ActionName { get; set; }
        [JsonPropertyName("triggerName")]
        public string TriggerName { get; set; }
    }
}
