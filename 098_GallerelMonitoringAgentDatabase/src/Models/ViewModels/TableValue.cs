using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// Table Value.
    /// </summary>
    public class TableValue
    {
        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        [JsonProperty("i")]
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [JsonProperty("val")]
        public string Value { get; set; }
    }
}
