namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Describes one volume. DriveType here is the WMI string, unlike the System.IO.DriveType enum in
/// DiskUsage. Sizes are longs in bytes, per the member comments. For example, CapacityBytes
/// 100,000,000,000 with FreeBytes 25,000,000,000 goes with UsedBytes 75,000,000,000, FreePercent 25
/// and UsedPercent 75. The percentages and all bool? flags are nullable, so null means no value was
/// set and must not be read as 0 or false.
/// </summary>
public class DiskVolumeInformation : BaseUsage
{
    /// <summary>
    /// Pnp device ID
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// The drive letter, e.g. "C:"
    /// </summary>
    public string DriveLetter { get; set; }

    /// <summary>
    /// The volume label, may be empty
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// File system type, e.g. "NTFS", "FAT32", "exFAT"
    /// </summary>
    public string FileSystem { get; set; }

    /// <summary>
    /// Total capacity in bytes
    /// </summary>
    public long CapacityBytes { get; set; }

    /// <summary>
    /// Free space in bytes
    /// </summary>
    public long FreeBytes { get; set; }

    /// <summary>
    /// Used space in bytes, calculated
    /// </summary>
    public long UsedBytes { get; set; }

    /// <summary>
    /// Percent free, 0 to 100
    /// </summary>
    public double? FreePercent { get; set; }

    /// <summary>
    /// Percent used, 0 to 100
    /// </summary>
    public double? UsedPercent { get; set; }

    /// <summary>
    /// Volume serial number
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Volume block size in bytes (Win32_Volume.BlockSize)
    /// </summary>
    public long BlockSize { get; set; }

    /// <summary>
    /// Maximum length of file names supported by the file system
    /// </summary>
    public int MaximumFileNameLength { get; set; }

    /// <summary>
    /// Drive type string from WMI, e.g. Fixed, Removable, Network, CD-ROM, RAM
    /// </summary>
    public string DriveType { get; set; }

    /// <summary>
    /// Volume supports disk quotas
    /// </summary>
    public bool? SupportsDiskQuotas { get; set; }

    /// <summary>
    /// File system supports file based compression
    /// </summary>
    public bool? SupportsFileBasedCompression { get; set; }

    /// <summary>
    /// File system supports encryption, e.g. BitLocker or EFS
    /// </summary>
    public bool? SupportsEncryption { get; set; }

    /// <summary>
    /// File system reports volume as compressed
    /// </summary>
    public bool? Compressed { get; set; }

    /// <summary>
    /// File indexing enabled on the volume
    /// </summary>
    public bool? IndexingEnabled { get; set; }

    /// <summary>
    /// Bootable volume flag
    /// </summary>
    public bool? BootVolume { get; set; }

    /// <summary>
    /// System volume flag
    /// </summary>
    public bool? SystemVolume { get; set; }

    /// <summary>
    /// Dirty bit is set, often means a check is recommended
    /// </summary>
    public bool? DirtyBitSet { get; set; }

    /// <summary>
    /// True if the default auto mount is enabled
    /// </summary>
    public bool? Automount { get; set; }
}
