using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.LogicApps.Common;

namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

/// <summary>
/// POCO for the <see cref="FunctionAppLogMessage.Message"/> exposed by Azure Log Analytics,
/// as returned by the Azure Management (ARM) Query REST API endpoint.
/// Not to be confused with <see cref="FunctionAppLogProperties"/>, which is a POCO for the properties of
/// the message in the Azure LogicApp Action payloads in the Azure Storage Container.
/// </summary>
public class FunctionAppLogMessageProperties
{
    /// <summary>
    /// The name of the workflow or flow.
    /// </summary>
    [JsonProperty("flowName")]
    public string FlowName { get; set; }

    /// <summary>
    /// The name of the action.
    /// </summary>
    [JsonProperty("actionName")]
    public string ActionName { get; set; }

    /// <summary>
    /// The GUID ID of the flow.
    /// </summary>
    [JsonProperty("flowId")]
    public string FlowId { get; set; }

    /// <summary>
    /// The GUID ID of the flow run.
    /// </summary>
    [JsonProperty("flowRunSequenceId")]
    public string FlowRunSequenceId { get; set; }

    /// <summary>
    /// The GUID ID of the correlation.
    /// </summary>
    [JsonProperty("correlationId")]
    public System.Guid CorrelationId { get; set; }

    /// <summary>
    /// The status of the action.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }

    /// <summary>
    /// The status code of the action.
    /// </summary>
    [JsonProperty("statusCode")]
    public string StatusCode { get; set; }

    /// <summary>
    /// The error object of the action, if an error occurred.
    /// </summary>
    [JsonProperty("error")]
    public SimpleError Error { get; set; }

    /// <summary>
    /// The duration of the action in milliseconds.
    /// </summary>
    [JsonProperty("durationInMilliseconds")]
    public long DurationInMilliseconds { get; set; }

    /// <summary>
    /// Inputs content size, in bytes.
    /// </summary>
    [JsonProperty("inputsContentSize")]
    public long InputsContentSize { get; set; }

    /// <summary>
    /// Outputs content size, in bytes.
    /// </summary>
    [JsonProperty("outputsContentSize")]
    public int OutputsContentSize { get; set; }

    /// <summary>
    /// Version of the extension.
    /// </summary>
    [JsonProperty("extensionVersion")]
    public string ExtensionVersion { get; set; }

    /// <summary>
    /// Name of the site.
    /// </summary>
    [JsonProperty("siteName")]
    public string SiteName { get; set; }

    /// <summary>
    /// Name of the slot.
    /// </summary>
    [JsonProperty("slotName")]
    public string SlotName { get; set; }

    /// <summary>
    /// The tracking ID of the action.
    /// </summary>
    [JsonProperty("actionTrackingId")]
    public System.Guid ActionTrackingId { get; set; }

    /// <summary>
    /// The client tracking ID of the action.
    /// </summary>
    [JsonProperty("clientTrackingId")]
    public string ClientTrackingId { get; set; }

    /// <summary>
    /// The properties of the workflow runtime log.
    /// </summary>
    [JsonProperty("properties")]
    public WorkflowRuntimeLogProperties Properties { get; set; }

    /// <summary>
    /// The type of the action.
    /// </summary>
    [JsonProperty("actionType")]
    public string ActionType { get; set; }

    /// <summary>
    /// The type of the sequencer.
    /// </summary>
    [JsonProperty("SequencerType")]
    public string SequencerType { get; set; }

    /// <summary>
    /// The scale unit of the flow.
    /// </summary>
    [JsonProperty("flowScaleUnit")]
    public string FlowScaleUnit { get; set; }

    /// <summary>
    /// The platform options of the flow.
    /// </summary>
    [JsonProperty("platformOptions")]
    public string PlatformOptions { get; set; }

    /// <summary>
    /// The retry history of the flow.
    /// </summary>
    [JsonProperty("retryHistory")]
    public string RetryHistory { get; set; }

    /// <summary>
    /// The cause of the failure, if any.
    /// </summary>
    [JsonProperty("failureCause")]
    public string FailureCause { get; set; }

    /// <summary>
    /// The name of the override usage configuration.
    /// </summary>
    [JsonProperty("overrideUsageConfigurationName")]
    public string OverrideUsageConfigurationName { get; set; }

    /// <summary>
    /// The GUID ID of the activity.
    /// </summary>
    [JsonProperty("activityId")]
    public System.Guid ActivityId { get; set; }
}
