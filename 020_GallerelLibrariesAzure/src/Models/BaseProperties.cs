/*
 * Carries a display name and a description, bound to lower-case JSON keys by Newtonsoft.Json.
 */
namespace Gallerel.Libraries.Azure.Models;

using Newtonsoft.Json;

public class BaseProperties
{
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }
}
