/*
 * Settings model for logging: agent id, interval, pipeline and API sections, and a city list. The
 * nested objects default to new instances.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Settings
{
    public class Logging
    {
        public int LogAgentId { get; set; } = 0;
        public int IntervalInSeconds { get; set; }

        public Libraries.Agent.Settings.LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = new() { };

        public Agent.Azure.Settings.LogApi LogApi { get; set; } = new() { };


        public List<Agent.Azure.Settings.City> Cities { get; set; } = [];
    }
}
