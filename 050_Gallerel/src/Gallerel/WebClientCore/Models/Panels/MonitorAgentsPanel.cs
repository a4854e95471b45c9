/*
 * Panel model for monitor agents. Its modal id and label use the Sources names, and it is
 * read-only when the JS manager is blank.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class MonitorAgentsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// ng-click direct.
        /// </summary>
        public string SourcesModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string Sources { get; set; }
    }
}
