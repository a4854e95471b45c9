/*
 * One point of a statistics series: a date and a value, both kept as strings.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable]
    public class Messages
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
