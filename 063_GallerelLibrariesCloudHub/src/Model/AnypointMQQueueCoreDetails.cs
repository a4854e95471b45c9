/*
 * Holds the queue settings shared by every queue body, with defaults set in the constructor.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class AnypointMQQueueCoreDetails
{
    public AnypointMQQueueCoreDetails()
    {
        // A new instance serializes defaultTtl as 120000 and type as "queue" unless the caller
        // changes them.
        DefaultTtl = 120000L;
        Type = "queue";
    }

    [JsonProperty("encrypted")]
    public bool Encrypted { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("fifo")]
    public bool Fifo { get; set; }

    [JsonProperty("defaultTtl")]
    public long DefaultTtl { get; set; }

    [JsonProperty("deadLetterSources")]
    public string[]? DeadLetterSources { get; set; }
}
