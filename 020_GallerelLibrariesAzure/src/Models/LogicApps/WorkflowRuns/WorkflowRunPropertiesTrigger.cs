/*
 * JSON model of the trigger that started a run: name, status, code, correlation, tracking id,
 * links to its inputs and outputs, and scheduled, start and end times.
 */
using System;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;

public class WorkflowRunPropertiesTrigger
{
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("correlation")]
    public Correlation Correlation { get; set; }

    [JsonProperty("endTime")]
    public DateTime? EndTime { get; set; }

    [JsonProperty("inputsLink")]
    public ContentLink InputsLink { get; set; }
    
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("outputsLink")]
    public ContentLink OutputsLink { get; set; }
    
    /// <summary>
    /// Nullable, so a trigger without a scheduled time leaves this null rather than
    /// DateTime.MinValue.
    /// </summary>
    [JsonProperty("scheduledTime")]
    public DateTime? ScheduledTime { get; set; }

    [JsonProperty("startTime")]
    public DateTime? StartTime { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("trackingId")]
    public string TrackingId { get; set; }
}
