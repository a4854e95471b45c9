/*
 * Service settings with an extra culture name that only this assembly can set.
 */
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ExtendedServiceSettings()
        {

        }
        public string CultureInfo { get; internal set; }
    }
}
