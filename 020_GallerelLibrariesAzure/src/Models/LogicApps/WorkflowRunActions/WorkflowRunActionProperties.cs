/*
 * JSON model of one action within a run: repetition count, tracked values, input and output links,
 * timing, correlation, status, code and error.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;

public class WorkflowRunActionProperties
{
    /// <summary>
    /// Null when the JSON omits the count, which keeps it distinct from zero.
    /// </summary>
    [JsonProperty("repetitionCount")]
    public int? RepetitionCount { get; set; }

    /// <summary>
    /// Nested tracked values arrive as Json.NET JObject or JArray instances.
    /// </summary>
    [JsonProperty("trackedProperties")]
    public Dictionary<string, object> TrackedProperties { get; set; }

    [JsonProperty("inputsLink")]
    public ContentLink InputsLink { get; set; }

    [JsonProperty("outputsLink")]
    public ContentLink OutputsLink { get; set; }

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
