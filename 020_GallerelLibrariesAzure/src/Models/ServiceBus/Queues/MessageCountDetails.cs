/*
 * Message counts for a queue by kind: active, dead-lettered, scheduled, transfer and transfer
 * dead-letter. Each is a non-nullable int, so a missing field reads as zero.
 */
using Newtonsoft.Json;

#nullable disable
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Queues;

public class MessageCountDetails
{
    [JsonProperty("activeMessageCount")]
    public int ActiveMessageCount { get; set; }

    [JsonProperty("deadLetterMessageCount")]
    public int DeadLetterMessageCount { get; set; }

    [JsonProperty("scheduledMessageCount")]
    public int ScheduledMessageCount { get; set; }

    [JsonProperty("transferDeadLetterMessageCount")]
    public int TransferDeadLetterMessageCount { get; set; }

    [JsonProperty("transferMessageCount")]
    public int TransferMessageCount { get; set; }
}
