/*
 * Fixed integer category codes for each kind of monitored item on a Windows server, from services
 * and disks through IIS, certificates, PowerShell and diagnostics.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    public static class WindowsServerCategories
    {
        /// <summary>
        /// Each code is a read-only property rather than a const, so every read returns the same
        /// number, but it cannot be used as a switch case label or an attribute argument.
        /// </summary>
        public static int WindowsService => 1;

        public static int Disk => 2;
        public static int Memory => 5;

        public static int Cpu => 6;
        public static int CpuCore => 7;

        public static int Network => 8;
        public static int WindowsScheduledTask => 9;
        public static int WindowsServer => 10;
        public static int EventLog => 11;
        public static int Ping => 12;
        public static int IIS => 13;
        public static int IISApplicationPool => 14;
        public static int IISWebSite => 15;
        public static int IISFtpSite => 16;
        public static int LocalMachinCertificate => 17;
        public static int CurrentUserCertificate => 18;
        public static int ImpersonateOtherUserCertificate => 19;
        public static int VirtualCertificate => 20;
        public static int PowerShell => 21;
        public static int Diagnostics => 22;
        public static int IISBinding => 23;
    }
}
