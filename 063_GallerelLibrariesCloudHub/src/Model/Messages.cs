/*
 * One stats data point, with its date and value both kept as strings.
 */
using System;

using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

[Serializable]
public class Messages
{
    [JsonProperty("date")]
    public string? Date { get; set; }

    [JsonProperty("value")]
    public string? Value { get; set; }
}
