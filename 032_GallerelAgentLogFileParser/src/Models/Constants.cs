using System;

namespace Gallerel.Agent.LogFileParser.Models
{
    /// <summary>
    /// Constants for the Agent.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Type of agent that are known by Gallerel Server.
        /// </summary>
        public static string AgentType = "Log File Parser";

    }
}
