/*
 * Holds the key set read from a JSON object with masterKey, functionKeys and systemKeys entries.
 * Each of the two dictionaries maps a key name to its value.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites
{
    public class HostKeys
    {
        [JsonProperty("masterKey")]
        public string MasterKey { get; set; }

        [JsonProperty("functionKeys")]
        public Dictionary<string, string> FunctionKeys { get; set; }

        [JsonProperty("systemKeys")]
        public Dictionary<string, string> SystemKeys { get; set; }
    }

    public class List<T1, T2>
    {
    }
}
