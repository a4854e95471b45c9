/*
 * Panel model for services. It has switches for read-only mode, search visibility and hiding
 * system markers, plus the manager used for service edits.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;
using System.Linq;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class ServicesPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// Sets all three switches to false explicitly. These match the bool defaults, so a new
        /// panel is editable, kept out of search and shows system markers.
        /// </summary>
        public ServicesPanel()
        {
            HideSystem = false;
            ReadOnly = false;
            VisibleInSearch = false;
        }

        /// <summary>
        /// Id of ng-click directive.
        /// </summary>
        public string ServicesModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string Services { get; set; }

        /// <summary>
        /// Property VisibleInSearch
        /// </summary>
        public bool VisibleInSearch { get; set; }

        /// <summary>
        /// To manage Services from external source, like REST API. Will hide Systems accordingly.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Don't show "(system)" on name. Used to ignore predefined services on authorization page.
        /// </summary>
        public bool HideSystem { get; set; }

        /// <summary>
        /// The name of the service editor manager, used for api calls. If not set, service editing will be blocked in the UI.
        /// </summary>
        public string EditServiceManager { get; set; }
    }
}
