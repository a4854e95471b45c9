using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Generic page of query results with the total count, the items and a queryToken. Result starts as
/// an empty list, so it is non-null unless deserialization assigns null.
/// </summary>
public class QueryResult<T>
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("queryToken")]
    public string QueryToken { get; set; }

    [JsonPropertyName("numberOfResults")]
    public long NumberOfResults { get; set; }
    
    [JsonPropertyName("result")]
    public List<T> Result { get; set; } = [];
}
