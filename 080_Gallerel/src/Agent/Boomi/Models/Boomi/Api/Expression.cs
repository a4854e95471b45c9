using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Query expression node that holds a property, an operator and argument strings, or child nodes in
/// NestedExpression, so filters can form a tree.
/// </summary>
public class Expression
{
    public Expression()
    {
        // Default constructor.
    }

    /// <summary>
    /// This constructor sets only the leaf fields and leaves NestedExpression null.
    /// </summary>
    public Expression(string property, string queryOperator, List<string> argument)
    {
        this.Property = property; 
        this.Operator = queryOperator;
        this.Argument = argument;
    }

    [JsonPropertyName("argument")]
    public List<string> Argument { get; set; }

    [JsonPropertyName("operator")]
    public string Operator { get; set; }

    [JsonPropertyName("property")]
    public string Property { get; set; }

    [JsonPropertyName("nestedExpression")]
    public List<Expression> NestedExpression { get; set; }
}
