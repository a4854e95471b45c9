/*
 * Adds this service's queue connections, identifiers and flags to the base service settings.
 * ServiceApi fills it from the SettingsModel, and Core and both work items cast the shared
 * settings to it.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.Service.CloudLoggerService.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.Service.CloudLoggerService.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ActiveMQSettings ActiveMQ { get; set; }

        public List<IBMMQ> IBMMQs { get; set; }

        public int EndPointTypeId { get; set; }

        public int LogAgentValueId { get; set; }

        public string OriginalMessageTypeName { get; set; }

        public bool IsUserInteractive { get; set; }

        public bool AdjustUnspecifiedLogDateTimeToUtc { get; set; }
    }

}
