/*
 * Extends the id, name and type reference with location, kind and a tags map, so a whole resource
 * body deserializes into one object that AzureResourceExpanded builds on.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class AzureResource : AzureResourceReference, IAzureResource
    {
        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("tags")]
        public Dictionary<string, string> Tags { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }
    }
}
