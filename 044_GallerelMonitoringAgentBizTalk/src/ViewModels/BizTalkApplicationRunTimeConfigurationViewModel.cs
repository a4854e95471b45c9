/*
 * Holds one runtime configuration entry of an application, with its id, order, description and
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
