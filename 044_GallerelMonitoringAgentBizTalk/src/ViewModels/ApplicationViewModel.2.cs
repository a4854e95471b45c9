/*
 * Extends the BizTalkApplication model with view state for one application: active-tab markers,
 * group and category names, status text and icon, and start and stop disabled markers, all held as
 * strings, plus child lists of receive port, orchestration and property entries.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class ApplicationViewModel : BizTalkApplication
    {
        public string ActiveTabDetails { get; set; }

        public string ActiveTabTracking { get; set; }

        public string GroupName { get; set; }

        public string CategoryName { get; set; }

        public string Status { get; set; }

        public string StatusIcon { get; set; }

        public string ActionStartDisabled { get; set; }

        public string ActionStopDisabled { get; set; }

        public int NumberOfApplications { get; set; }

        public List<ReceivePortViewModel> ReceivePortsViewModel { get; set; }

        public List<OrchestrationViewModel> OrchestrationsViewModel { get; set; }

        public List<PropertyObject> Properties { get; set; }

    }
}
