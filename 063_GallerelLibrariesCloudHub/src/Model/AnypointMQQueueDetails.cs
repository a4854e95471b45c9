/*
 * Full queue description, adding a name and lock and delay defaults to the dead-letter settings.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class AnypointMQQueueDetails : AnypointMQQueueWithDLQCoreDetails
{
    public AnypointMQQueueDetails()
    {
        DefaultLockTtl = 10000;
        DefaultDelay = 20000;
    }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("defaultLockTtl")]
    public long DefaultLockTtl { get; set; }

    [JsonProperty("defaultDelay")]
    public long DefaultDelay { get; set; }

    /// <summary>
    /// Newtonsoft reads this private property because of its attribute, so Name is written under
    /// both "name" and "queueId", and either key sets Name when reading.
    /// </summary>
    [JsonProperty("queueId")]
    private string? QueueId
    {
        get => Name;
        set => Name = value;
    }

    [JsonProperty("exchangeId")]
    public string? ExchangeId { get; set; }
}
