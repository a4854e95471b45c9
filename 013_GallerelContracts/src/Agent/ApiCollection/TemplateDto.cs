using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Template for item actions.
    /// </summary>
    public class TemplateDto
    {
        /// <summary>
        /// Unlike the other collection members, this member is named "data" in lowercase, both in
        /// C# and on the wire.
        /// </summary>
        [JsonPropertyName("data")]
        public List<object> data { get; set; }
    }

}
