/*
 * Holds the display names of the monitored categories the agent works with, such as services,
 * certificates, disks, CPU, network, scheduled tasks, event logs, ping, IIS, diagnostics and
 * PowerShell. Each value is a const string, so it is compiled into whatever code uses it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    // ReSharper disable once InconsistentNaming
    public static class WindowsServerCategoryName
    {
        public const string WindowsService = "Windows Service";
        /// <summary>
        /// This value is also the leading text of the three certificate names below, so a
        /// starts-with check would match all four.
        /// </summary>
        public const string SystemCertificate = "X509 Certificate";
        public const string Disk = "Disk";
        public const string Memory = "Memory";
        public const string Cpu = "CPU";
        public const string CpuCore = "CPU - Core";
        public const string Network = "Network";
        public const string WindowsScheduledTask = "Windows Scheduled Task";
        public const string WindowsServer = "Windows Server";
        public const string EventLog = "Event Log";
        public const string Ping = "Ping";
        public const string IIS = "IIS";
        public const string IISApplicationPool = "IIS - Application Pool";
        public const string IISWebSite = "IIS - Web Site";
        public const string IISFtpSite = "IIS - FTP Site";
        /// <summary>
        /// Same text as Constants.CategoryDiagnostics, so the name Diagnostics and the label
        /// "Health Check" refer to one category.
        /// </summary>
        public const string Diagnostics = "Health Check";
        public const string LocalMachinCertificate = "X509 Certificate - Local Machine";
        public const string CurrentCertificate = "X509 Certificate - Current User";
        public const string VirtualCertificate = "X509 Certificate - Store";
        public const string PowerShell = "PowerShell";
    }
}
