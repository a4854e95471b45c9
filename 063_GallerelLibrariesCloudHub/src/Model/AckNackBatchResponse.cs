/*
 * Per-message result of a batch ack or nack, adding status fields to the inherited message and
 * lock ids.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class AckNackBatchResponse : MessageToBeDeleted
{
    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("statusMessage")]
    public string? StatusMessage { get; set; }
}
