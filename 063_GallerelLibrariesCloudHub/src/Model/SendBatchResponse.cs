/*
 * Per-message outcome of a batch send: the message id with its status and status message.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class SendBatchResponse
{
    [JsonProperty("messageId")]
    public string? MessageId { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("statusMessage")]
    public string? StatusMessage { get; set; }
}
