/*
 * Says whether folder checks run under another Windows account, and gives that account's
 * credentials.
 */
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class ImpersonationConfig
    {

        public bool Enabled { get; set; }

        public DomainUser DomainUser { get; set; }

        public string Password { get; set; }

    }
}
