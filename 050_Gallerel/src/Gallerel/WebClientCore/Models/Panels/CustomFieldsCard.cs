/*
 * Card model for custom fields whose editability follows the permission object. A JS manager is
 * handed out only when the permission object does not forbid changes, and IsReadOnly follows from
 * that.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Cards;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class CustomFieldsCard
    {
        public string PanelNgShow { get; set; }

        /// <summary>
        /// Plural string of custom fields.
        /// </summary>
        public string CustomFields { get; set; }

        /// <summary>
        /// Returns null when PermittedCreateOrModify is set and NotPermitted; with no permission
        /// object, the stored manager is returned. Example: manager "cf" with NotPermitted gives
        /// null.
        /// </summary>
        public string JSManager { get { return PermittedCreateOrModify != null && PermittedCreateOrModify.NotPermitted ? null : jsManager; } set { jsManager = value; } }

        private string jsManager;

        /// <summary>
        /// True for a blank manager, and also whenever the permission check hides the manager.
        /// </summary>
        public bool IsReadOnly { get { return string.IsNullOrWhiteSpace(this.JSManager); } }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
