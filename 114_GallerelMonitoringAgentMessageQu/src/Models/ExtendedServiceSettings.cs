/*
 * Settings that add a culture string and a list of Service Bus options to the base service
 * settings; the constructor starts the list empty rather than null.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ExtendedServiceSettings()
        {
            ServiceBuses = new List<ServiceBusOption>();
        }

        public string CultureInfo { get; internal set; }

        public List<ServiceBusOption> ServiceBuses { get; set; }
    }
}
