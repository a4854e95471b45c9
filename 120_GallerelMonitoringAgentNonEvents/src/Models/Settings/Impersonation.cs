/*
 * Holds an impersonation on/off flag, a domain user and that user's password as a ProtectedString.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Interfaces;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class Impersonation
    {
        public bool Enabled { get; set; }
        
        public DomainUser DomainUser { get; set; }
        
        public ProtectedString Password { get; set; }
    }
}
