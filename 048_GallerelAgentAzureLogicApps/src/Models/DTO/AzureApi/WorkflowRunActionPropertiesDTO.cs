/*
 * Properties of one workflow-run action as read from JSON: timing, status and code, an optional
 * error, correlation, tracked properties and links to inputs and outputs. Every member is
 * nullable, so a missing field stays null.
 */
using System;
using System.Text.Json.Serialization;
using System.Collections.Generic;

#nullable enable
namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class WorkflowRunActionPropertiesDTO
    {
        /// <summary>
        /// Nullable, so an absent count stays distinct from zero.
        /// </summary>
        [JsonPropertyName("repetitionCount")]
        public int? RepetitionCount { get; set; }

        /// <summary>
        /// Values are typed object, so System.Text.Json fills them with JsonElement instances
        /// rather than strings or numbers.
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
