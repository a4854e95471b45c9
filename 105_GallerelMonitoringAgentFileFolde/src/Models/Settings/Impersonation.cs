using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class Impersonation
    {
        /// <summary>
        /// Enable impersonation
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Domain and User, format is either: domain\username or username@domain
        /// </summary>
        public DomainUser DomainUser { get; set; }

        /// <summary>
        /// Password for logon credentials are case-sensitive.
        /// </summary>
        public ProtectedString Password { get; set; }
        
        /// <summary>
        /// Impersonation is disabled by default, with an empty user and password rather than nulls.
        /// </summary>
        internal static Impersonation DefaultSettings()
        {
            return new Impersonation
            {
                Enabled = false,
                DomainUser = string.Empty,
                Password = string.Empty
            };
        }
    }
}
