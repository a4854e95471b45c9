/*
 * Plain holder for an alert's heading and paragraph text, serialized by Json.NET under lowercase
 * names.
 */
using Humanizer;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class AlertViewModelBase
    {
        public AlertViewModelBase()
        {
        }

        [JsonProperty("heading")]
        public string Heading { get; set; }

        [JsonProperty("paragraph")]
        public string Paragraph { get; set; }
    }
}
