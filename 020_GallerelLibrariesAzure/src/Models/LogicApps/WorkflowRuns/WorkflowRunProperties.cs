/*
 * JSON model of a run's properties: code, correlation, status, error, start, end and wait-end
 * times, the trigger that fired, and the workflow version that ran. When present, actions maps
 * each action name to its properties; a null actions value is skipped when reading and omitted
 * when writing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActions;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowsVersions;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns;

public class WorkflowRunProperties
{
    [JsonProperty("code")]
    public string Code { get; set; }

    /// <summary>
    /// Run correlation uses the Correlation type, while action entries use ActionCorrelation.
    /// </summary>
    [JsonProperty("correlation")]
    public Correlation Correlation { get; set; }

    [JsonProperty("correlationId")]
    public string CorrelationId { get; set; }

    /// <summary>
    /// Nullable, so a run that has not finished can have no end time.
    /// </summary>
    [JsonProperty("endTime")]
    public DateTime? EndTime { get; set; }

    [JsonProperty("error")]
    public SimpleError Error { get; set; }

    [JsonProperty("startTime")]
    public DateTime? StartTime { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("trigger")]
    public WorkflowRunPropertiesTrigger Trigger { get; set; }

    [JsonProperty("waitEndTime")]
    public DateTime? WaitEndTime { get; set; }

    /// <summary>
    /// The workflow version snapshot recorded with this run, with its own id and timestamps.
    /// </summary>
    [JsonProperty("workflow")]
    public WorkflowVersion Workflow { get; set; }

    /// <summary>
    ///     Indexed by [Name] =  WorkflowRunAction.Name = "Send_an_HTTP_request_to_SAP"
    /// </summary>
    [JsonProperty("actions", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, WorkflowRunActionProperties> Actions { get; set; }
}
