namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Describes one physical drive, while DiskVolumeInformation describes a volume. Geometry values
/// are longs, so large sector counts fit. TotalSectors times BytesPerSector gives a byte count,
/// e.g. 1,953,525,168 × 512 = 1,000,204,886,016. Nothing in this class compares that product with
/// SizeBytes or keeps the two in step.
/// </summary>
public class DiskDriveInformation : BaseUsage
{
    /// <summary>
    /// Device ID as WMI provides it, e.g. "\\.\PHYSICALDRIVE0"
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// Model string, e.g. "Samsung SSD 870 EVO 1TB"
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    /// Manufacturer string if available (may be same as Model or empty)
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    /// Drive serial number (could be empty on some adapters)
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Firmware revision
    /// </summary>
    public string Firmware { get; set; }

    /// <summary>
    /// Bus type, e.g. "SCSI", "IDE", "NVMe", "RAID", "USB"
    /// </summary>
    public string InterfaceType { get; set; }

    /// <summary>
    /// Media type, e.g. "Fixed hard disk", "Removable Media", "External hard disk"
    /// </summary>
    public string MediaType { get; set; }

    /// <summary>
    /// Capacity in bytes
    /// </summary>
    public long SizeBytes { get; set; }

    /// <summary>
    /// Number of partitions on this drive
    /// </summary>
    public int Partitions { get; set; }

    /// <summary>
    /// Advanced disk geometry: bytes per sector
    /// </summary>
    public long BytesPerSector { get; set; }

    /// <summary>
    /// Advanced disk geometry: sectors per track
    /// </summary>
    public long SectorsPerTrack { get; set; }

    /// <summary>
    /// Advanced disk geometry: tracks per cylinder
    /// </summary>
    public long TracksPerCylinder { get; set; }

    /// <summary>
    /// Advanced disk geometry: total heads
    /// </summary>
    public long TotalHeads { get; set; }

    /// <summary>
    /// Advanced disk geometry: total cylinders
    /// </summary>
    public long TotalCylinders { get; set; }

    /// <summary>
    /// Advanced disk geometry: total sectors
    /// </summary>
    public long TotalSectors { get; set; }

    /// <summary>
    /// Pnp device ID, useful for mapping
    /// </summary>
    public string PnpDeviceId { get; set; }

    /// <summary>
    /// ownership index
    /// </summary>
    public int Index { get; set; }
}
