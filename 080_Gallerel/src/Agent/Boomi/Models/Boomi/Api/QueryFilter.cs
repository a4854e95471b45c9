using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Wraps one Expression under the JSON name expression. The parameterless constructor starts with
/// an empty Expression rather than null.
/// </summary>
public class QueryFilter
{
    public QueryFilter()
    {
        this.Expression = new Expression();
    }

    public QueryFilter(Expression expression)
    {
        this.Expression = expression;
    }

    [JsonPropertyName("expression")]
    public Expression Expression { get; set; }
}
