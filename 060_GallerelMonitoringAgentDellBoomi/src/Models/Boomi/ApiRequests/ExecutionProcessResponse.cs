/*
 * Process execution response: the ExecutionProcess data plus recordUrl and requestId, mapped
 * through System.Text.Json attributes rather than Newtonsoft ones.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;

using System.Text.Json.Serialization;

/// <summary>
/// ExecutionProcessResponse
/// </summary>
public class ExecutionProcessResponse : ExecutionProcess
{
    [JsonPropertyName("recordUrl")] 
    public string RecordUrl { get; set; }

    [JsonPropertyName("requestId")] 
    public string RequestId { get; set; }
}
