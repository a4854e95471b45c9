/*
 * Details of one action repetition as JSON: the scope and item indexes locating it, tracking id
 * and tracked values, links to its inputs and outputs, start and end times, correlation, status,
 * code and error.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;

public class WorkflowRunActionRepetitionProperties
{
    [JsonProperty("repetitionIndexes")]
    public List<RepetitionIndex> RepetitionIndexes { get; set; }

    [JsonProperty("trackingId")]
    public string TrackingId { get; set; }

    /// <summary>
    /// With object values, Json.NET yields JObject or JArray for nested values rather than typed
    /// objects.
    /// </summary>
    [JsonProperty("trackedProperties")]
    public Dictionary<string, object> TrackedProperties { get; set; }

    [JsonProperty("inputsLink")]
    public ContentLink InputsLink { get; set; }

    [JsonProperty("outputsLink")]
    public ContentLink OutputsLink { get; set; }

    /// <summary>
    /// Nullable, so a missing or null time stays null instead of DateTime.MinValue.
    /// </summary>
    [JsonProperty("startTime")]
    public DateTime? StartTime { get; set; }

    [JsonProperty("endTime")]
    public DateTime? EndTime { get; set; }

    [JsonProperty("correlation")]
    public ActionCorrelation Correlation { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("error")]
    public SimpleError Error { get; set; }
}
