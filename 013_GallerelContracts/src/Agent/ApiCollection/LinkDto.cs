using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Represents a link to another document or another action.
    /// </summary>
    public class LinkDto
    {
        /// <summary>
        /// Target of the link.
        /// </summary>
        [JsonPropertyName("Href")]
        public Uri Href { get; set; }

        /// <summary>
        /// Relationship to the resource. (e.g. self, item or collection)
        /// </summary>
        [JsonPropertyName("Rel")]
        public string Rel { get; set; }

        /// <summary>
        /// Optional name.
        /// </summary>
        [JsonPropertyName("Name")]
        public string Name { get; set; }
    }
}
