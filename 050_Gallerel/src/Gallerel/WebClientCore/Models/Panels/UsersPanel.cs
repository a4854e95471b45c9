/*
 * Edit panel model for users with a modal id and a plural label.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class UsersPanel : EditPanel
    {
        /// <summary>
        /// ng-click direct.
        /// </summary>
        public string UsersModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string Users { get; set; }
    }
}
