/*
 * Represents a queue message as JSON, with headers, a string body and string key/value properties.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;


[Serializable]
public class AnypointMQMessage
{
    /// <summary>
    /// Each new message gets its own random message id and lock id plus an empty property map, so a
    /// fresh instance serializes with ids and an empty properties object. DeliveryDelay starts at
    /// 0.
    /// </summary>
    public AnypointMQMessage()
    {
        Properties = new Dictionary<string, string>();
        Headers = new MessageHeader
        {
            MessageId = Guid.NewGuid().ToString(),
            LockId = Guid.NewGuid().ToString()
        };
    }


    [JsonProperty("headers")]
    public MessageHeader? Headers { get; set; }

    [JsonProperty("body")]
    public string? Body { get; set; }

    [JsonProperty("properties")]
    public Dictionary<string, string> Properties { get; set; }


    public class MessageHeader
    {
        [JsonProperty("messageId")]
        public string? MessageId { get; set; }

        [JsonProperty("lockId")]
        public string? LockId { get; set; }

        [JsonProperty("deliveryDelay")]
        public int DeliveryDelay { get; set; }

        [JsonProperty("messageGroupId")]
        public string? MessageGroupId { get; set; }

        [JsonProperty("created")]
        public DateTime? Created { get; set; }
    }
}
