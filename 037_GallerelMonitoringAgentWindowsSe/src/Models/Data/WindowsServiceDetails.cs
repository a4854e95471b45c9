using System.Collections.Generic;
using IM.Libraries.Contracts.Models.Data;
using VALRITO.Models.Generic.Windows.Services;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    public class WindowsServiceDetails : BaseUsage
    {
        /// <summary>
        /// Same simple name as this class, so the element type must be fully qualified to avoid
        /// ambiguity.
        /// </summary>
        public List<VALRITO.Models.Generic.Windows.Services.WindowsServiceDetails> windowsServiceDetails { get; set; }

        public string Name { get; set; }
    }
}
