using System.Text.Json;

namespace Gallerel.Contracts.Agent.Configuration
{

    /// <summary>
    /// DTO that represents remote configuration.
    /// </summary>
    [Serializable]
    public class RemoteConfigurationDto
    {
        /// <summary>
        /// Both members are JSON payloads held as raw strings and left unparsed here.
        /// </summary>
        public string? Schema { get; set; }
        public string? Settings { get; set; }
    }
}
