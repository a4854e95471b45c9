/*
 * Deserializes a counted page of tags, whose value array fills TagContracts. Each tag carries an
 * id, name, type and display name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices
{
    public class TagCollection
    {
        /// <summary>
        /// Read from the count key independently of the list; nothing here checks it against the
        /// list length.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("value")]
        public List<TagContract> TagContracts { get; set; }
    }

    public class TagContract
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("properties")]
        public Properties Properties { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }


    /// <summary>
    /// Holds only the tag's display name.
    /// </summary>
    public class Properties
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
