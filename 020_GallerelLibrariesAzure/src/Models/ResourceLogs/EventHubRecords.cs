/*
 * Generic Event Hub envelope whose records array deserializes to items of T.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ResourceLogs;

public class EventHubRecords<T>
{
    [JsonProperty("records")]
    public List<T> Records { get; set; }
}
