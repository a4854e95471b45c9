/*
 * Top-level settings: environment, debug flag, version, the same agent values that
 * ExtendedServiceSettings carries, and the list of DataPowerSnmp device entries.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.Libraries.Service.Models; 

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class SettingsModel 
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }
        public string MonitorAgentConnectionString { get; set; }
        public bool SkipObjectStatus { get; set; }
        public int DaysToKeepNotifications { get; set; }
        public List<DataPowerSnmp> DataPowerSnmps { get; set; }
    }
}
