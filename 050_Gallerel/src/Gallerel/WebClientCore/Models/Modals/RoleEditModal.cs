/*
 * Standard edit modal for roles. It carries switches for permissions and C4 diagram set
 * permissions, the message view type and the resend and repair switches.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class RoleEditModal : StandardEditModal
    {
        public bool ShowPermissions { get; set; }

        public bool UseC4DiagramSetPermissions { get; set; }

        public MessageViewType ViewType { get; set; }

        public ResendRepairSwitches ResendRepairSwitches { get; set; }
    }
}
