/*
 * Holds display data for one deployed assembly: its full name, status, icons and list of
 * locations, plus two string forms of its modification time.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels
{
    public class AssembliesViewModel : NamedItemViewModel
    {
        public string FullName { get; set; }

        public int Index { get; set; }

        public AssemblyStatus Status { get; set; }

        public string StatusIcon { get; set; }

        public IEnumerable<SpecificLocationViewModel> LocationsList { get; set; }

        public System.DateTime DateModified { get; set; }
        /// <summary>
        /// SpecifyKind only marks DateModified as UTC without converting it. The "o" format then
        /// gives a round-trip ISO 8601 string ending in Z, and ModifiedUTC gives the same instant
        /// without the offset.
        /// </summary>
        public string Modified { get { return System.DateTime.SpecifyKind(this.DateModified, System.DateTimeKind.Utc).ToString("o"); } }
        public string ModifiedUTC { get { return System.DateTime.SpecifyKind(this.DateModified, System.DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss"); } }

        public string ExtensionIcon { get; internal set; }
    }
}
