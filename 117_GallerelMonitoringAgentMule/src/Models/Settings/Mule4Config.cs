/*
 * Holds settings for a Mule 4 source, adding credentials, proxy options, an organization and
 * Anypoint environments to the enabled flag, name and address inherited from MuleConfig.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Models.Settings
{
    public class Mule4Config : MuleConfig
    {
        public string UserName
        {
            get; set;
        }

        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString Password
        {
            get; set;
        }

        public bool UseConnectedAppsAuth
        {
            get;set;
        }

        public bool UseProxy
        {
            get; set;
        }

        public string ProxyUri
        {
            get; set;
        }

        /// <summary>
        /// An unset port stays 0.
        /// </summary>
        public int ProxyPort
        {
            get; set;
        }

        public List<AnypointEnvironment> Environments
        {
            get; set;
        }

        public string OrganizationId
        {
            get;set;
        }

        public bool IsEUPanel { get; set; } = false;

        public Mule4Config() 
        {
            // Starts as an empty list so environments can be read or added before any are
            // configured, though the setter can still assign null.
            Environments = new List<AnypointEnvironment>();
        }
    }
}
