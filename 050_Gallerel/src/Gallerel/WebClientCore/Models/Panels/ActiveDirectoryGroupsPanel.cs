/*
 * Edit panel model for Active Directory groups. It adds a modal id and a plural label, and it
 * becomes read-only when no JS manager is set.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class ActiveDirectoryGroupsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// ng-click direct.
        /// </summary>
        public string ActiveDirectoryGroupsModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string ActiveDirectoryGroups { get; set; }
    }
}
