/*
 * Holds a server's version, product name, install date and uptime for display.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels
{
    public class WindowsServerInfo
    {
        public string? Version { get; set; }
        public string? ProductName { get; set; }
        public DateTime InstallDate { get; set; }
        /// <summary>
        /// The "u" format gives sortable text ending in Z; InstallDate is not converted to UTC
        /// before formatting.
        /// </summary>
        public string InstallDateFormatted => InstallDate.ToString("u");
        public string InstallDateUTC => InstallDate.ToString();
        public string? Uptime { get; internal set; }
    }
}
