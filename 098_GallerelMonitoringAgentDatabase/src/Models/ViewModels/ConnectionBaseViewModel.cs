namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// JSON shape that names a connection by its display name, server and application name, using
    /// camel-case keys.
    /// </summary>
    public class ConnectionBaseViewModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("server")]
        public string Server { get; set; }

        [JsonProperty("applicationName")]
        public string ApplicationName { get; set; }
    }
}
