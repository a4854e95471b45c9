/*
 * One user account entry with a display name, a protected password and a domain user, disabled
 * unless set otherwise.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class User
{
    public bool Enabled { get; set; } = false;
    public string DisplayName { get; set; }
    public ProtectedString Password { get; set; }
    public DomainUser DomainUser { get; set; }
}
