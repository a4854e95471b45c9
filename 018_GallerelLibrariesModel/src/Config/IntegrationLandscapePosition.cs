using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an Integration Landscape Position (Place) of resource on a Diagram (Integration Landscape)
    /// </summary>
    public class IntegrationLandscapePosition
    {
        /// <summary>
        /// Unique Identifier for the Resource.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Type of Resource.
        /// </summary>
        [JsonProperty("type")]
        public RepositoryTypes Type { get; set; }

        /// <summary>
        /// Position Left (X).
        /// </summary>
        [JsonProperty("x")]
        public int Left { get; set; }

        /// <summary>
        /// Position Top (Y).
        /// </summary>
        [JsonProperty("y")]
        public int Top { get; set; }

        /// <summary>
        /// Recommended height for the resource in pixels.
        /// </summary>
        [JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Height { get; set; }

        /// <summary>
        /// Recommended width for the resource in pixels.
        /// </summary>
        [JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Width { get; set; }

        /// <summary>
        /// Different properties for display. KeyValue Pair.
        /// </summary>
        /// <example>
        /// {
        /// "properties": {
        ///   "resource_show_url": "true"
        /// }
        /// }
        /// </example>
        [JsonProperty("properties", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string> Properties { get; set; }
    }
}
