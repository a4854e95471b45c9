using ORMi;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

/// <summary>
/// Operating system row giving the computer name and last boot time.
/// </summary>
[WMIClass("Win32_OperatingSystem")]
public class ComputerInformation : WMIInstance
{
    #region Properties

    /// <summary>
    ///     Gets or sets the name of the computer.
    /// </summary>
    /// <value>
    ///     The name of the computer.
    /// </value>
    [WMIProperty("CSName")]
    public string Name { get; set; }


    /// <summary>
    ///     Gets or sets the last boot up time.
    /// </summary>
    /// <value>
    ///     The last boot up time.
    /// </value>
    [WMIProperty("LastBootUpTime")]
    public DateTime LastBootUpTime { get; set; }

    /// <summary>
    /// "u" gives a fixed sortable text; the other property uses the current culture. Only
    /// this one converts the time zone, to UTC.
    /// </summary>
    [WMIIgnore]
    public string LastBootUpTimeFormatted => LastBootUpTime.ToUniversalTime().ToString("u");

    [WMIIgnore]
    public string LastBootUpTimeFormattedUTC => LastBootUpTime.ToString();

    #endregion
}
