/*
 * Holds a display name and description, which Newtonsoft.Json maps to and from the camelCase keys
 * "displayName" and "description".
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices
{
    public class BaseProperties
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
