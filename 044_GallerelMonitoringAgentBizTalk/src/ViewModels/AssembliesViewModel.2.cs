/*
 * Extends NamedItemViewModel with an assembly's full name, position, status, icon and locations,
 * and derives two text forms of its modification time.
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
        /// SpecifyKind relabels DateModified as UTC without shifting it, so the round-trip "o" form
        /// ends in Z; ModifiedUTC uses the same relabel but drops the fraction and zone.
        /// </summary>
        public string Modified
        {
            get
            {
                return System.DateTime.SpecifyKind(DateModified, System.DateTimeKind.Utc).ToString("o");
            }
        }

        public string ModifiedUTC
        {
            get
            {
                return System.DateTime.SpecifyKind(DateModified, System.DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public string ExtensionIcon { get; internal set; }
    }
}
