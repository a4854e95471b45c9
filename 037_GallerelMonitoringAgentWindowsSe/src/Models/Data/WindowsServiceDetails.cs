/*
 * Holds a list of library service-detail records and a name, extending BaseUsage.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Windows.Services;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    public class WindowsServiceDetails : BaseUsage
    {
        /// <summary>
        /// Fully qualified because, inside this class, the bare name would mean this same-named
        /// class.
        /// </summary>
        public List<Gallerel.Libraries.Models.Generic.Windows.Services.WindowsServiceDetails> windowsServiceDetails { get; set; }

        public string Name { get; set; }
    }
}
