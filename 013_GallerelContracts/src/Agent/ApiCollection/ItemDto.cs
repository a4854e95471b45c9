/*
 * One collection entry; Data is typed object, so deserialization fills it with a JsonElement that
 * ApiCollectionDto re-serializes into the requested type.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Represents single transactional pieces of information.
    /// </summary>
    public class ItemDto 
    {
        [JsonPropertyName("Href")]
        public Uri Href { get; set; }
        [JsonPropertyName("Data")]
        public object Data { get; set; }
        [JsonPropertyName("Links")]
        public List<LinkDto> Links { get; set; }
    }
}
