/*
 * Properties of one repetition of a workflow-run action as read from JSON. It has the same timing,
 * status, error, correlation, tracked-property and link fields as an action, plus repetition
 * indexes and a tracking id.
 */
using System;
using System.Text.Json.Serialization;
using System.Collections.Generic;

#nullable enable
namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class WorkflowRunActionRepetitionPropertiesDTO
    {
        /// <summary>
        /// Null by default, so a response without repetitionIndexes leaves the list null rather
        /// than empty; check before enumerating.
        /// </summary>
        [JsonPropertyName("repetitionIndexes")]
        public List<RepetitionIndexDTO>? RepetitionIndexes { get; set; } = null;

        [JsonPropertyName("trackingId")]
        public string? TrackingId { get; set; }

        /// <summary>
        /// Values are typed object, so System.Text.Json yields JsonElement values here.
        /// </summary>
        [JsonPropertyName("trackedProperties")]
        public Dictionary<string, object>? TrackedProperties { get; set; }

        [JsonPropertyName("inputsLink")]
        public ContentLinkDTO? InputsLink { get; set; }

        [JsonPropertyName("outputsLink")]
        public ContentLinkDTO? OutputsLink { get; set; }

        [JsonPropertyName("startTime")]
        public DateTime? StartTime { get; set; }

        [JsonPropertyName("endTime")]
        public DateTime? EndTime { get; set; }

        [JsonPropertyName("correlation")]
        public ActionCorrelationDTO? Correlation { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("code")]
        public string? Code { get; set; }

        [JsonPropertyName("error")]
        public SimpleErrorDTO? Error { get; set; }
    }
}
