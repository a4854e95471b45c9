/*
 * Group shape on the landscape diagram, adding size, counts and collapse state to the base item.
 * Width and height go out as w and h and are left out when 0.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Landscape
{
    public class JTKGroup : JTKBase
    {
        [JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Height { get; set; }

        [JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Width { get; set; }

        /// <summary>
        /// There is no Ignore option here, so a servicesCount of 0 is still written.
        /// </summary>
        [JsonProperty("servicesCount")]
        public int ServicesCount { get; set; }

        /// <summary>
        /// Nullable counts are left out only when null; a count of 0 is written.
        /// </summary>
        [JsonProperty("contractsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? ContractsCount { get; set; }

        [JsonProperty("integrationsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? IntegrationsCount { get; set; }

        /// <summary>
        /// False is the default, so only collapsed groups carry this field.
        /// </summary>
        [JsonProperty("collapsed", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Collapsed { get; set; }
    }
}
