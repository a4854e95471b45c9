using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Query request body holding a QueryFilter or a queryToken. Both constructors leave QueryToken
/// null, and the parameterless one also leaves the filter null.
/// </summary>
public class PostQuery
{
    public PostQuery()
    {
        this.QueryFilter = null;
    }

    public PostQuery(QueryFilter queryFilter) 
    { 
        this.QueryFilter = queryFilter;
    }

    [JsonPropertyName("queryToken")]
    public string QueryToken { get; set; }

    [JsonPropertyName("QueryFilter")]
    public QueryFilter QueryFilter { get; set; }
}
