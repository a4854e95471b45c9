/*
 * Extends the shared service settings with the list of queue sources and the interactive-mode flag
 * that the work item checks.
 */
using System.Collections.Generic;
using Gallerel.LogAgent.IBMIntegrationBus.Models.Settings;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.LogAgent.IBMIntegrationBus.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public List<WmqSource> WmqSources { get; set; }

        public bool IsUserInteractive { get; set; }
    }
}
