/*
 * One drive's reading: System.IO.DriveType, label, format, and long byte totals.
 */
using System.IO;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class DiskUsage : NamedUsage
{
    public DriveType DriveType { get; set; }

    public string VolumeLabel { get; set; }

    public string DriveFormat { get; set; }

    public long TotalSize { get; set; }

    public long TotalFreeSpace { get; set; }
}
