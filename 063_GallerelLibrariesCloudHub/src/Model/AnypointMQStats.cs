/*
 * Stats reply for one destination, in which each metric is a list of date and value points.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class AnypointMqStats
{
    [JsonProperty("destination")]
    public string? Destination { get; set; }

    /// <summary>
    /// Each point keeps its date and value as strings, so callers must parse them before doing
    /// arithmetic or ordering by time.
    /// </summary>
    [JsonProperty("messages")]
    public List<Messages>? Messages { get; set; }

    [JsonProperty("inflightMessages")]
    public List<Messages>? InflightMessages { get; set; }

    [JsonProperty("messagesVisible")]
    public List<Messages>? MessagesVisible { get; set; }

    [JsonProperty("messagesSent")]
    public List<Messages>? MessagesSent { get; set; }

    [JsonProperty("messagesReceived")]
    public List<Messages>? MessagesReceived { get; set; }

    [JsonProperty("MessagesAcked")]
    public List<Messages>? MessagesAcked { get; set; }
}
