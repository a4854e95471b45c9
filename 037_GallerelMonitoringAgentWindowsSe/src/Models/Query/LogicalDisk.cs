/*
 * Maps Win32_LogicalDisk fields onto a drive model whose Name always reads back with a trailing
 * backslash.
 */
using ORMi;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

[WMIClass("Win32_LogicalDisk")]
public class LogicalDisk : WMIInstance
{
    private string name;

    #region Properties

    [WMIProperty("DeviceID")]
    public string Name
    {
        // For example, a stored "C:" reads back as "C:\". A null or empty value reads back as an
        // empty string, never null.
        get => !string.IsNullOrEmpty(name) ? name + "\\" : string.Empty;
        set => name = value;
    }

    [WMIProperty("DriveType")]
    public int DriveType { get; set; }

    [WMIProperty("VolumeName")]
    public string VolumeLabel { get; set; }

    [WMIProperty("FileSystem")]
    public string DriveFormat { get; set; }

    [WMIProperty("Size")]
    public long TotalSize { get; set; }

    [WMIProperty("FreeSpace")]
    public long TotalFreeSpace { get; set; }

    #endregion
}
