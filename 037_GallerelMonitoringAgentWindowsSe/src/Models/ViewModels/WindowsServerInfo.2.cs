using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

/// <summary>
/// Operating system details shown on the server page.
/// </summary>
public class WindowsServerInfo
{
    public string Version { get; set; } // Example: "Windows 11", "Windows 10", "Windows Server 2025", "Windows Server 2022"
    public string ProductName { get; set; } // Example: Windows 11 Pro, Windows 11 Home, Windows Server 2025 Standard, Windows Server 2022 Standard
    public DateTime InstallDate { get; set; } // Example: 2017-11-16 15:56:31 
    /// <summary>
    /// Format "u" gives a sortable form such as 2017-11-16 15:56:31Z without converting the value
    /// to UTC.
    /// </summary>
    public string InstallDateFormatted { get { return InstallDate.ToString("u"); } }

    /// <summary>
    /// Uses the current culture's default format; no UTC conversion is done.
    /// </summary>
    public string InstallDateUTC { get { return InstallDate.ToString(); } }
    public string Uptime { get; internal set; }
}
