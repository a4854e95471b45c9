/*
 * Holds an on/off switch, a user name and a ProtectedString password for basic authentication.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class BasicAuthentication
    {
        public bool Enabled { get; set; }
        public string User { get; set; }
        public ProtectedString Password { get; set; }
    }
}
