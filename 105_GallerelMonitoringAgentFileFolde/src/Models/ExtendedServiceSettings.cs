/*
 * Adds a culture name to the base service settings and creates, per instance, an NFS locations
 * helper bound to that same settings object.
 */
using Gallerel.MonitoringAgent.FileFolder.Helpers;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ExtendedServiceSettings()
        {
            NfsLocationsHelper = new NfsLocationsHelper(this);
        }

        public string CultureInfo { get; internal set; }

        internal NfsLocationsHelper NfsLocationsHelper { get; private set; }
    }
}
