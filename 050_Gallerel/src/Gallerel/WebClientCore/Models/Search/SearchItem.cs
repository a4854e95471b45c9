/*
 * One search hit. JsonProperty maps each property to a lowercase JSON name, e.g. Uri to "uri", so
 * Newtonsoft reads and writes those names.
 */
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Search;

public class SearchItem
{
    [JsonProperty("result")] public string? Result { get; set; }

    [JsonProperty("uri")] public string? Uri { get; set; }

    [JsonProperty("description")] public string? Description { get; set; }

    [JsonProperty("type")] public string? Type { get; set; }
}
