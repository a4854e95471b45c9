/*
 * Schedule status update, serialized with Newtonsoft.Json to processId, atomId, id and enabled
 * keys. The second constructor copies those four values from an ApiResult.ProcessScheduleStatus,
 * while the empty one leaves them at their defaults.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;

using Newtonsoft.Json;

public class ProcessScheduleStatusUpdate
{
    public ProcessScheduleStatusUpdate()
    {
    }

    public ProcessScheduleStatusUpdate(ApiResult.ProcessScheduleStatus status)
    {
        ProcessId = status.ProcessId;
        AtomId = status.AtomId;
        Id = status.Id;
        Enabled = status.Enabled;
    }

    [JsonProperty("processId")]
    public Guid ProcessId { get; set; }
    [JsonProperty("atomId")]
    public Guid AtomId { get; set; }
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
