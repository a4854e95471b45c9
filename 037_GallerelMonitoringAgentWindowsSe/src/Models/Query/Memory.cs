using ORMi;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

/// <summary>
///     Represents an instance that provides memory usage details.
/// </summary>
[WMIClass("Win32_OperatingSystem")]
public class Memory : WMIInstance
{
    #region Properties

    /// <summary>
    /// Both values come from the operating system row and use the same unit, so their ratio gives
    /// the share of memory in use.
    /// </summary>
    [WMIProperty("FreePhysicalMemory")]
    public long FreeMemory { get; set; }

    [WMIProperty("TotalVisibleMemorySize")]
    public long TotalMemory { get; set; }

    #endregion
}
