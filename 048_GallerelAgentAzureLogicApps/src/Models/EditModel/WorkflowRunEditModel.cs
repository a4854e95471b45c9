/*
 * Internal JSON model that pairs a workflow run's Guid, read from "id", with a comment.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.EditModel
{
    internal class WorkflowRunEditModel
    {
        [JsonProperty("id")]
        public Guid WorkflowRunId { get; set; }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; }
    }
}
