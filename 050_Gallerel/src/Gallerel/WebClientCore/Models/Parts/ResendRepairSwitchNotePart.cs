/*
 * Turns a resend/repair switch set and one permission action into what a permit note needs:
 * whether the action is blocked, the blocking system parameter, tooltip wording and a test id.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Models.Parts;

public class ResendRepairSwitchNotePart(ResendRepairSwitches switches, PermissionObjectTypes action)
{
    public ResendRepairSwitches Switches { get; } = switches;

    public PermissionObjectTypes Action { get; } = action;

    /// <summary>
    /// A null switch set counts as not locked.
    /// </summary>
    public bool IsLocked => Switches?.IsBlocked(Action) ?? false;

    public string Parameter => Switches?.BlockingParameter(Action);

    /// <summary>"Resend" or "Repair", for wording and data-testid.</summary>
    private string Feature => Action == PermissionObjectTypes.Repair ? "Repair" : "Resend";

    /// <summary>
    /// Every action other than Repair is worded as Resend, here and in TestId.
    /// </summary>
    public string Tooltip => Feature + " is turned off for everyone by the System Parameter " + Parameter + ". This permit has no effect until the System Parameter is set to true.";

    public string TestId => "resend-repair-switch-" + Feature.ToLowerInvariant();
}
