/*
 * Holds the id, name and type of the hosting environment a certificate refers to.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.AppServices.Certificates;

public class HostingEnvironmentProfile
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }
}
