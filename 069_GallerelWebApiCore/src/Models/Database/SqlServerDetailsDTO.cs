/*
 * Carries SQL Server connection details. The first four properties are named explicitly for both
 * Newtonsoft.Json and System.Text.Json, so either serializer writes and reads the same JSON names.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.Models.Database
{
    /// <summary>
    /// Represents SQL Server connection details
    /// </summary>
    public class SqlServerDetailsDTO
    {
        [JsonProperty("IsCloudServer")]
        [JsonPropertyName("IsCloudServer")]
        public bool IsCloudServer { get; set; }

        [JsonProperty("Server")]
        [JsonPropertyName("Server")]
        public string Server { get; set; }

        [JsonProperty("Host")]
        [JsonPropertyName("Host")]
        public string Host { get; set; }

        [JsonProperty("LinkedServerName")]
        [JsonPropertyName("LinkedServerName")]
        public string LinkedServerName { get; set; }

        /// <summary>
        /// Port and Protocol have no name attributes, so their JSON names follow each serializer's
        /// own naming settings.
        /// </summary>
        public string Port { get; set; }

        public string Protocol { get; set; }
    }
}
