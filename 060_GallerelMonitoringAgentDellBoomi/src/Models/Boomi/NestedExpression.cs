/*
 * Maps a flat filter condition of property, operator and string arguments, using Expression's keys
 * but without further nesting.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class NestedExpression
    {
        [JsonProperty("argument")]
        public List<string> Argument { get; set; }

        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("property")]
        public string Property { get; set; }
    }
}
