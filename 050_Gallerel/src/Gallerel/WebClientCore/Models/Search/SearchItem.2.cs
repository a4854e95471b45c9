/*
 * One search result read by Newtonsoft.Json, which maps the lowercase JSON keys result, uri,
 * description and type onto these properties.
 */
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Search;

public class SearchItem
{
   [JsonProperty("result")]
   public string Result { get; set; } = null!;

   [JsonProperty("uri")]
   public string Uri { get; set; } = null!;

   [JsonProperty("description")]
   public string Description { get; set; } = null!;

   [JsonProperty("type")]
   public string Type { get; set; } = null!;
}
