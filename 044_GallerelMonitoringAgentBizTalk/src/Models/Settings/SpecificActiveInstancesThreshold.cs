/*
 * Settings model that adds an application name and a description to the inherited count threshold.
 */
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings
{
    public class SpecificActiveInstancesThreshold: CountThreshold
    {
        public string ApplicationName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Leaves both strings null until they are assigned.
        /// </summary>
        public SpecificActiveInstancesThreshold() { }
    }
}
