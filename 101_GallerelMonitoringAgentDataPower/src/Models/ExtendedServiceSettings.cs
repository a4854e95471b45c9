/*
 * Service settings extended with the agent's own values; SnmpConnector uses
 * MonitorAgentConnectionString to reach the notification store.
 */
using Gallerel.Libraries.Service.Models;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Gallerel.MonitoringAgent.DataPower.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public string MonitorAgentConnectionString { get; set; }
        public string CultureInfo { get; set; }
        public bool SkipObjectStatus { get; set; }
        public int DaysToKeepNotifications { get; set; }
    }
}
