/*
 * Describes one run-query filter: an operand, an operator and the values it is tested against,
 * written as JSON by Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns   {
    public class RunQueryFilter
    {
        [JsonProperty("operand")]
        public string Operand { get; set; }

        [JsonProperty("Operator")]
        public string Operator { get; set; }

        [JsonProperty("values")]
        public List<string> Values { get; set; }
}
}
