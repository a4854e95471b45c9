/*
 * Holds what the applications page shows for one application: it extends BizTalkApplication with
 * the tab state, display status, icon and start/stop action strings, the group and category names,
 * and lists of child orchestration, receive port and property view models.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class ApplicationViewModel : BizTalkApplication
    {
        public int NumberOfApplications { get; set; }

        // which tab is currently visible in the applications page
        public string ActiveTabDetails { get; set; }

        public string ActiveTabTracking { get; set; }


        public string GroupName { get; set; }

        public string CategoryName { get; set; }

        public string Status { get; set; }

        public string ActionStartDisabled { get; set; }

        public string ActionStopDisabled { get; set; }

        public string StatusIcon { get; set; }

        public System.Collections.Generic.List<OrchestrationViewModel> OrchestrationsViewModel { get; set; }

        public System.Collections.Generic.List<ReceivePortViewModel> ReceivePortsViewModel { get; set; }

        public System.Collections.Generic.List<PropertyObject> Properties { get; set; }
    }
}
