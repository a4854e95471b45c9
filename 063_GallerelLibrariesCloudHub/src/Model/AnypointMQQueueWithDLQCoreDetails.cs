/*
 * Adds the dead-letter queue id and a maximum delivery count to the core queue settings;
 * MaxDeliveries defaults to 0.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class AnypointMQQueueWithDLQCoreDetails : AnypointMQQueueCoreDetails
{
    [JsonProperty("deadLetterQueueId")]
    public string? DeadLetterQueueId { get; set; }

    [JsonProperty("maxDeliveries")]
    public int MaxDeliveries { get; set; }
}
