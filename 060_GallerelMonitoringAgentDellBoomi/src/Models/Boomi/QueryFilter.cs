/*
 * Nests an Expression inside QueryFilter, which is in turn held by PostQuery, to form query
 * bodies.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class PostQuery
    {
        public PostQuery()
        {
            QueryFilter = null;
        }

        public QueryFilter QueryFilter { get; set; }
    }

    public class QueryFilter
    {
        public QueryFilter()
        {
            // The default constructor supplies an empty Expression, so Expression is never null
            // unless reassigned.
            Expression = new Expression();
        }

        public QueryFilter(Expression expression)
        {
            Expression = expression;
        }

        [JsonProperty("expression")]
        public Expression Expression { get; set; }
    }
}
