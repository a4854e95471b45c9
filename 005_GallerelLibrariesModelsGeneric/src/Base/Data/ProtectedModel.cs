using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Base.Data
{
    /// <summary>
    /// Model for ProtectedModel container, pushed from CentralService to AgentService
    /// </summary>
    public class ProtectedModel : IProtectedModel
    {
        /// <summary>
        /// The "dictionary" for protected values
        /// </summary>
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
