using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.RabbitMQ.Utils.Model;

/// <summary>
/// A queue as the management API lists it (GET /api/queues).
/// </summary>
public class Queue
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("vhost")]
    public string VirtualHost { get; set; }

    [JsonPropertyName("state")]
    public string State { get; set; }

    [JsonPropertyName("messages")]
    public long Messages { get; set; }

    [JsonPropertyName("durable")]
    public bool Durable { get; set; }

    [JsonPropertyName("auto_delete")]
    public bool AutoDelete { get; set; }

    [JsonPropertyName("arguments")]
    public Dictionary<string, JsonElement> Arguments { get; set; } = [];

    /// <summary>
    /// Seconds since 1970 of the first message's timestamp property, when it has one.
    /// </summary>
    [JsonPropertyName("head_message_timestamp")]
    public long? HeadMessageTimestamp { get; set; }

    public int? MaxLength => Arguments.TryGetValue("x-max-length", out var value) ? value.GetInt32() : null;

    public int? MessageTTL => Arguments.TryGetValue("x-message-ttl", out var value) ? value.GetInt32() : null;

    public DateTime? OldestMessageDateTime => HeadMessageTimestamp is long seconds ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime : null;
}
