/*
 * Describes one application as read from JSON: version, domain, full domain, status, file name,
 * server and a ServerType. ApplicationStatus holds the two status strings STARTED and UNDEPLOYED,
 * for comparison against Status.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class Application
    {
        [JsonProperty("versionId")]
        public string VersionId { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("fullDomain")]
        public string FullDomain { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("Server")]
        public string Server { get; set; }

        [JsonProperty("serverType")]
        public ServerType ServerType { get; set; }

    }

    public class ApplicationStatus
    {
        public static string STARTED = "STARTED";
        public static string UNDEPLOYED = "UNDEPLOYED";
    }


}
