/*
 * Models one node of a query filter for Newtonsoft.Json as a property, an operator and string
 * arguments. Conditions are nested by placing child expressions in nestedExpression.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    /// <summary>
    /// Null members are left out of the JSON, so a simple expression has no nestedExpression key.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Expression
    {
        public Expression() { }

        public Expression(string property, string queryOperator, List<string> argument)
        {
            Property = property;
            Operator = queryOperator;
            Argument = argument;
        }

        [JsonProperty("argument")]
        public List<string> Argument { get; set; }

        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("property")]
        public string Property { get; set; }

        [JsonProperty("nestedExpression")]
        public List<Expression> NestedExpression { get; set; }
    }
}
