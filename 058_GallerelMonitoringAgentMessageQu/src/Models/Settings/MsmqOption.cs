/*
 * Settings for one monitored queue source: a name, connection string, which queue kinds to list,
 * and exclusion or specific-queue lists, on top of the inherited quota and time-limit settings.
 */
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings
{
    public class MsmqOption : MsmqQuotaTimeLimit
    {
        public MsmqOption()
        {
            // A new option starts enabled, unlike the bool default of false.
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ConnectionString { get; set; }
        public bool ListPublicQueues { get; set; }

        public bool ListPrivateQueues { get; set; }

        public bool ListSystemQueues { get; set; }

        /// <summary>
        /// These lists are never initialised here, so they stay null unless assigned.
        /// </summary>
        public List<ExcludeFilter> ExcludeFilters { get; set; }

        public List<ExcludeName> ExcludedQueues { get; set; }

        public List<SpecificQueue> SpecificQueues { get; set; }
    }
}
