/*
 * Named view model for an application runtime configuration: id, sort order, description and its
 * assembly view models.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class BizTalkApplicationRunTimeConfigurationViewModel : NamedItemViewModel
    {
        public int Id { get; set; }

        public int Order { get; set; }

        public string Description { get; set; }

        public IEnumerable<AssembliesViewModel> Assemblies { get; set; }
    }
}
