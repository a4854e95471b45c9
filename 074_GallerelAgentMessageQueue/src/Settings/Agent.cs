using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.MessageQueue.Settings
{
    /// <summary>
    /// MessageQueue Log Agent settings.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Log pipelines configuration.
        /// </summary>
        public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; }

        /// <summary>
        /// ID of this agent.
        /// </summary>
        public int LogAgentId { get; set; }

        /// <summary>
        /// Settings for the Log API.
        /// </summary>
        public LogApi LogApi { get; set; }

        /// <summary>
        /// How often this agent will send heartbeat to the Log API.
        /// </summary>
        public int IntervalInSeconds { get; set; }
    }

    /// <summary>
    /// Settings for the Log API, held in Logging.LogApi. Enabled turns heartbeat and error sending
    /// on or off, and LogApiUrl gives the address they go to. Neither property has a default here,
    /// so both come from configuration.
    /// </summary>
    public class LogApi
    {
        /// <summary>
        /// Configures so that we can send Heartbeat and Errors to the Log API.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Log API URL.
        /// </summary>
        public string LogApiUrl { get; set; }
    }
}
