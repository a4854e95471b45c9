/*
 * Standard edit card for roles, adding permission toggles, a message view type and a
 * ResendRepairSwitches value.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core;

namespace Gallerel.WebClientCore.Models.Cards
{
public class RoleEditCard : StandardEditCard
{
    public bool ShowPermissions { get; set; }
        public bool UseC4DiagramSetPermissions { get; set; }
        public MessageViewType ViewType { get; set; }
        public ResendRepairSwitches ResendRepairSwitches { get; set; }
    }
}
