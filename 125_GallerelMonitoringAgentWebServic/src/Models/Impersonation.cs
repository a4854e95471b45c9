/*
 * Holds an on/off switch, a DomainUser and a ProtectedString password. The web service view model
 * reports the switch as Windows authentication.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class Impersonation
    {
        public bool Enabled { get; set; }

        public DomainUser DomainUser { get; set; }
        public ProtectedString Password { get; set; }
    }
}
