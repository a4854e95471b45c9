/*
 * Breaks a topic's message count down by kind, with one int per lower-case JSON key. Each count is
 * 0 when its key is absent from the payload.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Topics.ApiResult;

using Newtonsoft.Json;

public class TopicPropertiesCountDetails_ApiResult
{
    [JsonProperty("activeMessageCount")]
    public int ActiveMessageCount { get; set; }

    [JsonProperty("deadLetterMessageCount")]
    public int DeadLetterMessageCount { get; set; }

    [JsonProperty("scheduledMessageCount")]
    public int ScheduledMessageCount { get; set; }

    [JsonProperty("transferMessageCount")]
    public int TransferMessageCount { get; set; }

    [JsonProperty("transferDeadLetterMessageCount")]
    public int TransferDeadLetterMessageCount { get; set; }
}
