/*
 * A region entry with an id, names and nested metadata, each bound to a lower-case JSON key;
 * Metadata stays null when absent.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions;

using Newtonsoft.Json;

public class Location
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("regionalDisplayName")]
    public string RegionalDisplayName { get; set; }

    [JsonProperty("metadata")]
    public LocationMetadata Metadata { get; set; }
}
