namespace Gallerel.Contracts.Agent.AutoFields
{

    /// <summary>
    /// DTO that represents remote configuration.
    /// </summary>
    [Serializable]
    public class RemoteConfigurationDto
    {
        /// <summary>
        /// Represents the supported auto field schema in JSON string representation format.
        /// </summary>
        public string? Schema { get; set; }

        /// <summary>
        /// Represents the current configuration settings as a JSON string representation.
        /// Contains any specific information for the Agent in question.
        /// </summary>
        public string? Settings { get; set; }
    }
}
