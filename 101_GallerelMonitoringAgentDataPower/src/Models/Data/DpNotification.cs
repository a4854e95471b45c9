using System.ComponentModel;

namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    /// <summary>
    /// Type of a log notification trap; the number is stored as the trap carries it, and a type
    /// without a member shows as its number.
    /// </summary>
    public enum DpNotificationType
    {
    }

    /// <summary>
    /// Severity of a log notification, from the most severe (1) to the least (8); a rule's
    /// minimum severity takes the notifications whose number is at most its own.
    /// </summary>
    public enum DpNotificationSeverity
    {
        [Description("Emergency")] Emergency = 1,
        [Description("Alert")] Alert = 2,
        [Description("Critical")] Critical = 3,
        [Description("Error")] Error = 4,
        [Description("Warning")] Warning = 5,
        [Description("Notice")] Notice = 6,
        [Description("Information")] Information = 7,
        [Description("Debug")] Debug = 8
    }

    /// <summary>
    /// Administrative state of an object; None is 0, the default for an unset field, as in
    /// DpStatusObjectStatusOpState.
    /// </summary>
    public enum DpStatusObjectStatusAdminState
    {
        None = 0,
        Enabled,
        Disabled
    }

    /// <summary>
    /// Configuration state of an object; None is 0, the default for an unset field.
    /// </summary>
    public enum DpObjectStatusConfigState
    {
        None = 0,
        Deleted
    }
}
