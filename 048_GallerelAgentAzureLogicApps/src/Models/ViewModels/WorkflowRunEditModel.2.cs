/*
 * Edit payload for a workflow run, bound from the JSON keys "id" and "comment".
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels
{
    public class WorkflowRunEditModel
    {
        [JsonPropertyName("id")]
        public Guid WorkflowRunId { get; set; }

        [JsonPropertyName("comment")]
        public string Comment { get; set; }
    }
}
