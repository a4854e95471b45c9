/*
 * Message id and lock id pair naming a locked message; it is also the base of
 * AckNackBatchResponse.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class MessageToBeDeleted
{
    [JsonProperty("messageId")]
    public string? MessageId { get; set; }

    [JsonProperty("lockId")]
    public string? LockId { get; set; }
}
