/*
 * JSON body of a log search request, filtering by deployment, instance, time range, text,
 * priority, logger and thread, with paging bounded by record ids.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class LogRequestBody2
{
    [JsonProperty("deploymentId")]
    public string? DeploymentId { get; set; }

    [JsonProperty("instanceId")]
    public string? InstanceId { get; set; }

    [JsonProperty("tenantId")]
    public string? TenantId { get; set; }

    /// <summary>
    /// No NullValueHandling is set, so unset strings are sent as null and unset numbers and flags
    /// as 0 or false.
    /// </summary>
    [JsonProperty("startTime")]
    public long StartTime { get; set; }

    [JsonProperty("endTime")]
    public long EndTime { get; set; }

    [JsonProperty("text")]
    public string? Text { get; set; }

    [JsonProperty("priority")]
    public string? Priority { get; set; }

    [JsonProperty("loggerName")]
    public string? LoggerName { get; set; }

    [JsonProperty("threadName")]
    public string? ThreadName { get; set; }

    [JsonProperty("limit")]
    public int Limit { get; set; }

    [JsonProperty("limitMsgLen")]
    public int LimitMsgLen { get; set; }

    [JsonProperty("descending")]
    public bool Descending { get; set; }

    [JsonProperty("upperId")]
    public string? UpperId { get; set; }

    [JsonProperty("lowerId")]
    public string? LowerId { get; set; }
}
